// Plain stand-in for the Unity engine (not Unity's code): objects, coroutines, physics and the frame loop.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    public string name;
    internal bool _destroyed;

    public static implicit operator bool(Object obj) => obj != null && !obj._destroyed;

    public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
    {
        GameObject copy = new(original.name + "(Clone)");
        // The copy gets shallow clones of the components but no children, and it starts active
        // even when the original is inactive. Unity instead copies the child hierarchy and keeps
        // the original's active state.
        foreach (Component component in original._components.Skip(1))
        {
            Component clone = (Component)component.MemberwiseClone();
            clone.gameObject = copy;
            copy._components.Add(clone);
        }
        copy.transform.position = position;
        copy.transform.rotation = rotation;
        Engine.Awake(copy);
        return copy;
    }

    public static void Destroy(GameObject gameObject) => Engine._toDestroy.Add(gameObject);

    public static T FindFirstObjectByType<T>() => Engine.Components<T>().FirstOrDefault();
}

public class GameObject : Object
{
    internal readonly List<Component> _components = new();
    public string tag;
    public bool activeSelf { get; private set; } = true;
    public Transform transform => (Transform)_components[0];

    public GameObject(string name)
    {
        this.name = name;
        AddComponent<Transform>();
        Engine._objects.Add(this);
    }

    public T AddComponent<T>() where T : Component, new()
    {
        T component = new() { gameObject = this };
        _components.Add(component);
        Engine.Awake(this);
        return component;
    }

    public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();

    public void SetActive(bool value)
    {
        activeSelf = value;
        // Only this object's own flag changes: its children keep running, and no OnEnable or
        // OnDisable is sent. In Unity, deactivating a parent stops the whole hierarchy below it.
        Engine.Awake(this);
    }
}

public class Component : Object
{
    internal bool _awoken, _started;
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
    public bool CompareTag(string tag) => gameObject.tag == tag;

    public T GetComponentInChildren<T>() =>
        GetComponent<T>() ?? transform._children.Select(child => child.GetComponentInChildren<T>()).FirstOrDefault(found => found != null);
}

public class Behaviour : Component
{
    public bool enabled = true;
}

public class MonoBehaviour : Behaviour
{
    public Coroutine StartCoroutine(IEnumerator routine)
    {
        Coroutine coroutine = new() { _owner = this, _routine = routine };
        Engine._coroutines.Add(coroutine);
        Engine.Resume(coroutine);
        return coroutine;
    }

    public void StopCoroutine(Coroutine coroutine) => Engine._coroutines.Remove(coroutine);
}

public class Coroutine
{
    internal MonoBehaviour _owner;
    internal IEnumerator _routine;
    internal float _resumeAt;
}

public class WaitForSeconds(float seconds)
{
    internal readonly float _seconds = seconds;
}

// A child keeps its offset from its parent; rotation and scale are not passed down.
public class Transform : Component
{
    internal readonly List<Transform> _children = new();
    private Vector3 _localPosition;
    public Vector3 localScale = new(1, 1, 1);
    public Quaternion rotation;
    public Transform parent { get; private set; }

    public Vector3 position
    {
        get => parent ? parent.position + _localPosition : _localPosition;
        set => _localPosition = parent ? value - parent.position : value;
    }

    public void SetParent(Transform newParent)
    {
        Vector3 worldPosition = position;
        parent?._children.Remove(this);
        parent = newParent;
        newParent?._children.Add(this);
        position = worldPosition;
    }

    public void LookAt(Vector3 point) => rotation = Quaternion.LookRotation(point - position);
}

public static class Engine
{
    internal static readonly List<GameObject> _objects = new();
    internal static readonly List<Coroutine> _coroutines = new();
    internal static readonly List<GameObject> _toDestroy = new();
    private static readonly HashSet<(SphereCollider, SphereCollider)> _touching = new();
    internal static bool _building;

    public static IReadOnlyList<GameObject> objects => _objects;

