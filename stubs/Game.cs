// Plain stand-in for the game the mod is loaded into: its database types (namespace Burst2Flame
// and the global ones), its settings, the current run, the loc table and a plain Options window.
// The data is filled by the host (example/SampleGame.cs); the game logic here is plain formulas
// over that data. Not the game itself: no battles, no saving, nothing drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Burst2Flame;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public enum LanguageGender { masculine, feminine, NEUTRAL }
public enum Gender { NONE, male, female, unspecified }
public enum DamageType { Undefined, Physical, Piercing, Fire, Frost, Lightning, Poison, Shadowbleed }
public enum ItemQuality { Common, Uncommon, Rare, Epic, Legendary }
public enum ActionType { Standard, FreeAction }

/// <summary>The Options window: a tab row (Twitch, Mods) and a panel for each tab.</summary>
public class OptionsManager : MonoBehaviour
{
    public static OptionsManager instance;
    /// <summary>The loc table, key to text, filled by the host.</summary>
    public static readonly Dictionary<string, string> LocStrings = new Dictionary<string, string>();

    private MenuTab TabTwitch, TabMods;
    private GameObject twitchPanel, modsPanel;
    private MenuTabManager tabs;
    public bool windowOpen;

    public static string Localize(string key, LanguageGender lg, Gender g) =>
        key != null && LocStrings.TryGetValue(key, out var s) ? s : "";

    public static string LocalizeEnum(Enum value, LanguageGender lg) =>
        Localize(value.GetType().Name + "." + value, lg, Gender.NONE);

    private void Awake()
    {
        instance = this;
        var row = new GameObject("Tabs", typeof(RectTransform));
        row.transform.SetParent(transform, false);
        var pages = new GameObject("Panels", typeof(RectTransform));
        pages.transform.SetParent(transform, false);
        twitchPanel = Panel(pages.transform, "TwitchPanel");
        modsPanel = Panel(pages.transform, "ModsPanel");
        TabTwitch = Tab(row.transform, "TabTwitch", "Options.Twitch", twitchPanel);
        TabMods = Tab(row.transform, "TabMods", "Options.Mods", modsPanel);
        tabs = row.AddComponent<MenuTabManager>();
        LocalizeUI();
    }

    private static GameObject Panel(Transform parent, string name)
    {
        var panel = new GameObject(name, typeof(RectTransform));
        panel.transform.SetParent(parent, false);
        panel.SetActive(false);
        return panel;
    }

    /// <summary>A tab does what the game's tabs do: close all menus, show its panel, select itself.</summary>
    private MenuTab Tab(Transform parent, string name, string labelKey, GameObject panel)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(Image), typeof(Button), typeof(MenuTab));
        go.transform.SetParent(parent, false);
        var label = new GameObject("Label", typeof(RectTransform), typeof(TextMeshProUGUI));
        label.transform.SetParent(go.transform, false);
        label.GetComponent<TextMeshProUGUI>().color = new Color(0.91f, 0.75f, 0.42f, 1f);
        var tab = go.GetComponent<MenuTab>();
        tab.LabelKey = labelKey;
        go.GetComponent<Button>().onClick.AddListener(() =>
        {
            CloseAllMenus();
            panel.SetActive(true);
            AnyWindowOpen();
            tabs.SelectButton(tab);
        });
        return tab;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CloseAllMenus()
    {
        twitchPanel.SetActive(false);
        modsPanel.SetActive(false);
        windowOpen = false;
    }

    public void AnyWindowOpen() => windowOpen = true;

    /// <summary>Sets every tab label in the row from the loc table, by the key its tab carries.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LocalizeUI()
    {
        foreach (var tab in tabs.GetComponentsInChildren<MenuTab>(true))
            tab.GetComponentInChildren<TMP_Text>(true).text = Localize(tab.LabelKey, LanguageGender.NEUTRAL, Gender.NONE);
    }
}

public class MenuTab : MonoBehaviour
{
    public string LabelKey;
    public bool Selected;
}

public class MenuTabManager : MonoBehaviour
{
    private MenuTab[] MenuTabs;

    private void Awake() => MenuTabs = GetComponentsInChildren<MenuTab>(true);

    public void SelectButton(MenuTab tab)
    {
        foreach (var t in MenuTabs) t.Selected = t == tab;
    }
}

/// <summary>The run in progress; instance is null while none is loaded.</summary>
public class GameLogic
{
    public static GameLogic instance;
    public Character CurrentlySelectedCharacter;
    public Difficulty CurrentDifficulty;
}

