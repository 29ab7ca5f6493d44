using UnityEngine;

// Follows the target's position while it exists.
public class TrackTransform : MonoBehaviour
{
    public Transform target;

    void LateUpdate()
    {
        if (target != null)
        {
            transform.position = target.position;
        }
    }
}
