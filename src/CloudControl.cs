/*
 * Keeps one cloud on a horizontal ring around a target, or the main camera if none is set, at its
 * parent's height, slowly circling it. Start randomizes speed, ring angle, roll, size and a
 * material (clouds2 to clouds4). Update reruns Start until a target exists.
 */
using UnityEngine;

public class CloudControl : MonoBehaviour
{
    public Transform target;

    float ry;
    float rz;

    public float scaleFactor = 1;
    public float speedFactor = 1;

    float speedInit = 0.2f;
    float scaleInit = 1f;
    float radius = 4300;

    // Use this for initialization
    void Start()
    {
        speedInit = Random.Range(0.02f, 1f);
        radius = 2000;
        ry = Random.Range(0f, 360f);
        rz = Random.Range(0f, 360f);
        scaleInit = Random.Range(300f, 600f);

        if (target == null && Camera.main)
        {
            target = Camera.main.transform;
        }

        string materialPath = "Materials/clouds" + Random.Range(2, 5);
        GetComponentInChildren<MeshRenderer>().sharedMaterial = (Material)Resources.Load(materialPath);
    }

    // Update is called once per frame
    void Update()
    {
        if (!target)
        {
            Start();
        }

        if (!target)
        {
            return;
        }

        transform.localScale = new Vector3(scaleInit * scaleFactor, scaleInit * scaleFactor, scaleInit * scaleFactor);

        ry += speedInit * speedFactor * Time.deltaTime;

        transform.rotation = Quaternion.Euler(0f, ry, 0f);
        // Setting the yaw first makes -forward point outward at the current angle, so the cloud
        // sits 2000 units from the target horizontally before LookAt turns it.
        transform.position = new Vector3(target.position.x, transform.parent.position.y, target.position.z) + radius * -transform.forward;
        transform.LookAt(target);
        transform.rotation *= Quaternion.Euler(0f, 0f, rz);
    }
}
