using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Shows queued notifications one at a time, each for showTime seconds of real time.
/// </summary>
public class NotificationManager : MonoBehaviour
{
    static NotificationManager notificationManager = null;

    public float showTime = 3f;
    // The notification shown now, null when none.
    public string current = null;
    float currentTimeLeft = 0f;
    Queue<string> waiting = new Queue<string>();

    public static NotificationManager Get()
    {
        if (notificationManager == null)
        {
            notificationManager = new GameObject("notificationManager").AddComponent<NotificationManager>();
        }
        return notificationManager;
    }

    public void AddNotif(string text)
    {
        waiting.Enqueue(text);
    }

    void Update()
    {
        if (current != null)
        {
            currentTimeLeft -= Time.unscaledDeltaTime;
            if (currentTimeLeft <= 0f)
            {
                current = null;
            }
        }
        if (current == null && waiting.Count > 0)
        {
            current = waiting.Dequeue();
            currentTimeLeft = showTime;
            Debug.Log("Notification: " + current);
        }
    }
}
