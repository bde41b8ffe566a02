/*
 * Builds a fresh sample world in the game's static singletons: the localization table, a database
 * of creatures, skills and items in Game.Instance, global and misc settings, and a run in progress
 * with a selected hero and a party. Host.Launch calls Fill before it adds the plug-in and the
 * Options window, and Fill replaces each singleton outright and clears the shared string table
 * before refilling it. Small private helpers (Creature, Act, Skill, Tree, Weapon, Nodes) set the
 * fields that every entry shares. Fill then changes only what differs per entry, building each
 * skill before any creature or weapon that holds it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Burst2Flame;
using UnityEngine;
using CharacterInfo = Burst2Flame.CharacterInfo;

namespace Example
{
    /// <summary>
    /// A small sample of the game's database, settings and a run in progress, with an item for
    /// every branch the Codex shows. Fill() replaces whatever was there, as a new launch would.
    /// </summary>
    public static class SampleGame
    {
        /// <summary>
        /// Each entry is built as a local first, because later entries and the final lists point at
        /// the same objects rather than at copies.
        /// </summary>
        public static void Fill()
        {
            // LocStrings is a static table shared with the Options window, so clearing it drops
            // keys left by an earlier Fill. Keys are set through the indexer, so a repeated key
            // would overwrite rather than throw. GoblinCutter and GoblinCutterElite map to the
            // same text, DamageType.Frost maps to a word other than its own name, and Hexcaller,
            // Cutpurse, Hero and Helmet have no entry at all.
            var loc = OptionsManager.LocStrings;
            loc.Clear();
            foreach (var pair in new Dictionary<string, string>
            {
                ["Options.Twitch"] = "Twitch", ["Options.Mods"] = "Mods",
                ["EnemyType.melee"] = "Melee", ["EnemyType.ranged"] = "Ranged", ["EnemyType.spellcaster"] = "Spellcaster",
                ["EnemyType.rogue"] = "Rogue", ["EnemyType.mobile"] = "Mobile", ["EnemyType.BOSS"] = "Boss",
                ["DamageType.Frost"] = "Cold", ["SkillType.Warfare"] = "Warfare", ["ItemQuality.Legendary"] = "Legendary",
                ["GoblinCutter"] = "Goblin Cutter", ["GoblinCutterElite"] = "Goblin Cutter", ["BoneArcher"] = "Bone Archer",
                ["BoneLord"] = "Bone Lord", ["DireWolf"] = "Dire Wolf", ["SpiritTotem"] = "Spirit Totem", ["VillageElder"] = "Village Elder",
                ["item_iron_sword"] = "Iron Sword", ["item_greatsword"] = "Steel Greatsword", ["item_bow"] = "Hunter's Bow",
                ["item_staff"] = "Ember Staff", ["item_wand"] = "Void Wand", ["item_axe"] = "Bearded Axe",
                ["item_shield"] = "Oak Shield", ["diff_hard"] = "Hard",
            }) loc[pair.Key] = pair.Value;

            // Each named sprite is used in two places: as the Icon of the first skill in its tree
            // (Cleave, Firebolt) and in miscSettings.TreeIcons, so both places hold the same
            // instance.
            Sprite warfareIcon = new Sprite { name = "WarfareIcon" }, arcanaIcon = new Sprite { name = "ArcanaIcon" };

            // -- Enemy moves --
            var slash = Skill("Slash", "Slash", Act("2", "0", 1, DamageType.Physical),
                "Slashes for *0 damage.", "1.2 * Source.AttackPower");
            // Battle Shout has an empty display name and a null action, so Skill gives it an empty
            // ActionsGranted array.
            var shout = Skill("BattleShout", "", null, "Allies near it deal @more damage@.");
            // The two expressions go into DescriptionExpressions in the order written, and the
            // range 6 becomes MaxRange on the action's single target.
            var aimedShot = Skill("AimedShot", "Aimed Shot", Act("3", "1", 6, DamageType.Piercing),
                "Shoots for [0] damage, [1] more per level.", "0.8 * Source.AttackPower", "2 * Source.Level");
            var hex = Skill("Hex", "Hex", Act("2", "2", 5, DamageType.Undefined),
                "Deals *0 @shadow@ damage and applies {STATUS=Cursed|Curse}.", "0.45 * Source.SpellPower");
            // Set on the SkillInfo after Skill has built it, so the skill carries Shadowbleed
            // while its action keeps Undefined.
            hex.DamageType = DamageType.Shadowbleed;
            var boneStorm = Skill("BoneStorm", "Bone Storm", Act("4", "3", 3, DamageType.Physical),
                "Deals *0 damage to all heroes within 3.", "0.5 * Target.MaxHealth");

            // -- Creatures --
            var goblin = Creature("GoblinCutter", EnemyType.melee, EnemyGroup.Bandits, 1, 10);
            // Cooldown override 2, starting on cooldown. goblin.Skills below also lists Battle
            // Shout, which has no SkillsAndAI entry.
            goblin.SkillsAndAI = new[] { new SkillAndAI { Skill = slash, UseCooldownOverride = true, CooldownOverride = 2, StartsOnCooldown = true } };
            goblin.Skills = new[] { shout, slash };
            goblin.GoldModifier = 1.5f;
            var goblinElite = Creature("GoblinCutterElite", EnemyType.melee, EnemyGroup.Bandits, 11, 20);
            // The same array is assigned, not a copy, so both goblins share one SkillsAndAI array,
            // and changing an element through either changes both. Their level ranges, 1..10 and
            // 11..20, adjoin.
            goblinElite.SkillsAndAI = goblin.SkillsAndAI;
            goblinElite.CanEnrage = true;
            // Level range 3..99. The range override 8 on the AI entry sits beside the action's own
            // target MaxRange of 6.
            var archer = Creature("BoneArcher", EnemyType.ranged, EnemyGroup.RestlessDead, 3, 99);
            archer.SkillsAndAI = new[] { new SkillAndAI { Skill = aimedShot, UseRangeOverride = true, RangeOverride = 8 } };
            // The same effect appears twice in the array.
            archer.SpecialEffects = new[] { SpecialEffect.Regeneration, SpecialEffect.Regeneration };
            archer.basicAttackDamageType = DamageType.Piercing;
            // MinLevel and MaxLevel are both 5, so only one level is possible. It has Skills but
            // no SkillsAndAI.
            var caller = Creature("Hexcaller", EnemyType.spellcaster, EnemyGroup.RestlessDead, 5, 5);
            caller.Skills = new[] { hex };
            caller.EnemyMods = new[] { new EnemyMod { name = "Warded", description = "Takes less damage from spells." } };
            // Amounts are strings: a plain "10", and "-25f" with a float suffix on a
            // percentage-flagged attribute. Only the Armor entry sets a TooltipName.
            caller.CharacterEffects = new[]
            {
                new CharacterEffectInfo { CharacterAttribute = new AttributeInfo { name = "Armor", TooltipName = "Armor" }, Amount = "10" },
                new CharacterEffectInfo { CharacterAttribute = new AttributeInfo { name = "FireResist", OverrideAsPercentage = true }, Amount = "-25f" },
            };
            // MaxLevel 0 is below MinLevel 1. The totem, the elder and the hero below are built
            // the same way.
            var cutpurse = Creature("Cutpurse", EnemyType.rogue, EnemyGroup.Bandits, 1, 0);
            cutpurse.ExpModifier = 0.5f;
            var wolf = Creature("DireWolf", EnemyType.mobile, EnemyGroup.WildBeasts, 1, 99);
            // These are per-stat modifiers set on BasicEffects rather than flat stats, and
            // movementPoints 6.5 is fractional.
            wolf.BasicEffects = new BasicEffects { health = 0.8f, movementPoints = 6.5f, coldResist = 20f };
            // The boss is kept out of the battle pool and spawns with the archer. It has a base
            // SkillsAndAI of Slash plus one override set of Bone Storm followed by Slash.
            var boss = Creature("BoneLord", EnemyType.BOSS, EnemyGroup.RestlessDead, 10, 10);
            boss.ExcludeFromBattlePool = true;
            boss.SpawnsWith = new[] { archer };
            boss.SkillsAndAI = new[] { new SkillAndAI { Skill = slash } };
            boss.SkillSetOverrides = new[] { new SkillSetOverride { SkillsAndAI = new[] { new SkillAndAI { Skill = boneStorm }, new SkillAndAI { Skill = slash } } } };
            boss.BasicEffects = new BasicEffects { health = 3f, weaponDamage = 1.5f, armor = 12f, magicArmor = 8.4f, physicalResist = 10f };
            // The totem and the elder have no EnemyGroup. One is untargetable and the other is
            // kept out of the battle pool.
            var totem = Creature("SpiritTotem", EnemyType.melee, EnemyGroup.NONE, 1, 0);
            totem.Untargetable = true;
            var elder = Creature("VillageElder", EnemyType.rogue, EnemyGroup.NONE, 1, 0);
            elder.ExcludeFromBattlePool = true;
            // Also set as HumanCharacterInfo when Game.Instance is built, while staying in the
            // Characters list.
            var hero = Creature("Hero", EnemyType.melee, EnemyGroup.NONE, 1, 0);

            // -- Skill trees --
            var cleave = Skill("Cleave", "Cleave", Act("2", "1", 1, DamageType.Physical),
                "Deals *0 damage to @adjacent@ enemies.", "1.2 * Source.AttackPower");
            // Tree places a skill by tier and column. Warfare holds Cleave, Toughness and Old Bash
            // at tier 1 in columns 0, 1 and 2, Whirlwind at tier 2 and Warcry at tier 3.
            Tree(cleave, SkillType.Warfare, 1, 0, warfareIcon);
            cleave.SkillTags = new List<SkillTag> { SkillTag.Melee, SkillTag.AreaOfEffect };
            var toughness = Skill("Toughness", "Toughness", null, "Gain [0] Max Health.", "15");
            Tree(toughness, SkillType.Warfare, 1, 1, null);
            var whirlwind = Skill("Whirlwind", "Whirlwind", Act("3", "2", 1, DamageType.Undefined), "Spins, hitting everything around for *0.",
                "0.9 * Source.AttackPower * Source.DamageModMelee", "Source.AttackPower + 3");
            Tree(whirlwind, SkillType.Warfare, 2, 0, null);
            // Whirlwind depends on Cleave. Its description uses *0, while the UpgradeText set next
            // uses [1], and the skill has two expressions.
            whirlwind.Dependency = cleave;
            whirlwind.UpgradeText = "Also hits for [1] more.";
            var warcry = Skill("Warcry", "Warcry", Act("0", "3", 0, DamageType.Undefined), "Allies gain {BUFF=Inspired|Inspiration}.");
            // Indexing [0] relies on Act having produced the one action. For a skill built with a
            // null action the array would be empty and this would throw.
            warcry.ActionsGranted[0].ActionType = ActionType.FreeAction;
            warcry.ActionsGranted[0].HasCharges = true;
            warcry.ActionsGranted[0].MaxCharges = "2";
            Tree(warcry, SkillType.Warfare, 3, 0, null);
            var oldBash = Skill("OldBash", "Old Bash", Act("1", "0", 1, DamageType.Physical), "Retired.");
            Tree(oldBash, SkillType.Warfare, 1, 2, null);
            // Set after Tree, which touches only type, tier, column and icon, so the order of the
            // two calls does not matter.
            oldBash.Disabled = true;
            // The cost is the expression string Source.WeaponCost rather than a number.
            var firebolt = Skill("Firebolt", "Firebolt", Act("Source.WeaponCost", "0", 6, DamageType.Fire),
                "Hurls fire for *0 damage.", "1.5 * Source.SpellPower");
            Tree(firebolt, SkillType.Arcana, 1, 0, arcanaIcon);
            var frostNova = Skill("FrostNova", "Frost Nova", Act("3", "2", 0, DamageType.Frost), "Freezes nearby enemies.");
            // The override range 2 sits beside the target MaxRange of 0 that Act gave.
            frostNova.ActionsGranted[0].UseMaxRangeOverride = true;
            frostNova.ActionsGranted[0].MaxRangeOverride = 2;
            Tree(frostNova, SkillType.Arcana, 2, 0, null);
            // Frost Nova names Firebolt, the tier 1 Arcana skill, as a skill that disables it.
            frostNova.DisablingSkills = new[] { firebolt };
            var mastery = Skill("ArcaneMastery", "Arcane Mastery", null, "Spells cost less.");
            Tree(mastery, SkillType.Arcana, 3, 0, null);
            // Set one year after the moment Fill runs, so the release date lies in the future
            // right after launch.
            mastery.ReleaseDate = DateTime.Now.AddYears(1);
            var backstab = Skill("Backstab", "Backstab", Act("2", "1", 1, DamageType.Physical), "Stabs for *0 damage from behind.", "2 * Source.AttackPower");
            Tree(backstab, SkillType.Shadow, 1, 0, null);
            // Shadow Step gets no name, no description and no action from Skill. The action
            // assigned next carries its only text.
            var shadowStep = Skill("ShadowStep", "", null, null);
            shadowStep.ActionsGranted = new[] { new ActionInfo { Description = "Moves through @shadows@ once per turn." } };
            Tree(shadowStep, SkillType.Shadow, 2, 0, null);
            // Backstab names Shadow Step as a skill that replaces it; the two sit at tiers 1 and 2
            // of the Shadow tree.
            backstab.SkillsThatReplace = new[] { shadowStep };
            var potion = Skill("HealthPotion", "Health Potion", Act("1", "0", 0, DamageType.Undefined), "Heals [0].", "30");
            // Set directly instead of through Tree, so Tier, xVal and Icon keep their defaults.
            potion.SkillType = SkillType.CONSUMABLE;

            // -- Weapons --
            var swordStrike = Skill("SwordStrike", "Sword Strike", Act("Source.WeaponCost", "0", 1, DamageType.Physical),
                "Strikes for *0 damage.", "1 * Source.AttackPower");
            // Parry has no action, and Shot has no description expressions.
            var parry = Skill("Parry", "Parry", null, "Blocks the next @melee@ attack.");
            var shot = Skill("Shot", "Shot", Act("Source.WeaponCost", "0", 6, DamageType.Piercing), "Shoots an arrow.");
            // Weapon fills the shared defaults. DamagePerLevel is a tenth of BaseDamage, so 10
            // gives 1 here and the greatsword's 18 gives 1.8. The cost base is 2 and the attack
            // range "1", and each is overridden below where a weapon differs.
            var ironSword = Weapon("item_iron_sword", EquipmentType.OneHanded, ItemQuality.Common, DamageType.Physical, 1, 10f);
            ironSword.Might = 2f;
            ironSword.GrantedSkills = new List<SkillInfo> { swordStrike, parry };
            // The basic skill is also one of the granted skills, here and for the bow.
            ironSword.BasicSkill = swordStrike;
            var greatsword = Weapon("item_greatsword", EquipmentType.TwoHanded, ItemQuality.Uncommon, DamageType.Physical, 5, 18f);
            greatsword.IsTwoHanded = true;
            // Raises the cost base from Weapon's default 2 to 3.
            greatsword.WeaponCostBase = 3;
            greatsword.Might = 4f;
            greatsword.Vitality = 2f;
            // This Armor attribute sets DisplayName, where the Hexcaller's sets TooltipName.
            greatsword.AttributeEffects = new List<CharacterEffectInfo>
            {
                new CharacterEffectInfo { CharacterAttribute = new AttributeInfo { name = "Armor", DisplayName = "Armor" }, Amount = "5" },
            };
            var bow = Weapon("item_bow", EquipmentType.Bow, ItemQuality.Rare, DamageType.Piercing, 1, 12f);
            bow.IsTwoHanded = true;
            // The range is still a string, here a plain number replacing the default "1".
            bow.AttackRange = "6";
            bow.Dexterity = 3f;
            bow.OptionalDescription = "Arrows @pierce@ the first target.";
            bow.GrantedSkills = new List<SkillInfo> { shot };
            bow.BasicSkill = shot;
            var staff = Weapon("item_staff", EquipmentType.Staff, ItemQuality.Epic, DamageType.Fire, 1, 9f);
            staff.IsTwoHanded = true;
            // The range is an expression string rather than a number.
            staff.AttackRange = "Source.SpellRange";
            staff.Intelligence = 4f;
            staff.RemoveFromUnassignedPool = true;
            var wand = Weapon("item_wand", EquipmentType.Wand, ItemQuality.Legendary, DamageType.Shadowbleed, 1, 7f);
            // The attribute has no display or tooltip name, and its Amount is an expression of the
            // wielder's own SpellPower.
            wand.AttributeEffects = new List<CharacterEffectInfo>
            {
                new CharacterEffectInfo { CharacterAttribute = new AttributeInfo { name = "SpellPower" }, Amount = "0.1 * Source.SpellPower" },
            };
            // Axe and shield keep every default Weapon sets.
            var axe = Weapon("item_axe", EquipmentType.OneHandedAxe, ItemQuality.Common, DamageType.Physical, 1, 11f);
            var shield = Weapon("item_shield", EquipmentType.Shield, ItemQuality.Common, DamageType.Physical, 1, 2f);
            // A plain ItemInfo, not a WeaponInfo, with no rarity, type or level set, and its
            // ItemName has no key in the table.
            var helmet = new ItemInfo { name = "Helmet", ItemName = "Helmet" };

            // Replaces the database singleton. Items and Skills are listed in a different order
            // from the one they were built in.
            Game.Instance = new Game
            {
                Characters = new List<CharacterInfo> { goblin, goblinElite, archer, caller, cutpurse, wolf, boss, totem, elder, hero },
                HumanCharacterInfo = hero,
                Items = new List<ItemInfo> { wand, staff, bow, greatsword, ironSword, axe, shield, helmet },
                Skills = new List<SkillInfo> { slash, shout, aimedShot, hex, boneStorm, cleave, toughness, whirlwind, warcry, oldBash,
                    firebolt, frostNova, mastery, backstab, shadowStep, potion, swordStrike, parry, shot },
            };

            // -- Settings --
            GlobalSettingsManager.instance = new GlobalSettingsManager
            {
                globalSettings = new GlobalSettings
                {
                    skillsTierCosts = new[] { 1, 2, 3 },
                    skillPointsToUnlockTier = new[] { 0, 3, 8 },
                    ItemQualityColors = new[] { new Color(0.85f, 0.8f, 0.73f, 1f), new Color(0.3f, 0.8f, 0.3f, 1f), new Color(0.3f, 0.5f, 0.95f, 1f), new Color(0.7f, 0.4f, 0.9f, 1f) },
                    EnemyTypeStatSets = new List<EnemyTypeStatSet>
                    {
                        new EnemyTypeStatSet { Type = EnemyType.melee, health = 40f, weaponDamage = 8f, spellPower = 2f, mana = 10f },
                        new EnemyTypeStatSet { Type = EnemyType.ranged, health = 30f, weaponDamage = 7f, spellPower = 2f, mana = 10f },
                        new EnemyTypeStatSet { Type = EnemyType.spellcaster, health = 26f, weaponDamage = 3f, spellPower = 9f, mana = 30f },
                        new EnemyTypeStatSet { Type = EnemyType.rogue, health = 32f, weaponDamage = 9f, spellPower = 2f, mana = 15f },
                        new EnemyTypeStatSet { Type = EnemyType.mobile, health = 28f, weaponDamage = 6f, spellPower = 1f, mana = 5f },
                        new EnemyTypeStatSet { Type = EnemyType.BOSS, health = 60f, weaponDamage = 10f, spellPower = 10f, mana = 40f },
                    },
                    damageRangePercent = 10f,
                    ItemStatsPerLevel = 5f,
                    PercentManaPerPlayer = 20f,
                    AiHealthMultiplerNodes = Nodes(1, 1f, 30, 4f, 60, 10f),
                    AiHealthMultiplerNodesRoguelike = Nodes(1, 1.2f, 30, 5f, 60, 12f),
                    AiStatMultiplerNodes = Nodes(1, 1f, 60, 3f),
                    AiDamageMultiplerNodes = Nodes(1, 1f, 30, 3f),
                    AiDamageMultiplerNodesRoguelike = Nodes(1, 1.1f, 30, 3.5f),
                    NumberOfCharactersHealthMutliplierNodes = Nodes(1, 0.6f, 3, 1f, 6, 1.8f),
                    NumberOfCharactersHealthMutliplierNodesRoguelike = Nodes(1, 0.7f, 3, 1.1f, 6, 2f),
                    NumberOfCharactersDamageMutliplierNodes = Nodes(1, 0.8f, 3, 1f, 6, 1.3f),
                    NumberOfCharactersDamageMutliplierNodesRoguelike = Nodes(1, 0.9f, 3, 1.1f, 6, 1.4f),
                },
                miscSettings = new MiscSettings
                {
                    SkillTabTypes = new List<SkillType> { SkillType.Warfare, SkillType.Arcana, SkillType.Shadow },
                    TreeIcons = new[] { warfareIcon, arcanaIcon },
                },
            };

            // -- The run in progress: a level 7 hero selected, a party of four, Hard --
            var selected = new Character { Level = 7 };
            // The level 7 selected character is the same object as the first party member below.
            // Difficulty diff_hard has a localization entry and sets boss health and damage
            // modifiers apart from the general ones.
            GameLogic.instance = new GameLogic
            {
                CurrentlySelectedCharacter = selected,
                CurrentDifficulty = new Difficulty { DifficultyName = "diff_hard", HealthMod = 1.25f, DamageMod = 1.1f, BossHealthMod = 1.5f, BossDamageMod = 1.2f },
            };
            // The session gets an empty root, and the party list holds four characters, the first
            // of them the selected one.
            NetworkingManager.Instance = new NetworkingManager
            {
                NetworkManager = new NetworkSession { Root = new SessionRoot() },
                PartyCharacters = new List<Character> { selected, new Character(), new Character(), new Character() },
            };
        }

        /// <summary>
        /// Every creature starts with a Physical basic attack; Fill overrides only what differs per
        /// creature.
        /// </summary>
        private static CharacterInfo Creature(string name, EnemyType type, EnemyGroup group, int minLevel, int maxLevel) =>
            new CharacterInfo { name = name, enemyType = type, EnemyGroup = group, MinLevel = minLevel, MaxLevel = maxLevel, basicAttackDamageType = DamageType.Physical };

        /// <summary>
        /// Cost and cooldown are strings so they may hold expressions. The range becomes MaxRange
        /// on the action's single TargetInfo.
        /// </summary>
        private static ActionInfo Act(string cost, string cooldown, int range, DamageType type) =>
            new ActionInfo { Cost = cost, Cooldown = cooldown, DamageType = type, Targets = new ITargetInfo[] { new TargetInfo { MaxRange = range } } };

        /// <summary>
        /// The trailing expressions become DescriptionExpressions in the order given, and the array
        /// is empty when none are passed. A null action yields an empty ActionsGranted array
        /// instead of a null entry.
        /// </summary>
        private static SkillInfo Skill(string name, string skillName, ActionInfo action, string description, params string[] expressions) =>
            new SkillInfo
            {
                name = name, SkillName = skillName, Description = description, DescriptionExpressions = expressions,
                ActionsGranted = action == null ? new ActionInfo[0] : new[] { action },
            };

        /// <summary>
        /// Sets only these four fields, so other flags set on the skill before or after are kept.
        /// </summary>
        private static void Tree(SkillInfo skill, SkillType tree, int tier, int x, Sprite icon)
        {
            skill.SkillType = tree;
            skill.Tier = tier;
            skill.xVal = x;
            skill.Icon = icon;
        }

        /// <summary>
        /// Name and ItemName both get the raw key, and every weapon is allowed in all shops.
        /// </summary>
        private static WeaponInfo Weapon(string key, EquipmentType type, ItemQuality rarity, DamageType damage, int minLevel, float baseDamage) =>
            new WeaponInfo
            {
                name = key, ItemName = key, ItemType = ItemType.WEAPON, EquipmentType = type, Rarity = rarity, DamageType = damage,
                MinLevel = minLevel, BaseDamage = baseDamage, DamagePerLevel = baseDamage / 10f, WeaponCostBase = 2, AttackRange = "1",
                AllowInAllShops = true,
            };

        /// <summary>
        /// Reads the arguments as x, y pairs: Nodes(1, 1f, 30, 4f, 60, 10f) gives the points (1,1),
        /// (30,4) and (60,10). An odd count drops the last value, because Length / 2 rounds down.
        /// All multiplier curves in the global settings are built this way.
        /// </summary>
        private static MultiplierNodes Nodes(params float[] xy) =>
            new MultiplierNodes { Nodes = Enumerable.Range(0, xy.Length / 2).Select(i => new Vector2(xy[2 * i], xy[2 * i + 1])).ToArray() };
    }
}
