/*
 * Tests for the pirate AI (Ia), driven frame by frame. Each test calls Game.Boot first, places the
 * player through MasterManager.player, spawns pirates from the prefab, and advances time with
 * Engine.Frames. It then asserts on the AI state, Animator flags, positions, weapons and
 * projectiles. The Animator floats "GetWeapon" and "AttackEnd" are set by hand so that weapon
 * switches and attack ends go through. Random.InitState fixes the seed wherever a test counts
 * random choices.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class IaTests
{
    /// <summary>
    /// Instantiates the pirate prefab at ground height, turned angleY degrees about the vertical
    /// axis. It then runs LevelEditorInit and two frames, so the pirate is set up and has looked
    /// around once before the caller asserts anything.
    /// </summary>
    static Ia Spawn(float x, float z, float angleY = 0)
    {
        Ia ia = Utils.Instantiate("Prefabs/Characters/pirate", new Vector3(x, 0, z), Quaternion.Euler(0, angleY, 0)).GetComponent<Ia>();
        ia.LevelEditorInit();
        Engine.Frames(2);
        return ia;
    }

    /// <summary>
    /// The height comes last, so PlayerAt(100, 0, 2) puts the player 2 m up at x 100, z 0. This
    /// only works after Game.Boot has set MasterManager.player.
    /// </summary>
    static void PlayerAt(float x, float z, float y = 0)
    {
        MasterManager.player.transform.position = new Vector3(x, y, z);
    }

    static Animator Lc(Ia ia)
    {
        return ia.GetComponentInChildren<Animator>();
    }

    /// <summary>
    /// Picks the first Weapon under the right-hand bone whose range is over 2. First throws if
    /// there is none, so a missing weapon fails the test here.
    /// </summary>
    static Weapon HeldAnchor(Ia ia)
    {
        return Utils.FindTransform(ia.transform, "handWeapon_r").GetComponentsInChildren<Weapon>().First(w => w.range > 2);
    }

    [Fact]
    public void PatrolWalksThePathPointsInTurn()
    {
        Game.Boot();
        // Uses the pirate that the booted scene already holds, together with that scene's path.
        Ia ia = Object.FindObjectOfType<Ia>();

        Engine.Frames(100);
        Assert.Equal(Ia.State.Normal, ia.GetState());
        Assert.True(Lc(ia).GetBool("IsWalking"));
        Assert.InRange(ia.transform.position.z, 0.2f, 1f);
        Engine.Frames(200);
        Assert.Equal(1, ia.index);
        Assert.InRange(ia.transform.position.z, 2f, 4f);

        // With keepCalm set, the pirate must keep walking at least 0.5 m further along the path.
        ia.keepCalm = true;
        float z = ia.transform.position.z;
        Engine.Frames(100);
        Assert.True(Lc(ia).GetBool("IsWalking"));
        Assert.InRange(ia.transform.position.z, z + 0.5f, 6f);
    }

    [Fact]
    public void PathSearchTakesATaggedPathWithinFiveMetresElseStandsAtSpawn()
    {
        Game.Boot();
        // The player is placed far off so that no pirate sees it and leaves its patrol.
        PlayerAt(100, -30);
        // The path is built as a tagged root at (100, 0, 0) with one tagged child point at (100,
        // 0, 10).
        GameObject path = new GameObject("far");
        path.tag = "Path";
        path.transform.position = new Vector3(100, 0, 0);
        GameObject point = new GameObject("farPoint");
        point.tag = "Path";
        point.transform.position = new Vector3(100, 0, 10);
        point.transform.parent = path.transform;

        // near is 13 m from the root but 3 m from the point, so it takes the path with index 1.
        // away is about 7.2 m from the root and 8.5 m from the point, both over five, so its path
        // stays null.
        Ia near = Spawn(100, 13);
        Ia away = Spawn(106, 4, 90);
        // This pirate gets its path straight from InitPath and skips LevelEditorInit. It is then
        // expected to walk in +x, from 90 into 91–93.
        Ia given = Utils.Instantiate("Prefabs/Characters/pirate", new Vector3(90, 0, 0), Quaternion.identity).GetComponent<Ia>();
        given.InitPath(path);
        Assert.Same(path, near.path);
        Assert.Equal(1, near.index);
        Assert.Null(away.path);
        Engine.Frames(120);

        Assert.InRange(near.transform.position.z, 10.1f, 12f);
        // Exact equality checks that away has not moved from its spawn point (raised 0.1) or
        // turned from the +x facing its 90° spawn gives it.
        Assert.True(away.transform.position == new Vector3(106, 0.1f, 4));
        Assert.True(away.transform.forward == Vector3.right);
        Assert.False(Lc(away).GetBool("IsWalking"));
        Assert.InRange(given.transform.position.x, 91f, 93f);
    }

    [Fact]
    public void SeenPlayerIsTrackedAfterADelayGrowingWithDistance()
    {
        const float distance = 15;
        Game.Boot();
        PlayerAt(100, distance);
        Ia ia = Spawn(100, 0);
        LineRenderer line = ia.GetComponent<LineRenderer>();
        // Worked value: at 15 m this is 60 * 2 / 30 * 15 = 60 frames. The checks fall at 12 frames
        // (seen, green line), 48 frames (still Normal, line now red) and 63 frames (Track, line
        // hidden).
        int delayFrames = (int)(60 * 2f / 30f * distance);

        Engine.Frames(delayFrames / 5);
        Assert.True(ia.Seen());
        Assert.True(line.enabled);
        Assert.True(line.startColor.g > line.startColor.r);
        Engine.Frames(delayFrames * 4 / 5 - delayFrames / 5);
        Assert.Equal(Ia.State.Normal, ia.GetState());
        Assert.True(line.startColor.r > line.startColor.g);
        Engine.Frames(delayFrames / 5 + 3);
        Assert.Equal(Ia.State.Track, ia.GetState());
        Assert.False(line.enabled);
        // A single sighting is counted once, even though it is held over many frames.
        Assert.Equal(1, ia.NbTimesSeen());
    }

    [Fact]
    public void CrouchingShortensSightAndInvisibilityHides()
    {
        Game.Boot();
        MainCharacterControl control = MasterManager.playerControl;
        // Standing, the player is not seen at 32 m but is seen at 25 m. Crouching, it is lost at
        // 25 m and seen again at 20 m.
        PlayerAt(100, 32);
        Ia ia = Spawn(100, 0);
        Engine.Frames(3);
        Assert.False(ia.Seen());
        PlayerAt(100, 25);
        Engine.Frames(3);
        Assert.True(ia.Seen());
        control.crouching = true;
        Engine.Frames(3);
        Assert.False(ia.Seen());
        PlayerAt(100, 20);
        Engine.Frames(3);
        Assert.True(ia.Seen());
        control.crouching = false;
        control.invisible = true;
        PlayerAt(100, 5);
        Engine.Frames(60);
        Assert.False(ia.Seen());
        Assert.Equal(Ia.State.Normal, ia.GetState());
        // The two sightings at 25 m and 20 m each count. Walking up invisible to 5 m adds none.
        Assert.Equal(2, ia.NbTimesSeen());
    }

    [Fact]
    public void PlayerTooNearInFrontStartsAFight()
    {
        Game.Boot();
        // Standing 1 m behind the pirate goes unseen for 30 frames, while 1 m in front leads to
        // Fight within two frames.
        PlayerAt(100, -1);
        Ia ia = Spawn(100, 0);
        Engine.Frames(30);
        Assert.False(ia.Seen());
        Assert.Equal(Ia.State.Normal, ia.GetState());
        PlayerAt(100, 1);
        Engine.Frames(2);
        Assert.Equal(Ia.State.Fight, ia.GetState());
    }

    [Fact]
    public void LookOutSeesOnlyWhereItsCrossbowReachesAndNeverRunsOut()
    {
        Game.Boot();
        PlayerAt(100, 25);
        Ia ia = Utils.Instantiate("Prefabs/Characters/pirate", new Vector3(100, 0, 0), Quaternion.identity).GetComponent<Ia>();
        // lookOut is set before LevelEditorInit so that the initialisation sees it.
        ia.lookOut = true;
        ia.LevelEditorInit();
        Engine.Frames(20);
        Assert.False(ia.Seen());
        Assert.Equal(-1, ia.ammo);
        // The range is checked to three decimals. The player is unseen at 25 m and seen at 15 m.
        Assert.Equal(39f, ia.visibilityDistance, 3);
        PlayerAt(100, 15);
        Engine.Frames(3);
        Assert.True(ia.Seen());
    }

    [Fact]
    public void TrackRunsAtThePlayerWithTheAnchorFightsInReachAndSearchesWhenLost()
    {
        Game.Boot();
        PlayerAt(100, 12);
        Ia ia = Spawn(100, 0);
        // With no ammo, the Track test expects the anchor to be drawn and a run, not the Shoot
        // state.
        ia.ammo = 0;
        ia.SetTrackState();
        Engine.Frames(10);
        Assert.False(Lc(ia).GetBool("IsRunning"));
        // Running is asserted only after GetWeapon reaches 1; for the first 10 frames it stays
        // false.
        Lc(ia).SetFloat("GetWeapon", 1);
        Engine.Frames(30);
        Assert.True(Lc(ia).GetBool("IsRunning"));
        Assert.Equal(Vector3.one, HeldAnchor(ia).transform.localScale);
        Engine.Frames(120);
        Assert.NotEqual(Ia.State.Track, ia.GetState());
        Assert.True(ia.IsAlerted());
        // The pirate has left Track and is still alerted, having stopped 1–2 m short of the player
        // at z 12.
        Assert.InRange(ia.transform.position.z, 10f, 11f);

        // With trackMaxDelay at 2 and the player hidden, Track still holds after 108 frames and
        // has turned to Wonder by 132.
        ia.trackMaxDelay = 2;
        MasterManager.playerControl.invisible = true;
        PlayerAt(100, 40);
        Engine.Frames(108);
        Assert.Equal(Ia.State.Track, ia.GetState());
        Engine.Frames(24);
        Assert.Equal(Ia.State.Wonder, ia.GetState());
    }

    [Fact]
    public void TrackSwitchesToTheCrossbowOverSeveralStepsAndShootsAtChestHeight()
    {
        Game.Boot();
        PlayerAt(100, 10);
        Ia ia = Spawn(100, 0);
        Animator lc = Lc(ia);
        ia.SetTrackState();
        Engine.Frames(10);
        Assert.Equal(Ia.State.Track, ia.GetState());
        // Unlike the zero-ammo run above, default ammo makes the finished weapon switch lead to
        // Shoot.
        lc.SetFloat("GetWeapon", 1);
        Engine.Frames(3);
        Assert.Equal(Ia.State.Shoot, ia.GetState());
        // No ground friction here stops the step it ran before the switch.
        ia.GetComponent<Rigidbody>().velocity = Vector3.zero;
        Engine.Frames(30);
        Assert.Equal(Vector3.one, HeldAnchor(ia).transform.localScale);
        Assert.Null(Object.FindObjectOfType<Projectile>());
        // GetWeapon at -1 shrinks the anchor to scale zero and fires the first bolt, taking ammo
        // to 9.
        lc.SetFloat("GetWeapon", -1);
        Engine.Frames(3);
        Assert.Equal(Vector3.zero, HeldAnchor(ia).transform.localScale);
        Projectile shot = Object.FindObjectOfType<Projectile>();
        Assert.Equal(9, ia.ammo);
        Vector3 p = shot.transform.position, v = shot.velocity;
        // Extends the bolt's path from its position along its velocity to the player's plane at z
        // 10. It must reach 1.8 * 0.8 = 1.44 m there, to two decimals.
        Assert.Equal(1.8f * 0.8f, p.y + v.y / v.z * (10 - p.z), 2);
        Engine.Frames(60);
        Assert.Equal(8, ia.ammo);
        // At -1 ammo is not used up. The test counts distinct projectiles over 300 frames, expects
        // five, and expects ammo to still read -1.
        ia.ammo = -1;
        var shots = new System.Collections.Generic.HashSet<Projectile>();
        for (int i = 0; i < 300; i++)
        {
            Engine.Frame();
            shots.UnionWith(Object.FindObjectsOfType<Projectile>());
        }
        Assert.Equal(-1, ia.ammo);
        Assert.Equal(Ia.State.Shoot, ia.GetState());
        Assert.Equal(5, shots.Count);
    }

    [Fact]
    public void CalmPirateLooksAtAKnockedOutOneOnceAndJoinsAnAlertedOne()
    {
        Game.Boot();
        PlayerAt(100, -10);
        // The seed is fixed because the reaction to the knocked-out body is checked after a
        // bounded wait.
        Random.InitState(3);
        Ia calm = Spawn(100, 0);
        Ia body = Spawn(100, 6);
        body.SetSleepState(Vector3.zero);
        body.GetComponent<Rigidbody>().velocity = Vector3.zero;
        int frames = 0;
        // Waits up to 60 frames for the calm pirate to leave Normal.
        while (calm.GetState() == Ia.State.Normal && frames++ < 60)
        {
            Engine.Frame();
        }
        Assert.True(calm.IsWondering());

        calm.keepCalm = true;
        // Counts every frame spent in Wonder over 180 frames while keepCalm is set.
        int wonders = 0;
        for (int i = 0; i < 180; i++)
        {
            Engine.Frame();
            wonders += calm.GetState() == Ia.State.Wonder ? 1 : 0;
        }
        Assert.Equal(0, wonders);

        // A fighting pirate at (97, 8) is expected to draw the calm one into Track within 60
        // frames once keepCalm is cleared.
        Spawn(97, 8).SetFightState();
        calm.keepCalm = false;
        Engine.Frames(60);
        Assert.Equal(Ia.State.Track, calm.GetState());
    }

    [Fact]
    public void WonderGoesToThePointWaitsMakesOneLegAndCalmsDown()
    {
        Game.Boot();
        PlayerAt(100, -10);
        MasterManager.playerControl.invisible = true;
        Ia ia = Spawn(100, 0);
        ia.SetWonderState(new Vector3(100, 0, 8));
        Engine.Frames(150);
        Vector3 point = new Vector3(100, 0.1f, 8);
        Assert.True(ia.IsWondering());
        Assert.False(Lc(ia).GetBool("IsRunning"));
        Assert.InRange((ia.transform.position - point).magnitude, 0, 1.1f);
        Vector3 arrived = ia.transform.position;
        Engine.Frames(180);
        // Exact equality: the pirate must not move at all for 180 frames after arriving.
        Assert.True(ia.transform.position == arrived);
        Engine.Frames(180);
        Assert.True(ia.IsWondering());
        // After the wait it has walked 0.5–16 m away from the arrival point, still wondering. By
        // 240 frames later it is back in Normal.
        Assert.InRange((ia.transform.position - arrived).magnitude, 0.5f, 16);
        Engine.Frames(240);
        Assert.Equal(Ia.State.Normal, ia.GetState());

        ia.SetWonderState(ia.transform.position);
        // A visible player 10 m straight ahead of a wondering pirate leads to Shoot within three
        // frames.
        MasterManager.player.transform.position = ia.transform.position + 10 * ia.transform.forward;
        MasterManager.playerControl.invisible = false;
        Engine.Frames(3);
        Assert.Equal(Ia.State.Shoot, ia.GetState());
    }

    [Fact]
    public void FightRollsAttacksAndBlocksAndEachSwingCountsOnce()
    {
        Game.Boot();
        PlayerAt(100, 1.8f);
        Ia ia = Spawn(100, 0);
        Animator lc = Lc(ia);
        // Both floats are preset so that neither the weapon switch nor the end of an attack waits
        // on animation.
        lc.SetFloat("GetWeapon", 1);
        lc.SetFloat("AttackEnd", 1);
        ia.SetFightState();
        Engine.Frame();
        Weapon anchor = HeldAnchor(ia);
        int hits = anchor.hitNumber, attacks = 0, blocks = 0;
        Ia.State last = ia.GetState();
        Random.InitState(1);
        for (int i = 0; i < 1200; i++)
        {
            Engine.Frame();
            Ia.State s = ia.GetState();
            // Only changes into Block, Attack or MegaAttack are counted, not frames spent in them.
            if (s != last && s == Ia.State.Block) blocks++;
            if (s != last && (s == Ia.State.Attack || s == Ia.State.MegaAttack)) attacks++;
            last = s;
        }
        Assert.InRange(attacks, 4, 16);
        Assert.InRange(blocks, 8, 30);
        // The anchor's hitNumber must grow exactly once for each attack entered.
        Assert.Equal(attacks, anchor.hitNumber - hits);
    }

    [Fact]
    public void MegaAttackPutsItsZonesAtTheirTimesAndEndsInFight()
    {
        Game.Boot();
        PlayerAt(100, 1.8f);
        Ia ia = Spawn(100, 0);
        Animator lc = Lc(ia);
        lc.SetFloat("GetWeapon", 1);
        // With the ratio at 0, the attack setter is expected to give MegaAttack.
        ia.normalAttackRatio = 0;
        ia.SetAttackState();
        Transform cam = MasterManager.mainCamera.transform;
        Engine.Frames(12);
        // An Animation child appears between frames 12 and 18 of the attack, and an Impact between
        // frames 114 and 126. The camera leaves its follow offset at the same time as the Impact.
        Assert.Null(ia.GetComponentInChildren<Animation>());
        Engine.Frames(6);
        Assert.NotNull(ia.GetComponentInChildren<Animation>());
        Engine.Frames(96);
        Assert.Null(ia.GetComponentInChildren<Impact>());
        Assert.True(cam.position == MasterManager.player.transform.position + MasterManager.mainCameraControl.offset);
        Engine.Frames(12);
        Assert.NotNull(ia.GetComponentInChildren<Impact>());
        Assert.False(cam.position == MasterManager.player.transform.position + MasterManager.mainCameraControl.offset);
        Assert.Equal(Ia.State.MegaAttack, ia.GetState());
        lc.SetFloat("AttackEnd", 1);
        Engine.Frames(2);
        Assert.Equal(Ia.State.Fight, ia.GetState());
    }

    [Fact]
    public void PlayerOnTheHeadGetsTheTopAttack()
    {
        Game.Boot();
        PlayerAt(100, 0, 2);
        Ia ia = Spawn(100, 0);
        int frames = 0;
        while (ia.GetState() == Ia.State.Normal && frames++ < 1000)
        {
            Engine.Frame();
        }
        Assert.Equal(Ia.State.Attack, ia.GetState());
        Assert.True(Lc(ia).GetCurrentAnimatorStateInfo(0).IsName("TopAttack"));
    }

    [Fact]
    public void StateSettersAndQueriesSortCalmAlertedAndKnockedOut()
    {
        Game.Boot();
        PlayerAt(100, -10);
        Ia ia = Spawn(100, 0);
        // With the ratio at 1, SetAttackState is expected to give plain Attack.
        ia.normalAttackRatio = 1;
        ia.SetWonderState(new Vector3(100, 0, 5));
        Assert.True(ia.IsWondering());
        Assert.False(ia.IsAlerted());
        var alerted = new (System.Action, Ia.State)[]
        {
            (ia.SetTrackState, Ia.State.Track), (ia.SetFightState, Ia.State.Fight), (ia.SetBlockState, Ia.State.Block),
            (ia.SetAttackState, Ia.State.Attack), (ia.SetMegaAttackState, Ia.State.MegaAttack),
            (() => ia.SetHitState(Vector3.zero), Ia.State.Hit),
        };
        // Each setter must give its own state, and each of these states counts as alerted, not KO
        // and not wondering.
        foreach (var (set, state) in alerted)
        {
            set();
            Assert.Equal(state, ia.GetState());
            Assert.True(ia.IsAlerted());
            Assert.False(ia.IsKO() || ia.IsWondering());
        }
        ia.SetOffState();
        Assert.False(ia.IsAlerted() || ia.IsKO() || ia.IsWondering());
        // Once asleep, the Track and Wonder setters leave Sleep unchanged, while SetFloatState
        // still switches to Float, which is also KO.
        ia.SetSleepState(Vector3.zero);
        ia.SetTrackState();
        ia.SetWonderState(Vector3.zero);
        Assert.Equal(Ia.State.Sleep, ia.GetState());
        Assert.True(ia.IsKO());
        ia.SetFloatState(Vector3.zero);
        Assert.Equal(Ia.State.Float, ia.GetState());
        Assert.True(ia.IsKO());
        Assert.False(ia.IsAlerted());
    }
}
