/*
 * Three flags describe the running cutscene and are read through getters. Get hands back the
 * instance MasterManager holds instead of creating one.
 */
using UnityEngine;

/// <summary>
/// On the masterManager prefab. The game sets these fields while a cutscene plays.
/// </summary>
public class CutSceneManager : MonoBehaviour
{
    public bool playing = false;
    public bool usingCutsceneCamera = false;
    public bool currentSceneEscapable = false;

    public static CutSceneManager Get()
    {
        return MasterManager.cutSceneManager;
    }

    public bool IsPlaying()
    {
        return playing;
    }

    public bool IsUsingCutsceneCamera()
    {
        return usingCutsceneCamera;
    }

    public bool IsCurrentSceneEscapable()
    {
        return currentSceneEscapable;
    }

    public void EscapeCurrentCutscene()
    {
        // Escaping does nothing unless the scene allows it; otherwise all three flags clear
        // together, so nothing reports a cutscene or its camera afterwards.
        if (!currentSceneEscapable)
        {
            return;
        }
        Debug.Log("Cutscene escaped");
        playing = false;
        usingCutsceneCamera = false;
        currentSceneEscapable = false;
    }
}
