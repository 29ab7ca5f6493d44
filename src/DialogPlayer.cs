using UnityEngine;

/// <summary>
/// On the masterManager prefab. The game sets playing while a dialog plays.
/// </summary>
public class DialogPlayer : MonoBehaviour
{
    public bool playing = false;

    public void Init()
    {
        playing = false;
    }

    public bool IsPlaying()
    {
        return playing;
    }
}
