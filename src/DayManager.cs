/*
 * Runs a looping day-night cycle: normalizedTime advances by deltaTime/period, and each LateUpdate
 * turns it into a night blend plus dawn and dusk bumps. Those factors, mixed with the current
 * SkyData, set skybox and shader parameters, ambient light, fog, bloom, lens flare, shadows, sun
 * shafts, and the sun and moon lights and colours. Start must find the sun and moon child
 * hierarchy before LateUpdate runs. When outside is false, time is pinned, the sky bodies are
 * hidden and the default cloud managers are turned off.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityStandardAssets.ImageEffects;

public class DayManager : MonoBehaviour
{
    /// <summary>
    /// Cycle length in seconds while the clock runs, so 60 means one full day per minute.
    /// </summary>
    public float period = 60;
    /// <summary>
    /// Position in the cycle. 0 and 1 are full night (blend 1), 0.5 is full day (blend 0), and the
    /// ramps centre on 0.25 and 0.75.
    /// </summary>
    public float normalizedTime;
    /// <summary>
    /// Width of each night/day ramp in normalized time; at 0.2 the morning ramp runs from 0.15 to
    /// 0.35.
    /// </summary>
    public float normalizedTransitionTime = 0.2f;

    public float sunAngleY;
    public float moonAngleY;

    public float sunZenithDistance;
    public float moonZenithDistance;
    public float sunScale = 100;
    public float sunDistance = 700;
    public float moonScale = 150;
    public float moonDistance = 700;

    public Material skyboxMaterial;
    /// <summary>
    /// Fallback used whenever SkyZone reports no mixed preset.
    /// </summary>
    public SkyData defaultWorldSkyData;
    public Material fogMaterial;

    [HideInInspector]
    public float globalLightPower;
    public Material[] mistMaterial;
    public Material[] cloudMaterials;
    public Material[] globalSkyReflectionMaterial;

    Transform sun;
    Transform moon;
    Transform subSun;
    Transform subMoon;
    Light sunLight;
    Light sunBackLight;
    Light moonLight;
    Light moonBackLight;
    LensFlare lensFlare;

    float sunMaxIntensity;
    float sunMaxBackIntensity;
    float moonMaxIntensity;
    float moonMaxBackIntensity;

    Material sunMaterial;
    Material moonMaterial;

    /// <summary>
    /// Night factor: 1 at night, 0 by day, ramped linearly around 0.25 and 0.75.
    /// </summary>
    float blend;
    /// <summary>
    /// Half-sine pulses peaking at 1 at 0.75 (dusk) and 0.25 (dawn), and 0 outside 0.65–0.85 and
    /// 0.15–0.35.
    /// </summary>
    float blendDusk;
    float blendDawn;

    public bool outside = true;

    [Header("Wind Parameters")]
    public Texture2D windNoiseTexture;
    public float windScale;
    public Vector2 windSpeed;
    public float windPower;

    Bloom bloom;

    /// <summary>
    /// Scene cloud managers, shown only outdoors; their localRateFactor is reset to 1 every frame.
    /// </summary>
    public CloudManager[] defautCloudManagers;
    /// <summary>
    /// Managers added at runtime; destroyed entries are pruned during LateUpdate.
    /// </summary>
    List<CloudManager> cloudManagers = new List<CloudManager>();

    /// <summary>
    /// Adds a manager only once, because the Contains check ignores duplicates.
    /// </summary>
    public void RegisterCloudZone(CloudManager c)
    {
        if (!cloudManagers.Contains(c))
        {
            cloudManagers.Add(c);
        }
    }

    float GetBlend()
    {
        return blend;
    }

    /// <summary>
    /// The night factor is blend itself, and GetDayFactor returns its complement, so the two always
    /// sum to 1.
    /// </summary>
    public float GetNightFactor()
    {
        return blend;
    }

    public float GetDawnFactor()
    {
        return blendDawn;
    }

    public float GetDuskFactor()
    {
        return blendDusk;
    }

    public float GetDayFactor()
    {
        return 1 - blend;
    }

    /// <summary>
    /// Returns the component on the object tagged DayManager and loads the manager prefab from
    /// Resources when no such object is found; GetComponent gives null if the object has no
    /// DayManager.
    /// </summary>
    public static DayManager Get()
    {
        GameObject go = GameObject.FindGameObjectWithTag("DayManager");
        if (!go)
        {
            go = (GameObject)Instantiate(Resources.Load("Prefabs/Utils/Managers/dayManager"));
        }
        return go.GetComponent<DayManager>();
    }

    // Use this for initialization
    void Start()
    {
        // Needs children named sun/subSun and moon/subMoon, each sub holding a Light, a backLight
        // child and a MeshRenderer; if Find returns null, the following lookups throw.
        sun = transform.Find("sun");
        subSun = transform.Find("sun/subSun");
        sunLight = subSun.GetComponent<Light>();
        lensFlare = subSun.GetComponent<LensFlare>();
        sunBackLight = subSun.transform.Find("backLight").GetComponent<Light>();
        // .material gives per-object instances, so the colour writes in LateUpdate leave the
        // shared asset unchanged.
        sunMaterial = subSun.GetComponentInChildren<MeshRenderer>().material;

        moon = transform.Find("moon");
        subMoon = transform.Find("moon/subMoon");
        moonLight = subMoon.GetComponent<Light>();
        moonBackLight = subMoon.transform.Find("backLight").GetComponent<Light>();
        moonMaterial = subMoon.GetComponentInChildren<MeshRenderer>().material;
        Debug.Log("Set skybox");
        // This class never assigns skyboxMaterial to RenderSettings; it only writes blend values
        // to it.
        RenderSettings.skybox = null;
        // Requires MasterManager.mainCamera to carry Bloom at Start, since LateUpdate writes bloom
        // values every frame.
        bloom = MasterManager.mainCamera.GetComponent<Bloom>();
    }

    /// <summary>
    /// Runs the whole LateUpdate pass at once, so the sky state applies without waiting for the end
    /// of the frame.
    /// </summary>
    public void ForceUpdate()
    {
        LateUpdate();
    }

    public void OnLevelWasLoaded(int level)
    {
        RenderSettings.skybox = null;
    }

    /// <summary>
    /// Pushes the three factors into a material whose shader reads _Blend, _BlendDusk and
    /// _BlendDawn.
    /// </summary>
    void UpdateMaterialBlend(Material m)
    {
        m.SetFloat("_Blend", blend);
        m.SetFloat("_BlendDusk", blendDusk);
        m.SetFloat("_BlendDawn", blendDawn);
    }

    /// <summary>
    /// Mixes day and night fog by blend, then pulls toward the dusk and dawn colours by their
    /// bumps. Since dusk and dawn windows never overlap, at most one of the last two Lerps changes
    /// the colour.
    /// </summary>
    Color GetFinalFogColor(SkyData s)
    {
        Color ambiant = Color.Lerp(s.fogDay, s.fogNight, blend);

        ambiant = Color.Lerp(ambiant, s.fogDusk, blendDusk);
        ambiant = Color.Lerp(ambiant, s.fogDawn, blendDawn);

        return ambiant;
    }

    void LateUpdate()
    {
        // Skipped until a main camera exists and while loading, so time does not advance during
        // loads.
        if (!MasterManager.mainCamera)
        {
            return;
        }

        if (GameManager.GetGameState() == GameManager.GameState.Loading)
        {
            return ;
        }

        // The clock advances only once the tuto054 dialog is recorded, or while the story has no
        // gameStart entry; in between it stays frozen.
        if (SavedGame.Get().dialogs.ContainsKey("tuto054") || !SavedGame.Get().story.ContainsKey("gameStart"))
        {
            normalizedTime += Time.deltaTime / period;
        }

        // Indoors the clock is pinned to 0.15, where blend is still 1 and the dawn bump is 0 at
        // default settings, and the sun and moon are hidden.
        if (!outside)
        {
            normalizedTime = 0.15f;
            if (sun.gameObject.activeSelf)
            {
                sun.gameObject.SetActive(false);
                moon.gameObject.SetActive(false);
            }
        }
        else if(!sun.gameObject.activeSelf)
        {
            sun.gameObject.SetActive(true);
            moon.gameObject.SetActive(true);
        }

        // Wraps the cycle; for example, 1.02 becomes 0.02.
        if (normalizedTime > 1)
        {
            normalizedTime -= 1;
        }

        // This default covers times past midN4, i.e. late night, which no branch below handles.
        blend = 1;

        // Ramp bounds; with normalizedTransitionTime 0.2 they are 0.15, 0.35, 0.65 and 0.85.
        float midN1 = 0.25f - 0.5f * normalizedTransitionTime;
        float midN2 = 0.25f + 0.5f * normalizedTransitionTime;
        float midN3 = 0.75f - 0.5f * normalizedTransitionTime;
        float midN4 = 0.75f + 0.5f * normalizedTransitionTime;

        if (normalizedTime < midN1)
        {
            blend = 1;
        }
        else if (normalizedTime < midN2)
        {
            // Sunrise ramp falls from 1 to 0; for example, t=0.25 gives 1 - 0.1/0.2 = 0.5.
            blend = 1 - (normalizedTime - midN1) / normalizedTransitionTime;
        }
        else if (normalizedTime < midN3)
        {
            blend = 0;
        }
        else if (normalizedTime < midN4)
        {
            // Sunset ramp rises from 0 to 1; for example, t=0.8 gives 0.15/0.2 = 0.75.
            blend = (normalizedTime - midN3) / normalizedTransitionTime;
        }

        // The dusk and dawn windows are fixed here and do not follow normalizedTransitionTime.
        float lowN1 = 0.15f;
        float topN1 = 0.35f;
        float lowN2 = 0.65f;
        float topN2 = 0.85f;

        // Clamping maps the window onto 0..1, and sin(x·PI) makes a bump. For example, t=0.7 gives
        // x=0.25 and blendDusk = sin(PI/4) ≈ 0.71, while any t outside 0.65–0.85 gives about 0.
        blendDusk = Mathf.Sin(((Mathf.Clamp(normalizedTime, lowN2, topN2) - lowN2) / (topN2 - lowN2)) * Mathf.PI);
        blendDawn = Mathf.Sin(((Mathf.Clamp(normalizedTime, lowN1, topN1) - lowN1) / (topN1 - lowN1)) * Mathf.PI);

        UpdateMaterialBlend(skyboxMaterial);

        // Uses the zone-mixed preset if there is one, else the default world preset; every later
        // setting reads from this one SkyData.
        SkyData sky = SkyZone.GetMixedSkyPreset();

        if (!sky)
        {
            sky = defaultWorldSkyData;
        }
        if (outside)
        {
            // Outdoors the ambient colour fades from day to night; indoors it always uses the day
            // value.
            RenderSettings.ambientLight = Color.Lerp(sky.ambientLight, sky.nightAmbientLight, blend);
        }
        else
        {
            RenderSettings.ambientLight = sky.ambientLight;
        }
        RenderSettings.ambientMode = AmbientMode.Flat;

        // The flare is full at blend 0 and zero from blend 0.5 up; for example, blend 0.25 gives
        // 0.5 of lensFlarePower.
        lensFlare.brightness = Mathf.Clamp(-(blend - 0.5f) * 2, 0, 1) * sky.lensFlarePower;

        if (!outside)
        {
            // Indoors only the intensity is zeroed; the threshold keeps its last outdoor value.
            bloom.bloomIntensity = 0;
        }
        else
        {
            bloom.bloomIntensity = Mathf.Lerp(sky.bloomPower, sky.bloomPowerNight, blend);
            bloom.bloomThreshold = Mathf.Lerp(sky.bloomThreshold, sky.bloomThresholdNight, blend);
        }

        // Peaks at 1.0 at t=0.5, drops to 0.4 at 0.25 and 0.75, and rises along the night curves
        // to 0.7 at t=0 and 1.
        if (normalizedTime < 0.25f)
        {
            globalLightPower = 0.3f * Mathf.Sin((normalizedTime + 0.25f) * Mathf.PI / 0.5f) + 0.4f;
        }
        else if (normalizedTime < 0.75f)
        {
            globalLightPower = 0.6f * Mathf.Sin((normalizedTime - 0.25f) * Mathf.PI / 0.5f) + 0.4f;
        }
        else
        {
            globalLightPower = 0.3f * Mathf.Sin((normalizedTime - 0.75f) * Mathf.PI / 0.5f) + 0.4f;
        }

		// Wind values and the character position, raised 0.4 units, are global shader inputs for
		// every material that reads them.
		Shader.SetGlobalFloat("_WavePower", windPower);
		Shader.SetGlobalFloat("_timeScaleX", windSpeed.x);
		Shader.SetGlobalFloat("_timeScaleZ", windSpeed.y);
		Shader.SetGlobalFloat("_texSize", windScale);

		if (MasterManager.player != null)
			Shader.SetGlobalVector ("_CharacterPos", MasterManager.player.transform.position + 0.4f * Vector3.up);

		// Uses the same day/night then dawn/dusk layering as the fog colour.
		float waterEmission = Mathf.Lerp(sky.dayWaterEmission, sky.nightWaterEmission, blend);
        waterEmission = Mathf.Lerp(waterEmission, sky.dawnWaterEmission, blendDawn);
        waterEmission = Mathf.Lerp(waterEmission, sky.duskWaterEmission, blendDusk);
        Shader.SetGlobalFloat("_WaterEmissionPower", waterEmission);

        foreach (Material m in globalSkyReflectionMaterial)
        {
            m.SetFloat("_NightFactor", GetNightFactor());
            m.SetFloat("_DawnFactor", GetDawnFactor());
            m.SetFloat("_DuskFactor", GetDuskFactor());
        }

        foreach (Material m in mistMaterial)
        {
            if (m)
            {
                m.SetFloat("_NightFactor", GetNightFactor());
                m.SetFloat("_DawnFactor", GetDawnFactor());
                m.SetFloat("_DuskFactor", GetDuskFactor());
            }
        }

        // Shadows fade out during dawn and dusk; at a bump peak the factor is 0, so neither light
        // casts visible shadows.
        float shadowScaleFactor = 1 - Mathf.Max(blendDusk, blendDawn);
        moonLight.shadowStrength = sky.nightShadowStrength * shadowScaleFactor;
        sunLight.shadowStrength = sky.dayShadowStrength * shadowScaleFactor;

        // Only one light casts hard shadows at a time. The switch happens exactly at 0.25 and
        // 0.75, where the shadow strength is already 0.
        if (normalizedTime < 0.25 || normalizedTime > 0.75f)
        {
            moonLight.shadows = LightShadows.Hard;
            sunLight.shadows = LightShadows.None;
        }
        else
        {
            moonLight.shadows = LightShadows.None;
            sunLight.shadows = LightShadows.Hard;
        }
        
        if(outside)
        {
            RenderSettings.fog = true;
            RenderSettings.fogEndDistance = sky.fogFar;
            RenderSettings.fogStartDistance = sky.fogNear;
            RenderSettings.fogMode = FogMode.Linear;
            RenderSettings.fogColor = GetFinalFogColor(sky);
            fogMaterial.SetColor("_Tint", RenderSettings.fogColor);
        }
        else
        {
            RenderSettings.fog = true;
            RenderSettings.fogEndDistance = sky.fogFar;
            RenderSettings.fogStartDistance = sky.fogNear;
            RenderSettings.fogMode = FogMode.Linear;
            RenderSettings.fogColor = GetFinalFogColor(sky);
            fogMaterial.SetColor("_Tint", RenderSettings.fogColor);
        }

        // Each pivot follows the camera horizontally at height 0. Resetting it to identity first
        // makes subSun.forward equal its local forward, so the child's backward offset by
        // sunDistance, under a yaw of sunZenithDistance, is set in the unrotated frame.
        sun.position = new Vector3(MasterManager.mainCamera.transform.position.x, 0, MasterManager.mainCamera.transform.position.z);
        sun.rotation = Quaternion.identity;
        subSun.localRotation = Quaternion.Euler(0, sunZenithDistance, 0);
        subSun.localPosition = -subSun.forward * sunDistance;
        subSun.localScale = new Vector3(sunScale, sunScale, sunScale);
        // The pitch makes one full turn per cycle: -90 degrees at t=0 and 90 at t=0.5.
        sun.rotation = Quaternion.Euler(normalizedTime * 360 - 90, sunAngleY, 0);

        moon.position = new Vector3(MasterManager.mainCamera.transform.position.x, 0, MasterManager.mainCamera.transform.position.z);
        moon.rotation = Quaternion.identity;
        subMoon.localRotation = Quaternion.Euler(0, moonZenithDistance, 0);
        subMoon.localPosition = -subMoon.forward * moonDistance;
        subMoon.localScale = new Vector3(moonScale, moonScale, moonScale);
        // The moon is offset 180 degrees from the sun (-270 at t=0), so it sits opposite.
        moon.rotation = Quaternion.Euler(normalizedTime * 360 - 270, moonAngleY, 0);

        if (outside)
        {
            // Needs SunShafts on the main camera; the shafts follow the moon at night and the sun
            // by day.
            SunShafts ss = MasterManager.mainCamera.GetComponent<SunShafts>();

            if (normalizedTime < 0.25 || normalizedTime > 0.75f)
            {
                ss.sunTransform = subMoon.transform;
            }
            else
            {
                ss.sunTransform = subSun.transform;
            }

            // Shafts fade near the switch points: 0 at t=0.25 and 0.75, and for example t=0.27
            // gives 0.4. The result is then capped by the preset's day/night intensity.
            ss.sunShaftIntensity = Mathf.Min(Mathf.Abs(normalizedTime - 0.25f) / 0.05f, Mathf.Abs(normalizedTime - 0.75f) / 0.05f);
            ss.sunShaftIntensity = Mathf.Min(ss.sunShaftIntensity, Mathf.Lerp(sky.sunShaftDayIntensity, sky.sunShaftNightIntensity, GetNightFactor()));
            ss.sunShaftBlurRadius = Mathf.Lerp(sky.sunShaftDayBlurSize, sky.sunShaftNightBlurSize, GetNightFactor());
            ss.sunColor = Color.Lerp(sky.sunShaftDayColor, sky.sunShaftNightColor, GetNightFactor());
        }
        else
        {
            SunShafts ss = MasterManager.mainCamera.GetComponent<SunShafts>();
            ss.sunTransform = null;
        }
        sunMaxIntensity = sky.sunMaxIntensity;
        sunMaxBackIntensity = sky.sunMaxBackIntensity;
        moonMaxIntensity = sky.moonMaxIntensity;
        moonMaxBackIntensity = sky.moonMaxBackIntensity;

        // The intensity both lights share at blend 0.5 is the product over the sum; for example,
        // sun 1 and moon 0.5 give 0.5/1.5 ≈ 0.33.
        float maxIntensityCross = sunMaxIntensity * moonMaxIntensity / (sunMaxIntensity + moonMaxIntensity);
        float maxBackIntensityCross = sunMaxBackIntensity * moonMaxBackIntensity / (sunMaxBackIntensity + moonMaxBackIntensity);

        // Piecewise-linear crossfade: the sun runs from its max at blend 0 through the cross value
        // at 0.5 to 0 at 1, and the moon runs the other way. With the numbers above, blend 0.25
        // gives the sun ≈ 0.67 and the moon ≈ 0.17.
        if (blend < 0.5f)
        {
            sunLight.intensity = -(sunMaxIntensity - maxIntensityCross) / 0.5f * blend + sunMaxIntensity;
            moonLight.intensity = blend * maxIntensityCross / 0.5f;
            sunBackLight.intensity = -(sunMaxBackIntensity - maxBackIntensityCross) / 0.5f * blend + sunMaxBackIntensity;
            moonBackLight.intensity = blend * maxBackIntensityCross / 0.5f;
        }
        else
        {
            sunLight.intensity = -maxIntensityCross / 0.5f * (blend - 0.5f) + maxIntensityCross;
            moonLight.intensity = (blend - 0.5f) * (moonMaxIntensity - maxIntensityCross) / 0.5f + maxIntensityCross;
            sunBackLight.intensity = -maxBackIntensityCross / 0.5f * (blend - 0.5f) + maxBackIntensityCross;
            moonBackLight.intensity = (blend - 0.5f) * (moonMaxBackIntensity - maxBackIntensityCross) / 0.5f + maxBackIntensityCross;
        }

        // Only dawn and dusk tint the sun light, and the night factor tints the moon light; the
        // disc colours come straight from the preset.
        Color sunCol = Color.Lerp(sky.sunDayLightColor, sky.sunDawnLightColor, blendDawn);
        sunCol = Color.Lerp(sunCol, sky.sunDuskLightColor, blendDusk);
        sunLight.color = sunCol;
        moonLight.color = Color.Lerp(Color.white, sky.moonLightColor, blend);
        sunMaterial.color = sky.sunColor;
        moonMaterial.color = sky.moonColor;

        float localFactorRate = 0;

        // Walks backwards so RemoveAt on destroyed managers skips no entries; Unity's null check
        // catches destroyed objects.
        for (int i = cloudManagers.Count - 1; i >= 0 ; i--)
        {
            CloudManager cm = cloudManagers[i];
            if (cm != null)
            {
                localFactorRate = cm.localRateFactor;
            }
            else
            {
                cloudManagers.RemoveAt(i);
            }
        }

        for (int i = 0; i < defautCloudManagers.Length; i++)
        {
            if (!outside && defautCloudManagers[i].gameObject.activeSelf)
            {
                defautCloudManagers[i].gameObject.SetActive(false);
            }
            else if(outside && !defautCloudManagers[i].gameObject.activeSelf)
            {
                defautCloudManagers[i].gameObject.SetActive(true);
            }
            defautCloudManagers[i].localRateFactor = 1;
        }
    }
}
