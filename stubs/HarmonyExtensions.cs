/*
 * Stand-in for the one member of the mod loader's Harmony fork that Lib.Harmony lacks:
 * UnpatchSelf, which hands on to Lib.Harmony's UnpatchAll for this instance's own id.
 */
namespace HarmonyLib;

/// <summary>
/// Extension members that the mod loader's Harmony has and Lib.Harmony does not.
/// </summary>
public static class HarmonyExtensions
{
    /// <summary>
    /// Removes every patch applied under this instance's id, and no other.
    /// </summary>
    public static void UnpatchSelf(this Harmony harmony)
    {
        harmony.UnpatchAll(harmony.Id);
    }
}