    // One frame, which the host steps.
    public static void Step(float deltaTime)
    {
        List<Coroutine> running = _coroutines.ToList();
        Time.deltaTime = deltaTime;
        Time.time += deltaTime;
        foreach (MonoBehaviour behaviour in Components<MonoBehaviour>().Where(b => b.enabled && b._awoken && !b._started))
        {
            behaviour._started = true;
            Send(behaviour, "Start");
        }
        Physics();
        foreach (Behaviour behaviour in Components<Behaviour>().Where(b => b.enabled && b._awoken))
            Send(behaviour, "Update");
        foreach (Coroutine coroutine in running.Where(c => c._owner.gameObject.activeSelf && Time.time >= c._resumeAt))
        {
            if (_coroutines.Contains(coroutine))
                Resume(coroutine);
        }
        _toDestroy.ForEach(DestroyNow);
        _toDestroy.Clear();
        SceneManagement.SceneManager.LoadPending();
    }

    internal static List<T> Components<T>() => _objects.Where(o => o.activeSelf).SelectMany(o => o._components).OfType<T>().ToList();

    internal static void Resume(Coroutine coroutine)
    {
        // Any yielded value other than WaitForSeconds waits one frame, so a yielded nested
        // coroutine is not waited on, unlike in Unity.
        if (!coroutine._routine.MoveNext())
            _coroutines.Remove(coroutine);
        else
            coroutine._resumeAt = coroutine._routine.Current is WaitForSeconds wait ? Time.time + wait._seconds : 0;
    }

    // A scene's objects wake once it is built; others at once, or when first activated.
    internal static void Awake(GameObject gameObject)
    {
        foreach (Component component in gameObject._components.Where(c => !_building && gameObject.activeSelf && !c._awoken).ToList())
        {
            component._awoken = true;
            Send(component, "Awake");
        }
    }

    internal static void DestroyNow(GameObject gameObject)
    {
        if (gameObject._destroyed)
            return;
        gameObject.transform._children.ToList().ForEach(child => DestroyNow(child.gameObject));
        foreach (Component component in gameObject._components.Where(c => c._awoken))
            Send(component, "OnDestroy");
        gameObject._destroyed = true;
        gameObject._components.ForEach(c => c._destroyed = true);
        _objects.Remove(gameObject);
        _coroutines.RemoveAll(c => c._owner.gameObject == gameObject);
    }

    private static void Physics()
    {
        // Bodies move by their velocity alone, with no gravity even when useGravity is set, unlike
        // in Unity.
        foreach (Rigidbody body in Components<Rigidbody>().Where(b => !b.isKinematic && b.constraints != RigidbodyConstraints.FreezeAll))
            body.transform.position += body.linearVelocity * Time.deltaTime;
        List<SphereCollider> colliders = Components<SphereCollider>();
        for (int i = 0; i < colliders.Count; i++)
        {
            for (int j = i + 1; j < colliders.Count; j++)
            {
                SphereCollider a = colliders[i], b = colliders[j];
                bool overlapping = (a.transform.position - b.transform.position).magnitude < a.radius + b.radius;
                if (a.gameObject == b.gameObject || overlapping == _touching.Contains((a, b)))
                    continue;
                if (overlapping)
                    _touching.Add((a, b));
                else
                    _touching.Remove((a, b));
                // Only sphere colliders meet here, and no Rigidbody is needed. Two triggers report
                // nothing, and solid pairs get an enter message but never an exit. Unity needs a
                // Rigidbody on one side, reports trigger pairs and sends OnCollisionExit.
                if (a.isTrigger != b.isTrigger)
                {
                    SendAll(a.gameObject, overlapping ? "OnTriggerEnter" : "OnTriggerExit", b);
                    SendAll(b.gameObject, overlapping ? "OnTriggerEnter" : "OnTriggerExit", a);
                }
                else if (!a.isTrigger && overlapping)
                {
                    SendAll(a.gameObject, "OnCollisionEnter", new Collision(b));
                    SendAll(b.gameObject, "OnCollisionEnter", new Collision(a));
                }
            }
        }
    }

    private static void SendAll(GameObject target, string message, object argument) =>
        target._components.ToList().ForEach(component => Send(component, message, argument));

    // The engine calls its messages by name, private ones too.
    private static void Send(Component component, string message, params object[] arguments) =>
        component.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            ?.Invoke(component, BindingFlags.DoNotWrapExceptions, null, arguments, null);
}
