// Stand-in for Unity's rendering, animation and audio components (UnityEngine). Nothing is drawn
// or played: they keep the values the scripts write. See README.md.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        Dictionary<string, float> parameters = new Dictionary<string, float>();

        /// <summary>
        /// Every name is accepted and stored, so this always returns true and GetFloat finds any
        /// name set here; Unity returns false for a name that is not an exposed parameter of the
        /// mixer.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) { return parameters.TryGetValue(name, out value); }
    }
}

namespace UnityEngine
{
    public enum LightShadows { None, Hard, Soft }

    public enum FogMode { Linear = 1, Exponential, ExponentialSquared }

    public class Shader : Object
    {
        static readonly Dictionary<string, Vector4> globals = new Dictionary<string, Vector4>();

        internal static void Reset() { globals.Clear(); }

        /// <summary>
        /// Any name gives a new shader carrying that name; Unity returns null when no shader of
        /// that name is found.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }

        public static void SetGlobalFloat(string name, float value) { globals[name] = new Vector4(value, 0, 0, 0); }

        public static float GetGlobalFloat(string name) { return globals.TryGetValue(name, out Vector4 v) ? v.x : 0f; }

        public static void SetGlobalVector(string name, Vector4 value) { globals[name] = value; }

        public static Vector4 GetGlobalVector(string name) { return globals.TryGetValue(name, out Vector4 v) ? v : Vector4.zero; }

    }

    public class Material : Object
    {
        Dictionary<string, Vector4> values = new Dictionary<string, Vector4>();
        public Shader shader;

        public Material() { }

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            values = new Dictionary<string, Vector4>(source.values);
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        public void SetFloat(string name, float value) { values[name] = new Vector4(value, 0, 0, 0); }

        public float GetFloat(string name) { return values.TryGetValue(name, out Vector4 v) ? v.x : 0f; }

        public void SetColor(string name, Color value) { values[name] = value; }

        public Color GetColor(string name) { return values.TryGetValue(name, out Vector4 v) ? (Color)v : new Color(0, 0, 0, 0); }
    }

    public class Renderer : Component
    {
        bool isEnabled = true;
        bool ownsMaterial;
        Material current;

        public bool enabled { get { return isEnabled; } set { isEnabled = value; } }

        public Material sharedMaterial { get { return current; } set { current = value; ownsMaterial = false; } }

        /// <summary>The renderer's own copy of its material, made on first use.</summary>
        public Material material
        {
            get
            {
                if (!ownsMaterial)
                {
                    current = current == null ? new Material() : new Material(current);
                    ownsMaterial = true;
                }
                return current;
            }
            set { sharedMaterial = value; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public class Mesh : Object
    {
        /// <summary>
        /// These are plain arrays handed out by reference, so writing mesh.vertices[i] changes the
        /// mesh here; Unity's vertices and colors getters return a copy on each call, which must be
        /// assigned back.
        /// </summary>
        public Vector3[] vertices = new Vector3[0];
        public Color[] colors = new Color[0];

        public int vertexCount { get { return vertices.Length; } }
    }

    public class MeshFilter : Component
    {
        bool ownsMesh;
        Mesh current;

        public Mesh sharedMesh { get { return current; } set { current = value; ownsMesh = false; } }

        public Mesh mesh
        {
            get
            {
                if (!ownsMesh)
                {
                    current = current == null ? new Mesh() : new Mesh { name = current.name, vertices = (Vector3[])current.vertices.Clone(), colors = (Color[])current.colors.Clone() };
                    ownsMesh = true;
                }
                return current;
            }
            set { sharedMesh = value; }
        }
    }

    public class LineRenderer : Renderer
    {
        public Vector3[] positions = new Vector3[0];
        public Color startColor = Color.white;
        public Color endColor = Color.white;
        public float startWidth = 1f;
        public float endWidth = 1f;

        public void SetVertexCount(int count) { Array.Resize(ref positions, count); }

        public void SetColors(Color start, Color end)
        {
            startColor = start;
            endColor = end;
        }

        public void SetWidth(float start, float end)
        {
            startWidth = start;
            endWidth = end;
        }

        public void SetPosition(int index, Vector3 position) { positions[index] = position; }
    }

    public class Light : Behaviour
    {
        public float intensity = 1f;
        public Color color = Color.white;
        public LightShadows shadows = LightShadows.None;
        public float shadowStrength = 1f;
        public float range = 10f;
    }

    public class LensFlare : Behaviour
    {
        public float brightness = 1f;
        public Color color = Color.white;
    }

    public static class RenderSettings
    {
        public static Material skybox;
        public static Color ambientLight;
        public static AmbientMode ambientMode;
        public static bool fog;
        public static Color fogColor;
        public static FogMode fogMode;
        public static float fogStartDistance;
        public static float fogEndDistance;
        public static float fogDensity;

        static RenderSettings() { Reset(); }

        internal static void Reset()
        {
            skybox = null;
            ambientLight = fogColor = Color.black;
            ambientMode = AmbientMode.Skybox;
            fog = false;
            fogMode = FogMode.ExponentialSquared;
            fogStartDistance = 0f;
            fogEndDistance = 300f;
            fogDensity = 0.01f;
        }
    }

    public class Camera : Behaviour
    {
        /// <summary>The enabled camera tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                return Engine.LiveObjects().Where(g => g.tag == "MainCamera" && g.activeInHierarchy)
                    .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
            }
        }
    }

