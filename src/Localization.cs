using System.Collections.Generic;

/// <summary>
/// Lines by key, read from text with one "key=value" a line.
/// </summary>
public class Localization
{
    Dictionary<string, string> lines = new Dictionary<string, string>();

    public void LoadFromString(string text)
    {
        foreach (string rawLine in text.Split('\n'))
        {
            string line = rawLine.TrimEnd('\r');
            int equal = line.IndexOf('=');
            if (line.Trim().Length == 0 || equal < 0)
            {
                continue;
            }
            lines[line.Substring(0, equal).Trim()] = line.Substring(equal + 1);
        }
    }

    /// <summary>
    /// A missing key gives the key itself, so it shows where the text is absent.
    /// </summary>
    public string GetLine(string key)
    {
        string line;
        if (lines.TryGetValue(key, out line))
        {
            return line;
        }
        return key;
    }
}