public class GlobalSettingsManager
{
    public static GlobalSettingsManager instance;
    public GlobalSettings globalSettings;
    public MiscSettings miscSettings;
}

namespace Burst2Flame
{
    public enum EnemyType { melee, ranged, spellcaster, rogue, mobile, BOSS, LAMBSGSC }
    public enum EnemyGroup { NONE, Bandits, RestlessDead, WildBeasts }
    public enum ItemType { WEAPON, ARMOR }
    public enum SkillType { NONE, Warfare, Arcana, Shadow, CONSUMABLE }
    public enum EquipmentType
    {
        OneHanded, TwoHanded, OneHandedAxe, TwoHandedAxe, OneHandMace, TwoHandMace, Polearm, Fists, Flask,
        Bow, Pistol, Rifle, Staff, Wand, Shield, OneHandedShield, TwoHandedShield
    }
    public enum SpecialEffect { FireAura, Regeneration, ThornArmor }
    public enum SkillTag { Melee, Ranged, Spell, AreaOfEffect, Healing }

    /// <summary>The game's database.</summary>
    public class Game
    {
        public static Game Instance;
        public List<CharacterInfo> Characters;
        public List<ItemInfo> Items;
        public List<SkillInfo> Skills;
        public CharacterInfo HumanCharacterInfo;

        /// <summary>False while the skill's release date lies in the future.</summary>
        public bool FullReleaseModeEnabled(SkillInfo skill) => skill.ReleaseDate <= DateTime.Now;

        public string GetEnemyTypeNameString(EnemyType type) =>
            OptionsManager.Localize("EnemyType." + type, LanguageGender.NEUTRAL, Gender.NONE);
    }

    public class CharacterInfo : ScriptableObject
    {
        public Gender Gender;
        public LanguageGender LanguageGender;
        public EnemyType enemyType;
        public EnemyGroup EnemyGroup;
        public int MinLevel, MaxLevel;
        public bool Untargetable, ExcludeFromBattlePool, CanEnrage;
        public SkillAndAI[] SkillsAndAI;
        public SkillInfo[] Skills;
        public SkillSetOverride[] SkillSetOverrides;
        public DamageType basicAttackDamageType;
        public SpecialEffect[] SpecialEffects;
        public EnemyMod[] EnemyMods;
        public CharacterEffectInfo[] CharacterEffects;
        public CharacterInfo[] SpawnsWith;
        public float GoldModifier = 1f, ExpModifier = 1f;
        public BasicEffects BasicEffects;
    }

    public class SkillSetOverride
    {
        public SkillAndAI[] SkillsAndAI;
    }

    public class SkillAndAI
    {
        public SkillInfo Skill;
        public bool UseCooldownOverride, UseRangeOverride, StartsOnCooldown;
        public int CooldownOverride, RangeOverride;
    }

    /// <summary>A character's base values; a default set multiplies by 1 and moves 4.</summary>
    public class BasicEffects
    {
        public float health = 1f, weaponDamage = 1f, spellPower = 1f, mana = 1f, armor, magicArmor, movementPoints = 4f;
        public float fireResist, coldResist, lightningResist, physicalResist;
    }

    public class EnemyMod : ScriptableObject
    {
        public string description;
    }

    public class SkillInfo : ScriptableObject
    {
        public string SkillName, Description, UpgradeText;
        public string[] DescriptionExpressions;
        public SkillType SkillType;
        public bool Disabled, DontIncludeInTree, HideReplaceText;
        public int Tier, xVal;
        public DamageType DamageType;
        public Sprite Icon;
        public ActionInfo[] ActionsGranted;
        public SkillInfo Dependency;
        public SkillInfo[] DisablingSkills, SkillsThatReplace;
        public List<SkillTag> SkillTags;
        public DateTime ReleaseDate;
    }

    public class ActionInfo
    {
        public ActionType ActionType;
        public string Cost, Cooldown, MaxCharges, Description;
        public string[] DescriptionExpressions;
        public bool HasCharges, UseMaxRangeOverride;
        public int MaxRangeOverride;
        public ITargetInfo[] Targets;
        public DamageType DamageType;

        public int GetSimpleRange(TargetInfo target) => target.MaxRange;
    }

    public interface ITargetInfo { }

    public class TargetInfo : ITargetInfo
    {
        public int MaxRange;
    }

    public class ItemInfo : ScriptableObject
    {
        public string ItemName;
        public Sprite Icon;

        /// <summary>Each step of rarity adds a quarter to an item's stats.</summary>
        public static float GetStatRarityMod(ItemQuality quality) => 1f + 0.25f * (int)quality;
    }

