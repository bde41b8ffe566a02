/*
 * Checks the rules the Codex pages rest on, mostly by direct calls against the fixture data a
 * Session loads. GameTextTests pass strings and a StatContext to the GameText helpers and compare
 * the wording, using Host.Plain to strip colour tags where only the words matter. CodexDataTests
 * add characters, items or settings before EnsureLoaded, or call Invalidate first, and check which
 * entries are kept and in what order. EnemyStatsTests pin computed numbers. ListPageTests and
 * ErrorPathTests drive the screen with Do to check filtering, selection and the fallback messages.
 */
using System.Collections.Generic;
using System.Linq;
using Burst2Flame;
using Example;
using Xunit;

namespace Codex.Tests
{
    /// <summary>The rules the jobs rest on: wording, data reading, enemy stats, the list page and the error paths.</summary>
    public class GameTextTests
    {
        [Fact]
        public void Expression_words_numbers_stats_and_levels_and_cleans_what_it_cannot_word()
        {
            // Set returns the context, so a stat can be given inline; here the context knows only
            // SpellPower.
            var ctx = new StatContext().Set("SpellPower", 20f);
            // A pure constant is evaluated, 0.5 × 3 = 1.5, and the float suffix and brackets are
            // accepted.
            Assert.Equal("1.5", GameText.Expression("0.5 * (3f)"));
            // With a context the stat is filled in, 0.45 × 20 = 9; without one, the same text is
            // worded as a percentage of the stat.
            Assert.Equal("9", GameText.Expression("0.45 * Source.SpellPower", ctx));
            Assert.Equal("45% Spell Power", GameText.Expression("0.45 * Source.SpellPower"));
            // A target stat is worded even when a context is given, and the melee damage modifier
            // does not appear in the wording.
            Assert.Equal("60% target's Max Health", GameText.Expression("0.6 * Target[\"MaxHealth\"] * Source.DamageModMelee", ctx));
            Assert.Equal("2 × level", GameText.Expression("2 * Source.Level"));
            // The indexer form with a quoted stat name is worded the same way as the property
            // form.
            Assert.Equal("Attack Power + 3", GameText.Expression("Source[\"AttackPower\"] + 3f"));
            // A product of two stats cannot be worded, so the raw stat names are kept.
            Assert.Equal("SpellPower * MaxHealth", GameText.Expression("Source.SpellPower * Source.MaxHealth"));
            // A long product and blank input both collapse to X.
            Assert.Equal("X", GameText.Expression("Source.SpellPower * Source.MaxHealth * Source.Dexterity * Source.Intelligence * Source.Reflex * Source.Vitality"));
            Assert.Equal("X", GameText.Expression(" "));
        }

        [Fact]
        public void Description_fills_value_tokens_and_colours_terms_and_links()
        {
            // *0 and [1] are filled from the values array by index, giving 2 × 10 = 20 and 3; [5]
            // has no value and becomes X. @fire@ marks a term, and the status token shows the text
            // after the bar.
            string text = GameText.Description(" Deals *0 and [1] @fire@, {STATUS=Burn|Burning}; [5]. ",
                new[] { "2 * Source.SpellPower", "3" }, new StatContext().Set("SpellPower", 10f));
            // Once the colour tags are stripped, the words are left with the outer spaces trimmed.
            Assert.Equal("Deals 20 and 3 fire, Burning; X.", Host.Plain(text));
            Assert.Contains("<color=" + Ui.Html(Ui.TermColor) + ">fire</color>", text);
            Assert.Contains("<color=" + Ui.Html(Ui.StatusColor) + ">Burning</color>", text);
            Assert.Contains("<color=" + Ui.Html(Ui.ScalingColor) + ">20</color>", text);
            // Input of only whitespace gives an empty string.
            Assert.Equal("", GameText.Description("  "));
        }

