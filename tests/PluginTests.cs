/*
 * Loads the plugin as the host does (AddComponent, so Awake binds the options and applies the real
 * Harmony patches) and plays the game's calls: one test for each job, then the rules and error
 * paths those jobs rest on. Patches and options are process-wide, so the tests run one at a time.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using EntityStates.SolusVendor;
using HarmonyLib;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SpexSoftlockFix.Tests;

/// <summary>
/// Each test gets its own temporary working directory, a captured console, the server flag on and a
/// fresh Run. It then loads the plugin, drives the game calls through the helpers (Player, Offer,
/// Hit and StealItem's OnExit), and checks the captured output, the option file and the
/// inventories. Dispose destroys the plugin if it still exists and restores the working directory,
/// console, server flag and language. The unload test shows that destroying the plugin removes its
/// Harmony patches, so no test's patches reach the next one.
/// </summary>
public sealed class PluginTests : IDisposable
{
    private const string ConfigPath = "BepInEx/config/peltatro.SpexSoftlockFix.cfg";
    private const int CerebellumPickup = 0;
    private const int BatteryPickup = 1;
    private const string English = "Exposed Cerebellum refunded to the offering player";

    /// <summary>
    /// xUnit builds a new instance for each test, so each test writes its option file into a folder
    /// of its own.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
    private readonly string _oldFolder = Directory.GetCurrentDirectory();
    private readonly TextWriter _oldOut = Console.Out;
    /// <summary>
    /// Field initializers run before the constructor body, so these hold the values from before the
    /// constructor overwrites them.
    /// </summary>
    private readonly bool _oldServer = NetworkServer.active;
    private readonly string _oldLanguage = Language.currentLanguageName;
    private readonly StringWriter _out = new StringWriter();
    private SpexSoftlockFixPlugin _plugin;

    public PluginTests()
    {
        Directory.SetCurrentDirectory(_folder);
        Console.SetOut(_out);
        NetworkServer.active = true;
        Language.currentLanguageName = "en";
        // Run's Awake makes this the current Run.instance, giving each test a run of its own.
        new GameObject("Run").AddComponent<Run>();
    }

    public void Dispose()
    {
        // The implicit bool is false for a destroyed plugin, so a test that already destroyed it
        // is not destroyed twice.
        if (_plugin)
        {
            Object.Destroy(_plugin);
        }

        Console.SetOut(_oldOut);
        NetworkServer.active = _oldServer;
        Language.currentLanguageName = _oldLanguage;
        // Restored before the delete so that the folder being removed is no longer the current
        // directory.
        Directory.SetCurrentDirectory(_oldFolder);
        Directory.Delete(_folder, true);
    }

    [Fact]
    public void Load_BindsTheOptionsAppliesThePatchesAndLogs()
    {
        Load();

        Assert.Contains("SPEX Softlock Fix 0.1.3 loaded.", Output);
        string file = File.ReadAllText(ConfigPath);
        Assert.Contains("[Server]", file);
        Assert.Contains("PreventSpexAnger = True", file);
        Assert.Contains("RefundExposedCerebellum = True", file);
        // The description is bilingual and follows Save's layout: "## description", then "#
        // Default value", then "Key = Value".
        Assert.Contains("## 返还暴露小脑时向全队广播一条提示。 | Broadcast a chat message to the team when a refund happens.\n# Default value: True\nAnnounceRefund = True", file);
        // Counts the methods whose patch owners include the plugin's GUID; the count is four.
        Assert.Equal(4, Harmony.GetAllPatchedMethods().Count(m => Harmony.GetPatchInfo(m).Owners.Contains(SpexSoftlockFixPlugin.Guid)));
    }

    [Fact]
    public void Options_FalseInTheFileRunsTheGamesOwnBehaviour()
    {
        // Only this key is in the file, so Bind keeps the defaults for the other options. The bool
        // converter reads "false", and the rewrite prints it as "False".
        Load("PreventSpexAnger = false");

        Assert.True(Hit(spex: true));
        Assert.True(new SolusVendorMainState().CanExecuteSkill());
        Assert.Contains("PreventSpexAnger = False", File.ReadAllText(ConfigPath));
    }

    [Fact]
    public void NoAnger_TheSpexRefusesPainAndOtherEnemiesAreHurt()
    {
        Load();

        // Hit reports inHurtState after SetPain, so false means SetPain's body did not run for the
        // SPEX.
        Assert.False(Hit(spex: true));
        Assert.Contains("[Debug  :SPEX Softlock Fix] blocked SPEX hurt-state transition", Output);
        Assert.True(Hit(spex: false));
    }

    [Fact]
    public void NoSkills_TheMainStateMayNotUseASkill()
    {
        Load();

        Assert.False(new SolusVendorMainState().CanExecuteSkill());
    }

    [Fact]
    public void Record_ALaterOfferingByAnotherMasterReplacesTheFirst()
    {
        Load();
        CharacterMaster first = Player("First");
        CharacterMaster second = Player("Second");

        Offer(first);
        Offer(second);
        // A single steal exit after two offerings: only the later offerer gets the refund.
        new StealItem().OnExit();

        Assert.Equal(0, Cerebellums(first));
        Assert.Equal(1, Cerebellums(second));
    }

    [Fact]
    public void Record_OtherItemsUnknownPickupsAndMissingPlayersChangeNothing()
    {
        Load();
        CharacterMaster offerer = Player("Offerer");
        Offer(offerer);

        // A battery pickup, an index with no PickupDef, a null player, an object without a body,
        // and a body without a master. None of these may replace the recorded offerer.
        Offer(Player("Other"), BatteryPickup);
        Offer(Player("Unknown"), 99);
        Offer(null);
        Offer(new GameObject("NoBody").AddComponent<Interactor>());
        GameObject noMaster = new GameObject("NoMaster");
        noMaster.AddComponent<CharacterBody>();
        Offer(noMaster.AddComponent<Interactor>());
        new StealItem().OnExit();

        Assert.Equal(1, Cerebellums(offerer));
    }

    [Fact]
    public void Refund_GivesExactlyOneCerebellumOnceAndLogsIt()
    {
        Load();
        CharacterMaster master = Player("Offerer");
        Offer(master);

        new StealItem().OnExit();
        // The second exit must not add a second cerebellum.
        new StealItem().OnExit();

        Assert.Equal(1, Cerebellums(master));
        Assert.Single(Lines("[Info   :SPEX Softlock Fix] refunded exposed cerebellum to Offerer"));
    }

    [Fact]
    public void Refund_NoneWhenTheMasterHoldsACerebellumOrABattery()
    {
        Load();
        CharacterMaster holder = Player("Holder");
        // Holder already has one, so the count stays 1; Humanized holds a battery and so ends with
        // none.
        holder.inventory.GiveItemPermanent(DLC3Content.Items.MasterCore.itemIndex, 1);
        Offer(holder);
        new StealItem().OnExit();
        CharacterMaster humanized = Player("Humanized");
        humanized.inventory.GiveItemPermanent(DLC3Content.Items.MasterBattery.itemIndex, 1);
        Offer(humanized);
        new StealItem().OnExit();

        Assert.Equal(1, Cerebellums(holder));
        Assert.Equal(0, Cerebellums(humanized));
        Assert.DoesNotContain("refunded", Output);
    }

    [Fact]
    public void Refund_NoneOnAClientOrWithNobodyRecorded()
    {
        Load();
        // This exit comes with nobody recorded. The later exit comes after a real offering, but
        // with the server flag off.
        new StealItem().OnExit();
        CharacterMaster master = Player("Offerer");
        Offer(master);
        NetworkServer.active = false;
        new StealItem().OnExit();

        Assert.Equal(0, Cerebellums(master));
        Assert.DoesNotContain("refunded", Output);
    }

    [Fact]
    public void Refund_OffInTheFileNeitherRecordsNorRefunds()
    {
        // The offering while refunds are off is not recorded, so turning them on afterwards
        // refunds nothing. An offering recorded while on is not refunded once they are turned off.
        CharacterMaster master = Player("Offerer");
        Load("RefundExposedCerebellum = false");
        Offer(master);
        Reload("RefundExposedCerebellum = true");
        new StealItem().OnExit();
        Assert.Equal(0, Cerebellums(master));

        Offer(master);
        Reload("RefundExposedCerebellum = false");
        new StealItem().OnExit();
        Assert.Equal(0, Cerebellums(master));
    }

    [Fact]
    public void Announce_OneBroadcastAfterARefund()
    {
        Load();
        Offer(Player("Offerer"));
        new StealItem().OnExit();

        // The broadcast token wraps the text in a colour tag and a "[SPEX Fix]" prefix.
        Assert.Equal($"[Chat] <color=#c8ffc8>[SPEX Fix] {English}</color>", Assert.Single(Lines("[Chat]")));
    }

    [Fact]
    public void Announce_ChineseForAZhLanguageNameAndEnglishWithNone()
    {
        Load();
        // Set after Load, so the language is read when the refund happens: "zh-TW" gives Chinese
        // and null gives English.
        Language.currentLanguageName = "zh-TW";
        Offer(Player("Chinese"));
        new StealItem().OnExit();
        Language.currentLanguageName = null;
        Offer(Player("Unnamed"));
        new StealItem().OnExit();

        string[] chat = Lines("[Chat]");
        Assert.Equal(2, chat.Length);
        Assert.Contains("暴露小脑已返还给供奉者", chat[0]);
        Assert.Contains(English, chat[1]);
    }

    [Fact]
    public void Announce_NoneWhenOffInTheFile()
    {
        Load("AnnounceRefund = false");
        CharacterMaster master = Player("Offerer");
        Offer(master);
        new StealItem().OnExit();

        Assert.Equal(1, Cerebellums(master));
        Assert.DoesNotContain("[Chat]", Output);
    }

    [Fact]
    public void NewRun_ForgetsTheRecordedMaster()
    {
        Load();
        CharacterMaster master = Player("Offerer");
        Offer(master);
        // The newer Run wakes and becomes Run.instance, so the offering from the earlier run gets
        // no refund.
        new GameObject("Run").AddComponent<Run>();
        new StealItem().OnExit();

        Assert.Equal(0, Cerebellums(master));
    }

    [Fact]
    public void Unload_RemovesOnlyItsOwnPatches()
    {
        MethodInfo setPain = AccessTools.Method(typeof(SetStateOnHurt), nameof(SetStateOnHurt.SetPain));
        Harmony other = new Harmony("tests.other");
        // A second Harmony id patches SetPain with an empty postfix, so unloading must leave this
        // owner in place.
        other.Patch(setPain, postfix: new HarmonyMethod(typeof(PluginTests), nameof(OtherPostfix)));
        Load();

        Object.Destroy(_plugin);

        Assert.True(Hit(spex: true));
        Assert.True(new SolusVendorMainState().CanExecuteSkill());
        Assert.Equal(new[] { "tests.other" }, Harmony.GetPatchInfo(setPain).Owners);
        // Patches are process-wide, so the other id's patch is removed before the next test.
        other.UnpatchAll(other.Id);
    }

    private static void OtherPostfix()
    {
    }

    /// <summary>
    /// Everything written to the console since the constructor, both log lines and chat.
    /// </summary>
    private string Output => _out.ToString();

    private string[] Lines(string start)
    {
        return Output.Split('\n').Where(l => l.StartsWith(start)).ToArray();
    }

    /// <summary>
    /// Writes the given [Server] lines to the option file, if any, then loads the plugin.
    /// </summary>
    private void Load(string serverOptions = null)
    {
        if (serverOptions != null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            // The file holds only a [Server] header and the given lines, which ConfigFile reads
            // under "Server." keys.
            File.WriteAllText(ConfigPath, "[Server]\n" + serverOptions + "\n");
        }

        // As with the host, AddComponent calls Awake; the base constructor has already made Logger
        // and Config.
        _plugin = new GameObject("BepInEx_Manager").AddComponent<SpexSoftlockFixPlugin>();
    }

    private void Reload(string serverOptions)
    {
        // Destroys the current plugin before loading a new one that reads the rewritten file.
        Object.Destroy(_plugin);
        Load(serverOptions);
    }

    private static CharacterMaster Player(string name)
    {
        GameObject player = new GameObject(name);
        CharacterMaster master = player.AddComponent<CharacterMaster>();
        master.inventory = player.AddComponent<Inventory>();
        // The body points to the master, and all the components share one object, so GetComponent
        // on any of them finds the others.
        player.AddComponent<CharacterBody>().master = master;
        player.AddComponent<Interactor>();
        return master;
    }

    /// <summary>
    /// The player's interactor, if any, hands the shrine that pickup.
    /// </summary>
    private static void Offer(Component player, int pickup = CerebellumPickup)
    {
        // A new shrine for each offering, so no shrine keeps state from an earlier one.
        SolusVendorShrineController shrine = new GameObject("Shrine").AddComponent<SolusVendorShrineController>();
        // A null player skips OnInteractionBegin, which leaves the shrine's interactor unset when
        // the item is handed over.
        if (player)
        {
            shrine.OnInteractionBegin(player.GetComponent<Interactor>());
        }

        shrine.HandleGivenItem(pickup);
    }

    private static int Cerebellums(CharacterMaster master)
    {
        return master.inventory.GetItemCountEffective(DLC3Content.Items.MasterCore.itemIndex);
    }

    private static bool Hit(bool spex)
    {
        GameObject enemy = new GameObject(spex ? "SPEX" : "Lemurian");
        if (spex)
        {
            // Only the SPEX object carries SolusVendorController; the Lemurian has nothing but
            // SetStateOnHurt.
            enemy.AddComponent<SolusVendorController>();
        }

        SetStateOnHurt hurt = enemy.AddComponent<SetStateOnHurt>();
        hurt.SetPain();
        return hurt.inHurtState;
    }
}
