using UnityEngine;

// A passage to another level.
public class LoadingZone : MonoBehaviour
{
    public string levelName;
}