        [Fact]
        public void ActionMeta_words_cost_cooldown_charges_and_range()
        {
            // Builds a single target with the given maximum range.
            ITargetInfo[] Range(int r) => new ITargetInfo[] { new TargetInfo { MaxRange = r } };
            // A free action drops its AP cost, and a range of 1 is worded as Melee.
            Assert.Equal("Free action  ·  Melee", GameText.ActionMeta(new ActionInfo { ActionType = ActionType.FreeAction, Cost = "2", Targets = Range(1) }));
            // The padded weapon-cost text is resolved with weaponCost to 3 AP, and "2f" charges
            // read as 2. The range override of 4 wins over the target's range of 1.
            Assert.Equal("3 AP  ·  1 turn cooldown  ·  2 charges  ·  Range 4", GameText.ActionMeta(
                new ActionInfo { Cost = " Source.WeaponCost ", Cooldown = "1", HasCharges = true, MaxCharges = "2f", UseMaxRangeOverride = true, MaxRangeOverride = 4, Targets = Range(1) },
                weaponCost: 3f));
            // Without weaponCost the cost is worded instead, and a cooldown of 0 is left out.
            Assert.Equal("Weapon's AP cost  ·  Range 6", GameText.ActionMeta(new ActionInfo { Cost = "Source.WeaponCost", Cooldown = "0", Targets = Range(6) }));
            // The overrides replace the cooldown of 4 and supply a range even though there are no
            // targets. A cost that is not a constant is shown as its expression.
            Assert.Equal("AP: MaxMana / 10  ·  2 turn cooldown  ·  Range 5", GameText.ActionMeta(
                new ActionInfo { Cost = "Source.MaxMana / 10", Cooldown = "4" }, cooldownOverride: 2, rangeOverride: 5));
            // A target range of 0 adds no range part, and a cooldown expression is worded with its
            // stat name kept.
            Assert.Equal("1 AP  ·  Cooldown - 1 turn cooldown", GameText.ActionMeta(new ActionInfo { Cost = "1f", Cooldown = "Source.Cooldown - 1", Targets = Range(0) }));
        }

        [Fact]
        public void AttributeEffect_signs_scales_and_rounds_constants_and_words_expressions()
        {
            // OverrideAsPercentage makes the attribute read with a percent sign.
            var attr = new AttributeInfo { name = "CritChance", OverrideAsPercentage = true };
            // The constant amount is multiplied by the third argument, 0.125 × 2 = 0.25, and gets
            // a plus sign.
            Assert.Equal("+0.25% Crit Chance", Host.Plain(GameText.AttributeEffect(new CharacterEffectInfo { CharacterAttribute = attr, Amount = "0.125f" }, null, 2f)));
            // An amount that depends on a stat is worded after the attribute's name.
            Assert.Equal("Crit Chance: 10% Spell Power", Host.Plain(GameText.AttributeEffect(new CharacterEffectInfo { CharacterAttribute = attr, Amount = "0.1 * Source.SpellPower" })));
            // With no attribute there is nothing to describe, and the result is null.
            Assert.Null(GameText.AttributeEffect(new CharacterEffectInfo { Amount = "1" }));
        }

        [Fact]
        public void SplitCamel_Trim_and_ConstOrNull()
        {
            // A run of capitals stays together, and underscores become spaces.
            Assert.Equal("HP Regen", GameText.SplitCamel("HPRegen"));
            Assert.Equal("Fire Resist Bonus", GameText.SplitCamel("Fire_ResistBonus"));
            // Trim rounds away float noise, taking 9.9996 to 10, but keeps real decimals and the
            // sign.
            Assert.Equal("10", GameText.Trim(9.9996f));
            Assert.Equal("0.25", GameText.Trim(0.25f));
            Assert.Equal("-7", GameText.Trim(-7f));
            // The float suffix and padding are accepted and trailing zeros dropped. Text that is
            // not a plain number, or that is empty, gives null.
            Assert.Equal("2", GameText.ConstOrNull("2f"));
            Assert.Equal("1.5", GameText.ConstOrNull(" 1.50 "));
            Assert.Null(GameText.ConstOrNull("Source.Cost"));
            Assert.Null(GameText.ConstOrNull(""));
        }
    }

    public class CodexDataTests
    {
        /// <summary>
        /// An empty subclass, used to check that characters of derived types are left out.
        /// </summary>
        private sealed class Mimic : CharacterInfo { }

