/*
 * Drives the debug cheat keys through Game.Press after a boot and checks what they change: the
 * saved hero, the story, dialog and inventory tables, the master flags, the time scale and the
 * notifications shown. Each test boots afresh, so values start from boot, such as money 0. Press
 * sends keys one at a time in the given order. Shown steps frames and collects the notification
 * texts in the order they appear, and tests that check texts run it for enough seconds to see the
 * whole sequence.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class CheatTests
{
    /// <summary>
    /// Read anew from SavedGame on each use, so it follows whatever hero the saved game holds after
    /// the latest boot.
    /// </summary>
    static Hero Hero { get { return SavedGame.Get().hero; } }

    static void Press(params KeyCode[] keys)
    {
        foreach (KeyCode key in keys)
        {
            Game.Press(key);
        }
    }

    // The notifications shown in turn over the next seconds.
    static List<string> Shown(int seconds)
    {
        List<string> shown = new List<string>();
        // Steps 60 frames per second asked, so Shown(16) steps 960 frames.
        for (int i = 0; i < seconds * 60; i++)
        {
            Engine.Frame();
            string now = NotificationManager.Get().current;
            // A text is kept only when it differs from the last one kept, and null frames are
            // skipped, so a run A, null, A is recorded as a single A.
            if (now != null && (shown.Count == 0 || shown[shown.Count - 1] != now))
            {
                shown.Add(now);
            }
        }
        return shown;
    }

    [Fact]
    public void CheatKeysWorkInPlay()
    {
        Game.Boot();

        // Two F4 presses giving 2000 means each press adds 1000 to the boot money of 0.
        Press(KeyCode.F4, KeyCode.F4, KeyCode.I);

        Assert.Equal(2000, Hero.money);
        Assert.True(MasterManager.playerControl.invisible);
    }

    [Fact]
    public void NothingInAMenu()
    {
        Game.Boot();

        // Escape opens the menu, and while it is open F4, C and Keypad1 must leave money, the
        // climb force maximum and the Bo item as booted.
        Press(KeyCode.Escape, KeyCode.F4, KeyCode.C, KeyCode.Keypad1);
        Assert.Equal(GameManager.GameState.Menu, GameManager.GetGameState());
        Assert.Equal(0, Hero.money);
        Assert.Equal(1f, Hero.climbForceMax);
        Assert.False(Hero.items[(int)ItemName.Bo].enabled);

        // The second Escape returns to play, after which a single F4 takes money from 0 to 1000.
        Press(KeyCode.Escape, KeyCode.F4);
        Assert.Equal(1000, Hero.money);
    }

    [Fact]
    public void F5AndF6OpenTheStoryAndAddUpCountedEntries()
    {
        MasterManager master = Game.Boot();

        Press(KeyCode.F5, KeyCode.F6, KeyCode.F6);

        Assert.Equal(2f, Hero.climbForce);
        Assert.Equal(3, Hero.missions.Count);
        Mission stolen = Hero.missions.Find(m => m.name == "theStolenMagnetite");
        Assert.True(stolen.done && stolen.read && stolen.advertisedNew && stolen.advertisedDone);
        Mission egg = Hero.missions.Find(m => m.name == "theEgg");
        Assert.True(egg.enabled && egg.read && egg.advertisedNew && !egg.advertisedDone);
        Assert.Equal("Said", SavedGame.Get().dialogs["woofy"]);
        Assert.Equal(string.Empty, SavedGame.Get().story["redMagnetiteFound"]);

        Assert.All(Hero.items, item => Assert.True(item.enabled));
        Assert.Equal(20, Hero.items[(int)ItemName.Arrow].ammo);
        Assert.Equal(200, Hero.items[(int)ItemName.MagneticArrow].ammo);
        Assert.Equal(100, Hero.items[(int)ItemName.Bomb].ammo);
        Assert.Equal(40f, Hero.items[(int)ItemName.Grapple].range);
        Dictionary<string, int> inventory = SavedGame.Get().inventory;
        // These are the totals after one F5 and two F6 presses: most inventory entries stand at 2
        // while link stays at 1.
        Assert.Equal(2, inventory["flippyStatue"]);
        Assert.Equal(2, inventory["desertIdol"]);
        Assert.Equal(2, inventory["guardKey"]);
        Assert.Equal(1, inventory["link"]);
        Assert.Equal(2, inventory["leverArm"]);
        Assert.Equal(8, SavedGame.Get().flowers["tulip"]);
        Assert.Equal(4, SavedGame.Get().animals["turtle"]);
        Assert.Equal("Found", SavedGame.Get().story["windGuardianTowerMap"]);
        // In the second after the presses the only notification is the localized godMode line.
        Assert.Equal(new[] { master.globalLocalization.GetLine("godMode") }, Shown(1));
        Assert.NotEqual("godMode", master.globalLocalization.GetLine("godMode"));

        // F8 clears leverArm and both robot keys from the inventory but leaves guardKey.
        Press(KeyCode.F8);
        Assert.False(inventory.ContainsKey("leverArm") || inventory.ContainsKey("robotKey") || inventory.ContainsKey("robotKey2"));
        Assert.True(inventory.ContainsKey("guardKey"));
    }

    [Fact]
    public void TogglesAndGifts()
    {
        MasterManager master = Game.Boot();
        BlackWater water = Object.FindObjectOfType<BlackWater>();

        Press(KeyCode.I, KeyCode.I, KeyCode.H, KeyCode.F, KeyCode.M, KeyCode.C, KeyCode.B);

        Assert.False(MasterManager.playerControl.invisible);
        Assert.True(master.hideGameHUD);
        Assert.True(MasterManager.showHitbox);
        Assert.True(Hero.items[(int)ItemName.Flute].enabled);
        Assert.Equal(1, SavedGame.Get().inventory["musicSleep"]);
        Assert.Equal(100, Hero.items[(int)ItemName.MagneticArrow].ammo);
        Assert.Equal(2f, Hero.climbForce);
        Assert.True(water.cured);

        // A second H and F turn the HUD and hitbox flags back, so these keys toggle rather than
        // set.
        Press(KeyCode.H, KeyCode.F);
        Assert.False(master.hideGameHUD);
        Assert.False(MasterManager.showHitbox);
    }

    [Fact]
    public void MasterTimeScaleStepsWithinItsBoundsFromTheNextFrame()
    {
        Game.Boot();

        // The press takes effect only on the next frame, so the scale is still 1 until
        // Engine.Frame runs, and 1.1 after it.
        Press(KeyCode.O);
        Assert.Equal(1f, Time.timeScale);
        Engine.Frame();
        Assert.Equal(1.1f, Time.timeScale, 4);

        // Several presses between frames all count: from 1.1, 25 steps of 0.1 would reach 3.6, but
        // the scale stops at 3, and fixedDeltaTime then reads 0.06, which is 0.02 × 3.
        for (int i = 0; i < 25; i++)
        {
            Press(KeyCode.O);
        }
        Engine.Frame();
        Assert.Equal(3f, Time.timeScale);
        Assert.Equal(0.06f, Time.fixedDeltaTime, 4);

        // 35 L steps of 0.1 down from 3 would reach -0.5; the scale stops at 0.1 instead.
        for (int i = 0; i < 35; i++)
        {
            Press(KeyCode.L);
        }
        Engine.Frame();
        Assert.Equal(0.1f, Time.timeScale);
    }

    [Fact]
    public void KeypadEnablesFirstThenDoubles()
    {
        Game.Boot();

        // The first Keypad0 enables the gauntlet at climb force 1 and each further press doubles
        // it, 1 → 2 → 4; Keypad9 likewise enables the grapple at range 10, then doubles it to 20.
        Press(KeyCode.Keypad0, KeyCode.Keypad0, KeyCode.Keypad0, KeyCode.Keypad9, KeyCode.Keypad9);

        Assert.True(Hero.items[(int)ItemName.MagneticGauntlet].enabled);
        Assert.Equal(4f, Hero.climbForceMax);
        Assert.Equal(4f, Hero.climbForce);
        Assert.True(Hero.items[(int)ItemName.Grapple].enabled);
        Assert.Equal(20f, Hero.items[(int)ItemName.Grapple].range);
        Assert.Equal(string.Empty, SavedGame.Get().story["tutorialFinished"]);
        // The five texts must appear in the order of the presses.
        Assert.Equal(new[] { "Magnetic Gauntlet enabled with climb Force 1", "Magnetic Gauntlet enabled with climb Force 2",
            "Magnetic Gauntlet enabled with climb Force 4", "Graple Range 10", "Graple Range 20" }, Shown(16));
    }

    [Fact]
    public void KeypadItemsAddUpWithTheirNotifications()
    {
        Game.Boot();

        // The first call presses twelve keys; the second repeats five of them, and the ammo and
        // count totals below are what both calls add up to.
        Press(KeyCode.Keypad1, KeyCode.Keypad2, KeyCode.Keypad3, KeyCode.Keypad4, KeyCode.Keypad5, KeyCode.Keypad6,
            KeyCode.Keypad7, KeyCode.Keypad8, KeyCode.KeypadPlus, KeyCode.KeypadEnter, KeyCode.KeypadMultiply, KeyCode.KeypadPeriod);
        Press(KeyCode.Keypad2, KeyCode.Keypad6, KeyCode.Keypad7, KeyCode.Keypad8, KeyCode.KeypadPlus);

        ItemName[] all = { ItemName.Bo, ItemName.RegenFruit, ItemName.Stones, ItemName.Fins, ItemName.Flute, ItemName.Arrow,
            ItemName.MagneticArrow, ItemName.Bomb, ItemName.Apple, ItemName.ConchShell };
        Assert.All(all, item => Assert.True(Hero.items[(int)item].enabled));
        Assert.False(Hero.items[(int)ItemName.Grapple].enabled);
        // Keypad9 is not pressed, and Grapple stays off.
        Assert.Equal(60, Hero.items[(int)ItemName.RegenFruit].ammo);
        Assert.Equal(20, Hero.items[(int)ItemName.Arrow].ammo);
        Assert.Equal(200, Hero.items[(int)ItemName.MagneticArrow].ammo);
        Assert.Equal(20, Hero.items[(int)ItemName.Bomb].ammo);
        Assert.Equal(20, Hero.items[(int)ItemName.Apple].ammo);
        Assert.Equal(1, SavedGame.Get().inventory["musicLia"]);
        Assert.Equal("Said", SavedGame.Get().dialogs["magneticHarmonicCore"]);
        Assert.Equal(1, SavedGame.Get().inventory["link"]);
        Assert.Equal(string.Empty, SavedGame.Get().story["linkFound"]);
        // Twelve texts, one for each key of the first call and in its order; the repeated presses
        // add none to the sequence Shown records.
        Assert.Equal(new[] { "Bo enabled", "RegenFruit enabled", "Stones enabled", "Fins/swim enabled", "Flute enabled",
            "Arrow enabled", "MagneticArrow enabled", "Bomb enabled", "Apple enabled", "Turtle enabled",
            "magneticHarmonicCore enabled", "Link enabled" }, Shown(35));
    }

    [Fact]
    public void EditorOnlyKeysDoNothingOutsideTheEditor()
    {
        Game.Boot();
        OilPaint.OilPaint paint = MasterManager.mainCamera.GetComponent<OilPaint.OilPaint>();
        bool enabled = paint.enabled;
        int strength = paint.customStrength;

        // In this run outside the editor, N, U, T, T and Y must leave the oil paint effect on the
        // main camera as it was and write no save file for slot 0.
        Press(KeyCode.N, KeyCode.U, KeyCode.T, KeyCode.T, KeyCode.Y);

        Assert.Equal(enabled, paint.enabled);
        Assert.Equal(strength, paint.customStrength);
        Assert.False(File.Exists(SaveLoadManager.Get().GetSlotPath(0)));
    }
}
