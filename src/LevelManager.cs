/*
 * Lazily created singleton: Get makes a levelManager object on first call, then returns that one.
 */
using UnityEngine;

public class LevelManager : MonoBehaviour
{
    static LevelManager levelManager = null;

    public static LevelManager Get()
    {
        if (levelManager == null)
        {
            levelManager = new GameObject("levelManager").AddComponent<LevelManager>();
        }
        return levelManager;
    }
}
