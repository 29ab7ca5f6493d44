// The start: does the engine's part and no more. It opens the first level with what its scene
// would hold, boots the game, runs frames and presses each key named on the command line.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    /// <summary>
    /// What a level's scene would hold: the player, one pirate on a two-point patrol path, black
    /// water, a loading zone to the hub and the frames the game moves things to. Put in again each time the game loads a level.
    /// </summary>
    public static void FillLevel(Scene scene, LoadSceneMode mode)
    {
        Utils.Instantiate("Prefabs/Characters/player", Vector3.zero, Quaternion.identity);

        GameObject path = new GameObject("patrolPath");
        path.tag = "Path";
        path.transform.position = new Vector3(10, 0, 0);
        GameObject point = new GameObject("point");
        point.transform.position = new Vector3(10, 0, 6);
        point.transform.parent = path.transform;
        // A scene holds the patrol points that the level editor found for the enemy.
        Utils.Instantiate("Prefabs/Characters/pirate", new Vector3(10, 0, 2), Quaternion.identity).GetComponent<Ia>().LevelEditorInit();

        new GameObject("blackWater").AddComponent<BlackWater>();
        GameObject zone = new GameObject("loadingZone");
        zone.tag = "LoadingZone";
        zone.AddComponent<LoadingZone>().levelName = "hub";

        AddFrame("frame_playerTitle", new Vector3(0, 0, -20), 180);
        AddFrame("camera_title", new Vector3(0, 2, -26), 0);
        AddFrame("camera_gameOver", new Vector3(5, 10, -5), 45);
    }

    static void AddFrame(string name, Vector3 position, float angleY)
    {
        GameObject frame = new GameObject(name);
        frame.transform.position = position;
        frame.transform.rotation = Quaternion.Euler(0, angleY, 0);
    }

    /// <summary>Opens the first level and boots the game, as playing that level's scene does.</summary>
    public static MasterManager Boot()
    {
        SceneManager.sceneLoaded += FillLevel;
        SceneManager.LoadScene(MasterManager.firstLevel);
        return MasterManager.Get();
    }

    public static void Main(string[] args)
    {
        Application.persistentDataPath = Path.Combine(AppContext.BaseDirectory, "saves");
        Boot();
        Engine.Frames(60);
        foreach (string key in args)
        {
            Console.WriteLine("Press " + key);
            Engine.Press(Enum.Parse<KeyCode>(key));
            Engine.Frames(60);
        }
        Engine.Frames(180);
    }
}
