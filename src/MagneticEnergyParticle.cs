/*
 * Spawns a particle at a random point within 10 units of the player and 2 units below. It then
 * pulls the particle toward the player's left hand at a rate rising from 3 to 14 over its life,
 * spinning it about Y.
 */
using UnityEngine;

public class MagneticEnergyParticle : MonoBehaviour
{
    public Transform particleLocalTransform;

    public float life;
    float startTime;

    float yAmplitude = 1;
    float zAmplitude = 1;

    // Use this for initialization
    void Start()
    {
        Vector2 v2 = Random.insideUnitCircle * 10;
        // MasterManager.playerControl must exist when this starts.
        transform.position = MasterManager.playerControl.transform.position + new Vector3(v2.x, 0, v2.y) - Vector3.up * 2;
        transform.rotation = Quaternion.Euler(Random.Range(0f, 360f) * Vector3.up);
        startTime = Time.time;
        yAmplitude = Random.Range(0, 1f);
        zAmplitude = Random.Range(0, 1.5f);
    }

    // Update is called once per frame
    void Update()
    {
        float normalizedTime = (Time.time - startTime) / life;

        float speedFactor = Mathf.Lerp(3, 14, Mathf.Clamp(normalizedTime, 0, 1));

        transform.position = Vector3.Lerp(transform.position, MasterManager.playerControl.leftHandTransform.position, speedFactor * Time.deltaTime);
        transform.rotation *= Quaternion.Euler(new Vector3(0, Time.deltaTime * 360 , 0));

        // 1 - cos makes a hump that rises from 0 to 2 at mid-life and back, so with the 0.5 factor
        // the child lifts and moves forward by up to its amplitudes, then returns to the pivot.
        particleLocalTransform.localPosition = (1 - Mathf.Cos(normalizedTime * 2 * Mathf.PI)) * zAmplitude * 0.5f * Vector3.forward + (1 - Mathf.Cos(normalizedTime * 2 * Mathf.PI)) * yAmplitude * 0.5f * Vector3.up;
    }
}
