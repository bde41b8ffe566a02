using Burst2Flame;
using HarmonyLib;
using UnityEngine;
using CharacterInfo = Burst2Flame.CharacterInfo;

namespace Codex
{
    // The bestiary's stat math, minus the per-object stat variance (it would only
    // smear readable base stats) and minus the crit/accuracy/dodge channels.
    internal struct EnemyStats
    {
        public float Health, Mana, AttackPower, SpellPower;
        public float Armor, MagicArmor;
        public int Movement;
        public float FireResist, ColdResist, LightningResist, PhysicalResist;
        public string Difficulty; // null when no difficulty modifier applies

        // Basic settings × the type's EnemyTypeStatSet × basic effects × per-party ×
        // per-level × per-difficulty.
        public static EnemyStats Compute(CharacterInfo info, EnemyType type, int level, int party)
        {
            var s = new EnemyStats();
            var gs = GlobalSettingsManager.instance.globalSettings;
            // A null stat set, meaning the type has none, makes each of its factors count as 1
            // below, except mana, which becomes 0.
            var typeStats = gs.GetEnemyTypeStatSet(type);
            // A character without BasicEffects uses a default-constructed set, so its values come
            // from that type's defaults.
            var be = info.BasicEffects ?? new BasicEffects();
            bool rogue = PlayingRoguelike();

            // The current difficulty's modifiers, where a game is running.
            float healthMod = 1f, damageMod = 1f, bossHealthMod = 1f, bossDamage = 1f;
            // If there is no game or the difficulty read fails, all modifiers stay at 1 and
            // Difficulty stays null.
            try
            {
                var diff = GameLogic.instance != null ? GameLogic.instance.CurrentDifficulty : null;
                if (diff != null)
                {
                    healthMod = diff.HealthMod; damageMod = diff.DamageMod;
                    bossHealthMod = diff.BossHealthMod; bossDamage = diff.BossDamageMod;
                    s.Difficulty = GameText.L(diff.DifficultyName, LanguageGender.NEUTRAL, Gender.NONE);
                }
            }
            catch { }

            bool boss = type == EnemyType.BOSS;

            // Health = ceil(type health × basic health × AI health × party
            // × difficulty health (× boss health, BOSS only)).
            float aiHealth = rogue
                ? gs.AiHealthMultiplerNodesRoguelike.GetMultipler(level)
                : Character.GetAIHealthModifier(gs, level);
            float healthParty = (rogue ? gs.NumberOfCharactersHealthMutliplierNodesRoguelike
                : gs.NumberOfCharactersHealthMutliplierNodes).GetMultipler(party);
            float typeHealth = typeStats != null ? typeStats.health : 1f;
            s.Health = Mathf.Ceil(typeHealth * be.health * aiHealth * healthParty
                * healthMod * (boss ? bossHealthMod : 1f));

            // Attack and spell power share one formula:
            // round(basePower × level multiplier × party multiplier × ratio × damageMod)
            // × (bossDamage, BOSS only).
            float damageLevel = DamageLevelMultiplier(gs, level, rogue);
            float damageParty = (rogue ? gs.NumberOfCharactersDamageMutliplierNodesRoguelike
                : gs.NumberOfCharactersDamageMutliplierNodes).GetMultipler(party);
            float Power(float basePower, float ratio)
                => Mathf.Round(basePower * damageLevel * damageParty * ratio * damageMod)
                    * (boss ? bossDamage : 1f);
            s.AttackPower = Power(typeStats != null ? typeStats.weaponDamage : 1f, be.weaponDamage);
            s.SpellPower = Power(typeStats != null ? typeStats.spellPower : 1f, be.spellPower);

            // Mana = ceil(type mana × basic mana × AI health table × mana per player).
            float aiHealthBasic = rogue
                ? gs.AiHealthMultiplerNodesRoguelike.GetMultipler(level)
                : gs.AiHealthMultiplerNodes.GetMultipler(level);
            // A missing stat set gives 0 mana whatever the other factors are.
            s.Mana = Mathf.Ceil((typeStats?.mana ?? 0) * be.mana * aiHealthBasic
                * Character.GetLevelBasedMultipler(gs.PercentManaPerPlayer, party));

            // Armor and magic armor scale with the AI stat table; movement and
            // resists are the basic values.
            float aiStat = gs.AiStatMultiplerNodes.GetMultipler(level);
            s.Armor = Mathf.Ceil(be.armor * aiStat);
            s.MagicArmor = Mathf.Ceil(be.magicArmor * aiStat);
            // Movement is rounded down, while the other stats are rounded up.
            s.Movement = Mathf.FloorToInt(be.movementPoints);
            s.FireResist = Mathf.Ceil(be.fireResist);
            s.ColdResist = Mathf.Ceil(be.coldResist);
            s.LightningResist = Mathf.Ceil(be.lightningResist);
            s.PhysicalResist = Mathf.Ceil(be.physicalResist);
            return s;
        }

        // Above level 30: AiDamage.GetMultipler(30) × 1.025^(level-30) + 2×(level-30);
        // Mathf.Pow is single-precision, as in the game.
        private static float DamageLevelMultiplier(GlobalSettings gs, int level, bool rogue)
        {
            if (level > 30)
                return gs.AiDamageMultiplerNodes.GetMultipler(30) * Mathf.Pow(1.025f, level - 30) + 2 * (level - 30);
            return (rogue ? gs.AiDamageMultiplerNodesRoguelike : gs.AiDamageMultiplerNodes).GetMultipler(level);
        }

        // The roguelike flag the game keys its multiplier tables on.
        public static bool PlayingRoguelike()
        {
            try
            {
                var root = NetworkingManager.Instance != null && NetworkingManager.Instance.NetworkManager != null
                    ? NetworkingManager.Instance.NetworkManager.Root : null;
                // Any failure, or having no network root, counts as not roguelike.
                return root != null && root.PlayingRoguelike;
            }
            catch { return false; }
        }

        // The preview's defaults: the player's own level (1 at the menu) and team
        // size (3 when unknown).
        public static (int level, int party) CurrentParty()
        {
            int level = 1;
            int count = 0;
            try
            {
                var sel = GameLogic.instance != null ? GameLogic.instance.CurrentlySelectedCharacter : null;
                if (sel != null) level = Mathf.Max(1, sel.Level);
            }
            catch { }
            try
            {
                var nm = NetworkingManager.Instance;
                if (nm != null && nm.PartyCharacters != null) count = nm.PartyCharacters.Count;
            }
            catch { }
            // A party count of zero or unknown becomes 3; the level is at least 1.
            return (level, count > 0 ? count : 3);
        }

        /// <summary>
        /// SpellPowerWithMight is given plain SpellPower, since this preview applies no might.
        /// </summary>
        public StatContext Context(int level) => new StatContext()
            .Set("AttackPower", AttackPower).Set("SpellPower", SpellPower)
            .Set("SpellPowerWithMight", SpellPower)
            .Set("Level", level).Set("MaxHealth", Health);
    }

    // The Bestiary tab's chosen preview context; 1/3 are the tab's defaults.
    internal static class CodexState
    {
        public static int Level = 1;
        public static int Party = 3;
    }
}
