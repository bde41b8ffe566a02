/*
 * Registers the mod with BepInEx. On load it keeps the logger for other classes and binds three
 * config entries. It forwards changes of two of them to the Codex tab, then applies every Harmony
 * patch in this assembly.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using StolenRealmModAPI;

namespace Codex
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency("com.stolenrealm.modapi", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.belretec.modsmenu", BepInDependency.DependencyFlags.SoftDependency)]
    public class Plugin : StolenRealmMod
    {
        public const string PluginGuid = "com.belretec.codex";
        public const string PluginName = "Codex";
        public const string PluginVersion = "0.1.2";

        /// <summary>
        /// Shared logger used by other classes; null until OnModLoaded runs.
        /// </summary>
        internal static ManualLogSource ModLog;
        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<bool> ShowSpecialEnemies;
        internal static ConfigEntry<bool> LogDataSummary;
        protected override void OnModLoaded()
        {
            ModLog = Logger;

            Enabled = Config.Bind("General", "Enabled", true, "Show the Codex tab in the Options window.");
            // The field is ShowSpecialEnemies, but the key written to the config file is
            // ShowSpecialEntries.
            ShowSpecialEnemies = Config.Bind("Bestiary", "ShowSpecialEntries", false, "Also list characters that never appear in random battles (summons, props, story NPCs).");
            LogDataSummary = Config.Bind("Debug", "LogDataSummary", false, "Write a summary of what the Codex found (counts, skipped entries) to the BepInEx log once per launch.");

            // Changes to Enabled go to CodexTab.ApplyEnabled and changes to ShowSpecialEnemies go
            // to CodexTab.InvalidateData; LogDataSummary gets no handler here.
            Enabled.SettingChanged += (_, __) => CodexTab.ApplyEnabled();
            ShowSpecialEnemies.SettingChanged += (_, __) => CodexTab.InvalidateData();

            // Patching happens only after ModLog and all config entries are set.
            new Harmony(PluginGuid).PatchAll();
            Logger.LogInfo(PluginName + " v" + PluginVersion + " loaded.");
        }
    }
}
