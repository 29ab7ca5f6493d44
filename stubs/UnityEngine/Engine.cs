// Stand-in for the Unity engine's player loop (UnityEngine): the host API (Engine), Time, Input,
// coroutines, the life-cycle calls and object cloning. Plain behaviour, see README.md.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// The engine's own part, used by the host program and the tests: an empty world, frames of
    /// 1/60 s of real time, and key presses.
    /// </summary>
    public static class Engine
    {
        internal const double FrameSeconds = 1.0 / 60.0;

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, double>> pendingDestroys = new List<KeyValuePair<Object, double>>();
        static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();
        internal static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static HashSet<KeyCode> keysPressed = new HashSet<KeyCode>();

        /// <summary>Empty world, time zero, prefs and the stand-in's statics cleared.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray()) { MarkDestroyed(go); }
            objects.Clear();
            coroutines.Clear();
            pendingDestroys.Clear();
            keysDown = new HashSet<KeyCode>();
            keysPressed = new HashSet<KeyCode>();
            Object.ResetInstanceIds();
            Time.Reset();
            Random.Reset();
            SceneManager.Reset();
            Resources.Reset();
            PlayerPrefs.Reset();
            Shader.Reset();
            RenderSettings.Reset();
            Physics.gravity = new Vector3(0, -9.81f, 0);
        }

        /// <summary>That key is down on the next frame.</summary>
        public static void Press(KeyCode key) { keysPressed.Add(key); }

        public static void Frames(int n)
        {
            for (int i = 0; i < n; i++) { Frame(); }
        }

        public static void Frame()
        {
            Time.BeginFrame();
            keysDown = keysPressed;
            keysPressed = new HashSet<KeyCode>();
            RunStarts();
            double step = Math.Max(Time.fixedDeltaTime, 0.0001);
            int steps = 0;
            while (Time.fixedTimeValue + step <= Time.frameTimeValue + 1e-9 && steps < 50)
            {
                Time.inFixedStep = true;
                Time.fixedTimeValue += step;
                Call("FixedUpdate");
                Physics.Step((float)step);
                Time.inFixedStep = false;
                steps++;
            }
            // This stub runs at most 50 fixed steps per frame and then moves the fixed clock up to
            // the frame time, dropping the steps that remain. Unity has no such step count and
            // runs every step that fits the clamped frame time. With fixedDeltaTime 0.0001 and a
            // 1/60 s frame, that is about 166 steps in Unity and 50 here.
            if (steps == 50) { Time.fixedTimeValue = Time.frameTimeValue; }
            RunStarts();
            Call("Update");
            StepCoroutines();
            Call("LateUpdate");
            ProcessDestroys();
        }

        internal static IEnumerable<GameObject> LiveObjects() { return objects.Where(g => !g.destroyed).ToArray(); }

        internal static void Register(GameObject go, int sceneHandle)
        {
            go.live = true;
            go.sceneHandle = sceneHandle;
            objects.Add(go);
        }

        static MethodInfo FindMethod(Type type, string name, int parameters)
        {
            string key = type.FullName + ":" + name + ":" + parameters;
            if (methodCache.TryGetValue(key, out MethodInfo cached)) { return cached; }
            MethodInfo found = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameters);
            }
            methodCache[key] = found;
            return found;
        }

        internal static void Invoke(Object target, string name, params object[] args)
        {
            MethodInfo m = FindMethod(target.GetType(), name, args.Length);
            if (m == null) { return; }
            try
            {
                // The method's return value is thrown away. So a Start written as an IEnumerator
                // only hands back its iterator, and none of its body ever runs. Unity runs such a
                // Start as a coroutine.
                m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        static void Call(string name)
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) { continue; }
                foreach (Component c in go.components.ToArray())
                {
                    if (c is MonoBehaviour mb && mb.started && mb.enabled && !mb.destroyed && !go.destroyed)
                    {
                        Invoke(mb, name);
                    }
                }
            }
        }

        internal static void SendToAll(string name, params object[] args)
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) { continue; }
                foreach (Component c in go.components.ToArray())
                {
                    if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) { Invoke(mb, name, args); }
                }
            }
        }

        internal static void SendMessage(GameObject go, string name, object value, bool withValue)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour) || c.destroyed) { continue; }
                if (withValue && FindMethod(c.GetType(), name, 1) != null) { Invoke(c, name, value); }
                else { Invoke(c, name); }
            }
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                List<MonoBehaviour> waiting = new List<MonoBehaviour>();
                foreach (GameObject go in objects.ToArray())
                {
                    if (go.destroyed || !go.activeInHierarchy) { continue; }
                    waiting.AddRange(go.components.OfType<MonoBehaviour>().Where(mb => mb.awoken && !mb.started && mb.enabled));
                }
                if (waiting.Count == 0) { return; }
                foreach (MonoBehaviour mb in waiting)
                {
                    if (mb.destroyed || mb.started) { continue; }
                    mb.started = true;
                    Invoke(mb, "Start");
                }
            }
        }

        internal static void Awaken(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb.awoken) { return; }
            mb.awoken = true;
            Invoke(mb, "Awake");
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) { Invoke(mb, "OnEnable"); }
        }

        internal static void AwakenHierarchy(GameObject go)
        {
            if (!go.activeInHierarchy) { return; }
            foreach (Component c in go.components.ToArray()) { Awaken(c); }
            foreach (Transform child in go.transform.children.ToArray()) { AwakenHierarchy(child.gameObject); }
        }

        internal static void ActivationChanged(GameObject go, bool nowActive)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb)) { continue; }
                if (nowActive)
                {
                    if (!mb.awoken) { Awaken(mb); }
                    else if (mb.enabled) { Invoke(mb, "OnEnable"); }
                }
                else if (mb.awoken)
                {
                    StopCoroutines(mb);
                    if (mb.enabled) { Invoke(mb, "OnDisable"); }
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.gameObject.activeSelf) { ActivationChanged(child.gameObject, nowActive); }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || !b.gameObject.live || !b.gameObject.activeInHierarchy) { return; }
            if (!mb.awoken) { Awaken(mb); return; }
            Invoke(mb, mb.enabled ? "OnEnable" : "OnDisable");
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (obj == null) { return; }
            pendingDestroys.Add(new KeyValuePair<Object, double>(obj, Time.frameTimeValue + delay));
        }

        static void ProcessDestroys()
        {
            foreach (KeyValuePair<Object, double> entry in pendingDestroys.ToArray())
            {
                if (entry.Value <= Time.frameTimeValue + 1e-9)
                {
                    pendingDestroys.Remove(entry);
                    DestroyNow(entry.Key);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) { return; }
            if (obj is GameObject go)
            {
                // As in Unity, the object's own OnDestroy runs while its children still exist.
                foreach (Component c in go.components.ToArray()) { DestroyComponent(c); }
                foreach (Transform child in go.transform.children.ToArray()) { DestroyNow(child.gameObject); }
                if (go.transform.parentTransform != null) { go.transform.parentTransform.children.Remove(go.transform); }
                go.destroyed = true;
                objects.Remove(go);
            }
            else if (obj is Component c)
            {
                // Destroying a Transform is ignored here without a word. Unity also refuses, but
                // it logs an error.
                if (c is Transform) { return; }
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb && mb.awoken && c.gameObject.live)
            {
                StopCoroutines(mb);
                if (mb.enabled && c.gameObject.activeInHierarchy) { Invoke(mb, "OnDisable"); }
                Invoke(mb, "OnDestroy");
            }
            c.destroyed = true;
        }

        static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            foreach (Component c in go.components) { c.destroyed = true; }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine(owner, routine);
            coroutines.Add(co);
            co.Step();
            return co;
        }

        internal static void StopCoroutine(Coroutine co)
        {
            if (co == null) { return; }
            co.done = true;
            coroutines.Remove(co);
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in coroutines.Where(c => c.owner == owner).ToArray()) { StopCoroutine(co); }
        }

        static void StepCoroutines()
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done || co.owner.destroyed || co.owner.gameObject.destroyed) { coroutines.Remove(co); continue; }
                if (co.Ready()) { co.Step(); }
                if (co.done) { coroutines.Remove(co); }
            }
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float seconds) { this.seconds = seconds; }
    }

    public class AsyncOperation : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        object waitingFor;
        double resumeAt;
        int lastStepFrame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal bool Ready()
        {
            if (lastStepFrame == Time.frameCount) { return false; }
            switch (waitingFor)
            {
                case WaitForSeconds _: return Time.frameTimeValue + 1e-9 >= resumeAt;
                case WaitForSecondsRealtime _: return Time.realtimeValue + 1e-9 >= resumeAt;
                case Coroutine other: return other.done;
                // Any other yielded value, including null and an AsyncOperation, resumes on the
                // next frame. Unity keeps a coroutine waiting on an AsyncOperation until that
                // operation is done.
                default: return true;
            }
        }

        internal void Step()
        {
            lastStepFrame = Time.frameCount;
            while (!done)
            {
                if (stack.Count == 0) { done = true; return; }
                IEnumerator top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    done = true;
                    return;
                }
                if (!moved) { stack.Pop(); continue; }
                object current = top.Current;
                if (current is IEnumerator nested) { stack.Push(nested); continue; }
                waitingFor = current;
                if (current is WaitForSeconds w) { resumeAt = Time.frameTimeValue + w.seconds; }
                if (current is WaitForSecondsRealtime r) { resumeAt = Time.realtimeValue + r.seconds; }
                return;
            }
        }
    }

    public static class Time
    {
        internal static double frameTimeValue;
        internal static double fixedTimeValue;
        internal static double realtimeValue;
        internal static bool inFixedStep;
        static float frameDelta;

        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;
        public static float maximumDeltaTime = 0.3333333f;
        public static int frameCount { get; private set; }
        public static float unscaledDeltaTime { get; private set; }

        public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : frameDelta; } }
        public static float time { get { return (float)(inFixedStep ? fixedTimeValue : frameTimeValue); } }
        public static float unscaledTime { get { return (float)realtimeValue; } }
        public static float realtimeSinceStartup { get { return (float)realtimeValue; } }

        internal static void Reset()
        {
            frameTimeValue = fixedTimeValue = realtimeValue = 0;
            frameDelta = 0;
            unscaledDeltaTime = 0;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            inFixedStep = false;
        }

        internal static void BeginFrame()
        {
            frameCount++;
            // Every frame moves real time forward by exactly 1/60 s, whatever the wall clock does.
            // Unity measures the actual time between frames. With timeScale 1, Time.deltaTime
            // outside a fixed step is therefore always 1/60 s, because that is below
            // maximumDeltaTime.
            unscaledDeltaTime = (float)Engine.FrameSeconds;
            realtimeValue += Engine.FrameSeconds;
            frameDelta = Math.Min(unscaledDeltaTime, maximumDeltaTime) * timeScale;
            frameTimeValue += frameDelta;
        }
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) { return Engine.keysDown.Contains(key); }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2,
    }

    /// <summary>
    /// Instantiate: clones a whole hierarchy with its components' field values; references into the
    /// original hierarchy point into the clone.
    /// </summary>
    static class Cloner
    {
        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            if (ReferenceEquals(original, null) || original.destroyed)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            if (original is GameObject go) { return CloneGameObject(go, position, rotation); }
            if (original is Component c)
            {
                GameObject copy = CloneGameObject(c.gameObject, position, rotation);
                return copy.components[c.gameObject.components.IndexOf(c)];
            }
            Object asset = (Object)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, asset, new Dictionary<Object, Object>(), true);
            asset.name = original.name + "(Clone)";
            return asset;
        }

        static GameObject CloneGameObject(GameObject original, Vector3? position, Quaternion? rotation)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject copy = Copy(original, null, map, pairs);
            copy.name = original.name + "(Clone)";
            foreach (KeyValuePair<Component, Component> pair in pairs)
            {
                CopyFields(pair.Key, pair.Value, map, !(pair.Key is MonoBehaviour));
            }
            if (position.HasValue) { copy.transform.position = position.Value; }
            if (rotation.HasValue) { copy.transform.rotation = rotation.Value; }
            RegisterHierarchy(copy, SceneManager.GetActiveScene().handle);
            Engine.AwakenHierarchy(copy);
            return copy;
        }

        static void RegisterHierarchy(GameObject go, int scene)
        {
            Engine.Register(go, scene);
            foreach (Transform child in go.transform.children) { RegisterHierarchy(child.gameObject, scene); }
        }

        static GameObject Copy(GameObject original, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject go = new GameObject(original.name, false);
            go.tag = original.tag;
            go.layer = original.layer;
            go.active = original.active;
            Transform t = go.transform;
            t.localPositionValue = original.transform.localPositionValue;
            t.localRotationValue = original.transform.localRotationValue;
            t.localScaleValue = original.transform.localScaleValue;
            if (parent != null)
            {
                t.parentTransform = parent;
                parent.children.Add(t);
            }
            map[original] = go;
            map[original.transform] = t;
            foreach (Component c in original.components)
            {
                if (c is Transform) { continue; }
                Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.owner = go;
                go.components.Add(cc);
                map[c] = cc;
                pairs.Add(new KeyValuePair<Component, Component>(c, cc));
            }
            foreach (Transform child in original.transform.children)
            {
                Copy(child.gameObject, t, map, pairs);
            }
            return go;
        }

        static readonly Type[] engineBases = { typeof(Object), typeof(Component), typeof(MonoBehaviour) };

        /// <summary>
        /// Scripts keep their serialized fields (public or [SerializeField]); the engine's own
        /// components and assets keep all their state.
        /// </summary>
        internal static void CopyFields(Object from, Object to, Dictionary<Object, Object> map, bool allFields)
        {
            if (from is Behaviour b) { ((Behaviour)to).enabled = b.enabled; }
            for (Type type = from.GetType(); type != null && !engineBases.Contains(type) && type != typeof(Behaviour); type = type.BaseType)
            {
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly && !allFields) { continue; }
                    // The field's type is never checked. A script's public generic dictionary is
                    // copied entry by entry, and a public object of a plain class is shared
                    // between original and clone. Unity's Instantiate does not copy dictionaries
                    // and gives the clone its own copy of a [Serializable] class.
                    bool serialized = (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null) && !f.IsNotSerialized;
                    if (!allFields && !serialized) { continue; }
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) { return map.TryGetValue(o, out Object mapped) ? mapped : o; }
            if (value is Array array)
            {
                Array copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++) { copy.SetValue(Remap(copy.GetValue(i), map), i); }
                return copy;
            }
            if (value is IDictionary dict && value.GetType().IsGenericType)
            {
                IDictionary copy = (IDictionary)Activator.CreateInstance(value.GetType());
                foreach (DictionaryEntry e in dict) { copy[e.Key] = Remap(e.Value, map); }
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object e in list) { copy.Add(Remap(e, map)); }
                return copy;
            }
            return value;
        }
    }
}
