/*
 * Restyles Valheim's menu screens by binding the plugin's settings and applying every Harmony
 * patch in the assembly when it loads, then driving the replacement screens from Unity's per-frame
 * Update. On the first frame after load, Valheim's character select panel is swapped for
 * CharScreen if that panel was already showing. After that, each frame ticks the password,
 * load-bar, new-character and title helpers, and CharScreen only while it is visible. OnDestroy
 * undoes this: it removes the patches, closes and unloads the plugin's views, and hands the menu
 * back to Valheim's own panels.
 */
using System;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

// Restyles Valheim's character and world/server screens in the Elrivia look.
// Valheim's own character, world and server objects, save system, sign-in
// and scene change do the actual work.
namespace Elrivia.Campfire;

[BepInPlugin(Guid, "Campfire", "1.1.0")]
[BepInDependency("elrivia.ui", BepInDependency.DependencyFlags.SoftDependency)]
public class Plugin : BaseUnityPlugin
{
    public const string Guid = "elrivia.campfire";

    /// <summary>
    /// Set first thing in Awake.
    /// </summary>
    internal static Plugin Instance;

    /// <summary>
    /// Static so the other screens read and write these settings directly; each is bound once in
    /// Awake.
    /// </summary>
    internal static ConfigEntry<string> Order;
    internal static ConfigEntry<string> Slots;
    internal static ConfigEntry<float> CamDistance;
    internal static ConfigEntry<string> LastTab, LastWorld, LastServer, LastCharacter;
    internal static ConfigEntry<bool> HostServer, Crossplay, Community;
    internal static ConfigEntry<bool> RememberPasswords;

    Harmony _harmony;
    bool _reshow;

    void Awake()
    {
        Instance = this;
        Log.Bind(Logger);
        // Set before any patch can run; SavesView falls back to this folder when a save's own
        // folder can't be found.
        SaveBackup.DataDir = Application.persistentDataPath;
        Order = Config.Bind("Characters", "Order", "",
            "Character file names in list order (comma separated); the first four stand at the fire. Set by dragging cards or their up/down arrows.");
        Slots = Config.Bind("Characters", "Slots",
            "0,0; -1.7,1.4; -3.8,2.1; -5.6,0.4",
            "Where the four characters stand: metres right (+) / left (-) and away from the camera (+), relative to Valheim's own character spot. Ctrl+R in the menu re-reads this file.");
        CamDistance = Config.Bind("Characters", "CameraDistance", 0.85f,
            "Camera distance to the selected character, as a share of Valheim's own preview distance.");
        LastTab = Config.Bind("Remembered", "Tab", "worlds",
            "Worlds or servers: the tab the screen opens on (the last one you entered from).");
        LastWorld = Config.Bind("Remembered", "World", "", "File name of the last world you entered.");
        LastServer = Config.Bind("Remembered", "Server", "", "Address of the last server you joined.");
        LastCharacter = Config.Bind("Remembered", "Character", "", "File name of the last character you played.");
        HostServer = Config.Bind("Worlds", "HostServer", true, "Remembered 'Host server' switch.");
        Crossplay = Config.Bind("Worlds", "Crossplay", false, "Remembered 'Crossplay' switch.");
        RememberPasswords = Config.Bind("Servers", "RememberPasswords", true,
            "Remember server passwords (encrypted in Valheim's prefs) and fill them in when joining.");
        Community = Config.Bind("Worlds", "Community", false, "Remembered 'Community server' switch.");

        // A random suffix gives each load its own Harmony id, so UnpatchSelf in OnDestroy removes
        // only this instance's patches.
        _harmony = new Harmony("elrivia.campfire." + System.Guid.NewGuid().ToString("N"));
        _harmony.PatchAll(typeof(Plugin).Assembly);

        // Mods load after the menu already built its lists; reopen the select
        // panel once, a frame later, so the screen is built before it shows.
        _reshow = FejdStartup.instance != null && FejdStartup.instance.m_selectCharacterPanel.activeSelf;
    }

    void OnDestroy()
    {
        // Null-conditional so teardown still works if Awake never got as far as creating the
        // Harmony instance.
        _harmony?.UnpatchSelf();
        // Both flags are read before NewCharView.Hide below changes what NewCharView.Visible
        // reports.
        bool showedSelect = CharScreen.Visible || NewCharView.Visible;
        bool newCharacter = NewCharView.Visible
            || (FejdStartup.instance != null && FejdStartup.instance.m_newCharacterPanel.activeSelf);
        NewCharView.Hide();
        // Leaves Valheim's own new-character flow as well, so it isn't left half open once this
        // plugin's view is gone.
        if (newCharacter && FejdStartup.instance != null)
            FejdStartup.instance.OnNewCharacterCancel();
        CharScreen.Unload();
        PasswordPrompt.Unload();
        LoadBar.Unload();
        LoadingArt.Unload();
        // Re-activates Valheim's panel so the menu still has a character screen after the
        // replacement is unloaded.
        if (showedSelect && FejdStartup.instance != null)
            FejdStartup.instance.m_selectCharacterPanel.SetActive(true);
    }

    void Update()
    {
        if (_reshow)
        {
            // Cleared first, so the swap is tried only once.
            _reshow = false;
            var f = FejdStartup.instance;
            // With no profiles at all, Valheim's own panel is left in place.
            if (f != null && f.m_selectCharacterPanel.activeSelf && SaveSystem.GetAllPlayerProfiles().Count > 0)
            {
                f.m_selectCharacterPanel.SetActive(false);
                CharScreen.Show();
            }
        }
        Passwords.Tick();
        PasswordPrompt.Tick();
        LoadBar.Tick();
        if (NewCharView.Visible)
        {
            // While the new-character view is up, other screens are hidden each frame.
            CharScreen.HideForeign();
            NewCharView.Tick();
        }
        Fejd.TitleTick();
        // The Ctrl+R reload and CharScreen's own tick only run while CharScreen is visible.
        if (!CharScreen.Visible) return;
        // Either Ctrl key held, plus R pressed on this frame, re-reads the config file and
        // rebuilds the party from it.
        if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
        {
            if (Input.GetKeyDown(KeyCode.R))
            {
                Config.Reload();
                Party.Rebuild();
                Log.Info("config re-read, party re-placed");
            }
        }
        CharScreen.Tick();
    }
}
