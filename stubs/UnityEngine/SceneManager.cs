// Plain stand-in for the Unity engine (not Unity's code): scenes, built by code that the host registers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement;

public struct Scene
{
    public string name;
}

public static class SceneManager
{
    private static readonly Dictionary<string, Action> _builders = new();
    private static string _activeScene, _pendingScene;

    // The host's code that builds a saved scene.
    public static void Register(string name, Action builder) => _builders[name] = builder;

    public static Scene GetActiveScene() => new() { name = _activeScene };

    public static void LoadScene(string name) => _pendingScene = name;

    internal static void LoadPending()
    {
        if (_pendingScene == null)
            return;
        Engine._objects.ToList().ForEach(Engine.DestroyNow);
        _activeScene = _pendingScene;
        _pendingScene = null;
        Engine._building = true;
        // An unregistered name throws here; Unity logs an error instead.
        _builders[_activeScene]();
        Engine._building = false;
        Engine._objects.ToList().ForEach(Engine.Awake);
        Console.WriteLine($"scene {_activeScene}");
    }
}
