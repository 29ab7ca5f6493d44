using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// One engine for the whole process: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Boots the game the way the example does, on an empty engine.
/// </summary>
static class Game
{
    public static MasterManager Boot()
    {
        Engine.Reset();
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "gametests", Guid.NewGuid().ToString("N"));
        // The game's own statics outlive an engine reset.
        typeof(MasterManager).GetField("masterTimeScale", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 1f);
        MasterManager.SetTimeFreeze(0);
        MasterManager.SetTimeScale(1);
        MasterManager.showHitbox = false;
        SavedGame.Set(new SavedGame());
        MasterManager master = Program.Boot();
        Engine.Frames(5);
        return master;
    }

    /// <summary>Presses the key and runs the frame in which it is down.</summary>
    public static void Press(KeyCode key)
    {
        Engine.Press(key);
        Engine.Frame();
    }
}
