using UnityEngine;
using System.IO;
using System.Text.Json;

public class SaveLoadManager : MonoBehaviour
{
    static SaveLoadManager saveLoadManager = null;

    // The slot the game saves to, -1 before any.
    public int currentSlot = -1;

    public static SaveLoadManager Get()
    {
        if (saveLoadManager == null)
        {
            saveLoadManager = new GameObject("saveLoadManager").AddComponent<SaveLoadManager>();
        }
        return saveLoadManager;
    }

    /// <summary>
    /// Writes the current save to slot N, the first number without a file. A backup leaves the
    /// current slot as it was.
    /// </summary>
    public void CreateAndSaveNewSlot(bool asBackup)
    {
        string folder = Application.persistentDataPath;
        Directory.CreateDirectory(folder);

        int slot = 0;
        while (File.Exists(GetSlotPath(slot)))
        {
            slot++;
        }

        string path = GetSlotPath(slot);
        JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };
        File.WriteAllText(path, JsonSerializer.Serialize(SavedGame.Get(), options));
        if (!asBackup)
        {
            currentSlot = slot;
        }
        Debug.Log("Saved game to " + path);
    }

    public string GetSlotPath(int slot)
    {
        return Path.Combine(Application.persistentDataPath, "slot" + slot + ".json");
    }
}
