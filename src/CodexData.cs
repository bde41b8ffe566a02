/*
 * Builds the codex's enemy, weapon and skill-tree lists from the running game's data and caches
 * them in static fields that pages read directly. EnsureLoaded builds them only once the game's
 * character, item and skill collections are all non-empty, and it returns false until then, so
 * callers must check it before touching Enemies, Weapons or Trees. Invalidate drops all three so
 * the next EnsureLoaded rebuilds them. Moves flattens one character's several skill sources into a
 * single deduplicated list, and the tier helpers read cost and unlock numbers from global
 * settings, with fixed fallbacks.
 */
using System.Collections.Generic;
using System.Linq;
using Burst2Flame;
using UnityEngine;
using CharacterInfo = Burst2Flame.CharacterInfo;

namespace Codex
{
    internal static class CodexData
    {
        public static List<EnemyEntry> Enemies;
        /// <summary>
        /// Set once the summary has been written; Invalidate leaves it alone, so a rebuild does not
        /// log again.
        /// </summary>
        private static bool _summaryLogged;

        /// <summary>
        /// Only Enemies is checked, which holds because EnsureLoaded assigns it last, once the other
        /// two lists have loaded.
        /// </summary>
        public static bool Ready => Enemies != null;

        /// <summary>
        /// Clearing Enemies is what makes Ready false and forces the next EnsureLoaded to reload
        /// everything.
        /// </summary>
        public static void Invalidate()
        {
            Enemies = null;
            Weapons = null;
            Trees = null;
        }

        // The game's character database and loc strings are static data (fixed for the
        // session), so it is read once and cached; it builds lazily on first use.
        public static bool EnsureLoaded()
        {
            if (Ready) return true;
            var game = Game.Instance;
            // A missing or empty source returns false with nothing assigned, so a later call can
            // retry.
            if (game == null || game.Characters == null || game.Characters.Count == 0
                || game.Items == null || game.Items.Count == 0
                || game.Skills == null || game.Skills.Count == 0) return false;
            // Enemies is loaded into a local and published after Weapons and Trees, so Ready only
            // turns true once all three exist.
            var enemies = LoadEnemies(game);
            Weapons = LoadWeapons(game);
            Trees = LoadTrees(game);
            Enemies = enemies;
            if (!_summaryLogged && Plugin.LogDataSummary.Value)
            {
                _summaryLogged = true;
                LogSummary(game);
            }
            return true;
        }

        private static List<EnemyEntry> LoadEnemies(Game game)
        {
            var list = new List<EnemyEntry>();
            foreach (var info in game.Characters)
            {
                // The player's human character is not a bestiary creature, so it is skipped along
                // with nulls.
                if (info == null || info == game.HumanCharacterInfo) continue;
                // Plain data entries only - subclasses bring their own assets and may
                // only work in their original context, so they are left out.
                if (info.GetType() != typeof(CharacterInfo)) continue;

                var entry = new EnemyEntry
                {
                    Info = info,
                    Name = GameText.L(info.name, SafeLanguageGender(info), info.Gender),
                    Type = info.enemyType,
                    Faction = info.EnemyGroup == EnemyGroup.NONE
                        ? "" : GameText.SplitCamel(info.EnemyGroup.ToString()),
                    Special = IsSpecial(info)
                };
                // Entries whose localized name is blank are dropped, as are special ones unless
                // the ShowSpecialEnemies setting is on.
                if (string.IsNullOrWhiteSpace(entry.Name)) continue;
                if (entry.Special && !Plugin.ShowSpecialEnemies.Value) continue;

                // Lowercased once here so that searches can compare against it without recasing
                // each entry.
                entry.Search = $"{entry.Name} {entry.Faction} {entry.Type}".ToLowerInvariant();
                list.Add(entry);
            }
            // Sorted by name, case-insensitively in the current culture; entries sharing a name
            // are ordered by their lowest level.
            return list.OrderBy(e => e.Name, System.StringComparer.CurrentCultureIgnoreCase)
                .ThenBy(e => e.Info.MinLevel).ToList();
        }

