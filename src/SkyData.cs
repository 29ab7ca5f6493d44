/*
 * A data asset with no logic. Its defaults, grouped by Header only for the Inspector, are what a
 * new asset starts from; a saved asset keeps its own values.
 */
using UnityEngine;

// A sky preset: the values DayManager blends between day, dawn, dusk and night.
public class SkyData : ScriptableObject
{
    [Header("Fog")]
    public Color fogDay = Color.white;
    public Color fogNight = Color.black;
    public Color fogDawn = Color.white;
    public Color fogDusk = Color.white;
    public float fogNear = 50;
    public float fogFar = 500;

    [Header("Ambient")]
    public Color ambientLight = Color.gray;
    public Color nightAmbientLight = Color.black;

    [Header("Bloom and lens flare")]
    public float bloomPower = 0.5f;
    public float bloomPowerNight = 0.5f;
    public float bloomThreshold = 0.5f;
    public float bloomThresholdNight = 0.5f;
    public float lensFlarePower = 1;

    [Header("Water")]
    public float dayWaterEmission = 1;
    public float nightWaterEmission = 0.2f;
    public float dawnWaterEmission = 0.6f;
    public float duskWaterEmission = 0.6f;

    [Header("Shadows")]
    public float dayShadowStrength = 1;
    public float nightShadowStrength = 0.5f;

    [Header("Sun shafts")]
    public float sunShaftDayIntensity = 1;
    public float sunShaftNightIntensity = 0.5f;
    public float sunShaftDayBlurSize = 2;
    public float sunShaftNightBlurSize = 2;
    public Color sunShaftDayColor = Color.white;
    public Color sunShaftNightColor = Color.white;

    [Header("Sun and moon")]
    public float sunMaxIntensity = 1;
    public float sunMaxBackIntensity = 0.5f;
    public float moonMaxIntensity = 0.5f;
    public float moonMaxBackIntensity = 0.25f;
    public Color sunDayLightColor = Color.white;
    public Color sunDawnLightColor = Color.white;
    public Color sunDuskLightColor = Color.white;
    public Color moonLightColor = Color.white;
    public Color sunColor = Color.white;
    public Color moonColor = Color.white;
}
