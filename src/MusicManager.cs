/*
 * AddMusic switches tracks by moving the current one into the previous slot. Update then fades
 * both volumes on unscaled time, the new one toward full and the old one toward zero.
 */
using UnityEngine;

/// <summary>
/// Keeps the playing track and the one fading out, with their volumes from 0 to 1. The track
/// "null" is silence.
/// </summary>
public class MusicManager : MonoBehaviour
{
    static MusicManager musicManager = null;

    public string currentMusic = "null";
    public float currentVolume = 0f;
    public string previousMusic = "null";
    public float previousVolume = 0f;
    public float fadeTime = 0f;

    public static MusicManager Get()
    {
        if (musicManager == null)
        {
            musicManager = new GameObject("musicManager").AddComponent<MusicManager>();
        }
        return musicManager;
    }

    public void AddMusic(string name, float fadeTime)
    {
        // Asking for the playing track again keeps its volume and fade. Any other track replaces
        // the previous slot, dropping whatever was still fading there.
        if (name == currentMusic)
        {
            return;
        }
        previousMusic = currentMusic;
        previousVolume = currentVolume;
        currentMusic = name;
        currentVolume = 0f;
        this.fadeTime = fadeTime;
    }

    void Update()
    {
        // A fadeTime of zero or less jumps straight to the target. With fadeTime 2, each frame
        // moves the volume by deltaTime/2, so it reaches full in 2 seconds.
        float step = fadeTime > 0f ? Time.unscaledDeltaTime / fadeTime : 1f;
        float target = currentMusic == "null" ? 0f : 1f;
        currentVolume = Mathf.MoveTowards(currentVolume, target, step);
        previousVolume = Mathf.MoveTowards(previousVolume, 0f, step);
    }
}
