using UnityEngine;

// A character's contact with water: ripples and splashes where it wades, and a depth limit.
// The character gives its movement each step through SetParams.
public class WaterContact : MonoBehaviour
{
    public GameObject ripple;
    public GameObject splash;
    public float rippleInterval = 0.3f;
    public float splashInterval = 0.15f;
    public float minRippleSpeed = 0.1f;
    // Deepest the body may sink below the water level.
    public float maxDepth = 1.5f;

    bool running;
    bool swimming;
    Vector3 velocity;
    float verticalCorrection;

    bool inWater = false;
    float waterLevel;
    float lastRippleTime = float.NegativeInfinity;
    float lastSplashTime = float.NegativeInfinity;

    // verticalCorrection: 0 leaves the depth alone, 1 brings the body back to maxDepth at once.
    public void SetParams(bool running, bool swimming, Vector3 velocity, float verticalCorrection)
    {
        this.running = running;
        this.swimming = swimming;
        this.velocity = velocity;
        this.verticalCorrection = verticalCorrection;
    }

    void FixedUpdate()
    {
        if (!inWater)
        {
            return;
        }

        float lowest = waterLevel - maxDepth;
        if (transform.position.y < lowest)
        {
            Vector3 p = transform.position;
            p.y += (lowest - p.y) * verticalCorrection;
            transform.position = p;
        }

        Vector3 horizontal = new Vector3(velocity.x, 0, velocity.z);
        if (horizontal.magnitude <= minRippleSpeed)
        {
            return;
        }

        Vector3 surface = new Vector3(transform.position.x, waterLevel, transform.position.z);

        if (ripple != null && Time.time - lastRippleTime >= rippleInterval)
        {
            lastRippleTime = Time.time;
            Instantiate(ripple, surface, Quaternion.identity);
        }

        if (running && splash != null && Time.time - lastSplashTime >= splashInterval)
        {
            lastSplashTime = Time.time;
            Instantiate(splash, surface, Quaternion.LookRotation(horizontal));
        }
    }

    void OnTriggerStay(Collider other)
    {
        if (other.tag == "Water")
        {
            inWater = true;
            waterLevel = other.transform.position.y;
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.tag == "Water")
        {
            inWater = false;
        }
    }
}