        [Fact]
        public void Bestiary_leaves_out_special_human_and_derived_characters_and_sorts_by_name_then_level()
        {
            using var s = new Session();
            // Both characters are added before EnsureLoaded is called, which must then report
            // success.
            Game.Instance.Characters.Add(new Mimic { name = "Mimic" });
            // Ferryman is excluded from the battle pool, yet it appears below among the ordinary
            // entries.
            Game.Instance.Characters.Add(new CharacterInfo { name = "Ferryman", enemyType = EnemyType.LAMBSGSC, ExcludeFromBattlePool = true });
            Assert.True(CodexData.EnsureLoaded());
            // Names sort alphabetically, and Mimic is absent.
            Assert.Equal(new[] { "Bone Archer", "Bone Lord", "Cutpurse", "Dire Wolf", "Ferryman", "Goblin Cutter", "Goblin Cutter", "Hexcaller" },
                CodexData.Enemies.Select(e => e.Name));
            // Two entries share a name and are ordered by MinLevel, 1 before 11.
            Assert.Equal(new[] { 1, 11 }, CodexData.Enemies.Where(e => e.Name == "Goblin Cutter").Select(e => e.Info.MinLevel));
            // The search text is lower case: the name followed by further descriptive words.
            Assert.Equal("hexcaller restless dead spellcaster", CodexData.Enemies.Last().Search);

            // Turning on special entries through the setting brings in the two special characters,
            // each flagged as Special.
            s.Do("set Bestiary.ShowSpecialEntries true");
            CodexData.EnsureLoaded();
            Assert.Equal(new[] { "Spirit Totem", "Village Elder" }, CodexData.Enemies.Where(e => e.Special).Select(e => e.Name));
            // Hero and the subclass instance stay out even with special entries on.
            Assert.DoesNotContain(CodexData.Enemies, e => e.Name == "Hero" || e.Name == "Mimic");
        }

        [Fact]
        public void Moves_come_from_the_AI_list_the_skills_and_the_overrides_and_the_first_wins()
        {
            using var s = new Session();
            (string, bool, int)[] Moves(string name) => CodexData.Moves(Game.Instance.Characters.First(c => c.name == name))
                .Select(m => (m.Skill.name, m.AI != null, m.Origin)).ToArray();
            // Moves with an AI entry come first, then skills with no AI entry; each skill appears
            // once.
            Assert.Equal(new[] { ("Slash", true, 0), ("BattleShout", false, 0) }, Moves("GoblinCutter"));
            // Bone Storm carries origin 2, and the detail page shows it as phase 2.
            Assert.Equal(new[] { ("Slash", true, 0), ("BoneStorm", true, 2) }, Moves("BoneLord"));
        }

        [Fact]
        public void Weapons_leave_out_shields_and_non_weapons_and_sort_by_type_rarity_then_level()
        {
            using var s = new Session();
            // Rune Blade is Uncommon with no MinLevel set, while Old Blade keeps the default
            // rarity at level 9.
            Game.Instance.Items.Add(new WeaponInfo { ItemName = "Rune Blade", ItemType = ItemType.WEAPON, EquipmentType = EquipmentType.OneHanded, Rarity = ItemQuality.Uncommon });
            Game.Instance.Items.Add(new WeaponInfo { ItemName = "Old Blade", ItemType = ItemType.WEAPON, EquipmentType = EquipmentType.OneHanded, MinLevel = 9 });
            Game.Instance.Items.Add(new WeaponInfo { ItemName = "Kite Shield", ItemType = ItemType.WEAPON, EquipmentType = EquipmentType.TwoHandedShield });
            Game.Instance.Items.Add(new WeaponInfo { ItemName = "Bracer", ItemType = ItemType.ARMOR, EquipmentType = EquipmentType.Wand });
            CodexData.EnsureLoaded();
            // Old Blade comes before Rune Blade despite its higher level, because rarity sorts
            // ahead of level. The shield type and the armour item are left out.
            Assert.Equal(new[] { "Iron Sword", "Old Blade", "Rune Blade", "Steel Greatsword", "Bearded Axe", "Hunter's Bow", "Ember Staff", "Void Wand" },
                CodexData.Weapons.Select(w => w.Name));
            Assert.Equal(6, CodexData.WeaponTypeOrder(EquipmentType.Polearm));
            // Types outside the order table rank at 100 plus their enum value, which puts them
            // after listed ranks such as Polearm's 6.
            Assert.Equal(100 + (int)EquipmentType.Shield, CodexData.WeaponTypeOrder(EquipmentType.Shield));
        }

        [Fact]
        public void Tier_costs_and_unlocks_read_the_table_with_fallbacks()
        {
            using var s = new Session();
            // Tier 1 costs 1 and tier 3 costs 3; tiers outside the table, such as 0 and 4, fall
            // back to 1.
            Assert.Equal((1, 3), (CodexData.TierCost(1), CodexData.TierCost(3)));
            Assert.Equal((1, 1), (CodexData.TierCost(0), CodexData.TierCost(4)));
            // Tier 2 unlocks after 3 points, and a tier missing from the table needs none.
            Assert.Equal((3, 0), (CodexData.TierUnlock(2), CodexData.TierUnlock(9)));
            // With no settings instance, the cost falls back to 1 and the unlock to 0.
            GlobalSettingsManager.instance = null;
            Assert.Equal((1, 0), (CodexData.TierCost(2), CodexData.TierUnlock(2)));
        }

