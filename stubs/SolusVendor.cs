/*
 * Plain stand-in for the game's SPEX vendor: the component that marks it, its main state, and the
 * state in which it steals the offered item and ejects the players.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

namespace EntityStates.SolusVendor;

/// <summary>
/// Marks an object as the SPEX vendor.
/// </summary>
public class SolusVendorController : MonoBehaviour
{
}

/// <summary>
/// The vendor's main state, which may start a skill when the game allows it.
/// </summary>
public class SolusVendorMainState : EntityState
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CanExecuteSkill()
    {
        return true;
    }
}

/// <summary>
/// The state in which the angered vendor steals the offered item and ejects the players.
/// </summary>
public class StealItem : EntityState
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnExit()
    {
        base.OnExit();
    }
}
