using UnityEngine;

public class Weapon : MonoBehaviour
{
    // Changed on each swing so one swing hits a target once.
    public int hitNumber;
    public bool selected;
    public float range = 2;
    public float shootPeriod = 1;
    public Projectile.ProjectileType projectileType;
    public float projectileSpeed = 20;

    float lastShotTime = float.NegativeInfinity;

    // Fires a projectile from `from` toward `target`; false while the last shot is too recent.
    public bool Shoot(Vector3 from, Vector3 target)
    {
        if (Time.time - lastShotTime < shootPeriod)
        {
            return false;
        }
        lastShotTime = Time.time;

        Vector3 direction = (target - from).normalized;
        GameObject shot = new GameObject("projectile");
        shot.transform.position = from;
        if (direction != Vector3.zero)
        {
            shot.transform.rotation = Quaternion.LookRotation(direction);
        }
        Projectile projectile = shot.AddComponent<Projectile>();
        projectile.type = projectileType;
        projectile.velocity = direction * projectileSpeed;
        projectile.range = range;
        return true;
    }
}
