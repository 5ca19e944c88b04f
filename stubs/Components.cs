// Stand-in for Unity's engine (not the real thing): rendering, physics and audio components,
// and the engine's static services (Debug, Application, JsonUtility, Screen, Cursor, Input).
// No renderer, no physics solver, no audio output: they keep what the game did so it can be read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public class Sprite : Object { }
    public class Texture2D : Object { }
    public class AudioClip : Object { }
    public class RuntimeAnimatorController : Object { }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Color color = Color.white;
        public Vector2 size = Vector2.one;
        public Bounds bounds => new Bounds(transform.position, size);
    }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        /// <summary>Triggers set so far, in order.</summary>
        public readonly List<string> triggers = new List<string>();

        public void SetFloat(string name, float value) => floats[name] = value;
        public void SetTrigger(string name) => triggers.Add(name);
    }

    public class Grid : Component
    {
        public Vector3 cellSize = Vector3.one;
        public Vector3 CellToWorld(Vector3Int cell) => transform.position + new Vector3(cell.x * cellSize.x, cell.y * cellSize.y, cell.z * cellSize.z);
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        /// <summary>
        /// Draws nothing here; in Unity this draws a wire box in the editor's scene view.
        /// </summary>
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float mass = 1, drag;
        private Vector2 force;

        public void AddForce(Vector2 force) => this.force += force;

        internal void Move(float deltaTime)
        {
            // Only applied forces and drag change the velocity. Unlike Unity's Rigidbody2D, no
            // gravity acts, and the step is taken once per frame rather than on a fixed timestep.
            velocity += force / mass * deltaTime;
            force = Vector2.zero;
            velocity *= 1 / (1 + drag * deltaTime);
            transform.position += (Vector3)(velocity * deltaTime);
        }
    }

    public class Collider2D : Behaviour { }

    public class Collision2D
    {
        public Collider2D collider { get; }
        public Collision2D(Collider2D collider) { this.collider = collider; }
    }

    public static class Physics2D
    {
        /// <summary>Contacts are delivered by the host, not detected, so there is nothing to leave out.</summary>
        public static void IgnoreCollision(Collider2D a, Collider2D b) { }

        /// <summary>Colliders on the mask's layers whose objects stand in the box.</summary>
        public static int OverlapBoxNonAlloc(Vector2 point, Vector2 size, float angle, Collider2D[] results, LayerMask layerMask)
        {
            int count = 0;
            foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
            {
                // Only the position of the collider's object is tested against the box, and angle
                // is ignored; Unity tests each collider's shape against the box rotated by angle.
                Vector2 d = c.transform.position - (Vector3)point;
                if (count < results.Length && c.enabled && (layerMask.value & (1 << c.gameObject.layer)) != 0
                    && Math.Abs(d.x) <= size.x / 2 && Math.Abs(d.y) <= size.y / 2)
                    results[count++] = c;
            }
            return count;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1;
        public bool isPlaying { get; private set; }
        /// <summary>Every clip played, one-shots and Play alike, in order.</summary>
        public readonly List<AudioClip> played = new List<AudioClip>();

        public void PlayOneShot(AudioClip clip) => played.Add(clip);
        public void Play() { isPlaying = true; played.Add(clip); }
        public void Pause() => isPlaying = false;
        public void Stop() => isPlaying = false;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1;
        public bool blocksRaycasts = true;
    }

    public enum CursorMode { Auto, ForceSoftware }

    public static class Cursor
    {
        /// <summary>The cursor texture shown now.</summary>
        public static Texture2D current { get; private set; }
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) => current = texture;
    }

    public static class Screen
    {
        public static bool fullScreen { get; set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine("[log] " + message);
        public static void LogWarning(object message) => Console.Error.WriteLine("[warning] " + message);
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
    }

    public static class Application
    {
        /// <summary>The folder that PERSISTENT_DATA_PATH names, else one in the user's local data.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unity-stand-in");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static void Quit() => Host.quitRequested = true;
    }

    /// <summary>Public and [SerializeField] fields, through System.Text.Json.</summary>
    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { FieldsOnly } }
        };

        private static void FieldsOnly(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object) return;
            info.Properties.Clear();
            foreach (FieldInfo f in info.Type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
                JsonPropertyInfo property = info.CreateJsonPropertyInfo(f.FieldType, f.Name);
                property.Get = f.GetValue;
                property.Set = f.SetValue;
                info.Properties.Add(property);
            }
        }

        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }

    public enum KeyCode { None, Escape, Mouse0 }

    /// <summary>The old input manager: keys pressed or released in this frame.</summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();

        internal static void Record(KeyCode key, bool pressed) => (pressed ? down : up).Add(key);
        internal static void Clear() { down.Clear(); up.Clear(); }
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
    }
}

namespace UnityEngine.UI
{
    public class Slider : Behaviour
    {
        public float minValue, maxValue = 1, value;
    }

    public class Text : Behaviour
    {
        public string text = "";
    }

    public class Image : Behaviour
    {
        public float fillAmount = 1;
    }
}

namespace UnityEngine.Tilemaps
{
    public class Tilemap : Component
    {
        public Color color = Color.white;
        public Grid layoutGrid => GetComponentInParent<Grid>();
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        public bool SetFloat(string name, float value) { parameters[name] = value; return true; }
        /// <summary>
        /// A parameter that was never set gives false here, whereas Unity's GetFloat reports the
        /// value of any exposed parameter.
        /// </summary>
        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>The scripts name this namespace; nothing of it is called.</summary>
    internal static class NamespaceHolder { }
}

namespace UnityEngine.UIElements
{
    /// <summary>The scripts name this namespace; nothing of it is called.</summary>
    internal static class NamespaceHolder { }
}
