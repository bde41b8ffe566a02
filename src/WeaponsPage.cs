/*
 * Lists every weapon with a search box and two cycling filters, one for weapon type and one for
 * rarity. Rows supplies one row per weapon grouped by equipment type. PassesFilters applies the
 * two current filter indexes. FillDetail draws the chosen weapon at the item level held in
 * CodexState.Level: a damage spread, level- and rarity-scaled attribute bonuses, effect lines and
 * granted skills. Changing the level stepper writes the shared state and redraws the detail.
 * Several game getters are wrapped so a throwing weapon degrades to a default instead of breaking
 * the page.
 */
using System.Collections.Generic;
using System.Linq;
using Burst2Flame;
using TMPro;
using UnityEngine;

namespace Codex
{
    /// <summary>Weapon browser: type and rarity filters, live item level, damage/defense and the skills each weapon grants.</summary>
    internal sealed class WeaponsPage : ListPage
    {
        /// <summary>
        /// A null entry means no rarity filter; index 0 is therefore "Any rarity".
        /// </summary>
        private static readonly ItemQuality?[] RarityFilters =
        {
            null, ItemQuality.Common, ItemQuality.Uncommon, ItemQuality.Rare, ItemQuality.Epic, ItemQuality.Legendary,
        };

        private EquipmentType?[] _typeFilters;
        private int _typeFilter;
        private int _rarityFilter;

        public WeaponsPage(Ui ui) : base(ui) { }

        public override string Title => "Weapons";

        protected override void BuildToolbar()
        {
            // The type list is rebuilt from CodexData each time the toolbar is built, with null
            // first to mean all weapons.
            _typeFilters = new EquipmentType?[] { null }.Concat(CodexData.WeaponTypes.Select(t => (EquipmentType?)t)).ToArray();
            AddSearch(-1f);
            AddCycler(180f, () => _typeFilters[_typeFilter].HasValue ? CodexData.WeaponTypeName(_typeFilters[_typeFilter].Value) : "All weapons",
                dir => _typeFilter = Wrap(_typeFilter + dir, _typeFilters.Length));
            AddCycler(130f, () => RarityFilters[_rarityFilter].HasValue ? GameText.Enum(RarityFilters[_rarityFilter].Value) : "Any rarity",
                dir => _rarityFilter = Wrap(_rarityFilter + dir, RarityFilters.Length));
        }

        protected override IEnumerable<RowSpec> Rows() => CodexData.Weapons.Select(w => new RowSpec
        {
            Data = w,
            Label = w.Name,
            LabelColor = GameText.RarityColor(w.Info.Rarity),
            Tag = w.Info.MinLevel > 1 ? "Lv " + w.Info.MinLevel : null,
            Icon = SafeIcon(w.Info),
            Search = w.Search,
            GroupKey = w.Info.EquipmentType.ToString(),
            GroupLabel = CodexData.WeaponTypeName(w.Info.EquipmentType),
        });

        /// <summary>
        /// Any exception from the icon getter yields no icon, so one bad item does not stop the
        /// whole row list.
        /// </summary>
        private static Sprite SafeIcon(ItemInfo info) { try { return info.Icon; } catch { return null; } }

        protected override bool PassesFilters(object data, bool searching)
        {
            var info = ((WeaponEntry)data).Info;
            var type = _typeFilters[_typeFilter];
            var rarity = RarityFilters[_rarityFilter];
            // Both filters must pass; a null entry lets every value through.
            return (!type.HasValue || info.EquipmentType == type.Value) &&
                   (!rarity.HasValue || info.Rarity == rarity.Value);
        }

        protected override void FillOverview()
        {
            DHeader("Weapons", null, $"{CodexData.Weapons.Count} weapons");
            var lines = CodexData.Weapons.GroupBy(w => w.Info.EquipmentType).Select(g =>
                CodexData.WeaponTypeName(g.Key) + "<pos=55%>" + GameText.Color(g.Count().ToString(), Ui.ValueColor));
            DText(string.Join("\n", lines), 13f);
            DSpacer(6f);
            DText("Pick a weapon to see its damage at any item level, its bonuses and the skills it grants. Names are colored by rarity. " +
                  "Arrows next to the search box filter by weapon type and rarity.", 13f);
        }

