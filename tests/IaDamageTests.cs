/*
 * Exercises the enemy component Ia: how SetDamage chooses between blocking, stunning and knocking
 * out, the effects each path spawns, floating in water, the saved knocked-out position, distance
 * culling, pausing and per-frame upkeep. Boot returns the enemy placed in the first level, while
 * Fresh spawns a pirate prefab of a chosen type. Hits go straight through SetDamage, and effects
 * are counted by clone name. Ground and water contact are faked by sending the collision and
 * trigger messages by hand. In every damage test the number of star particles equals the life
 * taken, which gives the tests a simple way to measure damage.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class IaDamageTests
{
    static Ia Boot()
    {
        Game.Boot();
        return Object.FindObjectOfType<Ia>();
    }

    // A new enemy of that type beside the patrol path, started.
    static Ia Fresh(Ia.IAType type, string name)
    {
        // LevelEditorInit plus one frame puts the new enemy into its running state before any test
        // touches it.
        Ia ia = Utils.Instantiate("Prefabs/Characters/pirate", new Vector3(10, 0, 1), Quaternion.identity).GetComponent<Ia>();
        ia.name = name;
        ia.iaType = type;
        ia.LevelEditorInit();
        Engine.Frame();
        return ia;
    }

    static int Count(string name) => Object.FindObjectsOfType<GameObject>().Count(g => g.name == name);
    static int Stars() => Count("starParticle(Clone)");
    static Animator Lc(Ia ia) => ia.GetComponentInChildren<Animator>();
    static Rigidbody Body(Ia ia) => ia.GetComponent<Rigidbody>();

    /// <summary>
    /// Each hit pushes along +X as an arrow-type projectile. The hit number lets repeated calls for
    /// the same strike count once, and origin selects the damage rules.
    /// </summary>
    static void Hit(Ia ia, float d, int n, string origin = "bo")
    {
        ia.SetDamage(d, Vector3.right, n, origin, Projectile.ProjectileType.Arrow, null);
    }

    /// <summary>
    /// A trigger box tagged Water placed near Fresh's spawn point; y sets the surface height
    /// relative to the enemy's feet.
    /// </summary>
    static Collider Water(float y)
    {
        GameObject water = new GameObject("water");
        water.tag = "Water";
        water.transform.position = new Vector3(10, y, 2);
        BoxCollider box = water.AddComponent<BoxCollider>();
        box.isTrigger = true;
        return box;
    }

    // The ground stops the fall and touches the feet.
    static void Land(Ia ia)
    {
        // The contact point at the feet with an up normal counts as ground. The two frames let the
        // enemy react before the test goes on.
        Body(ia).velocity = Vector3.zero;
        Collision ground = new Collision { collider = new GameObject("ground").AddComponent<BoxCollider>() };
        ground.contacts = new[] { new ContactPoint { point = ia.transform.position, normal = Vector3.up } };
        ia.SendMessage("OnCollisionStay", ground);
        Engine.Frames(2);
    }

    /// <summary>
    /// A 2-damage hit with no block chance stuns the enemy and gives 2 stars, one bam text and one
    /// echo. On the next frame time is frozen, the model is shaken off its origin and the camera
    /// leaves its usual offset. After 20 frames all three are restored. Once landed, the enemy is
    /// back in Fight, and 3 more damage knocks it out and drops one item.
    /// </summary>
    [Fact]
    public void UnblockedHitStunsWithEffectsAndTheLastLifeKnocksOut()
    {
        Ia ia = Boot();
        ia.transform.position = new Vector3(0, 0, -3);
        ia.hitBlockRatio = 0;
        ia.SetFightState();

        Hit(ia, 2, 1);
        Assert.Equal(Ia.State.Hit, ia.GetState());
        Assert.True(Lc(ia).GetBool("IsStunned"));
        Assert.Equal(2, Stars());
        Assert.Equal(1, Count("bamText(Clone)"));
        Assert.Equal(1, Count("SoundEcho(Clone)"));
        Engine.Frame();
        Assert.Equal(0, Time.timeScale);
        Assert.NotEqual(Vector3.zero, Lc(ia).transform.localPosition);
        Assert.NotEqual(MasterManager.player.transform.position + new Vector3(0, 3, -6), Camera.main.transform.position);
        Engine.Frames(20);
        Assert.Equal(1, Time.timeScale);
        Assert.Equal(Vector3.zero, Lc(ia).transform.localPosition);

        Land(ia);
        Assert.Equal(Ia.State.Fight, ia.GetState());
        Hit(ia, 3, 2);
        Assert.Equal(Ia.State.Sleep, ia.GetState());
        Assert.True(Lc(ia).GetBool("IsFalling"));
        Assert.False(ia.GetComponent<CapsuleCollider>().enabled);
        Engine.Frame();
        Assert.Equal(1, Count("item"));
    }

    /// <summary>
    /// Hit number 7 counts only once, whereas -1 counts every time (1 + 2 = 3 stars). A "sword"
    /// origin, and an "arrow" origin once sensitiveOrigins is narrowed to "bo", make no stars and
    /// no sound.
    /// </summary>
    [Fact]
    public void HitNumberCountsOnceExceptMinusOneAndUnknownOriginsAreIgnored()
    {
        Ia ia = Boot();
        ia.hitBlockRatio = 0;
        ia.SetFightState();
        Hit(ia, 1, 7);
        Hit(ia, 1, 7);
        Assert.Equal(1, Stars());
        Hit(ia, 1, -1);
        Hit(ia, 1, -1);
        Assert.Equal(3, Stars());
        Hit(ia, 1, 8, "sword");
        ia.sensitiveOrigins = new[] { "bo" };
        Hit(ia, 1, 9, "arrow");
        Assert.Equal(3, Stars());
        Assert.Equal(3, Count("SoundEcho(Clone)"));
        Assert.Equal(Ia.State.Hit, ia.GetState());
    }

    /// <summary>
    /// A block is recognised by no new stars, an upward velocity of exactly 2 and no stun.
    /// </summary>
    static bool Blocked(Ia ia, int n, string origin = "bo")
    {
        int stars = Stars();
        Hit(ia, 1, n, origin);
        return Stars() == stars && Body(ia).velocity.y == 2 && !Lc(ia).GetBool("IsStunned");
    }

    /// <summary>
    /// A Block animation blocks even with a ratio of 0 and keeps playing, but "super" and "bomb"
    /// hits break through. With a ratio of 2 a landed, alerted enemy always blocks; attacking,
    /// wondering or asleep it does not, and the hit while wondering knocks it out.
    /// </summary>
    [Fact]
    public void EachBlockBranchPushesBackWithoutLifeLoss()
    {
        Ia ia = Boot();
        ia.hitBlockRatio = 0;
        Lc(ia).Play("Block");
        Assert.True(Blocked(ia, 1));
        Assert.Equal(Ia.State.Hit, ia.GetState());
        Assert.True(Lc(ia).GetCurrentAnimatorStateInfo(0).IsName("Block"));
        Assert.False(Blocked(ia, 2, "super"));
        Lc(ia).Play("Block");
        Assert.False(Blocked(ia, 3, "bomb"));

        // Alerted and not attacking, asleep or floating: the roll decides.
        ia.hitBlockRatio = 2;
        Land(ia);
        Assert.True(Blocked(ia, 4));
        ia.normalAttackRatio = 1;
        ia.SetAttackState();
        Assert.False(Blocked(ia, 5));
        ia.SetWonderState(ia.transform.position);
        Assert.False(Blocked(ia, 6));
        Assert.Equal(Ia.State.Sleep, ia.GetState());
        Assert.False(Blocked(ia, 7));

        // A GuildWarrior blocks "super" even with a ratio of 0 and blocks all 38 plain hits. The
        // seeded random keeps the taunt count repeatable, and "bomb" still gets through.
        Ia warrior = Fresh(Ia.IAType.GuildWarrior, "warrior");
        warrior.hitBlockRatio = 0;
        Assert.True(Blocked(warrior, 1, "super"));
        UnityEngine.Random.InitState(3);
        int taunts = 0;
        for (int i = 2; i < 40; i++)
        {
            warrior.GetComponent<Speaker>().sentence = null;
            Assert.True(Blocked(warrior, i));
            string said = warrior.GetComponent<Speaker>().sentence;
            if (said != null && said.Length > 0) { taunts++; }
        }
        Assert.InRange(taunts, 1, 20);
        Assert.False(Blocked(warrior, 40, "bomb"));
    }

    /// <summary>
    /// A "stone" origin puts the enemy in Hit with no damage effects. An unalerted enemy loses all
    /// its remaining life at once, 3 stars on top of the 2 already taken. A further hit on the
    /// sleeping enemy still leaves only one item.
    /// </summary>
    [Fact]
    public void StoneTakesNothingAndAnUnalertedEnemyLosesAllItsLifeDroppingOneItem()
    {
        Ia ia = Boot();
        ia.hitBlockRatio = 0;
        Hit(ia, 3, 1, "stone");
        Assert.Equal(Ia.State.Hit, ia.GetState());
        Assert.Equal(0, Stars());
        Assert.Equal(0, Count("bamText(Clone)"));
        Hit(ia, 2, 2);
        Assert.Equal(Ia.State.Hit, ia.GetState());
        Assert.Equal(2, Stars());
        ia.SetWonderState(ia.transform.position);
        Hit(ia, 1, 3);
        Assert.Equal(Ia.State.Sleep, ia.GetState());
        Assert.Equal(5, Stars());
        Hit(ia, 1, 4);
        Engine.Frames(10);
        Assert.Equal(1, Count("item"));
    }

    /// <summary>
    /// A magnetic arrow deals triple: 1 + 3 = 4 stars. The second one knocks the robot out with an
    /// upward pop of 3, a tracker follows it, and later hits make no echo. It is removed between
    /// frames 100 and 140, leaving one item. A robot that is re-enabled is removed within one
    /// frame.
    /// </summary>
    [Fact]
    public void RobotTakesTripleFromMagneticArrowsExplodesAndIsRemovedWhenEnabledAgain()
    {
        Game.Boot();
        Ia robot = Fresh(Ia.IAType.Robot, "robot");
        robot.hitBlockRatio = 0;
        robot.SetFightState();
        Hit(robot, 1, 1, "arrow");
        Hit(robot, 1, 2, "magneticArrow");
        Assert.Equal(4, Stars());
        Assert.Equal(Ia.State.Hit, robot.GetState());
        Hit(robot, 1, 3, "magneticArrow");
        Assert.Equal(Ia.State.Sleep, robot.GetState());
        Assert.Equal(new Vector3(0, 3, 0), Body(robot).velocity);
        Assert.Same(robot.transform, Object.FindObjectOfType<TrackTransform>().target);
        int echoes = Count("SoundEcho(Clone)");
        Hit(robot, 1, 4);
        Assert.Equal(echoes, Count("SoundEcho(Clone)"));
        Engine.Frames(100);
        Assert.NotNull(robot);
        Engine.Frames(40);
        Assert.True(robot == null);
        Assert.Equal(1, Count("item"));

        Ia again = Fresh(Ia.IAType.Robot, "robot");
        again.gameObject.SetActive(false);
        again.gameObject.SetActive(true);
        Engine.Frame();
        Assert.True(again == null);
    }

    /// <summary>
    /// Knocking out stores the position under the object's full name with five decimals. The entry
    /// keeps following the body, whose height rises above 0.5 within 90 frames. After an edited
    /// entry and a level reload, a new instance starts asleep at the stored x and z.
    /// </summary>
    [Fact]
    public void KnockedOutPositionIsSavedFollowedAndReadBackAsleepAfterReload()
    {
        Ia ia = Boot();
        string key = Utils.GetFullName(ia.gameObject);
        ia.transform.position = new Vector3(12.5f, 0, -3.25f);
        ia.SetSleepState(Vector3.zero);
        Assert.Equal("12.50000 0.00000 -3.25000", SavedGame.Get().story[key]);
        Engine.Frames(90);
        Assert.StartsWith("12.50000 ", SavedGame.Get().story[key]);
        Assert.True(float.Parse(SavedGame.Get().story[key].Split(' ')[1]) > 0.5f);

        SavedGame.Get().story[key] = "3.25000 0.00000 -4.50000";
        StoryManager.Get().LoadLevel(MasterManager.firstLevel, null, true, true, Color.black, 0.1f);
        Engine.Frames(30);
        Ia reborn = Object.FindObjectOfType<Ia>();
        Assert.NotSame(ia, reborn);
        Assert.Equal(Ia.State.Sleep, reborn.GetState());
        Assert.Equal(new Vector2(3.25f, -4.5f), new Vector2(reborn.transform.position.x, reborn.transform.position.z));
    }

    /// <summary>
    /// A surface 0.9 above the feet does not float the enemy; 1.1 does. Floating sets drag to 5,
    /// disables the capsule and shortens it to 0.6, and hides the weapon by scaling its anchor to
    /// zero. Leaving the water knocks the enemy out, and a floating robot is tracked and removed
    /// within 125 frames.
    /// </summary>
    [Fact]
    public void DeepWaterFloatsWithWeaponsAwayAndLeavingItKnocksOut()
    {
        Ia ia = Boot();
        Lc(ia).SetFloat("GetWeapon", 1);
        ia.SetFightState();
        Engine.Frames(2);
        Transform anchor = Utils.FindTransform(ia.transform, "handWeapon_r").Find("anchorRoot(Clone)");
        Assert.Equal(Vector3.one, anchor.localScale);

        float y = ia.transform.position.y;
        Collider water = Water(y + 0.9f);
        ia.SendMessage("OnTriggerStay", water);
        Assert.NotEqual(Ia.State.Float, ia.GetState());
        water.transform.position += 0.2f * Vector3.up;
        ia.SendMessage("OnTriggerStay", water);
        Assert.Equal(Ia.State.Float, ia.GetState());
        Assert.Equal(5, Body(ia).drag);
        CapsuleCollider capsule = ia.GetComponent<CapsuleCollider>();
        Assert.False(capsule.enabled);
        Assert.Equal(0.6f, capsule.height);
        Assert.Equal(Vector3.zero, anchor.localScale);
        Engine.Frames(180);
        Assert.InRange(ia.transform.position.y, y + 0.6f, y + 1.6f);

        ia.SendMessage("OnTriggerExit", water);
        Assert.Equal(Ia.State.Sleep, ia.GetState());

        Ia robot = Fresh(Ia.IAType.Robot, "robot");
        robot.SendMessage("OnTriggerStay", Water(robot.transform.position.y + 1.1f));
        Assert.Equal(Ia.State.Float, robot.GetState());
        Assert.Same(robot.transform, Object.FindObjectOfType<TrackTransform>().target);
        Engine.Frames(125);
        Assert.True(robot == null);
    }

    /// <summary>
    /// Beyond 70.5 units the per-frame step is skipped: the enemy stops counting as alerted, and
    /// keepCalm has no effect. At 69.5 units the step runs and keepCalm returns it to Normal.
    /// </summary>
    [Fact]
    public void BeyondSeventyMetresTheStepIsSkippedAndItCountsAsUnalerted()
    {
        Ia ia = Boot();
        ia.SetFightState();
        Assert.True(ia.IsAlerted());
        MasterManager.player.transform.position = ia.transform.position + new Vector3(70.5f, 0, 0);
        Engine.Frames(65);
        Assert.False(ia.IsAlerted());
        ia.keepCalm = true;
        Engine.Frames(5);
        Assert.Equal(Ia.State.Fight, ia.GetState());

        MasterManager.player.transform.position = ia.transform.position + new Vector3(69.5f, 0, 0);
        Engine.Frames(65);
        Assert.Equal(Ia.State.Normal, ia.GetState());
    }

    /// <summary>
    /// The menu stops the animator, makes the body kinematic and holds its position. Closing the
    /// menu restores the exact velocity the body had before.
    /// </summary>
    [Fact]
    public void MenuPausesTheEnemyAndPlayResumesItsVelocity()
    {
        Ia ia = Boot();
        ia.SetFightState();
        Body(ia).velocity = new Vector3(0, 0, 1);
        Game.Press(KeyCode.Escape);
        Engine.Frames(2);
        Assert.Equal(0, Lc(ia).speed);
        Assert.True(Body(ia).isKinematic);
        Vector3 p = ia.transform.position;
        Engine.Frames(30);
        Assert.Equal(p, ia.transform.position);

        Game.Press(KeyCode.Escape);
        Engine.Frames(2);
        Assert.Equal(1, Lc(ia).speed);
        Assert.False(Body(ia).isKinematic);
        Assert.Equal(new Vector3(0, 0, 1), Body(ia).velocity);
    }

    /// <summary>
    /// With a normal attack ratio of 0, SetAttackState picks MegaAttack. Each of the four pause
    /// sources stops the animator. The attack's pre-hit zone appears only after 20 more running
    /// frames, not during the 120 paused ones, so the pauses also stop the state clock.
    /// </summary>
    [Fact]
    public void EveryPauseSourceStopsTheStateClock()
    {
        Ia ia = Boot();
        ia.normalAttackRatio = 0;
        Lc(ia).SetFloat("GetWeapon", 1);
        ia.SetAttackState();
        Assert.Equal(Ia.State.MegaAttack, ia.GetState());
        Action<bool>[] pauses =
        {
            on => GameManager.Get().gameState = on ? GameManager.GameState.Menu : GameManager.GameState.Play,
            on => GameManager.SetInGameState(on ? GameManager.InGameState.LinkMenu : GameManager.InGameState.Gameplay),
            on => MasterManager.dialogPlayer.playing = on,
            on => MasterManager.cutSceneManager.playing = on,
        };
        foreach (Action<bool> pause in pauses)
        {
            pause(true);
            Engine.Frames(30);
            Assert.Equal(0, Lc(ia).speed);
            pause(false);
            Engine.Frames(2);
            Assert.Equal(1, Lc(ia).speed);
        }
        Assert.Equal(0, Count("preHitZone(Clone)"));
        Engine.Frames(20);
        Assert.Equal(1, Count("preHitZone(Clone)"));
    }

    /// <summary>
    /// Run smoke emits at 2 while running, 0.5 while walking and stops when idle. Standing in water
    /// makes no ripples; moving at 3 makes ripples, and running adds splashes. A robot's emissive
    /// blue is high at rest and drops below 0.1 after a hit.
    /// </summary>
    [Fact]
    public void UpkeepDrivesRunSmokeWaterContactAndRobotColour()
    {
        Ia ia = Boot();
        ia.SetFightState();
        ParticleSystem[] smoke = ia.transform.Find("runSmoke").GetComponentsInChildren<ParticleSystem>();
        Lc(ia).SetBool("IsRunning", true);
        Engine.Frame();
        Assert.All(smoke, s => Assert.True(s.enableEmission && s.emissionRate == 2));
        Lc(ia).SetBool("IsRunning", false);
        Lc(ia).SetBool("IsWalking", true);
        Engine.Frame();
        Assert.All(smoke, s => Assert.True(s.enableEmission && s.emissionRate == 0.5f));
        Lc(ia).SetBool("IsWalking", false);
        Engine.Frame();
        Assert.All(smoke, s => Assert.False(s.enableEmission));

        ia.SendMessage("OnTriggerStay", Water(ia.transform.position.y + 0.5f));
        Engine.Frames(30);
        Assert.Equal(0, Count("waterRipple(Clone)"));
        Body(ia).velocity = new Vector3(3, 0, 0);
        Engine.Frames(30);
        Assert.Equal(0, Count("waterSplash(Clone)"));
        Assert.NotEqual(0, Count("waterRipple(Clone)"));
        Lc(ia).SetBool("IsRunning", true);
        Engine.Frames(30);
        Assert.NotEqual(0, Count("waterSplash(Clone)"));

        Object.Destroy(ia.gameObject);
        Ia robot = Fresh(Ia.IAType.Robot, "robot");
        Material material = robot.GetComponentInChildren<SkinnedMeshRenderer>().material;
        Engine.Frames(90);
        Assert.True(material.GetColor("_EmissiveColor").b > 0.9f);
        robot.hitBlockRatio = 0;
        Hit(robot, 1, 1);
        Engine.Frames(90);
        Assert.True(material.GetColor("_EmissiveColor").b < 0.1f);
    }
}
