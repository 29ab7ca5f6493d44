/*
 * At Start, registers itself with DayManager as a cloud zone.
 */
using UnityEngine;

public class CloudManager : MonoBehaviour
{
    public float localRateFactor = 1;

    void Start()
    {
        DayManager.Get().RegisterCloudZone(this);
    }
}
