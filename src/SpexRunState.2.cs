using HarmonyLib;
using RoR2;
using UnityEngine.Networking;

namespace SpexSoftlockFix;

/// <summary>
/// Remembers which player offered the Exposed Cerebellum in the current run. The memory
/// is cleared whenever a new Run instance is seen.
/// </summary>
internal static class SpexRunState
{
    private static Run _run;
    private static CharacterMaster _submitter;

    /// <summary>
    /// The player who last offered the Exposed Cerebellum in this run, or null.
    /// </summary>
    internal static CharacterMaster Submitter
    {
        get
        {
            Sync();
            return _submitter;
        }
    }

    internal static void Record(CharacterMaster master)
    {
        Sync();
        _submitter = master;
    }

    private static void Sync()
    {
        if (Run.instance != _run)
        {
            _run = Run.instance;
            _submitter = null;
        }
    }
}

/// <summary>
/// Blocks SPEX's hurt-state transition so that a hit can no longer switch it into its steal state.
/// </summary>
[HarmonyPatch(typeof(SetStateOnHurt), "SetPain")]
internal static class PreventHurtStealPatch
{
    [HarmonyPrefix]
    private static bool Prefix(SetStateOnHurt __instance)
    {
        if (!SpexSoftlockFixPlugin.PreventSpexAnger.Value || !__instance)
        {
            return true;
        }

        if (!__instance.GetComponent<EntityStates.SolusVendor.SolusVendorController>())
        {
            return true;
        }

        SpexSoftlockFixPlugin.Log.LogDebug("blocked SPEX hurt-state transition");
        return false;
    }
}

/// <summary>
/// Keeps SPEX's main state from executing any skill.
/// </summary>
[HarmonyPatch(typeof(EntityStates.SolusVendor.SolusVendorMainState), "CanExecuteSkill")]
internal static class PreventVendorSkillPatch
{
    [HarmonyPrefix]
    private static bool Prefix(ref bool __result)
    {
        if (!SpexSoftlockFixPlugin.PreventSpexAnger.Value)
        {
            return true;
        }

        __result = false;
        return false;
    }
}

/// <summary>
/// SolusVendorShrineController holds the interactor that paid the Cerebellum, which is
/// the offering player. Compare the stored itemIndex rather than the pickup index.
/// </summary>
[HarmonyPatch(typeof(SolusVendorShrineController), "HandleGivenItem")]
internal static class RecordSubmitterPatch
{
    [HarmonyPostfix]
    private static void Postfix(SolusVendorShrineController __instance, int intPickupIndex)
    {
        if (!SpexSoftlockFixPlugin.RefundExposedCerebellum.Value)
        {
            return;
        }

        PickupDef pickupDef = PickupCatalog.GetPickupDef(new PickupIndex(intPickupIndex));
        if (pickupDef == null || pickupDef.itemIndex != DLC3Content.Items.MasterCore.itemIndex)
        {
            return;
        }

        Interactor interactor = Traverse.Create(__instance).Field<Interactor>("interactor").Value;
        if (!interactor)
        {
            return;
        }

        CharacterBody body = interactor.GetComponent<CharacterBody>();
        CharacterMaster master = body ? body.master : null;
        if (!master)
        {
            return;
        }

        SpexRunState.Record(master);
    }
}

/// <summary>
/// When SPEX leaves its steal state, the server returns the Exposed Cerebellum to the
/// player who offered it, unless that player already holds a cerebellum or a battery.
/// </summary>
[HarmonyPatch(typeof(EntityStates.SolusVendor.StealItem), nameof(EntityStates.SolusVendor.StealItem.OnExit))]
internal static class RefundCerebellumPatch
{
    [HarmonyPostfix]
    private static void Postfix(EntityStates.SolusVendor.StealItem __instance)
    {
        if (!SpexSoftlockFixPlugin.RefundExposedCerebellum.Value)
        {
            return;
        }

        if (!NetworkServer.active)
        {
            return;
        }

        CharacterMaster receiver = SpexRunState.Submitter;
        if (!receiver || !receiver.inventory)
        {
            return;
        }

        ItemIndex masterCore = DLC3Content.Items.MasterCore.itemIndex;
        ItemIndex masterBattery = DLC3Content.Items.MasterBattery.itemIndex;

        if (receiver.inventory.GetItemCountEffective(masterCore) > 0)
        {
            return;
        }

        if (receiver.inventory.GetItemCountEffective(masterBattery) > 0)
        {
            return;
        }

        receiver.inventory.GiveItemPermanent(masterCore, 1);
        SpexSoftlockFixPlugin.Log.LogInfo($"refunded exposed cerebellum to {receiver.name}");

        if (SpexSoftlockFixPlugin.AnnounceRefund.Value)
        {
            Chat.SendBroadcastChat(new Chat.SimpleChatMessage
            {
                baseToken = IsChineseLanguage()
                    ? "<color=#c8ffc8>[SPEX Fix] 暴露小脑已返还给供奉者</color>"
                    : "<color=#c8ffc8>[SPEX Fix] Exposed Cerebellum refunded to the offering player</color>"
            });
        }
    }

    private static bool IsChineseLanguage()
    {
        string name = Language.currentLanguageName;
        return !string.IsNullOrEmpty(name) && name.StartsWith("zh");
    }
}
