/*
 * Small working replacement for the mod loader's plugin base: a plugin names itself with
 * BepInPlugin, and its base class gives it a logger under that name and its own option file.
 */
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx;

/// <summary>
/// Names a plugin: its unique id, its display name and its version.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Class)]
public sealed class BepInPlugin : System.Attribute
{
    public BepInPlugin(string GUID, string Name, string Version)
    {
        this.GUID = GUID;
        this.Name = Name;
        this.Version = Version;
    }

    public string GUID { get; }

    public string Name { get; }

    public string Version { get; }
}

/// <summary>
/// Base of every plugin. Logger and Config are ready before the engine calls Awake.
/// </summary>
public abstract class BaseUnityPlugin : MonoBehaviour
{
    protected BaseUnityPlugin()
    {
        BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
        Logger = new ManualLogSource(info.Name);
        Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
    }

    protected ManualLogSource Logger { get; }

    protected ConfigFile Config { get; }
}
