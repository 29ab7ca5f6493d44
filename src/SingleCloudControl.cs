/*
 * Spins a cloud about world Y at up to 5 degrees per second either way. It also pulses the alpha
 * of its mesh's vertex colours with a sine of game time, tinting every vertex with c.
 */
using UnityEngine;

public class SingleCloudControl : MonoBehaviour
{
    public float rYSpeed = 1;
    public Material material;

    public Color c;
    Mesh mesh;
    Color[] colors;
    Vector3[] vertices;
    float lifeTime;

    // Use this for initialization
    void Start()
    {
        rYSpeed = Random.Range(-10f, 10f) * 0.5f;
        material = GetComponentInChildren<MeshRenderer>().sharedMaterial;
        mesh = GetComponentInChildren<MeshFilter>().mesh;
        // One colour per vertex, rewritten each frame so every vertex shares the same tint and an
        // alpha between 0 and 1.
        colors = new Color[mesh.vertexCount];
        vertices = mesh.vertices;
        lifeTime = 10;
    }

    // Update is called once per frame
    void Update()
    {
        // Multiplying on the left applies the turn about the world Y axis.
        transform.rotation = Quaternion.Euler(Vector3.up * rYSpeed * Time.deltaTime) * transform.rotation;

        lifeTime -= Time.deltaTime;
        for (int i = 0; i < colors.Length; i++)
        {
            colors[i] = new Color(c.r, c.g, c.b, Mathf.Sin(Time.time) * 0.5f + 0.5f);
        }
        mesh.colors = colors;
        mesh.vertices = vertices;
    }

    // The mesh read in Start is this cloud's own copy.
    void OnDestroy()
    {
        Destroy(mesh);
    }
}
