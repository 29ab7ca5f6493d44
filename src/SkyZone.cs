using System.Collections.Generic;
using UnityEngine;

// An area with its own sky. The zone enabled last is the one in force.
public class SkyZone : MonoBehaviour
{
    public SkyData skyData;

    static List<SkyZone> zones = new List<SkyZone>();

    void OnEnable()
    {
        if (!zones.Contains(this))
        {
            zones.Add(this);
        }
    }

    void OnDisable()
    {
        zones.Remove(this);
    }

    // The sky of the last zone in force, or null when there is none.
    public static SkyData GetMixedSkyPreset()
    {
        for (int i = zones.Count - 1; i >= 0; i--)
        {
            if (zones[i] == null)
            {
                zones.RemoveAt(i);
            }
            else if (zones[i].skyData != null)
            {
                return zones[i].skyData;
            }
        }
        return null;
    }
}