        [Fact]
        public void Trees_leave_out_unreleased_disabled_and_consumable_skills_and_fall_back_to_the_skills_types()
        {
            using var s = new Session();
            CodexData.EnsureLoaded();
            Assert.Equal(new[] { "Cleave", "Toughness", "Whirlwind", "Warcry" }, CodexData.Trees[0].Skills.Select(e => e.Name));
            Assert.Equal(new[] { "Firebolt", "Frost Nova" }, CodexData.Trees[1].Skills.Select(e => e.Name));

            // With no tab types set, Invalidate drops the cached data, and EnsureLoaded rebuilds
            // the trees from the types the skills themselves carry.
            GlobalSettingsManager.instance.miscSettings.SkillTabTypes = null;
            CodexData.Invalidate();
            CodexData.EnsureLoaded();
            Assert.Equal(new[] { "Warfare", "Arcana", "Shadow" }, CodexData.Trees.Select(t => t.Name));
            // Shadow comes from the skills alone and has no icon.
            Assert.Equal(new[] { true, true, false }, CodexData.Trees.Select(t => t.Icon != null));
        }
    }

    public class EnemyStatsTests
    {
        /// <summary>
        /// Finds a fixture character by its internal name; First throws if it is missing.
        /// </summary>
        private static CharacterInfo Creature(string name) => Game.Instance.Characters.First(c => c.name == name);

        [Fact]
        public void Health_power_and_mana_follow_the_tables_the_difficulty_and_the_boss_modifiers()
        {
            using var s = new Session();
            // A boss at level 12 with a party of 3 gives the values the detail page shows for Bone
            // Lord.
            var boss = EnemyStats.Compute(Creature("BoneLord"), EnemyType.BOSS, 12, 3);
            Assert.Equal((722f, 120f, 17f, 12f, 4, 10f), (boss.Health, boss.Mana, boss.Armor, boss.MagicArmor, boss.Movement, boss.PhysicalResist));
            // Power is a float that is not rounded here, so it is compared to three decimal
            // places.
            Assert.Equal(34.8, boss.AttackPower, 3);
            Assert.Equal(22.8, boss.SpellPower, 3);
            Assert.Equal("Hard", boss.Difficulty);
            // The same creature computed as a melee enemy gets 321 health and 23 attack power, so
            // the enemy type passed in changes the result.
            var melee = EnemyStats.Compute(Creature("BoneLord"), EnemyType.melee, 12, 3);
            Assert.Equal((321f, 23f), (melee.Health, melee.AttackPower));
        }

        [Fact]
        public void Above_level_30_damage_grows_from_the_level_30_value()
        {
            using var s = new Session();
            // At level 30 the value is 26, and at level 40 it is 210, grown from the level 30
            // value.
            Assert.Equal(26f, EnemyStats.Compute(Creature("GoblinCutter"), EnemyType.melee, 30, 3).AttackPower);
            Assert.Equal(210f, EnemyStats.Compute(Creature("GoblinCutter"), EnemyType.melee, 40, 3).AttackPower);
        }

        [Fact]
        public void Roguelike_runs_use_the_roguelike_tables()
        {
            using var s = new Session();
            // Setting the roguelike flag on the network root switches Compute to the roguelike
            // tables, and the detail note says so.
            NetworkingManager.Instance.NetworkManager.Root.PlayingRoguelike = true;
            var st = EnemyStats.Compute(Creature("GoblinCutter"), EnemyType.melee, 30, 6);
            Assert.Equal((500f, 43f, 100f), (st.Health, st.AttackPower, st.Mana));
            s.Do("click Codex");
            Assert.Contains("Hard difficulty, roguelike scaling.", s.Do("click Cutpurse"));
        }

        [Fact]
        public void Without_a_run_the_stats_are_base_values_and_the_party_defaults_to_three()
        {
            using var s = new Session();
            // With an empty party list the game's level of 7 still applies, and the party size
            // defaults to 3.
            NetworkingManager.Instance.PartyCharacters.Clear();
            Assert.Equal((7, 3), EnemyStats.CurrentParty());
            // Without GameLogic and the networking manager, the level falls back to 1.
            GameLogic.instance = null;
            NetworkingManager.Instance = null;
            Assert.Equal((1, 3), EnemyStats.CurrentParty());
            var st = EnemyStats.Compute(Creature("GoblinCutter"), EnemyType.melee, 1, 3);
            // With no run the values are base values, and there is no difficulty name.
            Assert.Equal((40f, 8f, 14f, null), (st.Health, st.AttackPower, st.Mana, st.Difficulty));
            var none = EnemyStats.Compute(Creature("GoblinCutter"), EnemyType.LAMBSGSC, 1, 3);
            // This enemy type leaves health and attack at 1 and mana at 0.
            Assert.Equal((1f, 1f, 0f), (none.Health, none.AttackPower, none.Mana));
            s.Do("click Codex");
            Assert.Contains("Base values (no run loaded).", s.Do("click Goblin Cutter"));
        }
    }

