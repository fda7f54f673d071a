/*
 * Plain stand-in for the engine: objects that can be destroyed, game objects holding components,
 * and the engine's calls to Awake and OnDestroy.
 */
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

/// <summary>
/// Base of everything the engine owns. Tests as false when null or destroyed.
/// </summary>
public class Object
{
    private bool _destroyed;

    public string name { get; set; }

    public static implicit operator bool(Object exists)
    {
        return exists is not null && !exists._destroyed;
    }

    /// <summary>
    /// Destroys the object and, as the engine does, calls its OnDestroy.
    /// </summary>
    public static void Destroy(Object obj)
    {
        obj._destroyed = true;
        Message(obj, "OnDestroy");
    }

    /// <summary>
    /// Calls a message method such as Awake, whatever its access, if the object declares one.
    /// </summary>
    internal static void Message(Object obj, string method)
    {
        obj.GetType()
            .GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            ?.Invoke(obj, null);
    }
}

/// <summary>
/// An object in the scene, holding components.
/// </summary>
public class GameObject : Object
{
    private readonly List<Component> _components = new List<Component>();

    public GameObject(string name)
    {
        this.name = name;
    }

    /// <summary>
    /// Adds a component, which takes this object's name, and calls its Awake.
    /// </summary>
    public T AddComponent<T>() where T : Component, new()
    {
        T component = new T { gameObject = this, name = name };
        _components.Add(component);
        Message(component, "Awake");
        return component;
    }

    public T GetComponent<T>() where T : Component
    {
        return _components.Find(c => c is T) as T;
    }
}

/// <summary>
/// A part of a game object.
/// </summary>
public class Component : Object
{
    public GameObject gameObject { get; internal set; }

    public T GetComponent<T>() where T : Component
    {
        return gameObject.GetComponent<T>();
    }
}

/// <summary>
/// A scripted component.
/// </summary>
public class MonoBehaviour : Component
{
}
