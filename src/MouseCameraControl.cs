using UnityEngine;

// The main camera: follows the player during play and shakes from hits near it.
public class MouseCameraControl : MonoBehaviour
{
    public Vector3 offset = new Vector3(0, 3, -6);
    public Texture2D screenShot;

    float buzzAmplitude;
    float buzzDuration;
    float buzzFadeDuration;
    float buzzStartTime;

    // Shakes the camera when source is within radius; the shake is weaker further away. It holds
    // for duration then fades out over fadeDuration, in real time so it runs during a freeze.
    public void SetBuzz(Vector3 source, float radius, float amplitude, float duration, float fadeDuration)
    {
        float distance = Vector3.Distance(transform.position, source);
        if (distance >= radius)
        {
            return;
        }
        buzzAmplitude = amplitude * (1 - distance / radius);
        buzzDuration = duration;
        buzzFadeDuration = fadeDuration;
        buzzStartTime = Time.unscaledTime;
    }

    float GetBuzzStrength()
    {
        float t = Time.unscaledTime - buzzStartTime;
        if (t < buzzDuration)
        {
            return buzzAmplitude;
        }
        if (t < buzzDuration + buzzFadeDuration)
        {
            return buzzAmplitude * (1 - (t - buzzDuration) / buzzFadeDuration);
        }
        return 0;
    }

    public void UpdateCamera()
    {
        if (GameManager.GetGameState() != GameManager.GameState.Play || MasterManager.player == null)
        {
            return;
        }

        Vector3 target = MasterManager.player.transform.position;
        transform.position = target + offset;
        transform.LookAt(target);

        float strength = GetBuzzStrength();
        if (strength > 0)
        {
            transform.position += strength * Random.insideUnitSphere;
        }
    }

    void LateUpdate()
    {
        UpdateCamera();
    }

    public void TakeScreenshot(int width, int height)
    {
        screenShot = new Texture2D(width, height);
    }
}