        private static LanguageGender SafeLanguageGender(CharacterInfo info)
        {
            // NEUTRAL is used whenever reading the property throws.
            try { return info.LanguageGender; }
            catch { return LanguageGender.NEUTRAL; }
        }

        // Hidden unless [Bestiary] ShowSpecialEntries is on: untargetable encounter
        // characters, and characters kept out of the battle pool.
        private static bool IsSpecial(CharacterInfo info)
        {
            // Untargetable characters are always special. Of the rest, only those excluded from
            // the battle pool are special, and BOSS and LAMBSGSC types are kept in even then. For
            // example, an excluded melee character is special, while an excluded BOSS is not.
            if (info.Untargetable) return true;
            if (!info.ExcludeFromBattlePool) return false;
            return info.enemyType != EnemyType.BOSS && info.enemyType != EnemyType.LAMBSGSC;
        }

        // -- Moves --

        // [Skill, origin]: the skill, its AI entry when it comes from an AI list,
        // and 0 for SkillsAndAI and Skills, 2+i for SkillSetOverrides[i].
        public static List<(SkillInfo Skill, SkillAndAI AI, int Origin)> Moves(CharacterInfo info)
        {
            var list = new List<(SkillInfo, SkillAndAI, int)>();
            // seen makes the first source that lists a skill win, so a skill in both SkillsAndAI
            // and Skills keeps its AI entry and origin 0.
            var seen = new HashSet<SkillInfo>();
            if (info.SkillsAndAI != null)
                foreach (var sa in info.SkillsAndAI)
                    if (sa?.Skill != null && seen.Add(sa.Skill)) list.Add((sa.Skill, sa, 0));
            if (info.Skills != null)
                foreach (var skill in info.Skills)
                    if (skill != null && seen.Add(skill)) list.Add((skill, null, 0));
            if (info.SkillSetOverrides != null)
                for (int i = 0; i < info.SkillSetOverrides.Length; i++)
                {
                    var ov = info.SkillSetOverrides[i];
                    // An override without an AI list adds nothing but still uses up its index, so
                    // origins stay tied to array positions.
                    if (ov?.SkillsAndAI == null) continue;
                    foreach (var sa in ov.SkillsAndAI)
                        if (sa?.Skill != null && seen.Add(sa.Skill)) list.Add((sa.Skill, sa, i + 2));
                }
            return list;
        }

        // -- Skills, trees and weapons ----

        public static List<WeaponEntry> Weapons;
        public static List<SkillTree> Trees;

        private static List<WeaponEntry> LoadWeapons(Game game)
        {
            var list = new List<WeaponEntry>();
            foreach (var item in game.Items)
            {
                // Keeps only WeaponInfo items whose item type is WEAPON, then drops the three
                // shield equipment types.
                if (!(item is WeaponInfo w)) continue;
                if (w.ItemType != ItemType.WEAPON) continue;
                if (w.EquipmentType == EquipmentType.Shield
                    || w.EquipmentType == EquipmentType.OneHandedShield
                    || w.EquipmentType == EquipmentType.TwoHandedShield) continue;
                var name = SafeItemName(w);
                // Items with a blank name are left out.
                if (string.IsNullOrWhiteSpace(name)) continue;
                list.Add(new WeaponEntry
                {
                    Info = w,
                    Name = name,
                    Search = $"{name} {WeaponTypeName(w.EquipmentType)} {w.Rarity} {w.DamageType}".ToLowerInvariant()
                });
            }
            // Type blocks: one- and two-handed swords/axes/maces paired, then the rest;
            // within a type by rarity, then by level.
            return list.OrderBy(e => WeaponTypeOrder(e.Info.EquipmentType))
                .ThenBy(e => e.Info.Rarity).ThenBy(e => e.Info.MinLevel)
                .ThenBy(e => e.Name, System.StringComparer.CurrentCultureIgnoreCase).ToList();
        }