    public class ListPageTests
    {
        [Fact]
        public void Page_filters_and_search_both_apply_and_a_filtered_away_selection_is_dropped()
        {
            using var s = new Session(open: true);
            // Prev from the first filter wraps round to Mobile, and the two Next steps that follow
            // land on Melee.
            Assert.Equal("Mobile", s.Do("click Prev")[6]);
            s.Do("click Next");
            s.Do("click Next");
            // Search and filter both apply: "goblin" finds both melee Goblin Cutters, while
            // Cutpurse, which is not melee, is not found.
            Assert.Equal(2, s.Do("type goblin").Count(l => l == "Goblin Cutter"));
            Assert.Contains("Nothing matches.", s.Do("type cutpurse"));
            s.Do("type");
            s.Do("click Prev");
            Assert.Contains("Appears at level 10", s.Do("click Bone Lord"));
            // A search that hides the selected Bone Lord drops the selection. The count line still
            // reads 7 creatures both during the search and after it.
            var screen = s.Do("type goblin");
            Assert.Contains("7 creatures", screen);
            Assert.Contains("7 creatures", s.Do("type"));
            // No Accent object is active on the page, so nothing is marked as selected.
            Assert.DoesNotContain(s.Find("Page (Bestiary)").GetComponentsInChildren<UnityEngine.Transform>(false), t => t.gameObject.name == "Accent");
        }

        [Fact]
        public void Group_headers_hide_when_empty()
        {
            using var s = new Session(open: true);
            s.Do("click Weapons");
            // "bow" leaves only the Bows group, and the headers of groups with no match are
            // hidden.
            var screen = s.Do("type bow");
            Assert.Contains("Bows", screen);
            Assert.DoesNotContain("One-Handed Swords", screen);
            Assert.DoesNotContain("Wands", screen);
        }
    }

    public class ErrorPathTests
    {
        [Fact]
        public void Before_the_data_is_loaded_the_Codex_says_so_and_tries_again_later()
        {
            using var s = new Session();
            var skills = Game.Instance.Skills;
            // An empty skill list makes the game data look unloaded.
            Game.Instance.Skills = new List<SkillInfo>();
            Assert.Contains("The game is still loading its data. Try again in a moment.", s.Do("click Codex"));
            Game.Instance.Skills = skills;
            // Once the list is restored, the next click reads the data again and the loading
            // message is gone.
            var screen = s.Do("click Bestiary");
            Assert.Contains("7 creatures", screen);
            Assert.DoesNotContain("The game is still loading its data. Try again in a moment.", screen);
        }

        [Fact]
        public void Data_that_cannot_be_read_gives_the_failure_message()
        {
            using var s = new Session();
            // Listing the same tab type twice makes reading the data fail, and the error is
            // logged.
            GlobalSettingsManager.instance.miscSettings.SkillTabTypes = new List<SkillType> { SkillType.Arcana, SkillType.Arcana };
            Assert.Contains("The Codex couldn't read the game's data (see the BepInEx log).", s.Do("click Codex"));
            Assert.Contains("[Error  : Codex] Codex: couldn't read the game's data", s.Log.ToString());
            // Clearing the list lets the next click read the data again, this time from the
            // skills' own types.
            GlobalSettingsManager.instance.miscSettings.SkillTabTypes = null;
            Assert.Contains("Cleave", s.Do("click Skill Trees"));
        }

        [Fact]
        public void A_section_or_entry_that_fails_gives_its_own_message()
        {
            using var s = new Session(open: true);
            // A tree with an empty name breaks only its own section, and Bestiary still renders.
            CodexData.Trees.Add(new SkillTree { Name = "" });
            Assert.Contains("The Skill Trees section failed to load (see the BepInEx log).", s.Do("click Skill Trees"));
            Assert.Contains("7 creatures", s.Do("click Bestiary"));
            // Removing the settings instance after load makes drawing this one entry fail with its
            // own message.
            GlobalSettingsManager.instance = null;
            Assert.Contains("Couldn't read this entry (see the BepInEx log).", s.Do("click Hexcaller"));
        }
    }
}
