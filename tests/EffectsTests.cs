/*
 * Checks the visual effects by stepping frames and reading transforms, scales, colors and object
 * lifetimes: clouds that ring the main camera, a single turning cloud, the sun's turn, the impact
 * zone, water ripples and splashes around a character, and energy particles easing to a target.
 * Tests that need the world call Game.Boot; the others start from Engine.Reset with a fixed Random
 * seed, so the random choices repeat. Water contact is simulated by sending OnTriggerStay and
 * OnTriggerExit to the character with a collider from Water. A destroyed object or material
 * converts to false, and the lifetime checks use this.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class EffectsTests
{
    /// <summary>
    /// Sets only the tag, the height and a BoxCollider; the contact test passes Untagged to show
    /// that the tag is what counts.
    /// </summary>
    static Collider Water(float y, string tag = "Water")
    {
        GameObject water = new GameObject("water");
        water.tag = tag;
        water.transform.position = new Vector3(0, y, 0);
        return water.AddComponent<BoxCollider>();
    }

    static Vector3 Flat(Vector3 v) { return new Vector3(v.x, 0, v.z); }

    static T[] All<T>() where T : Object { return Object.FindObjectsOfType<T>(); }

    static void SetY(Transform t, float y) { t.position = new Vector3(t.position.x, y, t.position.z); }

    /// <summary>
    /// Removes the look rotation along forward from the full rotation; what remains is a turn about
    /// forward, and its euler z is that roll in degrees, from 0 to 360.
    /// </summary>
    static float Roll(Transform t) { return (Quaternion.Inverse(Quaternion.LookRotation(t.forward)) * t.rotation).eulerAngles.z; }

    static bool Near(Vector3 a, Vector3 b, float e = 1e-4f) { return Vector3.Distance(a, b) < e; }

    /// <summary>
    /// Disables the Ia script and zeroes the body's velocity so that its own behaviour does not
    /// move it, and the tests drive WaterContact through SetParams.
    /// </summary>
    static Ia Wader()
    {
        Game.Boot();
        Ia ia = Object.FindObjectOfType<Ia>();
        ia.enabled = false;
        ia.GetComponent<Rigidbody>().velocity = Vector3.zero;
        return ia;
    }

    /// <summary>
    /// A ringed cloud lies 2000 units from the camera on the ground plane, at height 300, and faces
    /// the camera within 0.1 degrees.
    /// </summary>
    static void Ring(Transform cloud, Vector3 camera)
    {
        Assert.Equal(2000f, (Flat(cloud.position) - Flat(camera)).magnitude, 0.5f);
        Assert.Equal(300f, cloud.position.y, 0.01f);
        Assert.True(Vector3.Angle(cloud.forward, camera - cloud.position) < 0.1f);
    }

    [Fact]
    public void DayManagerCloudsRingTheCamera()
    {
        Game.Boot();
        Transform clouds = DayManager.Get().transform.Find("clouds");
        CloudControl[] all = clouds.GetComponentsInChildren<CloudControl>();
        // There is one CloudControl for each cloud the generator asks for, and each uses one of
        // the materials clouds2 to clouds4 with an equal x and y scale of 300 to 600.
        Assert.Equal(clouds.GetComponent<CloudGenerator>().nbClouds, all.Length);
        foreach (CloudControl c in all)
        {
            Assert.Matches("^clouds[234]$", c.GetComponentInChildren<MeshRenderer>().sharedMaterial.name);
            Assert.InRange(c.transform.localScale.x, 300, 600);
            Assert.Equal(c.transform.localScale.x, c.transform.localScale.y);
            Ring(c.transform, Camera.main.transform.position);
        }
    }

    [Fact]
    public void CloudsRerollUntilACameraThenCircleItWithTheFactors()
    {
        Engine.Reset();
        Random.InitState(5);
        GameObject sky = new GameObject("clouds");
        sky.transform.position = new Vector3(0, 300, 0);
        CloudGenerator generator = sky.AddComponent<CloudGenerator>();
        generator.cloud = (GameObject)Resources.Load("Prefabs/Effects/Clouds/cloud");
        generator.nbClouds = 3;
        generator.scaleFactor = 2;
        generator.speedFactor = 100;
        Engine.Frame();
        CloudControl[] all = sky.GetComponentsInChildren<CloudControl>();
        Transform t = all[0].transform;
        HashSet<Material> seen = new HashSet<Material>();
        // With no camera, the material is picked again on the frames, so ten frames with seed 5
        // see more than one, and the cloud waits at the origin.
        for (int i = 0; i < 10; i++)
        {
            Engine.Frame();
            seen.Add(t.GetComponentInChildren<MeshRenderer>().sharedMaterial);
        }
        Assert.True(seen.Count > 1);
        Assert.Equal(Vector3.zero, t.position);

        // Tagging the new object MainCamera makes it Camera.main, and the next frame places every
        // cloud on its ring.
        Transform cam = new GameObject("camera").transform;
        cam.tag = "MainCamera";
        cam.gameObject.AddComponent<Camera>();
        cam.position = new Vector3(50, 10, 80);
        Engine.Frame();
        foreach (CloudControl c in all)
        {
            Ring(c.transform, cam.position);
            // scaleFactor 2 doubles the 300 to 600 range to 600 to 1200.
            Assert.InRange(c.transform.localScale.x, 600, 1200);
        }
        Vector3 scale = t.localScale;
        Vector3 from = Flat(t.position - cam.position);
        float roll = Roll(t);
        Assert.InRange(roll, 1, 359);

        // After 30 frames and a camera move, the cloud is still on the ring but at another
        // bearing, since it circles the camera, and its roll and scale are kept.
        Engine.Frames(30);
        cam.position = new Vector3(500, 0, 0);
        Engine.Frame();
        Ring(t, cam.position);
        Assert.True(Vector3.Angle(from, Flat(t.position - cam.position)) > 0.5f);
        Assert.Equal(roll, Roll(t), 0.05f);
        Assert.Equal(scale, t.localScale);
    }

    [Fact]
    public void SingleCloudTurnsAboutWorldUpAndFades()
    {
        Engine.Reset();
        Random.InitState(2);
        // The cloud starts pitched by 30 degrees; after 60 frames its forward keeps the same
        // height, so it has turned about world up rather than its own axis.
        GameObject cloud = Utils.Instantiate("Prefabs/Effects/Clouds/singleCloud", Vector3.zero, Quaternion.Euler(30, 0, 0));
        Vector3 forward = cloud.transform.forward;
        Engine.Frames(60);
        Assert.Equal(forward.y, cloud.transform.forward.y, 1e-4f);
        Assert.True(Vector3.Angle(forward, cloud.transform.forward) > 0.5f);
        Color[] colors = cloud.GetComponentInChildren<MeshFilter>().mesh.colors;
        Assert.Equal(4, colors.Length);
        // All four vertex colors carry alpha sin(Time.time)·0.5 + 0.5, which swings between 0 and
        // 1.
        Assert.All(colors, c => Assert.Equal(Mathf.Sin(Time.time) * 0.5f + 0.5f, c.a, 1e-5f));
    }

    [Fact]
    public void SunTurnsOncePerPeriodAboutItsLocalX()
    {
        Engine.Reset();
        GameObject sun = new GameObject("sun");
        sun.transform.rotation = Quaternion.Euler(0, 90, 0);
        sun.AddComponent<SunControl>().period = 2;
        // 30 frames are half a second, a quarter of the 2-second period, so the sun has turned 90
        // degrees about its own x axis from its starting rotation.
        Engine.Frames(30);
        Assert.True(Quaternion.Angle(Quaternion.Euler(0, 90, 0) * Quaternion.Euler(90, 0, 0), sun.transform.rotation) < 0.1f);
    }

    [Fact]
    public void ImpactGrowsInFixedStepsThenDies()
    {
        Engine.Reset();
        GameObject hit = Utils.Instantiate("Prefabs/Effects/hitZone");
        // After 29 frames the scale is 2.44 on every axis and the object still exists; two frames
        // later it is gone.
        Engine.Frames(29);
        Assert.True(Near(Vector3.one * 2.44f, hit.transform.localScale, 1e-3f));
        Assert.True(hit);
        Engine.Frames(2);
        Assert.False(hit);
    }

    [Fact]
    public void PirateInWaterRipplesSplashesWhenRunningAndIsHeldUpUnlessAsleep()
    {
        Game.Boot();
        Ia ia = Object.FindObjectOfType<Ia>();
        Collider w = Water(0);
        // OnTriggerStay with water at height 0 puts the pirate in water; standing still, it makes
        // ripples but no splashes.
        ia.SendMessage("OnTriggerStay", w);
        Engine.Frames(30);
        Assert.NotEmpty(All<RippleControl>());
        Assert.Empty(All<SplashControl>());

        // Wandering gives it speed, and splashes appear; pushed down to -3, it is back at -1.5
        // within two frames.
        ia.SetWonderState(new Vector3(10, 0, 30));
        Engine.Frames(30);
        Assert.NotEmpty(All<SplashControl>());
        SetY(ia.transform, -3);
        Engine.Frames(2);
        Assert.Equal(-1.5f, ia.transform.position.y, 1e-4f);

        // After OnTriggerExit the old effects are gone within 120 frames, and a pirate set at -3
        // stays there.
        ia.SendMessage("OnTriggerExit", w);
        SetY(ia.transform, -3);
        Engine.Frames(120);
        Assert.Empty(All<RippleControl>());
        Assert.Empty(All<SplashControl>());
        Assert.Equal(-3f, ia.transform.position.y, 1e-4f);

        SetY(ia.transform, 0);
        ia.SendMessage("OnTriggerStay", w);
        // Asleep in water it is not held up: with its velocity zeroed and set to -3, it stays at
        // -3.
        ia.SetSleepState(Vector3.zero);
        Engine.Frames(2);
        ia.GetComponent<Rigidbody>().velocity = Vector3.zero;
        SetY(ia.transform, -3);
        Engine.Frames(10);
        Assert.Equal(-3f, ia.transform.position.y, 1e-4f);
    }

    [Fact]
    public void WaterContactNeedsWaterAndHorizontalSpeedAndKeepsIntervals()
    {
        Ia ia = Wader();
        WaterContact contact = ia.GetComponent<WaterContact>();
        // Untagged water gives no ripples and no holding up, even at horizontal speed 3.
        ia.SendMessage("OnTriggerStay", Water(0, "Untagged"));
        contact.SetParams(true, false, new Vector3(3, 0, 0), 1);
        SetY(ia.transform, -3);
        Engine.Frames(30);
        Assert.Empty(All<RippleControl>());
        Assert.Equal(-3f, ia.transform.position.y, 1e-4f);

        ia.SendMessage("OnTriggerStay", Water(0));
        // Tagged water with speed that is mostly vertical, only 0.1 across, still gives nothing.
        contact.SetParams(true, false, new Vector3(0, 5, 0.1f), 0);
        Engine.Frames(30);
        Assert.Empty(All<RippleControl>());
        Assert.Equal(-3f, ia.transform.position.y, 1e-4f);

        // With horizontal speed 3 and the first flag off: three ripples in 50 frames, no splash,
        // the height held at -1.5, and each ripple at the character's point on the ground plane.
        contact.SetParams(false, false, new Vector3(3, 0, 0), 1);
        Engine.Frames(50);
        Assert.Equal(3, All<RippleControl>().Length);
        Assert.Empty(All<SplashControl>());
        Assert.Equal(-1.5f, ia.transform.position.y, 1e-4f);
        Assert.All(All<RippleControl>(), r => Assert.Equal(Flat(ia.transform.position), r.transform.position));

        // With the first flag on and velocity along -z, three or four splashes come within 30
        // frames, each facing -z on the ground plane.
        contact.SetParams(true, false, new Vector3(0, 0, -3), 1);
        Engine.Frames(30);
        Assert.InRange(All<SplashControl>().Length, 3, 4);
        Assert.All(All<SplashControl>(), s => Assert.True(Vector3.Angle(Flat(s.transform.forward), Vector3.back) < 0.01f));
    }

    [Fact]
    public void RippleAndSplashGrowFadeDieAndFreeMaterials()
    {
        Ia ia = Wader();
        Random.InitState(7);
        WaterContact contact = ia.GetComponent<WaterContact>();
        ia.SendMessage("OnTriggerStay", Water(0));
        contact.SetParams(true, false, new Vector3(0, 0, 2), 1);
        // Frames run until the first splash; SetParams with zero speed then stops new ones,
        // leaving exactly one ripple and one splash.
        while (All<SplashControl>().Length == 0)
        {
            Engine.Frame();
        }
        contact.SetParams(false, false, Vector3.zero, 1);
        Transform ripple = Assert.Single(All<RippleControl>()).transform;
        Transform splash = Assert.Single(All<SplashControl>()).transform;
        Material rippleMaterial = ripple.GetComponentInChildren<Renderer>().material;
        Material splashMaterial = splash.GetComponentInChildren<Renderer>().material;
        Quaternion turn = ripple.rotation;
        Vector3 start = splash.position;

        // The ripple stays upright while it turns; after 25/60 of a second of life, its x and z
        // scale have grown by that much from 0.5, and its alpha has fallen by that much from 1.
        Engine.Frames(24);
        Assert.Equal(Vector3.up, ripple.up);
        Assert.True(Quaternion.Angle(turn, ripple.rotation) > 1);
        Assert.True(Near(new Vector3(0.5f + 25 / 60f, 0.5f, 0.5f + 25 / 60f), ripple.localScale));
        Assert.Equal(1 - 25 / 60f, rippleMaterial.color.a, 1e-4f);

        // The splash follows a throw at speed 4 under 9.81: peak height 4²/(2·9.81) ≈ 0.815 and
        // flight time 2·4/9.81 ≈ 0.815 s, so 0.4 s in gives t ≈ 0.49. Its x scale grows with t, y
        // is the parabola 4t(1−t)·height, which peaks at t = 0.5, and alpha is 1 − 1.2t.
        float height = 16 / (2 * 9.81f);
        float t = 0.4f / (8 / 9.81f);
        Assert.True(Near(new Vector3(t * height * 0.75f + 0.1f, 4 * t * (1 - t) * height, 1), splash.localScale));
        Assert.Equal(1 - 1.2f * t, splashMaterial.color.a, 1e-4f);
        Vector3 moved = splash.position - start;
        // It has drifted forward along +z, the velocity direction, by no more than 0.4.
        Assert.True(moved.z > 0 && moved.magnitude <= 0.4f);

        // Counting from the check above, the ripple still exists at frame 58 and its material is
        // freed by frame 61; the splash still exists at frame 106 and its material is freed by
        // frame 111.
        Engine.Frames(34);
        Assert.True(ripple);
        Engine.Frames(3);
        Assert.False(rippleMaterial);
        Engine.Frames(45);
        Assert.True(splash);
        Engine.Frames(5);
        Assert.False(splashMaterial);
    }

    [Fact]
    public void HologramParticleScattersThenEasesToItsGoal()
    {
        Engine.Reset();
        Random.InitState(4);
        Transform goal = new GameObject("goal").transform;
        GameObject p = Utils.Instantiate("Prefabs/Effects/Particles/hologramEnergyParticle");
        p.GetComponent<HologramEnergyParticle>().goalTransform = goal;
        Transform child = p.transform.Find("particle");
        // The first frame moves the particle 5% of the way toward the goal at the origin, so its
        // distance is 0.95 times a scatter radius between 0.05 and 1.02.
        Engine.Frame();
        Assert.InRange(p.transform.position.magnitude / 0.95f, 0.05f, 1.02f);
        Quaternion turn = p.transform.rotation;

        Engine.Frames(15);
        // 15 frames later it has turned 90 degrees about its own y.
        Assert.True(Quaternion.Angle(turn * Quaternion.Euler(0, 90, 0), p.transform.rotation) < 0.1f);
        Vector3 wobble = child.localPosition;
        Assert.True(wobble.magnitude > 0.01f);
        Engine.Frames(25);
        // The wobble fits a sine of one cycle per second that peaks at the sampled moment: 25
        // frames on, the phase is π/2 + 2π·25/60 = 4π/3, and 20 frames later it reaches 2π, so the
        // offset is back at 0.
        Assert.True(Near(wobble * Mathf.Sin(4 * Mathf.PI / 3), child.localPosition));
        Engine.Frames(20);
        Assert.True(child.localPosition.magnitude < 1e-4f);

        // Within 60 more frames it is within 0.3 of the goal, and when the goal moves it follows,
        // keeping the same offset to within 0.001.
        Engine.Frames(60);
        Vector3 offset = p.transform.position - goal.position;
        Assert.InRange(offset.magnitude, 0, 0.3f);
        goal.position = new Vector3(0, 0, 10);
        Engine.Frames(60);
        Assert.True(Near(offset, p.transform.position - goal.position, 1e-3f));
    }

    [Fact]
    public void MagneticParticleRisesToTheLeftHand()
    {
        Game.Boot();
        Random.InitState(6);
        Transform player = MasterManager.playerControl.transform;
        Transform hand = MasterManager.playerControl.leftHandTransform;
        GameObject p = Utils.Instantiate("Prefabs/Effects/Particles/magneticEnergyParticle");
        Transform child = p.transform.Find("particle");
        Engine.Frame();
        // Undoing the first frame's 5% step toward the hand gives the start point: 2 below the
        // player and between 0.1 and 10 from it on the ground plane.
        Vector3 start = (p.transform.position - 0.05f * hand.position) / 0.95f;
        Assert.Equal(player.position.y - 2, start.y, 1e-3f);
        Assert.InRange(Flat(start - player.position).magnitude, 0.1f, 10.01f);

        // The child's offset, in the particle's y–z plane, peaks after 30 frames, is halved 15
        // frames later and gone after 15 more, when the particle has reached the hand.
        Engine.Frames(30);
        Vector3 peak = child.localPosition;
        Assert.True(peak.x == 0 && peak.y > 0 && peak.z > 0);
        Engine.Frames(15);
        Assert.True(Near(peak * 0.5f, child.localPosition));
        Engine.Frames(15);
        Assert.True(child.localPosition.magnitude < 1e-4f);
        Assert.True(Near(hand.position, p.transform.position, 1e-3f));
    }
}
