/*
 * Stops the SPEX from switching state when hurt and from using its skills. Two further hooks
 * handle refunds: one records the master who handed over the cerebellum, and the other, when the
 * steal state ends on the server, gives one back if that master holds neither item.
 */
using EntityStates.SolusVendor;
using HarmonyLib;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace SpexSoftlockFix;

/// <summary>
/// 拒绝 SPEX 身上的 SetPain, 它就不会因受击进入偷取状态。 | Refuses SetPain on the SPEX, so being hurt cannot push it into the steal state.
/// </summary>
[HarmonyPatch(typeof(SetStateOnHurt), "SetPain")]
internal static class PreventHurtStealPatch
{
    [HarmonyPrefix]
    private static bool Prefix(SetStateOnHurt __instance)
    {
        // A false return skips SetPain. A null or destroyed component, or the option being off,
        // leaves the original behavior untouched.
        if (!SpexSoftlockFixPlugin.PreventSpexAnger.Value || !__instance)
        {
            return true;
        }

        // Only objects with a SolusVendorController are affected, so other enemies still react to
        // hits.
        if (!__instance.GetComponent<SolusVendorController>())
        {
            return true;
        }

        SpexSoftlockFixPlugin.Log.LogDebug("blocked SPEX hurt-state transition");
        return false;
    }
}

/// <summary>
/// While enabled, CanExecuteSkill reports false for every SolusVendorMainState and the original
/// method is skipped, so the vendor's main state can never start a skill.
/// </summary>
[HarmonyPatch(typeof(SolusVendorMainState), "CanExecuteSkill")]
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
/// 记录提交的玩家, 供被踢出后返还使用。 | Remembers which master made the offering, so ejection can refund the right master.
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

        // The pickup arrives as a raw int. Anything that is not the cerebellum item, including an
        // unknown index, leaves the recorded submitter unchanged.
        PickupDef pickup = PickupCatalog.GetPickupDef(new PickupIndex(intPickupIndex));
        if (pickup == null || pickup.itemIndex != DLC3Content.Items.MasterCore.itemIndex)
        {
            return;
        }

        // The private interactor field is read by reflection to learn who handed the item over.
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

        // A later offering by another master overwrites the earlier one.
        SpexRunState.Record(master);
    }
}

/// <summary>
/// StealItem 退出时, 若供奉者已没有暴露小脑, 就把它返还。 | On leaving StealItem, re-grant the cerebellum if the offering player no longer has it.
/// </summary>
[HarmonyPatch(typeof(StealItem), "OnExit")]
internal static class RefundCerebellumPatch
{
    [HarmonyPostfix]
    private static void Postfix(StealItem __instance)
    {
        if (!SpexSoftlockFixPlugin.RefundExposedCerebellum.Value)
        {
            return;
        }

        // Inventory changes and the broadcast happen only on the server.
        if (!NetworkServer.active)
        {
            return;
        }

        // This is null if nobody has made an offering in this run, because the run state resets
        // between runs.
        CharacterMaster master = SpexRunState.Submitter;
        if (!master || !master.inventory)
        {
            return;
        }

        ItemIndex cerebellum = DLC3Content.Items.MasterCore.itemIndex;
        ItemIndex humanized = DLC3Content.Items.MasterBattery.itemIndex;

        // 已经持有其中之一就不重复给。 | Already holding either item, so do not double-grant.
        if (master.inventory.GetItemCountEffective(cerebellum) > 0)
        {
            return;
        }
        if (master.inventory.GetItemCountEffective(humanized) > 0)
        {
            return;
        }

        // Exactly one is granted, and the checks above stop repeated exits from stacking copies
        // once it is held.
        master.inventory.GiveItemPermanent(cerebellum, 1);
        SpexSoftlockFixPlugin.Log.LogInfo($"refunded exposed cerebellum to {master.name}");

        if (SpexSoftlockFixPlugin.AnnounceRefund.Value)
        {
            Chat.SendBroadcastChat(new Chat.SimpleChatMessage
            {
                baseToken = IsChineseLanguage()
                    ? "<color=#c8ffc8>[SPEX Fix] 暴露小脑已返还给供奉者</color>"
                    : "<color=#c8ffc8>[SPEX Fix] Exposed Cerebellum refunded to the offering player</color>",
            });
        }
    }

    private static bool IsChineseLanguage()
    {
        // Any language name beginning with zh matches. An empty or null name falls back to the
        // English message.
        string name = Language.currentLanguageName;
        return !string.IsNullOrEmpty(name) && name.StartsWith("zh");
    }
}
