/*
 * Holds one process-wide save. Get lazily creates an empty one, and Set swaps it, which is how
 * StoryManager's new game takes effect. The whole object, hero and controls included, is what
 * SaveLoadManager writes to a slot file.
 */
using System.Collections.Generic;

/// <summary>
/// Everything a save slot holds. Plain fields so System.Text.Json writes it with IncludeFields.
/// </summary>
public class SavedGame
{
    static SavedGame current = null;

    public Dictionary<string, string> story = new Dictionary<string, string>();
    public Dictionary<string, string> dialogs = new Dictionary<string, string>();
    public Dictionary<string, int> inventory = new Dictionary<string, int>();
    public Dictionary<string, int> animals = new Dictionary<string, int>();
    public Dictionary<string, int> paintings = new Dictionary<string, int>();
    public Dictionary<string, int> flowers = new Dictionary<string, int>();
    public Hero hero = new Hero();
    public Controls controls = new Controls();
    public float playedTime = 0f;

    public static SavedGame Get()
    {
        if (current == null)
        {
            current = new SavedGame();
        }
        return current;
    }

    /// <summary>
    /// Setting null makes the next Get start a fresh empty save.
    /// </summary>
    public static void Set(SavedGame savedGame)
    {
        current = savedGame;
    }
}