        protected override void FillDetail(object data)
        {
            var w = (WeaponEntry)data;
            var info = w.Info;
            // The level is read once here; the stepper callback stores a new level and redraws, so
            // every figure below is recomputed from the new value.
            int level = CodexState.Level;

            string meta = GameText.Color(GameText.Enum(info.Rarity), GameText.RarityColor(info.Rarity)) + " " +
                          Singular(info.EquipmentType) + "  ·  " + (SafeTwoHanded(info) ? "Two-handed" : "One-handed");
            if (info.MinLevel > 1) meta += "\nFound from level " + info.MinLevel;
            DHeader(w.Name, GameText.RarityColor(info.Rarity), meta, SafeIcon(info));

            var row = DRow(16f);
            Ui.Stepper(row, "Item level", () => CodexState.Level, v =>
            {
                CodexState.Level = v;
                RedrawDetail();
            }, 1, 60);

            var settings = GlobalSettingsManager.instance.globalSettings;
            float raw = info.GetWeaponDamageByLevel(level);
            // The spread is a percentage of the raw damage on both sides. For example, raw 100
            // with damageRangePercent 10 gives a range of 10, shown as "90–110".
            float range = raw * settings.damageRangePercent / 100f;
            var stats = new List<(string, string)>
            {
                ("Damage", GameText.Num(raw - range) + "–" + GameText.Num(raw + range)),
                ("Type", GameText.DamageTypeName(info.DamageType)),
                ("Attack cost", info.WeaponCostBase + " AP"),
                ("Range", RangeText(info.AttackRange)),
                ("Damage ratio", "×" + GameText.Trim(info.DamageRatio)),
            };
            // Growth is linear in level, then multiplied by rarity. For example, level 11 with
            // ItemStatsPerLevel 5 gives 1 + 10 × 5 / 100 = 1.5, times the rarity modifier.
            float statMod = (1f + (level - 1) * settings.ItemStatsPerLevel / 100f) * ItemInfo.GetStatRarityMod(info.Rarity);
            // Attributes within 0.001 of zero are left out, so only the weapon's real bonuses are
            // listed.
            void Stat(string name, float v) { if (Mathf.Abs(v) > 0.001f) stats.Add((name, "+" + GameText.Num(v * statMod))); }
            Stat("Might", info.Might); Stat("Dexterity", info.Dexterity); Stat("Intelligence", info.Intelligence);
            Stat("Vitality", info.Vitality); Stat("Reflex", info.Reflex);

            DSection("Stats");
            DStats(stats);

            if (info.AttributeEffects != null && info.AttributeEffects.Count > 0)
            {
                // Effects that GameText.AttributeEffect turns into null are dropped, and the
                // section is drawn only if any line remains.
                var lines = info.AttributeEffects.Select(fx => GameText.AttributeEffect(fx)).Where(l => l != null).ToList();
                if (lines.Count > 0)
                {
                    DSection("Bonuses");
                    DText(string.Join("\n", lines.Select(l => "•  " + l)), 13f);
                }
            }

            if (!string.IsNullOrWhiteSpace(info.OptionalDescription))
            {
                DSection("Special");
                DText(GameText.Description(info.OptionalDescription), 13f, Ui.TermColor);
            }

            var basic = SafeBasicSkill(info);
            var skills = (info.GrantedSkills ?? new List<SkillInfo>()).Where(s => s != null).ToList();
            if (skills.Count > 0)
            {
                DSection("Skills");
                // A skill that equals the weapon's BasicSkill is labelled as its basic attack.
                foreach (var s in skills) Skill(info, s, s == basic);
            }

            // The note shows when the item is removed from the unassigned pool, or when it is
            // neither allowed in all shops nor given any shop.
            if (info.RemoveFromUnassignedPool || (!info.AllowInAllShops && (info.AllowedShops == null || info.AllowedShops.Length == 0)))
            {
                DSpacer(4f);
                DText("Not in the random loot pool: comes from quests, events or special sources.", 11f, Ui.DimColor);
            }
        }

        private void Skill(WeaponInfo w, SkillInfo s, bool basic)
        {
            string name = GameText.L(s.SkillName);
            if (string.IsNullOrWhiteSpace(name)) name = GameText.SplitCamel(s.name);
            Ui.Text(DetailContent, name + (basic ? GameText.Color("   basic attack", Ui.DimColor) : ""), 15f).textWrappingMode = TextWrappingModes.Normal;
            var action = s.ActionsGranted?.FirstOrDefault(a => a != null);
            // The weapon's base attack cost is passed along so the action line can include it. A
            // skill with no granted action is shown as passive.
            string meta = action != null ? GameText.ActionMeta(action, weaponCost: w.WeaponCostBase) : "Passive";
            DText(meta, 11f, Ui.DimColor);
            string desc = GameText.Description(s.Description, s.DescriptionExpressions);
            if (!string.IsNullOrEmpty(desc)) DText(desc, 13f);
        }

        /// <summary>
        /// A throwing getter gives no basic skill and a one-handed label rather than aborting the
        /// detail pane.
        /// </summary>
        private static SkillInfo SafeBasicSkill(WeaponInfo w) { try { return w.BasicSkill; } catch { return null; } }
        private static bool SafeTwoHanded(WeaponInfo w) { try { return w.IsTwoHanded; } catch { return false; } }

        private static string RangeText(string expr)
        {
            var c = GameText.ConstOrNull(expr);
            // Non-constant ranges are rendered as an expression, and a blank one as a dash. A
            // constant "1" reads "Melee"; for example, "3" reads "3 hexes".
            if (c == null) return string.IsNullOrWhiteSpace(expr) ? "—" : GameText.Expression(expr);
            return c == "1" ? "Melee" : c + " hexes";
        }

        private static string Singular(EquipmentType t)
        {
            // One- and two-handed variants share a noun because handedness is already shown
            // separately in the header meta. Unlisted types fall back to their enum name split at
            // camel case.
            switch (t)
            {
                case EquipmentType.OneHanded:
                case EquipmentType.TwoHanded: return "Sword";
                case EquipmentType.OneHandedAxe:
                case EquipmentType.TwoHandedAxe: return "Axe";
                case EquipmentType.OneHandMace:
                case EquipmentType.TwoHandMace: return "Mace";
                case EquipmentType.Polearm: return "Polearm";
                case EquipmentType.Fists: return "Fist Weapon";
                case EquipmentType.Bow: return "Bow";
                case EquipmentType.Pistol: return "Pistol";
                case EquipmentType.Rifle: return "Rifle";
                case EquipmentType.Staff: return "Staff";
                case EquipmentType.Wand: return "Wand";
                default: return GameText.SplitCamel(t.ToString());
            }
        }
    }
}
