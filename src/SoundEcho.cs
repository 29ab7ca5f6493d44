using UnityEngine;

// The echo of a sound: a sphere spreading to radius, then gone.
public class SoundEcho : MonoBehaviour
{
    public float radius = 5;
    public bool unscaledTime;
    public float speed = 10;

    float size;

    void Start()
    {
        transform.localScale = Vector3.zero;
    }

    void Update()
    {
        size += speed * (unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);
        transform.localScale = Mathf.Min(size, radius) * Vector3.one;
        if (size >= radius)
        {
            Destroy(gameObject);
        }
    }
}
