// Stand-in for A* Pathfinding Project (Aron Granberg), 3.x layout: Path and OnPathDelegate in the
// Pathfinding namespace, Seeker in the global one. A Seeker computes a Path and calls back on a
// later frame, as the real one does. With no navigation graph, the path runs straight from the
// start to the end.
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);

    public class Path
    {
        public List<Vector3> vectorPath = new List<Vector3>();
        public bool error;
        public string errorLog = "";

        public float GetTotalLength()
        {
            float length = 0;
            for (int i = 1; i < vectorPath.Count; i++)
            {
                length += Vector3.Distance(vectorPath[i - 1], vectorPath[i]);
            }
            return length;
        }
    }
}

public class Seeker : MonoBehaviour
{
    Path pending;
    OnPathDelegate pendingCallback;
    int requestFrame;

    // A new request replaces one still waiting; the replaced one is never called back.
    public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback)
    {
        Path p = new Path();
        p.vectorPath.Add(start);
        p.vectorPath.Add(end);
        pending = p;
        pendingCallback = callback;
        requestFrame = Time.frameCount;
        return p;
    }

    public bool IsDone()
    {
        return pending == null;
    }

    void Update()
    {
        if (pending == null || Time.frameCount <= requestFrame)
        {
            return;
        }
        Path p = pending;
        OnPathDelegate callback = pendingCallback;
        pending = null;
        pendingCallback = null;
        if (callback != null)
        {
            callback(p);
        }
    }
}
