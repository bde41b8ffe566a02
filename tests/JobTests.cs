/*
 * Drives the Codex end to end through a Session, which each test creates and disposes with using.
 * Text commands such as "click", "type", "set" and "close" go through Do, which hands back the
 * redrawn screen as an array of lines; Screen reads the current one. The tests check those lines,
 * the live config entries, Harmony patch info, CodexState and the captured log. Some also reach
 * into Unity components with Traverse to read private fields such as the tab order and the button
 * listeners.
 */
using System;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace Codex.Tests
{
    /// <summary>One test per job of the Codex, through the plug-in as the mod loader and the game join it.</summary>
    public class JobTests
    {
        /// <summary>
        /// Returns the index of the line that matches exactly, or -1 when no line matches. Order
        /// checks compare these positions, and a tag is found by stepping back one line from the
        /// name it sits above.
        /// </summary>
        private static int At(string[] screen, string line) => Array.IndexOf(screen, line);

        [Fact]
        public void J1_Load_binds_the_settings_applies_the_patches_and_logs()
        {
            // A fresh Session starts with default settings, so the three checks below pin the
            // defaults: Enabled on, and special entries and the data summary off.
            using var s = new Session();
            Assert.True(Plugin.Enabled.Value);
            Assert.False(Plugin.ShowSpecialEnemies.Value);
            Assert.False(Plugin.LogDataSummary.Value);
            // The entries are looked up by section and key, and Same proves that the static fields
            // hold those very entries, so renaming a key in one place breaks here.
            Assert.Same(Plugin.ShowSpecialEnemies, s.Host.Plugin.Config["Bestiary", "ShowSpecialEntries"]);
            Assert.Same(Plugin.LogDataSummary, s.Host.Plugin.Config["Debug", "LogDataSummary"]);
            // Harmony's patch info for OptionsManager.Awake must list the plug-in's GUID among its
            // owners, which shows the patches were applied at load.
            Assert.Contains(Plugin.PluginGuid, Harmony.GetPatchInfo(AccessTools.Method(typeof(OptionsManager), "Awake")).Owners);
            Assert.Contains("[Info   : Codex] Codex v0.1.2 loaded.", s.Log.ToString());
        }

        [Fact]
        public void J2_Tab_stands_after_Mods_keeps_its_label_and_hides_on_close()
        {
            using var s = new Session();
            // The tab must stand after Mods both in the drawn tab row and in the manager's private
            // MenuTabs array.
            Assert.Equal("Tabs: Twitch | Mods | Codex", s.Screen[0]);
            var order = Traverse.Create(s.Find("Tabs").GetComponent<MenuTabManager>()).Field("MenuTabs").GetValue<MenuTab[]>();
            Assert.Equal(new[] { "TabTwitch", "TabMods", "TabCodex" }, order.Select(t => t.gameObject.name));

            // The button's onClick keeps its listeners in a private Calls list, which is read
            // through Traverse so they can be counted.
            var listeners = Traverse.Create(s.Find("TabCodex").GetComponent<UnityEngine.UI.Button>().onClick).Field("Calls").GetValue<System.Collections.IList>();
            Assert.Single(listeners);   // the clone's own click only; the Twitch tab's listeners are gone
            s.Do("click Codex");
            // After a localize pass the label must still read Codex; the brackets mark it as the
            // selected tab.
            Assert.Equal("Tabs: Twitch | Mods | [Codex]", s.Do("localize")[0]);
            Assert.Contains("Bestiary", s.Screen);
            // Closing leaves only the tab row on screen, with Codex still marked as selected.
            Assert.Equal(new[] { "Tabs: Twitch | Mods | [Codex]" }, s.Do("close"));
        }

        [Fact]
        public void J3_Open_closes_other_pages_takes_over_the_party_and_reopens_the_last_section()
        {
            using var s = new Session();
            // Mods is opened first so the test can check that clicking Codex deactivates the other
            // page.
            s.Do("click Mods");
            var screen = s.Do("click Codex");
            Assert.False(s.Find("ModsPanel").gameObject.activeSelf);
            Assert.Equal(new[] { "Bestiary", "Weapons", "Skill Trees" }, screen.Skip(1).Take(3));
            // Opening the Codex copies the level and party size of the running game into
            // CodexState; in this Session they are 7 and 4.
            Assert.Equal((7, 4), (CodexState.Level, CodexState.Party));
            s.Do("click Weapons");
            // Each section button has an Underline child, and inactive objects are searched too so
            // that hidden underlines are counted. Exactly one, the second one for Weapons, must be
            // active.
            var underlines = s.Find("CodexPanel").GetComponentsInChildren<Transform>(true).Where(t => t.gameObject.name == "Underline");
            Assert.Equal(new[] { false, true, false }, underlines.Select(u => u.gameObject.activeSelf));
            s.Do("close");
            // Reopening after a close shows the Weapons section again, which is recognised by its
            // "6 weapons" count line.
            Assert.Contains("6 weapons", s.Do("click Codex"));
        }

        [Fact]
        public void J4_Enabled_hides_and_shows_the_tab_while_the_game_runs()
        {
            using var s = new Session(open: true);
            // Turning Enabled off while the Codex is open removes the tab at once, and the screen
            // that comes back is only the tab row.
            Assert.Equal(new[] { "Tabs: Twitch | Mods" }, s.Do("set General.Enabled false"));
            Assert.False(s.Find("CodexPanel").gameObject.activeSelf);
            // Turning it back on restores the tab and its selected state without another click.
            Assert.Equal("Tabs: Twitch | Mods | [Codex]", s.Do("set General.Enabled true")[0]);
        }

        [Fact]
        public void J5_ShowSpecialEntries_rebuilds_the_data_with_special_characters()
        {
            using var s = new Session(open: true);
            // With special entries off, Spirit Totem is missing. Changing the setting rebuilds the
            // data, so Village Elder appears without reopening the Codex.
            Assert.DoesNotContain("Spirit Totem", s.Screen);
            Assert.Contains("Village Elder", s.Do("set Bestiary.ShowSpecialEntries true"));
            // Special entries carry a note that they are not part of random encounters, and
            // ordinary creatures such as Goblin Cutter must not carry it.
            Assert.Contains("Not part of random encounters", s.Do("click Spirit Totem"));
            Assert.DoesNotContain("Not part of random encounters", s.Do("click Goblin Cutter"));
        }

        [Fact]
        public void J6_LogDataSummary_logs_one_summary_per_launch_when_on()
        {
            using var s = new Session(open: true);
            // The summary is off by default, so nothing is logged on the first load.
            Assert.DoesNotContain("Codex data:", s.Log.ToString());
            s.Do("set Debug.LogDataSummary true");
            // Two rebuilds follow once the summary is on, yet only one summary may appear.
            // Splitting the log on the prefix and dropping the first piece leaves one piece per
            // summary.
            s.Do("set Bestiary.ShowSpecialEntries true");
            s.Do("set Bestiary.ShowSpecialEntries false");
            var log = s.Log.ToString();
            // Nine entries are made from ten characters: the seven shown creatures plus the two
            // special ones. One character is counted but never becomes an entry.
            Assert.Contains("[Info   : Codex] Codex data: 9 bestiary entries (of 10 characters), 6 weapons, 3 skill trees (8 skills).", log);
            Assert.Contains("Special entries (2, shown only with [Bestiary] ShowSpecialEntries): SpiritTotem (melee), VillageElder (rogue)", log);
            Assert.Single(log.Split("Codex data:").Skip(1));
        }

        [Fact]
        public void J7_Bestiary_list_sorts_tags_searches_and_filters_by_type()
        {
            using var s = new Session(open: true);
            var screen = s.Screen;
            // The count line gives the seven creatures shown while special entries are off.
            Assert.Contains("7 creatures", screen);
            // Entries sort by display name, so Bone Archer, Bone Lord and Cutpurse come in that
            // order.
            Assert.True(At(screen, "Bone Archer") < At(screen, "Bone Lord") && At(screen, "Bone Lord") < At(screen, "Cutpurse"));
            // Each creature's type tag sits on the line just above its name.
            Assert.Equal("Spellcaster", screen[At(screen, "Hexcaller") - 1]);
            // No shown name contains "bandits", so the search must look past the name. Both Goblin
            // Cutter entries and Cutpurse match, which makes three lines.
            var found = s.Do("type bandits");
            Assert.Equal(3, found.Count(l => l == "Goblin Cutter" || l == "Cutpurse"));
            Assert.DoesNotContain("Bone Lord", found);
            // An empty type clears the search before the type filter is stepped.
            s.Do("type");
            // The first Next step picks Melee, shown on the seventh screen line. Of the four names
            // checked next, only the two Goblin Cutter entries remain.
            Assert.Equal("Melee", s.Do("click Next")[6]);
            Assert.Equal(new[] { "Goblin Cutter", "Goblin Cutter" }, s.Screen.Where(l => l.Contains("Goblin") || l == "Dire Wolf" || l == "Cutpurse"));
            // A search with no hits shows the empty message in place of the list.
            Assert.Contains("Nothing matches.", s.Do("type zzz"));
        }

        [Fact]
        public void J8_Bestiary_detail_follows_the_level_and_party_steppers()
        {
            using var s = new Session(open: true);
            // Bone Lord is first shown at the Session's level 7 and party of 4; the steppers then
            // change both.
            var screen = s.Do("click Bone Lord");
            Assert.Contains("Boss  ·  Restless Dead", screen);
            Assert.Contains("Appears at level 10", screen);
            Assert.Contains("Slashes for 37 damage.", screen);
            // Shift-click steps Level by five, from 7 to 12, and Party minus takes 4 to 3. The
            // detail is redrawn from these values.
            s.Do("shift-click Level +");
            screen = s.Do("click Party -");
            Assert.Equal((12, 3), (CodexState.Level, CodexState.Party));
            // These match EnemyStats.Compute for a level 12 boss with a party of 3; attack power
            // 34.8 and spell power 22.8 are rounded to 35 and 23 on screen.
            Assert.Contains("Health  722  Mana  120", screen);
            Assert.Contains("Attack Power  35  Spell Power  23", screen);
            Assert.Contains("Armor  17  Magic Armor  12", screen);
            Assert.Contains("Hard difficulty.", screen);
            Assert.Contains("•  Spawns with Bone Archer", screen);
            Assert.Contains("Slashes for 42 damage.", screen);
            // A move gained in a later phase is labelled with its phase, which matches the origin
            // 2 that CodexData.Moves gives Bone Storm.
            Assert.Contains("Bone Storm   phase 2", screen);
            // The meta line has the form GameText.ActionMeta produces, and the worded damage
            // expression follows it.
            Assert.Contains("4 AP  ·  3 turn cooldown  ·  Range 3  ·  Physical", screen);
            Assert.Contains("Deals 50% target's Max Health damage to all heroes within 3.", screen);
            var traits = s.Do("click Hexcaller");
            // Traits show their name and description, then their stat effects with signs.
            Assert.Contains("•  Warded: Takes less damage from spells.", traits);
            Assert.Contains("•  +10 Armor", traits);
            Assert.Contains("•  -25% Fire Resist", traits);
            // A move that starts on cooldown gets that note at the end of its meta line.
            Assert.Contains("2 AP  ·  2 turn cooldown  ·  Melee  ·  Physical  ·  starts on cooldown", s.Do("click Goblin Cutter"));
        }

        [Fact]
        public void J9_Weapons_list_groups_by_type_with_rarity_colours_and_filters()
        {
            using var s = new Session(open: true);
            var screen = s.Do("click Weapons");
            string[] blocks = { "One-Handed Swords", "Two-Handed Swords", "One-Handed Axes", "Bows", "Staves", "Wands" };
            // Group headers appear in weapon type order: swords first, then axes, bows, staves and
            // wands.
            Assert.Equal(blocks, screen.Where(blocks.Contains).Take(6));
            // The Codex never shows shields.
            Assert.DoesNotContain("Oak Shield", screen);
            // Each weapon's level requirement sits on the line above its name.
            Assert.Equal("Lv 5", screen[At(screen, "Steel Greatsword") - 1]);
            // A group header carries the number of weapons in its group.
            Assert.Contains("Wands  1", screen);
            var label = s.Find("CodexPanel").GetComponentsInChildren<TMPro.TMP_Text>(true).First(t => t.text == "Hunter's Bow");
            // Labels are tinted by rarity. Both colours are turned into html strings, so the
            // comparison is made on the hex value.
            Assert.Equal(Ui.Html(new Color(0.3f, 0.5f, 0.95f, 1f)), Ui.Html(label.color));
            // Ember Staff is found by text other than its name, and weapons that don't match are
            // hidden.
            screen = s.Do("type fire");
            Assert.Contains("Ember Staff", screen);
            Assert.DoesNotContain("Iron Sword", screen);
            s.Do("type");
            // The Weapons page has more than one active Next button. The last one steps the rarity
            // filter, so it is taken from the component list and clicked directly.
            var rarityNext = s.Find("Page (Weapons)").GetComponentsInChildren<Clickable>(false).Where(c => c.gameObject.name == "Next").Last();
            rarityNext.OnPointerClick(new UnityEngine.EventSystems.PointerEventData());
            screen = s.Screen;
            // The first rarity step is Common, which keeps Bearded Axe and hides Hunter's Bow.
            Assert.Contains("Common", screen);
            Assert.Contains("Bearded Axe", screen);
            Assert.DoesNotContain("Hunter's Bow", screen);
            // With Common still set, one more Next leaves Iron Sword as the last of these two
            // names on screen.
            Assert.Equal("Iron Sword", s.Do("click Next").Last(l => l == "Iron Sword" || l == "Bearded Axe"));
        }

        [Fact]
        public void J10_Weapons_detail_scales_damage_and_bonuses_with_item_level()
        {
            using var s = new Session(open: true);
            s.Do("click Weapons");
            var screen = s.Do("click Steel Greatsword");
            // The detail header gives rarity, weapon type and handedness, and the next line gives
            // the level the weapon is found from.
            Assert.Contains("Uncommon Sword  ·  Two-handed", screen);
            Assert.Contains("Found from level 5", screen);
            // This is the damage at the starting item level. One step of Item level + moves both
            // ends up by two, from 26–32 to 28–34.
            Assert.Contains("Damage  26–32  Type  Physical", screen);
            Assert.Contains("Attack cost  3 AP  Range  Melee", screen);
            // Bonuses are listed two to a line, and a leftover bonus gets a line of its own.
            Assert.Contains("Damage ratio  ×1  Might  +6", screen);
            Assert.Contains("Vitality  +3", screen);
            Assert.Contains("•  +5 Armor", screen);
            Assert.Contains("Damage  28–34  Type  Physical", s.Do("click Item level +"));
            screen = s.Do("click Iron Sword");
            // The weapon's basic attack is shown with its AP cost, its range and its worded damage
            // expression.
            Assert.Contains("Sword Strike   basic attack", screen);
            Assert.Contains("2 AP  ·  Melee", screen);
            Assert.Contains("Strikes for 100% Attack Power damage.", screen);
            Assert.Contains("Arrows pierce the first target.", s.Do("click Hunter's Bow"));
            screen = s.Do("click Ember Staff");
            // A staff's range is worded as a share of Spell Range rather than a fixed number.
            Assert.Contains("Range  100% Spell Range", screen);
            // Weapons outside the random loot pool get a note on where they come from.
            Assert.Contains("Not in the random loot pool: comes from quests, events or special sources.", screen);
        }

        [Fact]
        public void J11_Skill_trees_switch_group_by_tier_search_every_tree_and_show_details()
        {
            using var s = new Session(open: true);
            var screen = s.Do("click Skill Trees");
            // The Trees strip draws a single label here; inactive children are included so that
            // hidden labels would be counted too.
            Assert.Equal(new[] { "S" }, s.Find("Trees").GetComponentsInChildren<TMPro.TMP_Text>(true).Select(t => t.text));
            // Skills are grouped under tier headers, and from Tier 2 on the header names the
            // points needed in the tree. Each skill name follows its AP cost or a Passive tag.
            Assert.Equal(new[] { "Tier 1", "2 AP", "Cleave", "Passive", "Toughness", "Tier 2  ·  3 points in tree", "3 AP", "Whirlwind" },
                screen.Skip(At(screen, "Tier 1")).Take(8));
            // The tier line joins TierCost and TierUnlock: for tier 3, 3 points per skill after 8
            // points spent on lower tiers.
            Assert.Contains("Tier 3  3 points per skill, after 8 points spent in this tree on lower tiers", screen);
            // Choosing a tree switches the list to that tree only.
            screen = s.Do("click Tree (Arcana)");
            Assert.Contains("Frost Nova", screen);
            Assert.DoesNotContain("Cleave", screen);
            // A search covers every tree, not only the selected one, and each match sits under a
            // header that names its tree and tier.
            screen = s.Do("type nova");
            Assert.Equal(new[] { "3 AP", "Frost Nova" }, screen.Skip(At(screen, "Arcana  ·  Tier 2") + 1).Take(2));
            s.Do("type");
            s.Do("click Tree (Warfare)");
            screen = s.Do("click Whirlwind");
            // The detail header gives the tree, tier, kind and skill-point cost, and prerequisites
            // follow as Requires lines.
            Assert.Contains("Warfare  ·  Tier 2  ·  Active  ·  2 skill points", screen);
            Assert.Contains("Requires Cleave", screen);
            Assert.Contains("3 AP  ·  2 turn cooldown  ·  Melee", screen);
            Assert.Contains("Spins, hitting everything around for 90% Attack Power.", screen);
            Assert.Contains("UPGRADE", screen);
            // Cleave's targeting is worded as Melee together with an Area Of Effect tag.
            Assert.Contains("Melee  ·  Area Of Effect", s.Do("click Cleave"));
        }
    }
}
