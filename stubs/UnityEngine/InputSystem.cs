// Plain stand-in for Unity's Input System (not Unity's code): actions from the .inputactions file, driven by path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine.InputSystem;

public class InputAction
{
    /// <summary>
    /// Empty here, unlike Unity's, which carries ReadValue and the triggering control. Callbacks
    /// get default and must read the action itself.
    /// </summary>
    public struct CallbackContext { }

    internal string _name, _type;
    internal readonly List<string> _paths = new();
    internal object _value;
    internal bool _enabled = true;

    public event Action<CallbackContext> started, performed, canceled;

    public void Enable() => _enabled = true;
    public void Disable() => _enabled = false;
    /// <summary>
    /// A stored value of another type gives default here, where Unity throws.
    /// </summary>
    public T ReadValue<T>() where T : struct => _value is T value ? value : default;

    internal void Press()
    {
        started?.Invoke(default);
        performed?.Invoke(default);
    }

    internal void Release() => canceled?.Invoke(default);
}

public class InputActionAsset
{
    internal readonly List<InputAction> _actions = new();

    public InputAction FindAction(string name, bool throwIfNotFound = false) =>
        _actions.FirstOrDefault(a => a._name == name) ?? (throwIfNotFound ? throw new ArgumentException($"no action {name}") : null);
}

public static class InputSystem
{
    private static InputActionAsset _actions;

    public static InputActionAsset actions => _actions ??= Load();

    private static InputActionAsset Load()
    {
        InputActionAsset asset = new();
        using JsonDocument json = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "InputSystem_Actions.inputactions")));
        foreach (JsonElement map in json.RootElement.GetProperty("maps").EnumerateArray())
        {
            foreach (JsonElement action in map.GetProperty("actions").EnumerateArray())
                asset._actions.Add(new InputAction { _name = action.GetProperty("name").GetString(), _type = action.GetProperty("type").GetString() });
            foreach (JsonElement binding in map.GetProperty("bindings").EnumerateArray())
                asset.FindAction(binding.GetProperty("action").GetString(), true)._paths.Add(binding.GetProperty("path").GetString());
        }
        return asset;
    }

    public static void Press(string path) => Buttons(path).ForEach(action => action.Press());
    public static void Release(string path) => Buttons(path).ForEach(action => action.Release());
    public static void Move(string path, Vector2 value) => Bound(path).ForEach(action => action._value = value);

    private static List<InputAction> Bound(string path) => actions._actions.Where(a => a._paths.Contains(path)).ToList();
    private static List<InputAction> Buttons(string path) => Bound(path).Where(a => a._enabled && a._type == "Button").ToList();
}