        public static string SafeItemName(ItemInfo info)
        {
            // On a localization failure the asset's name is returned instead.
            try { return GameText.L(info.ItemName, LanguageGender.NEUTRAL, Gender.NONE); }
            catch { return info.name; }
        }

        public static int WeaponTypeOrder(EquipmentType t)
        {
            // Listed types sort by their position in WeaponOrder, so Bow gives 9. Any other type
            // sorts at 100 plus its enum value, which places it after the listed block when that
            // value is not negative.
            int idx = System.Array.IndexOf(WeaponOrder, t);
            return idx >= 0 ? idx : 100 + (int)t;
        }

        /// <summary>
        /// The distinct equipment types present in the loaded weapons, in WeaponTypeOrder; empty
        /// before Weapons is loaded.
        /// </summary>
        public static IEnumerable<EquipmentType> WeaponTypes => Weapons == null
            ? System.Linq.Enumerable.Empty<EquipmentType>()
            : Weapons.Select(w => w.Info.EquipmentType).Distinct().OrderBy(WeaponTypeOrder);

        private static readonly EquipmentType[] WeaponOrder =
        {
            EquipmentType.OneHanded, EquipmentType.TwoHanded,
            EquipmentType.OneHandedAxe, EquipmentType.TwoHandedAxe,
            EquipmentType.OneHandMace, EquipmentType.TwoHandMace,
            EquipmentType.Polearm, EquipmentType.Fists, EquipmentType.Flask,
            EquipmentType.Bow, EquipmentType.Pistol, EquipmentType.Rifle,
            EquipmentType.Staff, EquipmentType.Wand
        };

        public static string WeaponTypeName(EquipmentType t)
        {
            switch (t)
            {
                case EquipmentType.OneHanded: return "One-Handed Swords";
                case EquipmentType.TwoHanded: return "Two-Handed Swords";
                case EquipmentType.OneHandedAxe: return "One-Handed Axes";
                case EquipmentType.TwoHandedAxe: return "Two-Handed Axes";
                case EquipmentType.OneHandMace: return "One-Handed Maces";
                case EquipmentType.TwoHandMace: return "Two-Handed Maces";
                case EquipmentType.Polearm: return "Polearms";
                case EquipmentType.Fists: return "Fist Weapons";
                case EquipmentType.Bow: return "Bows";
                case EquipmentType.Pistol: return "Pistols";
                case EquipmentType.Rifle: return "Rifles";
                case EquipmentType.Staff: return "Staves";
                case EquipmentType.Wand: return "Wands";
                // Unlisted types, Flask among them, fall back to the enum name split at camel-case
                // boundaries.
                default: return GameText.SplitCamel(t.ToString());
            }
        }

