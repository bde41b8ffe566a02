using HarmonyLib;

namespace Codex
{
    /// <summary>
    /// Hooks the Codex tab into the Options window: installs it when the window
    /// wakes, hides it when all menus close and relabels it on localization.
    /// </summary>
    [HarmonyPatch(typeof(OptionsManager), "Awake")]
    internal static class OptionsManager_Awake_Patch
    {
        /// <summary>
        /// This runs after every Awake of the options window and installs the tab on that instance.
        /// </summary>
        private static void Postfix(OptionsManager __instance)
        {
            CodexTab.Install(__instance);
        }
    }

    [HarmonyPatch(typeof(OptionsManager), "CloseAllMenus")]
    internal static class OptionsManager_CloseAllMenus_Patch
    {
        private static void Postfix(OptionsManager __instance)
        {
            // Windows that have no tab component are skipped.
            __instance.GetComponent<CodexTab>()?.Hide();
        }
    }

    [HarmonyPatch(typeof(OptionsManager), "LocalizeUI")]
    internal static class OptionsManager_LocalizeUI_Patch
    {
        private static void Postfix()
        {
            // This reads the static instance because the postfix does not take __instance.
            var m = OptionsManager.instance;
            if (m != null)
                m.GetComponent<CodexTab>()?.RefreshLabel();
        }
    }
}
