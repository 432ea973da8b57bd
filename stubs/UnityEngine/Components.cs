// Stand-in for the Unity engine: time, input, screen, logging, camera, physics, rendering, audio
// and the other built-in components and assets the game uses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Fixed at 1/60 here, whereas Unity's deltaTime is the measured length of the last frame.
        /// </summary>
        public static float deltaTime = 1f / 60f;
        public static float time;
    }

    public static class Input
    {
        public static Vector3 mousePosition { get { return Engine.mousePosition; } }
        public static bool GetMouseButtonDown(int button) { return Engine.mouseDown[button]; }
        public static bool GetKeyDown(KeyCode key) { return Engine.keysDown.Contains(key); }
    }

    public static class Screen
    {
        public static int width = 1920;
        public static int height = 1080;
    }

    public static class Application
    {
        public static void Quit() { Engine.quitRequested = true; }
    }

    public static class Debug
    {
        public static TextWriter output = Console.Out;
        public static void Log(object message) { output.WriteLine(message); }
        public static void LogException(Exception e)
        {
            output.WriteLine("exception: " + e.GetType().Name + ": " + e.Message + " " + e.StackTrace?.Split('\n')[0].Trim());
        }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
    }

    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                foreach (GameObject go in Engine.AllActive())
                    if (go.tag == "MainCamera" && go.GetComponent<Camera>() is Camera c && c.enabled) return c;
                return null;
            }
        }

        /// <summary>The screen point is read as world x/z; the ray goes straight down onto it.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            // Ignores the camera's position, rotation and projection. Unity instead casts from the
            // camera through that screen point.
            return new Ray(new Vector3(position.x, 50f, position.y), Vector3.down);
        }
    }

    public struct Bounds
    {
        public Vector3 center, extents;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
        public Vector3 min { get { return center - extents; } }
        public Vector3 max { get { return center + extents; } }

        /// <summary>Slab test; gives the distance along the ray to the box, or false.</summary>
        public bool IntersectRay(Ray ray, out float distance)
        {
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            float[] o = { ray.origin.x, ray.origin.y, ray.origin.z }, d = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] lo = { min.x, min.y, min.z }, hi = { max.x, max.y, max.z };
            distance = 0;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) return false;
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            if (near > far || far < 0) return false;
            distance = Math.Max(near, 0);
            return true;
        }
    }

    public class Collider : Component
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        public Bounds bounds
        {
            get
            {
                Vector3 s = transform.localScale;
                return new Bounds(transform.position + center, new Vector3(size.x * s.x, size.y * s.y, size.z * s.z));
            }
        }
    }

    public class BoxCollider : Collider { }

    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
        {
            hit = default(RaycastHit);
            bool found = false;
            foreach (GameObject go in Engine.AllActive())
            {
                if ((layerMask & (1 << go.layer)) == 0) continue;
                foreach (Collider c in go.GetComponents<Collider>())
                    if (c.bounds.IntersectRay(ray, out float d) && d <= maxDistance && (!found || d < hit.distance))
                    {
                        hit = new RaycastHit { collider = c, distance = d };
                        found = true;
                    }
            }
            return found;
        }
    }

    public static class LayerMask
    {
        static string[] layers;

        /// <summary>Layer names as ProjectSettings/TagManager.asset lists them.</summary>
        static string[] Layers()
        {
            if (layers != null) return layers;
            var names = new List<string>();
            bool inLayers = false;
            foreach (string line in File.ReadAllLines(Path.Combine(Engine.ProjectRoot, "ProjectSettings", "TagManager.asset")))
            {
                if (line.Trim().EndsWith(":")) { inLayers = line.Trim() == "layers:"; continue; }
                if (inLayers && line.TrimStart().StartsWith("-")) names.Add(line.Trim().Substring(1).Trim());
                else inLayers = false;
            }
            return layers = names.ToArray();
        }

        public static int NameToLayer(string layerName) { return Array.IndexOf(Layers(), layerName); }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
                if (NameToLayer(n) >= 0) mask |= 1 << NameToLayer(n);
            return mask;
        }
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public Material() { }
        public Material(Material source) { color = source.color; name = source.name; }
    }

    public class Renderer : Component
    {
        [SerializeField] Material m_Material;
        bool ownCopy;

        /// <summary>The renderer's own copy of its material, made on first use.</summary>
        public Material material
        {
            get
            {
                if (!ownCopy) { m_Material = m_Material == null ? new Material() : new Material(m_Material); ownCopy = true; }
                return m_Material;
            }
            set { m_Material = value; ownCopy = true; }
        }
        public Material sharedMaterial { get { return m_Material; } set { m_Material = value; ownCopy = false; } }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
    }

    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        /// <summary>No sound device: playing changes nothing.</summary>
        public void Play() { }
    }

    /// <summary>No particles are simulated, so a system holds none.</summary>
    public class ParticleSystem : Component
    {
        /// <summary>
        /// Always 0 here, unlike Unity, where it counts the live particles.
        /// </summary>
        public int particleCount { get { return 0; } }
    }

    public class Texture2D : Object { }

    public class Sprite : Object { }
}
