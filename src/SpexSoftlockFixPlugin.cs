/*
 * Registers the mod's three server options and applies every Harmony patch in its assembly on
 * load, then removes those patches when the plugin is destroyed. The logger and options are
 * assigned before PatchAll because the patches read them as soon as they are active.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using RoR2;

namespace SpexSoftlockFix;

[BepInPlugin(Guid, Name, Version)]
public sealed class SpexSoftlockFixPlugin : BaseUnityPlugin
{
    public const string Guid = "peltatro.SpexSoftlockFix";
    public const string Name = "SPEX Softlock Fix";
    public const string Version = "0.1.3";

    /// <summary>
    /// These statics are shared with the patch classes, which read them directly on every call.
    /// </summary>
    internal static ManualLogSource Log;
    internal static ConfigEntry<bool> PreventSpexAnger;
    internal static ConfigEntry<bool> RefundExposedCerebellum;
    internal static ConfigEntry<bool> AnnounceRefund;

    private Harmony _harmony;

    private void Awake()
    {
        Log = Logger;
        PreventSpexAnger = Config.Bind(
            "Server", "PreventSpexAnger", true,
            "SPEX 不再因受击进入偷取状态, 也就不会把玩家踢出计算交易所。 | SPEX can no longer be angered into the steal state, so it never ejects players from the Computational Exchange.");
        RefundExposedCerebellum = Config.Bind(
            "Server", "RefundExposedCerebellum", true,
            "玩家供奉暴露小脑后仍被踢出时, 把暴露小脑返还给最初提交它的玩家。 | If the player is ejected after offering the Exposed Cerebellum, refund it to the player who offered it.");
        AnnounceRefund = Config.Bind(
            "Server", "AnnounceRefund", true,
            "返还暴露小脑时向全队广播一条提示。 | Broadcast a chat message to the team when a refund happens.");

        // Using the plugin Guid as the Harmony id lets UnpatchSelf remove only these patches.
        _harmony = new Harmony(Guid);
        _harmony.PatchAll(typeof(SpexSoftlockFixPlugin).Assembly);
        Log.LogInfo($"{Name} {Version} loaded.");
    }

    private void OnDestroy()
    {
        _harmony?.UnpatchSelf();
    }
}
