/*
 * Moves a particle from a random start near its spawn point toward goalTransform plus a fixed
 * random offset. It closes in faster as its life passes, spins about Y and wobbles its child
 * transform. Update reads the values that Start randomizes.
 */
using UnityEngine;

public class HologramEnergyParticle : MonoBehaviour
{
    public Transform particleLocalTransform;
    public Transform goalTransform;

    public float life;
    float startTime;

    float xAmplitude = 1;
    float yAmplitude = 1;
    float zAmplitude = 1;

    public float initRadius = 1;
    public float finalRadius;

    Vector3 finalOffset = Vector3.zero;

    // Use this for initialization
    void Start()
    {
        Vector3 offset = Random.insideUnitSphere * initRadius;
        finalOffset = Random.insideUnitSphere * finalRadius;

        transform.position += offset;
        transform.rotation = Quaternion.Euler(Random.Range(0f, 360f) * Vector3.up);
        startTime = Time.time;
        xAmplitude = Random.Range(-0.15f, 0.15f);
        yAmplitude = Random.Range(-0.1f, 0.1f);
        zAmplitude = Random.Range(-0.15f, 0.15f);
    }

    // Update is called once per frame
    void Update()
    {
        float normalizedTime = (Time.time - startTime) / life;

        // The catch-up rate climbs from 3 to 14 per second over life and stays at 14 afterwards.
        float speedFactor = Mathf.Lerp(3, 14, Mathf.Clamp(normalizedTime, 0, 1));

        transform.position = Vector3.Lerp(transform.position, goalTransform.position + finalOffset, speedFactor * Time.deltaTime);
        transform.rotation *= Quaternion.Euler(new Vector3(0, Time.deltaTime * 360 , 0));

        // All three axes share one sine, so the child swings along a single random direction, one
        // cycle per life.
        particleLocalTransform.localPosition = Mathf.Sin(normalizedTime * 2 * Mathf.PI) * zAmplitude * Vector3.forward + Mathf.Sin(normalizedTime * 2 * Mathf.PI) * yAmplitude * Vector3.up + Mathf.Sin(normalizedTime * 2 * Mathf.PI) * xAmplitude * Vector3.right;
    }
}