    public class WeaponInfo : ItemInfo
    {
        public ItemType ItemType;
        public EquipmentType EquipmentType;
        public ItemQuality Rarity;
        public DamageType DamageType;
        public int MinLevel = 1, WeaponCostBase;
        public float BaseDamage, DamagePerLevel, DamageRatio = 1f;
        public string AttackRange, OptionalDescription;
        public float Might, Dexterity, Intelligence, Vitality, Reflex;
        public List<CharacterEffectInfo> AttributeEffects;
        public List<SkillInfo> GrantedSkills;
        public SkillInfo BasicSkill;
        public bool IsTwoHanded, RemoveFromUnassignedPool, AllowInAllShops;
        public string[] AllowedShops;

        public float GetWeaponDamageByLevel(int level) => BaseDamage + DamagePerLevel * (level - 1);
    }

    public class CharacterEffectInfo
    {
        public AttributeInfo CharacterAttribute;
        public string Amount;

        /// <summary>True, with the amount, when Amount is a plain number.</summary>
        public bool TryGetConstantAmount(ref float amount)
        {
            if (!float.TryParse(Amount, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v)) return false;
            amount = v;
            return true;
        }
    }

    public class AttributeInfo : ScriptableObject
    {
        public string DisplayName, TooltipName;
        public bool OverrideAsPercentage;

        public string GetTooltipDisplayName() => TooltipName;
    }

    /// <summary>A multiplier table: linear between (x, value) nodes, holding the end values beyond them.</summary>
    public class MultiplierNodes
    {
        public Vector2[] Nodes;

        public float GetMultipler(int x)
        {
            var n = Nodes.OrderBy(p => p.x).ToArray();
            if (x <= n[0].x) return n[0].y;
            for (int i = 1; i < n.Length; i++)
                if (x <= n[i].x) return n[i - 1].y + (n[i].y - n[i - 1].y) * (x - n[i - 1].x) / (n[i].x - n[i - 1].x);
            return n[n.Length - 1].y;
        }
    }

    public class EnemyTypeStatSet
    {
        public EnemyType Type;
        public float health, weaponDamage, spellPower, mana;
    }

    public class GlobalSettings
    {
        public int[] skillsTierCosts, skillPointsToUnlockTier;
        public Color[] ItemQualityColors;
        public List<EnemyTypeStatSet> EnemyTypeStatSets = new List<EnemyTypeStatSet>();
        public float damageRangePercent, ItemStatsPerLevel, PercentManaPerPlayer;
        public MultiplierNodes AiHealthMultiplerNodes, AiHealthMultiplerNodesRoguelike, AiStatMultiplerNodes,
            AiDamageMultiplerNodes, AiDamageMultiplerNodesRoguelike,
            NumberOfCharactersHealthMutliplierNodes, NumberOfCharactersHealthMutliplierNodesRoguelike,
            NumberOfCharactersDamageMutliplierNodes, NumberOfCharactersDamageMutliplierNodesRoguelike;

        /// <summary>The stored colour, or a transparent one when the quality has none.</summary>
        public Color GetItemQualityColor(ItemQuality quality) =>
            ItemQualityColors != null && (int)quality < ItemQualityColors.Length ? ItemQualityColors[(int)quality] : default(Color);

        public EnemyTypeStatSet GetEnemyTypeStatSet(EnemyType type) => EnemyTypeStatSets.FirstOrDefault(s => s.Type == type);
    }

    public class MiscSettings
    {
        public List<SkillType> SkillTabTypes;
        public Sprite[] TreeIcons;
    }

    /// <summary>A hero of the run, and the game's per-character scaling rules.</summary>
    public class Character
    {
        public int Level = 1;

        public static float GetAIHealthModifier(GlobalSettings gs, int level) => gs.AiHealthMultiplerNodes.GetMultipler(level);

        /// <summary>1 for one hero, plus the given percentage for each further hero.</summary>
        public static float GetLevelBasedMultipler(float percentPerPlayer, int party) => 1f + percentPerPlayer / 100f * (party - 1);
    }

    public class Difficulty
    {
        public string DifficultyName;
        public float HealthMod = 1f, DamageMod = 1f, BossHealthMod = 1f, BossDamageMod = 1f;
    }

    /// <summary>The network side of the run; Instance is null while none is loaded.</summary>
    public class NetworkingManager
    {
        public static NetworkingManager Instance;
        public NetworkSession NetworkManager;
        public List<Character> PartyCharacters;
    }

    public class NetworkSession
    {
        public SessionRoot Root;
    }

    public class SessionRoot
    {
        public bool PlayingRoguelike;
    }
}
