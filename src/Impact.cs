/*
 * Grows the object uniformly by scaleSpeed units per second in the physics step and destroys it
 * after lifeTime seconds.
 */
using UnityEngine;

public class Impact : MonoBehaviour
{
    public float lifeTime = 2;
    public float scaleSpeed = 3;

    void Start()
    {
        Destroy(gameObject, lifeTime);
    }

    void FixedUpdate()
    {
        float toAdd = scaleSpeed * Time.deltaTime;
        transform.localScale += new Vector3(toAdd, toAdd, toAdd);
    }
}