    public class ParticleSystem : Component
    {
        public bool enableEmission = true;
        public float emissionRate = 10f;
        public Color startColor = Color.white;
        public float time;

        public void Simulate(float t, bool withChildren, bool restart)
        {
            // Only the time field moves: no particles are emitted or simulated, and withChildren
            // is ignored.
            time = restart ? t : time + t;
        }
    }

    public struct AnimatorStateInfo
    {
        internal string stateName;
        public float normalizedTime;

        public bool IsName(string name) { return stateName == name; }
    }

    /// <summary>Parameters by name and the current state; clips do not play.</summary>
    public class Animator : Behaviour
    {
        Dictionary<string, float> floats = new Dictionary<string, float>();
        Dictionary<string, int> ints = new Dictionary<string, int>();
        Dictionary<string, bool> bools = new Dictionary<string, bool>();
        public string state = "";
        public float speed = 1f;

        public void SetFloat(string name, float value) { floats[name] = value; }

        public float GetFloat(string name) { return floats.TryGetValue(name, out float v) ? v : 0f; }

        public void SetInteger(string name, int value) { ints[name] = value; }

        public int GetInteger(string name) { return ints.TryGetValue(name, out int v) ? v : 0; }

        public void SetBool(string name, bool value) { bools[name] = value; }

        public bool GetBool(string name) { return bools.TryGetValue(name, out bool v) && v; }

        /// <summary>
        /// Each Play and crossfade overload sets state at once; layer, normalized time and
        /// transition duration are ignored, and no clip ever advances.
        /// </summary>
        public void Play(string stateName) { state = stateName; }

        public void Play(string stateName, int layer) { state = stateName; }

        public void Play(string stateName, int layer, float normalizedTime) { state = stateName; }

        public void CrossFadeInFixedTime(string stateName, float transitionDuration) { state = stateName; }

        /// <summary>
        /// The layer index is ignored and normalizedTime in the returned info is always 0.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { stateName = state }; }
    }

    public class AnimationClip : Object
    {
        public float length = 1f;
    }

    public class AnimationState
    {
        public string name;
        public float speed = 1f;
        public float time;
    }

    public class Animation : Behaviour
    {
        public AnimationClip clip;
        Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

        public AnimationState this[string name]
        {
            get
            {
                // An unknown name creates and keeps a new state, where Unity gives null.
                if (!states.TryGetValue(name, out AnimationState s))
                {
                    s = new AnimationState { name = name };
                    states[name] = s;
                }
                return s;
            }
        }
    }

    public class Texture : Object
    {
        public int width;
        public int height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        Texture2D() { }

        /// <summary>A blank (black) PNG of the texture's size.</summary>
        public byte[] EncodeToPNG()
        {
            using (MemoryStream png = new MemoryStream())
            {
                png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
                byte[] header = new byte[13];
                WriteInt(header, 0, width);
                WriteInt(header, 4, height);
                header[8] = 8;
                header[9] = 2;
                WriteChunk(png, "IHDR", header);
                using (MemoryStream compressed = new MemoryStream())
                {
                    using (ZLibStream z = new ZLibStream(compressed, CompressionLevel.Optimal, true))
                    {
                        byte[] row = new byte[1 + width * 3];
                        for (int y = 0; y < height; y++) { z.Write(row, 0, row.Length); }
                    }
                    WriteChunk(png, "IDAT", compressed.ToArray());
                }
                WriteChunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        static void WriteInt(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            byte[] length = new byte[4];
            WriteInt(length, 0, data.Length);
            s.Write(length, 0, 4);
            byte[] body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            s.Write(body, 0, body.Length);
            uint crc = 0xffffffff;
            foreach (byte b in body)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) { crc = (crc & 1) != 0 ? 0xedb88320 ^ (crc >> 1) : crc >> 1; }
            }
            byte[] tail = new byte[4];
            WriteInt(tail, 0, (int)~crc);
            s.Write(tail, 0, 4);
        }
    }

    public class GUISkin : Object { }

    public static class Screen
    {
        /// <summary>
        /// The size is fixed at 320 by 180 and writable here; in Unity these report the real window
        /// size and are read-only.
        /// </summary>
        public static int width = 320;
        public static int height = 180;
    }

    public static class ScreenCapture
    {
        /// <summary>Writes a blank PNG of the screen's size times superSize.</summary>
        public static void CaptureScreenshot(string filename) { CaptureScreenshot(filename, 1); }

        /// <summary>
        /// Writes the file at once and creates its folder; Unity captures the frame only after it
        /// has finished rendering.
        /// </summary>
        public static void CaptureScreenshot(string filename, int superSize)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(filename));
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(filename, new Texture2D(Screen.width * superSize, Screen.height * superSize).EncodeToPNG());
        }
    }
}
