// Plain stand-in for the game's mod API (namespace StolenRealmModAPI) that lets the mod run here:
// the plug-in base class, which calls OnModLoaded when the mod loader wakes the plug-in.
using BepInEx;

namespace StolenRealmModAPI
{
    public class StolenRealmMod : BaseUnityPlugin
    {
        private void Awake() => OnModLoaded();

        protected virtual void OnModLoaded() { }
    }
}
