// Plain stand-in for the Unity engine (not Unity's code): vectors, rotations, time, randomness, logging, attributes.
using System;

namespace UnityEngine;

public struct Vector2
{
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
    public float magnitude => MathF.Sqrt(x * x + y * y);
    public Vector2 normalized => magnitude > 1e-5f ? this * (1 / magnitude) : default;
    public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
    public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.x - b.x, a.y - b.y);
    public static Vector2 operator *(Vector2 a, float d) => new(a.x * d, a.y * d);
}

public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public static Vector3 zero => default;
    public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
    public Vector3 normalized => magnitude > 1e-5f ? this * (1 / magnitude) : zero;
    public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Math.Clamp(t, 0, 1);
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator -(Vector3 a) => new(-a.x, -a.y, -a.z);
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
    public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
}

// A rotation kept as its Euler angles in degrees, applied as Unity's: about z, then x, then y.
public struct Quaternion
{
    private Vector3 _angles;
    public static Quaternion identity => default;
    public Vector3 eulerAngles => _angles;
    public static Quaternion Euler(float x, float y, float z) => new() { _angles = new Vector3(x, y, z) };

    /// <summary>
    /// Keeps only the heading about the vertical axis, unlike Unity, which also pitches toward a
    /// forward that rises or falls.
    /// </summary>
    public static Quaternion LookRotation(Vector3 forward) => Euler(0, MathF.Atan2(forward.x, forward.z) * 180 / MathF.PI, 0);

    public static Vector3 operator *(Quaternion rotation, Vector3 v)
    {
        Vector3 a = rotation._angles * (MathF.PI / 180);
        v = new Vector3(v.x * MathF.Cos(a.z) - v.y * MathF.Sin(a.z), v.x * MathF.Sin(a.z) + v.y * MathF.Cos(a.z), v.z);
        v = new Vector3(v.x, v.y * MathF.Cos(a.x) - v.z * MathF.Sin(a.x), v.y * MathF.Sin(a.x) + v.z * MathF.Cos(a.x));
        return new Vector3(v.x * MathF.Cos(a.y) + v.z * MathF.Sin(a.y), v.y, v.z * MathF.Cos(a.y) - v.x * MathF.Sin(a.y));
    }
}

public struct Color
{
    /// <summary>
    /// Both stay all-zero here, while Unity's red and blue are opaque colors.
    /// </summary>
    public static Color red, blue;
}

public static class Time
{
    public static float deltaTime { get; internal set; }
    public static float time { get; internal set; }
}

public static class Random
{
    /// <summary>
    /// Seeded with 0, so every run draws the same points, unlike Unity, whose seed changes between
    /// runs.
    /// </summary>
    private static readonly System.Random _random = new(0);

    public static Vector2 insideUnitCircle => Point(_random.NextSingle() * 2 * MathF.PI, MathF.Sqrt(_random.NextSingle()));

    private static Vector2 Point(float angle, float radius) => new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * radius;
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
    public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0) { }
}

public class SerializeField : Attribute { }
public class HeaderAttribute(string header) : Attribute { }
public class RangeAttribute(float min, float max) : Attribute { }
public class RequireComponent(Type type) : Attribute { }
