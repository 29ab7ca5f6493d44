/*
 * Lazily created singleton: Get builds a controlManager object on first call, or again once it is
 * destroyed.
 */
using UnityEngine;

public class ControlManager : MonoBehaviour
{
    static ControlManager controlManager = null;

    public static ControlManager Get()
    {
        if (controlManager == null)
        {
            controlManager = new GameObject("controlManager").AddComponent<ControlManager>();
        }
        return controlManager;
    }
}