        private static List<SkillTree> LoadTrees(Game game)
        {
            var list = new List<SkillTree>();
            var misc = GlobalSettingsManager.instance != null
                ? GlobalSettingsManager.instance.miscSettings : null;
            // Tabs come from the game's settings when present. Otherwise they are derived from the
            // skills themselves in first-seen order, leaving out CONSUMABLE and NONE.
            var types = misc?.SkillTabTypes;
            // Consumables have no class tree in the game's sense (their own shop tab).
            if (types == null || types.Count == 0)
                types = game.Skills.Where(s => s != null).Select(s => s.SkillType)
                    .Distinct().Where(t => t != SkillType.CONSUMABLE && t != SkillType.NONE).ToList();
            for (int i = 0; i < types.Count; i++)
            {
                var tree = new SkillTree
                {
                    Type = types[i],
                    Name = GameText.Enum(types[i]),
                    Icon = misc?.TreeIcons != null && i < misc.TreeIcons.Length
                        ? misc.TreeIcons[i] : null
                };
                list.Add(tree);
            }
            // Tree types must be distinct, as ToDictionary throws on a repeated key.
            var byType = list.ToDictionary(t => t.Type);
            foreach (var skill in game.Skills)
            {
                // Null, disabled and tree-excluded skills are skipped, as are skills of a type
                // with no tree.
                if (skill == null || skill.Disabled || skill.DontIncludeInTree) continue;
                if (!byType.TryGetValue(skill.SkillType, out var tree)) continue;
                // The game's own filter: skills whose release date is in the future
                // stay out of the tree until that date.
                bool released = true;
                // If the release check throws, released stays true and the skill is kept.
                try { released = game.FullReleaseModeEnabled(skill); } catch { }
                if (!released) continue;
                var name = GameText.L(skill.SkillName, LanguageGender.NEUTRAL, Gender.NONE);
                if (string.IsNullOrWhiteSpace(name)) name = skill.name;
                tree.Skills.Add(new SkillEntry
                {
                    Info = skill,
                    Name = name,
                    Search = (name + " " + tree.Name).ToLowerInvariant()
                });
            }
            foreach (var tree in list)
                tree.Skills = tree.Skills.OrderBy(e => e.Info.Tier).ThenBy(e => e.Passive)
                    .ThenBy(e => e.Info.xVal).ThenBy(e => e.Name).ToList();
            return list;
        }

        // How much tiers cost/need, from the game's own table.
        public static int TierCost(int tier) => TierRule("skillsTierCosts", tier, 1);
        public static int TierUnlock(int tier) => TierRule("skillPointsToUnlockTier", tier, 0);

        /// <summary>
        /// tier is 1-based, so tier 2 reads element 1. An out-of-range tier, a missing array or any
        /// exception returns the fallback: 1 for costs and 0 for unlock points. Any field name
        /// other than skillsTierCosts selects the unlock table.
        /// </summary>
        private static int TierRule(string field, int tier, int fallback)
        {
            try
            {
                var gs = GlobalSettingsManager.instance.globalSettings;
                var arr = field == "skillsTierCosts" ? gs.skillsTierCosts : gs.skillPointsToUnlockTier;
                if (arr != null && tier >= 1 && tier <= arr.Length) return arr[tier - 1];
            }
            catch { }
            return fallback;
        }

        private static void LogSummary(Game game)
        {
            var sb = new System.Text.StringBuilder();
            // Runs right after the three lists are assigned, so their counts are available here.
            sb.AppendLine($"Codex data: {Enemies.Count} bestiary entries (of {game.Characters.Count} characters), "
                + $"{Weapons.Count} weapons, {Trees.Count} skill trees ({Trees.Sum(t => t.Skills.Count)} skills).");
            sb.AppendLine("  Bestiary by type: " + string.Join(", ", Enemies.GroupBy(e => e.Type)
                .OrderBy(g => g.Key).Select(g => $"{g.Key} {g.Count()}")));
            sb.AppendLine("  Weapons by type: " + string.Join(", ", Weapons.GroupBy(w => w.Info.EquipmentType)
                .Select(g => $"{g.Key} {g.Count()}")));
            sb.AppendLine("  Trees: " + string.Join(", ", Trees.Select(t => $"{t.Name} {t.Skills.Count}")));
            // Special characters are taken from the full character list, so this count also
            // includes ones LoadEnemies would drop for other reasons, such as blank names or
            // subclass types.
            var special = game.Characters.Where(c => c != null && c != game.HumanCharacterInfo
                && IsSpecial(c)).Select(c => $"{c.name} ({c.enemyType})").OrderBy(s => s).ToList();
            sb.AppendLine($"  Special entries ({special.Count}, shown only with [Bestiary] ShowSpecialEntries): "
                + string.Join(", ", special));
            Plugin.ModLog.LogInfo(sb.ToString().TrimEnd());
        }
    }
}
