/*
 * Does the host's part: loads the plugin as the mod loader does, makes this process the server,
 * starts a run with one player, and plays the game's calls around the SPEX, printing each result.
 * The first argument is the game's language name (English when absent).
 */
using System;
using EntityStates.SolusVendor;
using RoR2;
using SpexSoftlockFix;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

Language.currentLanguageName = args.Length > 0 ? args[0] : "en";
SpexSoftlockFixPlugin plugin = new GameObject("BepInEx_Manager").AddComponent<SpexSoftlockFixPlugin>();
NetworkServer.active = true;
new GameObject("Run").AddComponent<Run>();

GameObject player = new GameObject("Player");
CharacterMaster master = player.AddComponent<CharacterMaster>();
master.inventory = player.AddComponent<Inventory>();
CharacterBody body = player.AddComponent<CharacterBody>();
body.master = master;
Interactor interactor = player.AddComponent<Interactor>();

// The player offers the cerebellum (the stand-in catalog's pickup 0) at the shrine.
SolusVendorShrineController shrine = new GameObject("Shrine").AddComponent<SolusVendorShrineController>();
shrine.OnInteractionBegin(interactor);
shrine.HandleGivenItem(0);
ItemIndex cerebellum = DLC3Content.Items.MasterCore.itemIndex;
Console.WriteLine($"{master.name} offered the cerebellum and holds {master.inventory.GetItemCountEffective(cerebellum)}");

GameObject spex = new GameObject("SPEX");
spex.AddComponent<SolusVendorController>();
SetStateOnHurt spexHurt = spex.AddComponent<SetStateOnHurt>();
SetStateOnHurt enemyHurt = new GameObject("Lemurian").AddComponent<SetStateOnHurt>();
spexHurt.SetPain();
enemyHurt.SetPain();
Console.WriteLine($"SPEX hit: hurt = {spexHurt.inHurtState}; other enemy hit: hurt = {enemyHurt.inHurtState}");
Console.WriteLine($"SPEX may use a skill: {new SolusVendorMainState().CanExecuteSkill()}");

for (int exit = 1; exit <= 2; exit++)
{
    new StealItem().OnExit();
    Console.WriteLine($"Steal state ended ({exit}): {master.name} holds {master.inventory.GetItemCountEffective(cerebellum)} cerebellum");
}

Object.Destroy(plugin);
spexHurt.SetPain();
Console.WriteLine($"Plugin unloaded; SPEX hit: hurt = {spexHurt.inHurtState}");
