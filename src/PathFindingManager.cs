/*
 * Lazily created singleton: Get makes a pathFindingManager object on first call, or again once it
 * is destroyed.
 */
using UnityEngine;

public class PathFindingManager : MonoBehaviour
{
    static PathFindingManager pathFindingManager = null;

    public static PathFindingManager Get()
    {
        if (pathFindingManager == null)
        {
            pathFindingManager = new GameObject("pathFindingManager").AddComponent<PathFindingManager>();
        }
        return pathFindingManager;
    }
}
