/*
 * Plays one water ripple: starting at half size with a random yaw, it spreads in X and Z, turns at
 * a random rate and fades out over delay seconds, when the object is destroyed.
 */
using UnityEngine;

public class RippleControl : MonoBehaviour
{
    public float delay;
    public float scaleSpeed = 1;

    GameObject mesh;
    float rotationSpeed;
    float angle;

    // Use this for initialization
    void Start()
    {
        Destroy(gameObject, delay);

        rotationSpeed = Random.Range(-60f, 60f);
        angle = Random.Range(0, 360);
        transform.rotation = Quaternion.Euler(0, angle, 0);

        transform.localScale = Vector3.one * 0.5f;

        mesh = transform.Find("waterRipples").gameObject;

        mesh.GetComponent<Renderer>().material.color = Color.white;
    }

    // Update is called once per frame
    void Update()
    {
        Color c = mesh.GetComponent<Renderer>().material.color;
        // Alpha drops by 1/delay per second, so from 1 it reaches 0 just as the Destroy fires.
        c.a -= Time.deltaTime / delay;
        mesh.GetComponent<Renderer>().material.color = c;
        angle += rotationSpeed * Time.deltaTime;
        transform.rotation = Quaternion.Euler(0, angle, 0);
        transform.localScale += scaleSpeed * Time.deltaTime * new Vector3(1, 0, 1);
    }

    void OnDestroy()
    {
        // Reading .material in Start gave this ripple its own material instance, which is freed
        // here.
        if (mesh != null)
        {
            Destroy(mesh.GetComponent<Renderer>().material);
        }
    }
}
