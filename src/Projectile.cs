using UnityEngine;

// A shot in flight: moves by its velocity and is gone past its range.
public class Projectile : MonoBehaviour
{
    public enum ProjectileType { Arrow, Stone, Bomb, MagneticArrow, Laser, CannonBall }

    public ProjectileType type;
    public Vector3 velocity;
    public float range = 2;

    float travelled;

    void FixedUpdate()
    {
        Vector3 step = velocity * Time.fixedDeltaTime;
        transform.position += step;
        travelled += step.magnitude;
        if (travelled > range)
        {
            Destroy(gameObject);
        }
    }
}
