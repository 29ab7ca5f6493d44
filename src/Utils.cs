/*
 * Static helpers with no state of their own. They hold layer numbers and the raycast masks built
 * from them, spawn objects from Resources paths, look things up by name in the hierarchy, and move
 * objects onto named frame objects in the scene.
 */
using UnityEngine;

public static class Utils
{
    // Layers
    public const int defaultLayerNumber = 0;
    public const int playerLayerNumber = 8;
    public const int iaLayerNumber = 9;

    // Masks for the Ia raycasts
    public const int iaContactAwareMoveMask = 1 << defaultLayerNumber;
    /// <summary>
    /// Each mask sets bit n for layer n. Default and player give 1 | 256 = 257, and default with ia
    /// gives 1 | 512 = 513.
    /// </summary>
    public const int iaShootMask = (1 << defaultLayerNumber) | (1 << playerLayerNumber);
    public const int iaPlayerVisibilityMask = (1 << defaultLayerNumber) | (1 << playerLayerNumber);
    public const int iaCheckSurroundingsDetectMask = 1 << iaLayerNumber;
    public const int iaCheckSurroundingsVisibilityMask = (1 << defaultLayerNumber) | (1 << iaLayerNumber);

    /// <summary>
    /// The result is null when the loaded asset is not a GameObject, since the as cast fails.
    /// </summary>
    public static GameObject Instantiate(string path)
    {
        return Object.Instantiate(Resources.Load(path)) as GameObject;
    }

    public static GameObject Instantiate(string path, Vector3 position, Quaternion rotation)
    {
        return Object.Instantiate(Resources.Load(path), position, rotation) as GameObject;
    }

    public static Object Instantiate(Object original)
    {
        return Object.Instantiate(original);
    }

    public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
    {
        return Object.Instantiate(original, position, rotation);
    }

    // Depth-first search through every descendant of root (root itself excluded).
    public static Transform FindTransform(Transform root, string name)
    {
        // Checks each child before that child's descendants, so the first match in child order
        // wins. Returns null when no descendant matches.
        for (int i = 0; i < root.childCount; i++)
        {
            Transform child = root.GetChild(i);
            if (child.name == name)
            {
                return child;
            }
            Transform found = FindTransform(child, name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    // "scene/root/child/go": unique as long as siblings have different names.
    public static string GetFullName(GameObject go)
    {
        // Walks up to the root, putting each parent in front. For example, gun under pirate under
        // enemies in scene level gives level/enemies/pirate/gun.
        string path = go.name;
        Transform t = go.transform.parent;
        while (t != null)
        {
            path = t.name + "/" + path;
            t = t.parent;
        }
        return go.scene.name + "/" + path;
    }

    // Drops an item: a small rigidbody box thrown slightly upward.
    public static GameObject GenerateItem(Vector3 position)
    {
        GameObject item = new GameObject("item");
        item.transform.position = position;
        item.AddComponent<BoxCollider>().size = 0.3f * Vector3.one;
        Rigidbody body = item.AddComponent<Rigidbody>();
        body.velocity = 2f * Vector3.up;
        return item;
    }

    public static GameObject GetPlayer(GameObject go)
    {
        // Only the top-most ancestor's tag counts: any object under the Player-tagged root returns
        // that root, and any other object returns null.
        GameObject root = go.transform.root.gameObject;
        if (root.CompareTag("Player"))
        {
            return root;
        }
        return null;
    }

    // True on the step where the value goes from below value to value or above.
    public static bool HasReachedValue(float now, float last, float value)
    {
        // With value 1, last 0.9 and now 1.0 give true. On the next step last is 1.0, which gives
        // false, so it fires once per upward crossing.
        return last < value && now >= value;
    }

    public static void MoveAtFrame(GameObject go, string frameName)
    {
        // GameObject.Find looks up active objects by name. Only world position and rotation are
        // copied, not scale.
        GameObject frame = GameObject.Find(frameName);
        if (frame == null)
        {
            Debug.LogWarning("Frame not found: " + frameName);
            return;
        }
        go.transform.position = frame.transform.position;
        go.transform.rotation = frame.transform.rotation;
    }

    public static void MoveAtCameraFrame(GameObject camera, string frameName)
    {
        MoveAtFrame(camera, frameName);
    }
}
