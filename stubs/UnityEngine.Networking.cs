/*
 * Plain stand-in for the engine's networking flag that says this process is the server.
 */
namespace UnityEngine.Networking;

/// <summary>
/// Whether this process runs the server; the host sets it.
/// </summary>
public static class NetworkServer
{
    public static bool active { get; set; }
}
