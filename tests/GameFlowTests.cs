/*
 * Drives the booted game through its top-level flow and checks what the managers expose: scenes,
 * game and menu states, time scale and freeze, pause checks, mixer levels, debug keys, saving and
 * camera placement. Each test starts with Game.Boot, which resets the engine and the game's
 * statics. It then steps frames with Engine.Frame or Engine.Frames and feeds keys with Game.Press,
 * which holds a key down for exactly one frame. Results are read back through the static accessors
 * of GameManager, UIManager, MasterManager and SavedGame, and through PlayerPrefs. Many expected
 * values are frame counts at 1/60 s per frame, so changing a duration in the game shifts the
 * numbers here.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandardAssets.ImageEffects;
using Xunit;
using GS = GameManager.GameState;
using IGS = GameManager.InGameState;
using MS = UIManager.MenuState;

public class GameFlowTests
{
    /// <summary>
    /// Uses exact equality, so the object must have been snapped onto the named marker, not eased
    /// toward it.
    /// </summary>
    static void AssertAt(string frame, GameObject go)
    {
        Transform f = GameObject.Find(frame).transform;
        Assert.Equal(f.position, go.transform.position);
        Assert.Equal(f.rotation, go.transform.rotation);
    }

    /// <summary>
    /// Reads an exposed parameter of the master audio mixer, in the units the tests compare, where
    /// muted is -80.
    /// </summary>
    static float Mixer(string name)
    {
        MasterManager.Get().masterMixer.GetFloat(name, out float value);
        return value;
    }

    static MS Menu()
    {
        return UIManager.Get().GetMenuState();
    }

    [Fact]
    public void MainMenuBootOpensTheMainMenuOnANewGame()
    {
        // The first boot creates the game's statics and a saved game. After the engine reset, the
        // prefab flag makes the second Program.Boot take the main-menu path instead of going
        // straight into play.
        Game.Boot();
        Engine.Reset();
        (Resources.Load("Prefabs/Utils/Managers/masterManager") as GameObject).GetComponent<MasterManager>().showMainMenu = true;
        // Money and music are set before the second boot so the test can see that the main-menu
        // boot replaces the saved game (money back to 0) and clears the current music to the
        // string "null".
        SavedGame.Get().hero.money = 99;
        Program.Boot();
        MusicManager.Get().AddMusic("theme", 1);
        Engine.Frames(10);

        Assert.Equal(MasterManager.menuLevel, SceneManager.GetActiveScene().name);
        Assert.Equal(GS.Menu, GameManager.GetGameState());
        Assert.Equal(MS.MainMenu, Menu());
        Assert.Equal(0, SavedGame.Get().hero.money);
        AssertAt("frame_playerTitle", MasterManager.player);
        AssertAt("camera_title", MasterManager.mainCamera);
        Assert.Equal("null", MusicManager.Get().currentMusic);
    }

    [Fact]
    public void GameOverSlowsGreysThenOpensTheGameOverMenu()
    {
        MasterManager master = Game.Boot();
        ColorCorrectionCurves cc = MasterManager.mainCamera.GetComponent<ColorCorrectionCurves>();
        DynamicBone[] ribbons = MasterManager.player.GetComponentsInChildren<DynamicBone>();
        master.SetGameOverMenu();
        // SetGameOverMenu does not open the menu at once; the game first goes into Loading.
        Assert.Equal(GS.Loading, GameManager.GetGameState());

        // At 150 frames (2.5 s) the sequence is midway: the image is greyed to half saturation,
        // the ribbons update at 120, and the master scale is slowed to 0.1–0.2 and passed through
        // unchanged to Time.timeScale.
        Engine.Frames(150);
        Assert.True(cc.enabled);
        Assert.Equal(0.5f, cc.saturation, 2);
        Assert.Equal(120f, ribbons[1].m_UpdateRate);
        float slow = MasterManager.GetTimeScale();
        Assert.InRange(slow, 0.1f, 0.2f);
        Assert.Equal(slow, Time.timeScale);

        // By frame 410 time is back near normal and the ribbons run at 60, but the first level is
        // still active; only by frame 610 is the game-over scene shown with its menu and camera,
        // and the grey effect is reset.
        Engine.Frames(260);
        Assert.Equal(60f, ribbons[0].m_UpdateRate);
        Assert.InRange(MasterManager.GetTimeScale(), 0.9f, 1f);
        Assert.Equal(MasterManager.firstLevel, SceneManager.GetActiveScene().name);

        Engine.Frames(200);
        Assert.Equal(MasterManager.gameOverLevel, SceneManager.GetActiveScene().name);
        Assert.Equal(GS.Menu, GameManager.GetGameState());
        Assert.Equal(MS.GameOver, Menu());
        AssertAt("camera_gameOver", MasterManager.mainCamera);
        Assert.Equal(1f, cc.saturation);
        Assert.False(cc.enabled);
    }

    [Fact]
    public void TimeScaleTimesMasterScaleAndFreezeCountsDownOnMasterTime()
    {
        // Fixed delta time follows the scale: 0.02 × 0.5 = 0.01. After the ten O presses the
        // master scale reads 2, so Time.timeScale is 0.5 × 2 = 1 and fixed delta is 0.02 again.
        // Game.Boot restores the master scale through reflection because this change would
        // otherwise leak into later tests.
        Game.Boot();
        MasterManager.SetTimeScale(0.5f);
        Assert.Equal(0.5f, Time.timeScale);
        Assert.Equal(0.01f, Time.fixedDeltaTime, 5);
        for (int i = 0; i < 10; i++)
        {
            Game.Press(KeyCode.O);
        }
        Engine.Frame();
        Assert.Equal(0.5f, MasterManager.GetTimeScale());
        Assert.Equal(1f, Time.timeScale, 4);
        Assert.Equal(0.02f, Time.fixedDeltaTime, 5);

        // The freeze counts down in master-scaled time: 0.5 s at a master scale of 2 lasts 15
        // frames. Time stays stopped after 12 frames and runs again by frame 18, at 1.5 × 2 = 3
        // with a fixed delta of 0.06.
        MasterManager.SetTimeFreeze(0.5f);
        MasterManager.SetTimeScale(1.5f);
        Engine.Frame();
        float time = Time.time;
        Engine.Frames(11);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(time, Time.time);
        Assert.Equal(0.02f, Time.fixedDeltaTime, 5);
        Engine.Frames(6);
        Assert.Equal(3f, Time.timeScale, 4);
        Assert.Equal(0.06f, Time.fixedDeltaTime, 5);
    }

    /// <summary>
    /// Each expected string has one slot per check on the answers line, in the order in-game,
    /// master, quest, boss and dangers; a dash means false. A dialog pauses the player but leaves
    /// dangers active. A cutscene also pauses quests and stops dangers unless it uses the cutscene
    /// camera.
    /// </summary>
    [Theory]
    [InlineData(GS.Play, IGS.Gameplay, false, false, false, "----D")]
    [InlineData(GS.Play, IGS.Gameplay, true, false, false, "IM--D")]
    [InlineData(GS.Play, IGS.Gameplay, false, true, false, "IMQ--")]
    [InlineData(GS.Play, IGS.Gameplay, false, false, true, "IMQ-D")]
    [InlineData(GS.Play, IGS.LinkMenu, false, false, false, "-MQB-")]
    [InlineData(GS.Play, IGS.Cutscene, false, false, false, "-MQ--")]
    [InlineData(GS.Play, IGS.FluteMenu, false, false, false, "-M-B-")]
    [InlineData(GS.Play, IGS.WeaponMenu, false, false, false, "-M-B-")]
    [InlineData(GS.Menu, IGS.Gameplay, false, false, false, "-MQB-")]
    [InlineData(GS.Loading, IGS.Gameplay, false, false, false, "-MQB-")]
    public void PauseChecksFollowStatesDialogsAndCutscenes(GS state, IGS inGame, bool dialog, bool cutscene, bool cutsceneCamera, string expected)
    {
        // The game state is written to the field directly, bypassing any work its setter would do;
        // the in-game state goes through its setter.
        Game.Boot();
        GameManager.Get().gameState = state;
        GameManager.SetInGameState(inGame);
        MasterManager.dialogPlayer.playing = dialog;
        MasterManager.cutSceneManager.playing = cutscene;
        MasterManager.cutSceneManager.usingCutsceneCamera = cutsceneCamera;

        string answers = (MasterManager.playerInGamePause() ? "I" : "-") + (MasterManager.playerMasterPause() ? "M" : "-")
            + (MasterManager.playerQuestPause() ? "Q" : "-") + (MasterManager.playerBossPause() ? "B" : "-")
            + (MasterManager.CanDangersBeActive() ? "D" : "-");
        Assert.Equal(expected, answers);
    }

    /// <summary>
    /// Defaults after boot are Sound 0, Music -5 and Master 0. Preference changes reach the mixer
    /// on the next frame. A fade alpha of 0.5 gives a Master level of -20 and full fade gives -80,
    /// so the mapping is not linear in alpha.
    /// </summary>
    [Fact]
    public void InfoLineAndMixerFollowFpsPrefsAndFade()
    {
        MasterManager master = Game.Boot();
        Assert.Equal("60 fps\n" + master.globalLocalization.GetLine("gameUnderDev"), UIManager.Get().alwaysInfo);
        Assert.Equal(0f, Mixer("Sound"));
        Assert.Equal(-5f, Mixer("Music"));
        Assert.Equal(0f, Mixer("Master"));

        PlayerPrefs.SetFloat("MasterSoundVolume", -7f);
        PlayerPrefs.SetFloat("MasterMusicVolume", -12f);
        UIManager.Get().fadeAlpha = 0.5f;
        Engine.Frame();
        Assert.Equal(-7f, Mixer("Sound"));
        Assert.Equal(-12f, Mixer("Music"));
        Assert.Equal(-20f, Mixer("Master"));
        UIManager.Get().fadeAlpha = 1f;
        Engine.Frame();
        Assert.Equal(-80f, Mixer("Master"));
    }

    /// <summary>
    /// Played time grows by scaled time: 60 frames × 1/60 s × 0.5 = 0.5. Escape opens the in-game
    /// menu and leaves Play, after which the count stops.
    /// </summary>
    [Fact]
    public void PlayedTimeGrowsInScaledTimeInPlayOnly()
    {
        Game.Boot();
        MasterManager.SetTimeScale(0.5f);
        float start = SavedGame.Get().playedTime;
        Engine.Frames(60);
        Assert.Equal(start + 0.5f, SavedGame.Get().playedTime, 3);

        Game.Press(KeyCode.Escape);
        start = SavedGame.Get().playedTime;
        Engine.Frames(60);
        Assert.Equal(start, SavedGame.Get().playedTime);
    }

    /// <summary>
    /// F9 writes the preference during the press frame, but the mixer only catches up one frame
    /// later. A second F9 restores 0, not the -5 default.
    /// </summary>
    [Fact]
    public void F9AndF10MuteAndUnmuteMusicAndSound()
    {
        Game.Boot();
        Game.Press(KeyCode.F9);
        Assert.Equal(-80f, PlayerPrefs.GetFloat("MasterMusicVolume"));
        Engine.Frame();
        Assert.Equal(-80f, Mixer("Music"));
        Game.Press(KeyCode.F9);
        Assert.Equal(0f, PlayerPrefs.GetFloat("MasterMusicVolume"));

        Game.Press(KeyCode.F10);
        Assert.Equal(-80f, PlayerPrefs.GetFloat("MasterSoundVolume"));
        Game.Press(KeyCode.F10);
        Assert.Equal(0f, PlayerPrefs.GetFloat("MasterSoundVolume"));
    }

    /// <summary>
    /// Bytes 16–19 of a PNG hold the big-endian image width from the IHDR chunk. The file is
    /// deleted so the next screenshot is again the only PNG in its folder.
    /// </summary>
    static int PngWidth(string folder)
    {
        string[] files = Directory.GetFiles(folder, "*.png");
        Assert.Single(files);
        byte[] png = File.ReadAllBytes(files[0]);
        File.Delete(files[0]);
        return png[16] << 24 | png[17] << 16 | png[18] << 8 | png[19];
    }

    /// <summary>
    /// The current directory is moved into a fresh folder so the screenshot locations are known: F1
    /// writes one level up at screen width, while F2 and F3 write into the current directory at 2×
    /// and 6× the width. The finally block restores the process-wide directory for the serial tests
    /// that follow.
    /// </summary>
    [Fact]
    public void F1F2AndF3WriteScreenshots()
    {
        Game.Boot();
        string root = Path.Combine(Path.GetTempPath(), "gametests", Guid.NewGuid().ToString("N"));
        string here = Path.Combine(root, "game");
        Directory.CreateDirectory(here);
        string before = Environment.CurrentDirectory;
        Environment.CurrentDirectory = here;
        try
        {
            Game.Press(KeyCode.F1);
            Assert.Equal(Screen.width, PngWidth(root));
            Game.Press(KeyCode.F2);
            Assert.Equal(2 * Screen.width, PngWidth(here));
            Game.Press(KeyCode.F3);
            Assert.Equal(6 * Screen.width, PngWidth(here));
        }
        finally
        {
            Environment.CurrentDirectory = before;
        }
    }

    /// <summary>
    /// The private worst-frame field is read through reflection. While the manager is disabled, its
    /// update does not run; the first update after re-enabling records 11/60 s, covering the ten
    /// skipped frames plus its own. F7 leaves it at 0, and the next frame records a plain 1/60.
    /// </summary>
    [Fact]
    public void F7ResetsTheWorstFrame()
    {
        MasterManager master = Game.Boot();
        FieldInfo worst = typeof(MasterManager).GetField("highestDeltaTime", BindingFlags.Instance | BindingFlags.NonPublic);
        master.enabled = false;
        Engine.Frames(10);
        master.enabled = true;
        Engine.Frame();
        Assert.Equal(11 / 60f, (float)worst.GetValue(master), 3);
        Game.Press(KeyCode.F7);
        Assert.Equal(0f, (float)worst.GetValue(master));
        Engine.Frame();
        Assert.Equal(1 / 60f, (float)worst.GetValue(master), 3);
    }

    /// <summary>
    /// Escape toggles the in-game menu from Play. In the LinkMenu in-game state the same key does
    /// not open it.
    /// </summary>
    [Fact]
    public void UIMenuOpensTheInGameMenuInPlayAndGoesBackInMenus()
    {
        Game.Boot();
        Game.Press(KeyCode.Escape);
        Assert.Equal(GS.Menu, GameManager.GetGameState());
        Assert.Equal(MS.InGameMenu, Menu());
        Game.Press(KeyCode.Escape);
        Assert.Equal(GS.Play, GameManager.GetGameState());
        Assert.Equal(MS.Closed, Menu());

        GameManager.SetInGameState(IGS.LinkMenu);
        Game.Press(KeyCode.Escape);
        Assert.Equal(GS.Play, GameManager.GetGameState());
        Assert.Equal(MS.Closed, Menu());
    }

    /// <summary>
    /// Backspace and Tab each close the in-game menu back to Play. In the Controls submenu
    /// Backspace is ignored, and only Escape returns to the in-game menu.
    /// </summary>
    [Fact]
    public void CancelAndHackBackGoBackUnlessInControls()
    {
        Game.Boot();
        foreach (KeyCode key in new[] { KeyCode.Backspace, KeyCode.Tab })
        {
            UIManager.Get().InGameMenu();
            Game.Press(key);
            Assert.Equal(GS.Play, GameManager.GetGameState());
            Assert.Equal(MS.Closed, Menu());
        }

        UIManager.Get().InGameMenu();
        UIManager.Get().menuState = MS.Controls;
        Game.Press(KeyCode.Backspace);
        Assert.Equal(MS.Controls, Menu());
        Game.Press(KeyCode.Escape);
        Assert.Equal(MS.InGameMenu, Menu());
    }

    /// <summary>
    /// Return is the key pressed for Fire1 here. A cutscene camera alone is not skipped, and
    /// neither is a playing scene marked not escapable; once both playing and escapable are set,
    /// the press ends the scene and releases the camera.
    /// </summary>
    [Fact]
    public void Fire1EscapesAnEscapableCutsceneWhileItsHelpShows()
    {
        Game.Boot();
        CutSceneManager cutscenes = CutSceneManager.Get();
        cutscenes.usingCutsceneCamera = true;
        cutscenes.currentSceneEscapable = true;
        Game.Press(KeyCode.Return);
        Assert.True(cutscenes.IsUsingCutsceneCamera());

        cutscenes.playing = true;
        cutscenes.currentSceneEscapable = false;
        Game.Press(KeyCode.Return);
        Assert.True(cutscenes.IsPlaying());

        cutscenes.currentSceneEscapable = true;
        Game.Press(KeyCode.Return);
        Assert.False(cutscenes.IsPlaying());
        Assert.False(cutscenes.IsUsingCutsceneCamera());
    }

    /// <summary>
    /// Home writes a "Visited" entry for the hub and for the levelName of every object tagged
    /// LoadingZone, under the key name plus "Visited".
    /// </summary>
    [Fact]
    public void HomeMarksEveryLoadingZoneLevelVisited()
    {
        Game.Boot();
        GameObject zone = new GameObject("zone");
        zone.tag = "LoadingZone";
        zone.AddComponent<LoadingZone>().levelName = "desert";
        Game.Press(KeyCode.Home);
        Assert.Equal("Visited", SavedGame.Get().story["hubVisited"]);
        Assert.Equal("Visited", SavedGame.Get().story["desertVisited"]);
    }

    /// <summary>
    /// End starts slot 0 on disk with a fresh hero (money 0) and a white fade. By 260 frames the
    /// hub is active in Play with the HUD shown.
    /// </summary>
    [Fact]
    public void EndStartsANewSlotAndPlaysTheHub()
    {
        MasterManager master = Game.Boot();
        SavedGame.Get().hero.money = 99;
        Game.Press(KeyCode.End);
        Assert.Equal(0, SaveLoadManager.Get().currentSlot);
        Assert.Contains("\"money\": 0", File.ReadAllText(SaveLoadManager.Get().GetSlotPath(0)));
        Assert.Equal(Color.white, UIManager.Get().fadeColor);

        Engine.Frames(260);
        Assert.Equal("hub", SceneManager.GetActiveScene().name);
        Assert.Equal(GS.Play, GameManager.GetGameState());
        Assert.False(master.hideGameHUD);
    }

    /// <summary>
    /// While Loading, F9 and Escape are ignored, played time and freeze do not advance, and the
    /// freeze does not stop time. The master mixer still follows the fade. After returning to Play,
    /// the 0.5 s freeze drains within 40 frames.
    /// </summary>
    [Fact]
    public void WhileLoadingOnlyTheInfoMixerAndPlayedTimeRun()
    {
        Game.Boot();
        GameManager.SetLoadingGameState();
        MasterManager.SetTimeFreeze(0.5f);
        float played = SavedGame.Get().playedTime;
        UIManager.Get().fadeAlpha = 1f;
        Game.Press(KeyCode.F9);
        Game.Press(KeyCode.Escape);
        Engine.Frames(60);
        Assert.Equal(-80f, Mixer("Master"));
        Assert.Equal(-5f, PlayerPrefs.GetFloat("MasterMusicVolume"));
        Assert.Equal(MS.Closed, Menu());
        Assert.Equal(played, SavedGame.Get().playedTime);
        Assert.Equal(0.5f, MasterManager.timeFreeze);
        Assert.Equal(1f, Time.timeScale);

        GameManager.SetPlayGameState();
        Engine.Frames(40);
        Assert.True(MasterManager.timeFreeze <= 0);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void CreditsLevelPutsTheCameraAtTheCreditsView()
    {
        Game.Boot();
        // The hub is loaded first so the check proves that loading the credits moves the camera
        // there.
        SceneManager.LoadScene("hub");
        Assert.NotEqual(new Vector3(14.59f, 29.6f, -13.83f), Camera.main.transform.position);
        SceneManager.LoadScene("credits");
        Assert.Equal(new Vector3(14.59f, 29.6f, -13.83f), Camera.main.transform.position);
        Assert.Equal(Quaternion.identity, Camera.main.transform.rotation);
    }

    [Fact]
    public void BootSetsTheFlowerPrices()
    {
        // The prices dictionary is static and survives resets, so it is cleared to prove that Boot
        // itself fills in the five entries.
        MasterManager.flowerPrices.Clear();
        Game.Boot();
        Assert.Equal(8, MasterManager.flowerPrices["tulip"]);
        Assert.Equal(11, MasterManager.flowerPrices["whiteLilypad"]);
        Assert.Equal(5, MasterManager.flowerPrices.Count);
    }
}
