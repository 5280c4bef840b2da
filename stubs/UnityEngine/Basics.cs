// Stand-in for Unity's value types and services: vectors, colours, time, randomness, logging,
// input, the camera, 2D raycasts, colliders, renderers and the application.
using System;
using System.Linq;

namespace UnityEngine
{
    [Serializable]
    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        /// <summary>
        /// Unlike Unity, which treats two vectors as equal when they differ by a tiny tolerance,
        /// this comparison is exact, so values that differ only by float rounding compare unequal
        /// here.
        /// </summary>
        public static bool operator ==(Vector3 a, Vector3 b) { return a.x == b.x && a.y == b.y && a.z == b.z; }
        public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }
        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
        public override bool Equals(object other) { return other is Vector3 v && this == v; }
        public override int GetHashCode() { return HashCode.Combine(x, y, z); }
        public override string ToString() { return $"({x:0.0}, {y:0.0}, {z:0.0})"; }
    }

    [Serializable]
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero { get { return new Vector2(0, 0); } }
    }

    [Serializable]
    public struct Quaternion
    {
        public float x, y, z, w;
        public static Quaternion identity { get { return new Quaternion { w = 1 }; } }
    }

    [Serializable]
    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white { get { return new Color(1, 1, 1); } }
        public static Color black { get { return new Color(0, 0, 0); } }
        public static Color gray { get { return new Color(0.5f, 0.5f, 0.5f); } }
        public static Color red { get { return new Color(1, 0, 0); } }
        /// <summary>
        /// Unlike Unity, which compares colours approximately, this comparison is exact, component
        /// by component.
        /// </summary>
        public static bool operator ==(Color a, Color b) { return a.r == b.r && a.g == b.g && a.b == b.b && a.a == b.a; }
        public static bool operator !=(Color a, Color b) { return !(a == b); }
        public override bool Equals(object other) { return other is Color c && this == c; }
        public override int GetHashCode() { return HashCode.Combine(r, g, b, a); }
        public override string ToString() { return $"RGBA({r:0.00}, {g:0.00}, {b:0.00}, {a:0.00})"; }
    }

    public static class Mathf
    {
        public static int Min(int a, int b) { return Math.Min(a, b); }
    }

    public static class Time
    {
        internal static double elapsed;
        public static float deltaTime { get; internal set; }
        public static float time { get { return (float)elapsed; } }
    }

    public static class Random
    {
        static System.Random generator = new System.Random();
        public static void InitState(int seed) { generator = new System.Random(seed); }
        public static int Range(int minInclusive, int maxExclusive) { return maxExclusive <= minInclusive ? minInclusive : generator.Next(minInclusive, maxExclusive); }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.Error.WriteLine(message); }
        public static void Log(object message, Object context) { Console.Error.WriteLine(message); }
        public static void LogFormat(string format, params object[] args) { Console.Error.WriteLine(format, args); }
        public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
        public static void LogException(Exception exception)
        {
            Engine.Exceptions.Add(exception);
            Console.Error.WriteLine("Exception: " + exception);
        }
    }

    public static class Application
    {
        public static void Quit() { Engine.QuitRequested = true; }
        /// <summary>
        /// Unity opens the URL in the system browser; this stub only prints it to standard output.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("OpenURL " + url); }
    }

    public static class Input
    {
        internal static bool mouseDown;
        public static Vector3 mousePosition { get; internal set; }
        /// <summary>
        /// Only the left button (0) can ever read as pressed here; Unity also reports the right (1)
        /// and middle (2) buttons, which this stub always reports as not pressed.
        /// </summary>
        public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }
    }

    /// <summary>The stand-in's screen is the world plane.</summary>
    public class Camera : Behaviour
    {
        public static Camera main { get { return GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>(); } }
        public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
    }

    public class Collider2D : Behaviour
    {
        public Vector2 size = new Vector2(1, 1);

        internal bool Holds(Vector2 point)
        {
            Vector3 centre = transform.position;
            return Math.Abs(point.x - centre.x) <= size.x / 2 && Math.Abs(point.y - centre.y) <= size.y / 2;
        }
    }

    public class BoxCollider2D : Collider2D { }

    public class Collider : Behaviour
    {
        public bool isTrigger;
        public Vector3 size = new Vector3(1, 1, 1);

        internal bool Overlaps(Collider other)
        {
            Vector3 a = transform.position, b = other.transform.position;
            return Math.Abs(a.x - b.x) * 2 < size.x + other.size.x && Math.Abs(a.y - b.y) * 2 < size.y + other.size.y
                && Math.Abs(a.z - b.z) * 2 < size.z + other.size.z;
        }
    }

    public class BoxCollider : Collider { }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Transform transform { get { return collider == null ? null : collider.transform; } }
        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    public static class Physics2D
    {
        /// <summary>With a zero direction: the active collider that holds the point.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance)
        {
            // Unity casts along the ray and returns the first collider it meets. This stub ignores
            // direction and distance, so every call is a point test at origin, and where colliders
            // overlap it returns the last one that Engine.Components yields.
            Collider2D hit = Engine.Components().OfType<Collider2D>().LastOrDefault(c => c.enabled && c.gameObject.activeInHierarchy && c.Holds(origin));
            return new RaycastHit2D { collider = hit };
        }
    }

    public class Sprite : Object
    {
        public Sprite(string name) { this.name = name; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class AsyncOperation
    {
        public bool isDone { get; private set; }
        public float progress { get; private set; }
        public event Action<AsyncOperation> completed;

        internal void Done()
        {
            isDone = true;
            progress = 1;
            completed?.Invoke(this);
        }
    }
}
