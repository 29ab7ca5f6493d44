using UnityEngine;

// Anything that takes hits. Subclasses say how they pause and take damage.
public abstract class Damageable : MonoBehaviour
{
    public string[] sensitiveOrigins = { "bo", "arrow", "stone", "bomb", "super", "magneticArrow" };

    protected Animator lc;
    protected float myTime;
    protected float myLastTime;
    protected Vector3 beforePauseVelocity;

    bool paused = false;

    public abstract void SetDamage(float d, Vector3 speed, int hit, string origin, Projectile.ProjectileType t, Collider c);

    public virtual void FixedUpdate()
    {
    }

    protected abstract void Pause();
    protected abstract void Unpause();

    // Call every step with the pause condition: Pause runs when a pause begins, Unpause when it ends.
    protected void CheckPause(bool pause)
    {
        if (pause && !paused)
        {
            paused = true;
            Pause();
        }
        else if (!pause && paused)
        {
            paused = false;
            Unpause();
        }
    }

    public bool IsSensitive(string origin)
    {
        foreach (string o in sensitiveOrigins)
        {
            if (o == origin)
            {
                return true;
            }
        }
        return false;
    }
}
