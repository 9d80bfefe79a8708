// Stand-in for the Unity engine's (UnityEngine) services: time, screen and mouse state, the
// top-down camera, ray casts against box colliders, saved prefs, the application (browser and
// level loads), sound and the log. A plain replacement written from its callers in src/ and
// example/; the browser and the speaker are a printed line each.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float time, deltaTime, timeScale = 1;

        /// <summary>The real step of the frame, which goes on while the game is paused.</summary>
        public static float unscaledDeltaTime;
    }

    /// <summary>Set by the host.</summary>
    public static class Screen
    {
        public static int width, height;
    }

    /// <summary>The mouse buttons held, and released this frame: set by the host.</summary>
    public static class Input
    {
        public static bool[] buttonHeld = new bool[3], buttonUp = new bool[3];

        public static bool GetMouseButton(int button) { return buttonHeld[button]; }
        public static bool GetMouseButtonUp(int button) { return buttonUp[button]; }
    }

    /// <summary>A plain top-down view: screen x is world x and screen y is world z, centred on the
    /// camera's position, at pixelsPerUnit screen pixels a world unit.</summary>
    public class Camera : Behaviour
    {
        public const float pixelsPerUnit = 10;
        public float nearClipPlane = 0.3f, farClipPlane = 150;

        public static Camera main { get { return (Camera)Object.FindObjectsOfType(typeof(Camera)).FirstOrDefault(); } }

        public Ray ScreenPointToRay(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Ray(new Vector3(c.x + (p.x - Screen.width / 2f) / pixelsPerUnit, c.y, c.z + (p.y - Screen.height / 2f) / pixelsPerUnit), new Vector3(0, -1, 0));
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3((p.x - c.x) * pixelsPerUnit + Screen.width / 2f, (p.z - c.z) * pixelsPerUnit + Screen.height / 2f, c.y - p.y);
        }
    }

    public struct Ray
    {
        public Vector3 origin, direction;

        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
    }

    /// <summary>A box, centred at the object's position plus center; turning and scale are not
    /// applied.</summary>
    public class Collider : Component
    {
        public Vector3 center, size = new Vector3(1, 1, 1);
    }

    public static class Physics
    {
        /// <summary>The nearest box of an active object along the ray.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hit)
        {
            hit = new RaycastHit();
            float nearest = float.MaxValue;
            foreach (Collider c in Object.FindObjectsOfType(typeof(Collider)))
            {
                Vector3 low = c.transform.position + c.center - c.size * 0.5f, high = low + c.size;
                float enter = 0, exit = float.MaxValue;
                for (int i = 0; i < 3; i++)
                {
                    float o = ray.origin[i], d = ray.direction[i];
                    if (d == 0)
                    {
                        exit = o < low[i] || o > high[i] ? -1 : exit;
                        continue;
                    }
                    float t1 = (low[i] - o) / d, t2 = (high[i] - o) / d;
                    enter = Math.Max(enter, Math.Min(t1, t2));
                    exit = Math.Min(exit, Math.Max(t1, t2));
                }
                if (enter <= exit && enter < nearest)
                {
                    nearest = enter;
                    hit.collider = c;
                    hit.point = ray.origin + ray.direction * enter;
                }
            }
            return hit.collider != null;
        }
    }

    /// <summary>Kept in a key=value file named by the environment variable PLAYER_PREFS, or in
    /// memory while it is unset.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, int> prefs;
        static string path = Environment.GetEnvironmentVariable("PLAYER_PREFS");

        static Dictionary<string, int> Prefs
        {
            get
            {
                if (prefs == null)
                {
                    prefs = path != null && File.Exists(path)
                        ? File.ReadAllLines(path).Select(l => l.Split('=')).ToDictionary(kv => kv[0], kv => int.Parse(kv[1]))
                        : new Dictionary<string, int>();
                }
                return prefs;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) { return Prefs.TryGetValue(key, out int value) ? value : defaultValue; }

        public static bool HasKey(string key) { return Prefs.ContainsKey(key); }

        public static void SetInt(string key, int value)
        {
            Prefs[key] = value;
            Save();
        }

        public static void DeleteAll()
        {
            Prefs.Clear();
            Save();
        }

        static void Save()
        {
            if (path != null)
            {
                File.WriteAllLines(path, prefs.Select(kv => kv.Key + "=" + kv.Value));
            }
        }
    }

    public static class Application
    {
        /// <summary>The level the host loaded, and the one the game asked for (the host loads it).</summary>
        public static string loadedLevelName, levelToLoad;

        public static void OpenURL(string url) { Console.WriteLine("OpenURL " + url); }

        public static void LoadLevel(string name)
        {
            Console.WriteLine("LoadLevel " + name);
            levelToLoad = name;
        }
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1)
        {
            Console.WriteLine("Sound " + clip.name + " at " + position + " volume " + volume.ToString("0.00", CultureInfo.InvariantCulture));
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.Error.WriteLine(message); }
        public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
    }
}
