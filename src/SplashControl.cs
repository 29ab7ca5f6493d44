/*
 * Animates one water splash as a ballistic arc. With a launch speed of 4 and gravity 9.81, Start
 * derives a peak height and a flight time of about 0.82 each. Update stretches the Y scale along
 * that parabola while widening, tilting, drifting forward and fading.
 */
using UnityEngine;

public class SplashControl : MonoBehaviour
{
    GameObject mesh;
    float delay;
    float rotationSpeed;
    float angleX;
    float maxHeight;
    float speed;
    float timeStart;
    public float scale = 1;

    // Use this for initialization
    void Start()
    {
        float launchSpeed = 4;
        maxHeight = launchSpeed * launchSpeed / (2 * 9.81f);
        delay = 2 * launchSpeed / 9.81f;
        // The object lives one second past the flight time.
        Destroy(gameObject, delay + 1.0f);
        speed = Random.Range(0f, 1f);
        rotationSpeed = Random.Range(0f, 10f);
        angleX = Random.Range(0, 20);
        transform.rotation *= Quaternion.Euler(angleX, 0, 0);

        transform.localScale = Vector3.zero;

        mesh = transform.Find("waterSplash").gameObject;
        mesh.GetComponent<Renderer>().material.color = Color.white;
        timeStart = Time.time;
    }

    // Update is called once per frame
    void Update()
    {
        float elapsedTime = (Time.time - timeStart) / delay;

        Color c = mesh.GetComponent<Renderer>().material.color;
        // Alpha reaches 0 at t ≈ 0.83, before the arc ends.
        c.a = 1 - 1.2f * elapsedTime;
        mesh.GetComponent<Renderer>().material.color = c;

        transform.rotation *= Quaternion.Euler(rotationSpeed * Time.deltaTime, 0.0f, 0.0f);

        // Parabola in normalized time, 4·t·(1-t)·maxHeight: 0 at start, maxHeight at t=0.5 and
        // back to 0 at t=1.
        float y = -elapsedTime * (elapsedTime - 1) / (0.5f * 0.5f) * maxHeight;
        float xz = elapsedTime * maxHeight * 0.75f + 0.1f;

        Vector3 relativeScale = new Vector3(xz, y, 1);

        transform.localScale = relativeScale;
        transform.position += transform.forward * speed * Time.deltaTime;
    }

    void OnDestroy()
    {
        if (mesh != null)
        {
            Destroy(mesh.GetComponent<Renderer>().material);
        }
    }
}
