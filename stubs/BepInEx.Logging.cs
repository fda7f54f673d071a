/*
 * Small working replacement for the mod loader's log source: prints each message to the console
 * with its level and the name of its source.
 */
using System;

namespace BepInEx.Logging;

/// <summary>
/// A named source of log messages.
/// </summary>
public class ManualLogSource
{
    public ManualLogSource(string sourceName)
    {
        SourceName = sourceName;
    }

    public string SourceName { get; }

    public void LogDebug(object data)
    {
        Log("Debug", data);
    }

    public void LogInfo(object data)
    {
        Log("Info", data);
    }

    private void Log(string level, object data)
    {
        Console.WriteLine($"[{level,-7}:{SourceName}] {data}");
    }
}
