// Stand-in for Unity's Application, Debug and PlayerPrefs (UnityEngine): a development build, not
// the editor; the log goes to the console; prefs are saved to a file. See README.md.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

    public static class Application
    {
        public static int targetFrameRate = -1;
        public static ThreadPriority backgroundLoadingPriority = ThreadPriority.Normal;

        /// <summary>Where saves and prefs go; the host may point it elsewhere.</summary>
        public static string persistentDataPath = Path.Combine(AppContext.BaseDirectory, "persistentData");

        /// <summary>
        /// This stub always gives false. Unity gives true when the game runs inside the editor.
        /// </summary>
        public static bool isEditor { get { return false; } }

        public static string loadedLevelName { get { return SceneManager.GetActiveScene().name; } }
    }

    public static class Debug
    {
        /// <summary>
        /// This stub always gives true. Unity gives false in a player build made without the
        /// development option.
        /// </summary>
        public static bool isDebugBuild { get { return true; } }

        public static void Log(object message) { Console.WriteLine(message); }

        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }

        public static void LogException(Exception exception) { Console.WriteLine("Exception: " + exception); }

        /// <summary>
        /// The DrawLine and DrawRay overloads draw nothing here. Unity shows these lines in the
        /// editor's Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }

        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }

        public static void DrawRay(Vector3 start, Vector3 dir) { }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }

        /// <summary>
        /// This stub does nothing here. Unity pauses the editor.
        /// </summary>
        public static void Break() { }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> prefs;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        internal static void Reset() { prefs = new Dictionary<string, JsonElement>(); }

        static Dictionary<string, JsonElement> Prefs
        {
            get
            {
                if (prefs == null)
                {
                    prefs = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, JsonElement>();
                }
                return prefs;
            }
        }

        static void Set(string key, object value) { Prefs[key] = JsonSerializer.SerializeToElement(value); }

        public static bool HasKey(string key) { return Prefs.ContainsKey(key); }

        public static void SetFloat(string key, float value) { Set(key, value); }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return Prefs.TryGetValue(key, out JsonElement v) && v.ValueKind == JsonValueKind.Number ? v.GetSingle() : defaultValue;
        }

        public static void SetInt(string key, int value) { Set(key, value); }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Prefs.TryGetValue(key, out JsonElement v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out int i) ? i : defaultValue;
        }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Prefs));
        }
    }
}
