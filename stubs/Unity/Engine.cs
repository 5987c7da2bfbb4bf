// Stand-in for the Unity engine (UnityEngine): time, input, focus, physics settings, resources, IMGUI and the math
// types. Each change to the time scale or the gravity prints one line, and GUI keeps what OnGUI drew this frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode { None, A, D, S, W, F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, Mouse0, Mouse1 }

    public static class Time
    {
        static float s_timeScale = 1f;
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }

        public static float timeScale
        {
            get => s_timeScale;
            set
            {
                if (value != s_timeScale) Console.WriteLine($"[Unity] Time.timeScale {s_timeScale:0.##} -> {value:0.##}");
                s_timeScale = value;
            }
        }
    }

    public static class Physics
    {
        static Vector3 s_gravity = new Vector3(0f, -9.81f, 0f);

        public static Vector3 gravity
        {
            get => s_gravity;
            set
            {
                if (value != s_gravity) Console.WriteLine($"[Unity] Physics.gravity {s_gravity} -> {value}");
                s_gravity = value;
            }
        }
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> Pressed = new();

        /// <summary>Presses a key for the next frame (the stand-in's keyboard and mouse).</summary>
        public static void Press(KeyCode key) => Pressed.Add(key);

        public static bool GetKeyDown(KeyCode key) => Pressed.Contains(key);
    }

    public static class Application
    {
        public static bool isFocused { get; internal set; } = true;
    }

    public static class Resources
    {
        static readonly Dictionary<string, List<Object>> s_assets = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>Puts an asset under a resources path, as the game's build would.</summary>
        public static void Add(string path, Object asset)
        {
            if (asset is GameObject go) go.MakeAsset();
            var folder = path.Contains('/') ? path[..path.LastIndexOf('/')] : "";
            foreach (var key in new[] { path, folder })
            {
                if (!s_assets.TryGetValue(key, out var list)) s_assets[key] = list = new List<Object>();
                list.Add(asset);
            }
        }

        public static T Load<T>(string path) where T : Object
            => s_assets.TryGetValue(path, out var list) ? list.OfType<T>().FirstOrDefault() : null;

        public static T[] LoadAll<T>(string path) where T : Object
            => s_assets.TryGetValue(path, out var list) ? list.OfType<T>().Distinct().ToArray() : Array.Empty<T>();
    }

    public static class Screen
    {
        public static int width => 1920;
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public static class GUI
    {
        /// <summary>The text drawn in the current frame's OnGUI, in order.</summary>
        public static readonly List<string> Drawn = new();

        public static void Label(Rect position, string text) => Drawn.Add(text);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public float magnitude => MathF.Sqrt(x * x + y * y);
        public Vector2 normalized => magnitude > 1e-5f ? this * (1f / magnitude) : default;
        public static Vector2 operator *(Vector2 v, float f) => new Vector2(v.x * f, v.y * f);
    }

    public struct Vector2Int
    {
        public int x, y;
        public Vector2Int(int x, int y) { this.x = x; this.y = y; }
    }

    public struct Vector3 : IEquatable<Vector3>
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => default;
        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
        public static Vector3 operator /(Vector3 a, float f) => new Vector3(a.x / f, a.y / f, a.z / f);
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).magnitude < 1e-5f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public bool Equals(Vector3 other) => this == other;
        public override bool Equals(object obj) => obj is Vector3 v && this == v;
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
    }

    public struct Quaternion
    {
        public static Quaternion identity => default;
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public static class Mathf
    {
        public const float PI = MathF.PI;
        public static float Cos(float f) => MathF.Cos(f);
        public static float Sin(float f) => MathF.Sin(f);
        public static float Abs(float f) => MathF.Abs(f);
        public static float Max(float a, float b) => MathF.Max(a, b);
    }

    public static class Random
    {
        static readonly System.Random s_random = new();
        public static float value => (float)s_random.NextDouble();
        public static int Range(int minInclusive, int maxExclusive) => s_random.Next(minInclusive, maxExclusive);

        public static Vector2 insideUnitCircle
        {
            get
            {
                var angle = value * 2f * MathF.PI;
                var radius = MathF.Sqrt(value);
                return new Vector2(MathF.Cos(angle) * radius, MathF.Sin(angle) * radius);
            }
        }
    }
}
