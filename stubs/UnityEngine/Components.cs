// Plain stand-in for the Unity engine (not Unity's code): components. Sounds and animation triggers are printed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public enum ForceMode { Impulse }
public enum RigidbodyConstraints { None, FreezeAll }

public class Rigidbody : Component
{
    public Vector3 linearVelocity;
    public bool isKinematic, useGravity = true;
    public RigidbodyConstraints constraints;

    /// <summary>
    /// Adds the force straight to the velocity whatever the mode, unlike Unity, which divides an
    /// impulse by the body's mass. The two agree only at Unity's default mass of 1.
    /// </summary>
    public void AddForce(Vector3 force, ForceMode mode) => linearVelocity += force;
}

public class Collider : Component
{
    public bool isTrigger;
}

public class SphereCollider : Collider
{
    public float radius = 0.5f;
}

public class Collision(Collider other)
{
    public Transform transform => other.transform;
}

public class Renderer : Component
{
    public bool enabled = true;
    public Material material;
}

public class MeshRenderer : Renderer { }
public class LineRenderer : Renderer { }

public class Material : Object
{
    private readonly Dictionary<string, float> _floats = new();
    public void SetFloat(string property, float value) => _floats[property] = value;
    public float GetFloat(string property) => _floats.GetValueOrDefault(property);
}

public class ParticleSystem : Component
{
    public bool isPlaying { get; private set; }
    public void Play() => isPlaying = true;
    public void Stop() => isPlaying = false;
}

public class Camera : Behaviour
{
    public static Camera main => Engine.Components<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));
}

public class Animator : Behaviour
{
    private static readonly Dictionary<int, string> _names = new();

    public static int StringToHash(string name)
    {
        _names[name.GetHashCode()] = name;
        return name.GetHashCode();
    }

    public void SetTrigger(int id) => Console.WriteLine($"{gameObject.name} trigger {_names[id]}");
}

public class AudioClip : Object { }

public class AudioSource : Behaviour
{
    public void PlayOneShot(AudioClip clip) => Console.WriteLine($"sfx {clip.name}");
}

public class CanvasGroup : Behaviour
{
    public float alpha;
}
