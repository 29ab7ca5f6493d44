/*
 * Spawns nbClouds copies of the cloud prefab at startup and parents them here, so each takes this
 * object's height, and hands each one this generator's scale and speed factors.
 */
using UnityEngine;

public class CloudGenerator : MonoBehaviour
{
    public GameObject cloud;
    public int nbClouds = 500;

    public float scaleFactor = 1;
    public float speedFactor = 1;

    // Use this for initialization
    void Start()
    {
        for (int i = 0; i < nbClouds; i++)
        {
            GameObject c = (GameObject)Object.Instantiate(cloud, Vector3.zero, Quaternion.identity);
            c.transform.parent = transform;
            CloudControl cc = c.GetComponent<CloudControl>();
            cc.scaleFactor = scaleFactor;
            cc.speedFactor = speedFactor;            
        }
    }

    // Update is called once per frame
    void Update()
    {
    }
}
