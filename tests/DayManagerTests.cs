/*
 * Checks DayManager's clock and the lighting it derives from normalizedTime: how fast the day runs
 * and when it stands still, how it wraps, the night, dawn and dusk factors, sun and moon lights
 * and shadows, indoor mode, sky zone overrides and cloud zone registration. Frozen boots into a
 * state where the clock holds still. At then sets a time and calls ForceUpdate, so the derived
 * values are computed for that time without stepping frames. In the tables, 0 on the clock is full
 * night and 0.5 is noon.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using Xunit;

public class DayManagerTests
{
    /// <summary>
    /// With gameStart in the story and tuto054 not yet in the dialogs, the clock holds still; the
    /// next test adds tuto054 to start it.
    /// </summary>
    static DayManager Frozen()
    {
        Game.Boot();
        SavedGame.Get().story["gameStart"] = "";
        return DayManager.Get();
    }

    /// <summary>
    /// ForceUpdate recomputes lights, fog and shader values for the time just set; once tuto054 is
    /// in the dialogs it also advances the clock by one frame, which the wrap test relies on.
    /// </summary>
    static void At(DayManager dm, float t)
    {
        dm.normalizedTime = t;
        dm.ForceUpdate();
    }

    static Light LightAt(DayManager dm, string path)
    {
        return dm.transform.Find(path).GetComponent<Light>();
    }

    /// <summary>
    /// Colors are compared through their string form, so differences below the printed precision do
    /// not fail.
    /// </summary>
    static void Same(Color expected, Color actual)
    {
        Assert.Equal(expected.ToString(), actual.ToString());
    }

    [Fact]
    public void DayRunsFromBootAndLightsTheSkyAtNoon()
    {
        Game.Boot();
        DayManager dm = DayManager.Get();
        float t = dm.normalizedTime;
        // 60 frames add up to one second, so the clock moves by 1/period.
        Engine.Frames(60);
        Assert.Equal(t + 1 / dm.period, dm.normalizedTime, 4);

        // At 0.5 the sun is at noon and the night factor is 0, and the asserts below expect the
        // default sky's day values.
        dm.normalizedTime = 0.5f;
        Engine.Frame();
        SkyData sky = dm.defaultWorldSkyData;
        Transform subSun = dm.transform.Find("sun/subSun");
        Vector3 cam = MasterManager.mainCamera.transform.position;
        Assert.Equal(0, dm.GetNightFactor(), 3);
        Assert.Equal(sky.sunMaxIntensity, subSun.GetComponent<Light>().intensity, 3);
        Assert.Equal(LightShadows.Hard, subSun.GetComponent<Light>().shadows);
        Same(sky.ambientLight, RenderSettings.ambientLight);
        Same(sky.fogDay, RenderSettings.fogColor);
        Same(sky.fogDay, dm.fogMaterial.GetColor("_Tint"));
        Assert.Equal(FogMode.Linear, RenderSettings.fogMode);
        Assert.Equal(sky.fogFar, RenderSettings.fogEndDistance);
        Assert.Equal(sky.bloomPower, MasterManager.mainCamera.GetComponent<Bloom>().bloomIntensity, 3);
        Assert.Equal(sky.dayWaterEmission, Shader.GetGlobalFloat("_WaterEmissionPower"), 3);
        Assert.Equal(sky.lensFlarePower, subSun.GetComponent<LensFlare>().brightness, 3);
        Assert.Same(subSun, MasterManager.mainCamera.GetComponent<SunShafts>().sunTransform);
        // The sun pivot sits at the camera's point on the ground plane, with subSun sunDistance
        // above it at noon and subMoon moonDistance below.
        Assert.Equal(new Vector3(cam.x, 0, cam.z), dm.transform.Find("sun").position);
        Assert.Equal(dm.sunDistance, subSun.position.y, 1);
        Assert.Equal(-dm.moonDistance, dm.transform.Find("moon/subMoon").position.y, 1);
        Assert.Equal(dm.windPower, Shader.GetGlobalFloat("_WavePower"));
        Assert.Equal(dm.windSpeed.y, Shader.GetGlobalFloat("_timeScaleZ"));
        // The shader gets the player position raised by 0.4, and the cast to Vector4 gives w 0.
        Assert.Equal((Vector4)(MasterManager.player.transform.position + 0.4f * Vector3.up), Shader.GetGlobalVector("_CharacterPos"));
    }

    [Fact]
    public void TimeMovesOnlyWhenTheStoryAllowsWhilePlayingWithACamera()
    {
        DayManager dm = Frozen();
        float t = dm.normalizedTime;
        // While frozen, ten frames leave the time as it was.
        Engine.Frames(10);
        Assert.Equal(t, dm.normalizedTime);

        // Adding tuto054 to the dialogs starts the clock, and after one second it has moved by
        // 1/period.
        SavedGame.Get().dialogs["tuto054"] = "";
        Engine.Frames(60);
        Assert.Equal(t + 1 / dm.period, dm.normalizedTime, 4);

        t = dm.normalizedTime;
        // Fog is switched off first so that any write by the update would show: in the loading
        // state, and in play with no main camera, ForceUpdate neither moves the time nor touches
        // fog.
        RenderSettings.fog = false;
        GameManager.SetLoadingGameState();
        dm.ForceUpdate();
        Assert.Equal(t, dm.normalizedTime);
        Assert.False(RenderSettings.fog);

        GameManager.SetPlayGameState();
        MasterManager.mainCamera = null;
        dm.ForceUpdate();
        Assert.Equal(t, dm.normalizedTime);
        Assert.False(RenderSettings.fog);
    }

    [Fact]
    public void TimeWrapsPastOneByOnePeriodAFrame()
    {
        DayManager dm = Frozen();
        // While frozen, 1 is kept as given rather than wrapped, and it reads as full night, like
        // 0.
        At(dm, 1);
        Assert.Equal(1f, dm.normalizedTime);
        Assert.Equal(1, dm.GetNightFactor());

        SavedGame.Get().dialogs["tuto054"] = "";
        // Once the clock runs, 1 plus one frame's step of deltaTime/period wraps back to just that
        // step.
        At(dm, 1);
        Assert.Equal(Time.deltaTime / dm.period, dm.normalizedTime, 5);
        // The wrap subtracts one once per update instead of taking a remainder: 2.5 plus a frame's
        // step becomes about 1.5.
        At(dm, 2.5f);
        Assert.Equal(1.5f, dm.normalizedTime, 3);
    }

    [Fact]
    public void BlendRampsAndDawnDuskHalfSinesKeepTheirWindows()
    {
        DayManager dm = Frozen();
        // Columns are time, night, dawn and dusk. Night holds at 1 up to 0.15, falls linearly to 0
        // at 0.35 (0.75 at 0.2, 0.5 at 0.25), stays 0 up to 0.65 and climbs back to 1 at 0.85.
        // Dawn is the half sine sin(π·(t−0.15)/0.2) over 0.15 to 0.35, so 0.2 gives sin(π/4) =
        // 0.7071 and 0.25 gives 1; dusk is the same over 0.65 to 0.85.
        float[,] table =
        {
            { 0, 1, 0, 0 }, { 0.15f, 1, 0, 0 }, { 0.2f, 0.75f, 0.7071f, 0 }, { 0.25f, 0.5f, 1, 0 },
            { 0.35f, 0, 0, 0 }, { 0.5f, 0, 0, 0 }, { 0.65f, 0, 0, 0 }, { 0.7f, 0.25f, 0, 0.7071f },
            { 0.75f, 0.5f, 0, 1 }, { 0.85f, 1, 0, 0 }, { 0.95f, 1, 0, 0 },
        };
        for (int i = 0; i < table.GetLength(0); i++)
        {
            At(dm, table[i, 0]);
            Assert.Equal(table[i, 1], dm.GetNightFactor(), 3);
            Assert.Equal(1 - table[i, 1], dm.GetDayFactor(), 3);
            Assert.Equal(table[i, 2], dm.GetDawnFactor(), 3);
            Assert.Equal(table[i, 3], dm.GetDuskFactor(), 3);
            // Each factor is also pushed to a material, which must hold exactly the value its
            // getter returns.
            Assert.Equal(dm.GetNightFactor(), dm.mistMaterial[0].GetFloat("_NightFactor"));
            Assert.Equal(dm.GetDawnFactor(), dm.globalSkyReflectionMaterial[0].GetFloat("_DawnFactor"));
            Assert.Equal(dm.GetDuskFactor(), dm.skyboxMaterial.GetFloat("_BlendDusk"));
        }

        // A transition time of 0.1 narrows the night ramp to 0.2 to 0.3, but dawn keeps its 0.15
        // to 0.35 window: at 0.3 it is still sin(π·0.15/0.2) = sin(0.75π) = 0.7071.
        dm.normalizedTransitionTime = 0.1f;
        At(dm, 0.2f);
        Assert.Equal(1, dm.GetNightFactor(), 3);
        At(dm, 0.3f);
        Assert.Equal(0, dm.GetNightFactor(), 3);
        Assert.Equal(0.7071f, dm.GetDawnFactor(), 3);
    }

    [Fact]
    public void NightDawnAndDuskBlendTheDefaultSky()
    {
        DayManager dm = Frozen();
        SkyData sky = dm.defaultWorldSkyData;
        Bloom bloom = MasterManager.mainCamera.GetComponent<Bloom>();
        SunShafts ss = MasterManager.mainCamera.GetComponent<SunShafts>();

        // At 0 the full-night values apply: the lens flare is off, and the sun shafts follow the
        // moon with the night intensity, blur and color.
        At(dm, 0);
        Same(sky.nightAmbientLight, RenderSettings.ambientLight);
        Same(sky.fogNight, RenderSettings.fogColor);
        Same(sky.moonLightColor, LightAt(dm, "moon/subMoon").color);
        Assert.Equal(sky.bloomThresholdNight, bloom.bloomThreshold, 3);
        Assert.Equal(sky.nightWaterEmission, Shader.GetGlobalFloat("_WaterEmissionPower"), 3);
        Assert.Equal(0, dm.transform.Find("sun/subSun").GetComponent<LensFlare>().brightness);
        Assert.Same(dm.transform.Find("moon/subMoon"), ss.sunTransform);
        Assert.Equal(sky.sunShaftNightIntensity, ss.sunShaftIntensity, 3);
        Assert.Equal(sky.sunShaftNightBlurSize, ss.sunShaftBlurRadius, 3);
        Same(sky.sunShaftNightColor, ss.sunColor);

        // At 0.25 and 0.75 the dawn or dusk factor is 1, so fog and sunlight take the pure dawn or
        // dusk colors; at 0.25 the shaft intensity is 0.
        At(dm, 0.25f);
        Same(sky.fogDawn, RenderSettings.fogColor);
        Same(sky.sunDawnLightColor, LightAt(dm, "sun/subSun").color);
        Assert.Equal(0, ss.sunShaftIntensity, 3);

        At(dm, 0.75f);
        Same(sky.fogDusk, RenderSettings.fogColor);
        Same(sky.sunDuskLightColor, LightAt(dm, "sun/subSun").color);

        // At 0.3 the night blend is 0.25 and the dawn factor is sin(0.75π) = 0.7071, so the shaft
        // intensity is the day value moved a quarter of the way toward night.
        At(dm, 0.3f);
        Assert.Equal(sky.lensFlarePower * 0.5f, dm.transform.Find("sun/subSun").GetComponent<LensFlare>().brightness, 3);
        // lerp(lerp(day, night, blend 0.25), dawn, sin(0.75π))
        Assert.Equal(0.6586f, Shader.GetGlobalFloat("_WaterEmissionPower"), 3);
        Assert.Equal(Mathf.Lerp(sky.sunShaftDayIntensity, sky.sunShaftNightIntensity, 0.25f), ss.sunShaftIntensity, 3);
        Same(sky.sunColor, dm.transform.Find("sun/subSun").GetComponent<MeshRenderer>().material.color);
        Same(sky.moonColor, dm.transform.Find("moon/subMoon").GetComponent<MeshRenderer>().material.color);
    }

    [Fact]
    public void SunAndMoonLightsCrossOverAtHalfBlend()
    {
        DayManager dm = Frozen();
        // At normalizedTime 0.5, 0.3, 0.25, 0.2 and 0 the blend is 0, 0.25, 0.5, 0.75 and 1.
        float[,] table =
        {
            { 0.5f, 1, 0, 0.4f, 0 }, { 0.3f, 0.6667f, 0.1667f, 0.2667f, 0.0667f },
            { 0.25f, 0.3333f, 0.3333f, 0.1333f, 0.1333f }, { 0.2f, 0.1667f, 0.4167f, 0.0667f, 0.1667f },
            { 0, 0, 0.5f, 0, 0.2f },
        };
        // Columns are time, then the intensities of sun, moon, sun back light and moon back light.
        // Both main lights are 0.3333 at blend 0.5, and in every row each back light is 0.4 times
        // its main light, such as 0.4 × 0.6667 = 0.2667.
        for (int i = 0; i < table.GetLength(0); i++)
        {
            At(dm, table[i, 0]);
            Assert.Equal(table[i, 1], LightAt(dm, "sun/subSun").intensity, 3);
            Assert.Equal(table[i, 2], LightAt(dm, "moon/subMoon").intensity, 3);
            Assert.Equal(table[i, 3], LightAt(dm, "sun/subSun/backLight").intensity, 3);
            Assert.Equal(table[i, 4], LightAt(dm, "moon/subMoon/backLight").intensity, 3);
        }
    }

    [Fact]
    public void MoonCastsShadowsInTheNightHalvesAndTheSunByDay()
    {
        DayManager dm = Frozen();
        Light sun = LightAt(dm, "sun/subSun");
        Light moon = LightAt(dm, "moon/subMoon");
        SunShafts ss = MasterManager.mainCamera.GetComponent<SunShafts>();
        // At 0.2 and 0.8 the night blend is 0.75, and the moon takes the shadows and the sun
        // shafts; at 0.25 and 0.75 the blend is exactly 0.5, and the sun takes them with shadow
        // strength 0.
        foreach (float t in new[] { 0.2f, 0.8f })
        {
            At(dm, t);
            Assert.Equal(LightShadows.Hard, moon.shadows);
            Assert.Equal(LightShadows.None, sun.shadows);
            Assert.Same(moon.transform, ss.sunTransform);
        }
        foreach (float t in new[] { 0.25f, 0.75f })
        {
            At(dm, t);
            Assert.Equal(LightShadows.None, moon.shadows);
            Assert.Equal(LightShadows.Hard, sun.shadows);
            Assert.Same(sun.transform, ss.sunTransform);
            Assert.Equal(0, sun.shadowStrength, 3);
        }
        // At noon the sun's shadow has the full day strength, and the moon's strength reads the
        // night value.
        At(dm, 0.5f);
        Assert.Equal(dm.defaultWorldSkyData.dayShadowStrength, sun.shadowStrength, 3);
        Assert.Equal(dm.defaultWorldSkyData.nightShadowStrength, moon.shadowStrength, 3);
    }

    [Fact]
    public void InsideHidesSunMoonAndCloudsAndHoldsTimeUntilOutside()
    {
        Game.Boot();
        DayManager dm = DayManager.Get();
        GameObject clouds = dm.defautCloudManagers[0].gameObject;
        Bloom bloom = MasterManager.mainCamera.GetComponent<Bloom>();
        // Indoors the clock is pinned to 0.15, whatever it was set to; in the default ramp that is
        // the last time of full night.
        dm.outside = false;
        dm.normalizedTime = 0.6f;
        Engine.Frames(3);
        Assert.Equal(0.15f, dm.normalizedTime);
        Assert.False(dm.transform.Find("sun").gameObject.activeSelf);
        Assert.False(dm.transform.Find("moon").gameObject.activeSelf);
        Assert.False(clouds.activeSelf);
        Assert.Equal(0, bloom.bloomIntensity);
        Assert.Null(MasterManager.mainCamera.GetComponent<SunShafts>().sunTransform);
        Same(dm.defaultWorldSkyData.ambientLight, RenderSettings.ambientLight);

        // Going outside lets the clock run on from 0.15 and shows sun, moon and clouds again;
        // night is still full there, so bloom takes the night power.
        dm.outside = true;
        Engine.Frame();
        Assert.True(dm.normalizedTime > 0.15f);
        Assert.True(dm.transform.Find("sun").gameObject.activeSelf);
        Assert.True(dm.transform.Find("moon").gameObject.activeSelf);
        Assert.True(clouds.activeSelf);
        Assert.Equal(dm.defaultWorldSkyData.bloomPowerNight, bloom.bloomIntensity, 2);
    }

    [Fact]
    public void SkyZonePresetOverridesTheDefaultUntilItGoes()
    {
        DayManager dm = Frozen();
        // A SkyZone in the scene replaces the default sky data, here for fog start, ambient light
        // and the sun's noon intensity.
        SkyData s = ScriptableObject.CreateInstance<SkyData>();
        s.fogNear = 7;
        s.ambientLight = Color.red;
        s.sunMaxIntensity = 3;
        GameObject zone = new GameObject("skyZone");
        zone.AddComponent<SkyZone>().skyData = s;

        At(dm, 0.5f);
        Assert.Equal(7, RenderSettings.fogStartDistance);
        Same(Color.red, RenderSettings.ambientLight);
        Assert.Equal(3, LightAt(dm, "sun/subSun").intensity, 3);

        // Two frames are stepped so that the removal is seen before the defaults are checked.
        Object.Destroy(zone);
        Engine.Frames(2);
        Assert.Equal(dm.defaultWorldSkyData.fogNear, RenderSettings.fogStartDistance);
        Same(dm.defaultWorldSkyData.ambientLight, RenderSettings.ambientLight);
    }

    [Fact]
    public void CloudZonesRegisterOnceAndDropOutWhenDestroyed()
    {
        Game.Boot();
        DayManager dm = DayManager.Get();
        // The zone list is private, so reflection reads the field cloudManagers to count it.
        List<CloudManager> zones = (List<CloudManager>)typeof(DayManager)
            .GetField("cloudManagers", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dm);
        int n = zones.Count;
        GameObject go = new GameObject("cloudZone");
        CloudManager cm = go.AddComponent<CloudManager>();
        // The zone gets a frame before the explicit RegisterCloudZone call, yet the list ends
        // exactly one longer, so the zone is held only once.
        Engine.Frame();
        dm.RegisterCloudZone(cm);
        Assert.Equal(n + 1, zones.Count);

        // Destroying the zone drops it from the list within two frames.
        Object.Destroy(go);
        Engine.Frames(2);
        Assert.Equal(n, zones.Count);

        // The default cloud manager's localRateFactor is set back to 1 on the next frame.
        dm.defautCloudManagers[0].localRateFactor = 3;
        Engine.Frame();
        Assert.Equal(1, dm.defautCloudManagers[0].localRateFactor);
    }
}
