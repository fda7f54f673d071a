/*
 * Plain stand-in for the game's own classes that the plugin touches: the hurt state, the SPEX's
 * shrine, the pickup and item catalog, players (interactor, body, master, inventory), the run,
 * the chat and the language. Each does the least that lets the plugin's code run.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2;

/// <summary>
/// Puts an object that is hit into its hurt state.
/// </summary>
public class SetStateOnHurt : MonoBehaviour
{
    public bool inHurtState;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetPain()
    {
        inHurtState = true;
    }
}

/// <summary>
/// The shrine at which a player offers an item to the SPEX.
/// </summary>
public class SolusVendorShrineController : MonoBehaviour
{
#pragma warning disable CS0414 // Read only by the game's code that the stand-in leaves out, and by the plugin.
    private Interactor interactor;
#pragma warning restore CS0414

    /// <summary>
    /// A player starts to interact with the shrine.
    /// </summary>
    public void OnInteractionBegin(Interactor activator)
    {
        interactor = activator;
    }

    /// <summary>
    /// The shrine is handed the item of that pickup index by the interacting player.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HandleGivenItem(int intPickupIndex)
    {
    }
}

public enum ItemIndex
{
    None = -1,
}

public class ItemDef
{
    public ItemIndex itemIndex;
}

/// <summary>
/// The items of the game's third expansion that the plugin uses.
/// </summary>
public static class DLC3Content
{
    public static class Items
    {
        public static readonly ItemDef MasterCore = new ItemDef { itemIndex = (ItemIndex)0 };
        public static readonly ItemDef MasterBattery = new ItemDef { itemIndex = (ItemIndex)1 };
    }
}

public readonly struct PickupIndex
{
    public readonly int value;

    public PickupIndex(int value)
    {
        this.value = value;
    }
}

public class PickupDef
{
    public ItemIndex itemIndex;
}

/// <summary>
/// Every pickup of the stand-in: pickup 0 carries the cerebellum, pickup 1 the battery.
/// </summary>
public static class PickupCatalog
{
    private static readonly PickupDef[] _pickupDefs =
    {
        new PickupDef { itemIndex = DLC3Content.Items.MasterCore.itemIndex },
        new PickupDef { itemIndex = DLC3Content.Items.MasterBattery.itemIndex },
    };

    /// <summary>
    /// The pickup at that index, or null when there is none.
    /// </summary>
    public static PickupDef GetPickupDef(PickupIndex pickupIndex)
    {
        return pickupIndex.value >= 0 && pickupIndex.value < _pickupDefs.Length ? _pickupDefs[pickupIndex.value] : null;
    }
}

/// <summary>
/// The part of a player's body that interacts with shrines.
/// </summary>
public class Interactor : MonoBehaviour
{
}

public class CharacterBody : MonoBehaviour
{
    public CharacterMaster master;
}

/// <summary>
/// A player behind their body, who keeps the inventory.
/// </summary>
public class CharacterMaster : MonoBehaviour
{
    public Inventory inventory;
}

/// <summary>
/// How many of each item a master holds.
/// </summary>
public class Inventory : MonoBehaviour
{
    private readonly Dictionary<ItemIndex, int> _counts = new Dictionary<ItemIndex, int>();

    public int GetItemCountEffective(ItemIndex itemIndex)
    {
        return _counts.TryGetValue(itemIndex, out int count) ? count : 0;
    }

    public void GiveItemPermanent(ItemIndex itemIndex, int count)
    {
        _counts[itemIndex] = GetItemCountEffective(itemIndex) + count;
    }
}

/// <summary>
/// One run of the game; the newest to wake is the current one.
/// </summary>
public class Run : MonoBehaviour
{
    public static Run instance { get; private set; }

    private void Awake()
    {
        instance = this;
    }
}

/// <summary>
/// The chat that every player sees; a broadcast is printed.
/// </summary>
public static class Chat
{
    public static void SendBroadcastChat(SimpleChatMessage message)
    {
        Console.WriteLine($"[Chat] {message.baseToken}");
    }

    public class SimpleChatMessage
    {
        public string baseToken;
    }
}

public static class Language
{
    public static string currentLanguageName { get; set; }
}
