/*
 * Lists every loaded enemy as a filterable row and, for the selected one, renders a detail panel
 * of stats, traits and moves. Rows come from CodexData.Enemies, and the type cycler and the base
 * class's search decide which rows show, with PassesFilters applying the type choice. FillDetail
 * reads the shared CodexState level and party and passes them to EnemyStats.Compute, and it
 * redraws itself whenever either stepper changes them. Move descriptions are filled in from a
 * StatContext built from those same computed stats, so their damage numbers follow the chosen
 * level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Burst2Flame;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Codex
{
    /// <summary>
    /// Every enemy the game can generate, with its stats.
    ///
    /// Enemies scale with the party size and with the level, so the numbers
    /// here are produced by <see cref="EnemyStats"/> from the class. Both
    /// values can be adjusted from the detail panel.
    /// </summary>
    internal sealed class BestiaryPage : ListPage
    {
        /// <summary>null is "all types".</summary>
        private static readonly EnemyType?[] TypeFilters =
        {
            null, EnemyType.melee, EnemyType.ranged, EnemyType.spellcaster, EnemyType.rogue, EnemyType.mobile
        };

        /// <summary>
        /// Index into TypeFilters; 0 selects the null entry, which lets every type pass.
        /// </summary>
        private int _typeFilter;

        public BestiaryPage(Ui ui) : base(ui) { }

        public override string Title { get { return "Bestiary"; } }

        public static Color TypeColor(EnemyType t)
        {
            switch (t)
            {
                case EnemyType.melee: return Ui.Hex(0x9A938A);
                case EnemyType.ranged: return Ui.Hex(0xC9BBA4);
                case EnemyType.spellcaster: return Ui.Hex(0xE3B456);
                case EnemyType.rogue: return Ui.Hex(0xB98BE6);
                case EnemyType.mobile: return Ui.Hex(0xE8664F);
                default: return Ui.DimColor;
            }
        }

        /// <summary>
        /// Prefers the game's localized type name; if the lookup throws or returns blank text, it
        /// falls back to the enum member's name, so a row tag is never empty.
        /// </summary>
        private static string TypeName(EnemyType t)
        {
            try
            {
                string n = Game.Instance.GetEnemyTypeNameString(t);
                if (!string.IsNullOrWhiteSpace(n)) return n;
            }
            catch { }
            return t.ToString();
        }

        protected override void BuildToolbar()
        {
            AddSearch(-1f);

            // Each arrow click moves the index by dir, and Wrap keeps it inside the six
            // TypeFilters entries; the label reads "All types" while the null entry is selected.
            AddCycler(150f,
                () => TypeFilters[_typeFilter] == null ? "All types" : TypeName(TypeFilters[_typeFilter].Value),
                dir => _typeFilter = Wrap(_typeFilter + dir, TypeFilters.Length));
        }

        protected override IEnumerable<RowSpec> Rows()
        {
            // Data carries the EnemyEntry itself, which PassesFilters and FillDetail cast back
            // from object.
            return CodexData.Enemies.Select(e => new RowSpec
            {
                Data = e,
                Label = e.Name,
                Tag = TypeName(e.Type),
                TagColor = TypeColor(e.Type),
                Search = e.Search,
            });
        }

        protected override bool PassesFilters(object data, bool searching)
        {
            // A null filter lets every row pass; otherwise only an exact type match does.
            EnemyType? f = TypeFilters[_typeFilter];
            return f == null || ((EnemyEntry)data).Type == f.Value;
        }

        // ── overview ────────────────────────────────────────────────────────

        protected override void FillOverview()
        {
            DHeader("Bestiary", null, CodexData.Enemies.Count + " creatures");
            DText(
                "Pick a creature on the left to see its stats and the moves it can use.\n\n" +
                "Stats scale with level and with the number of heroes in the party: use the " +
                "arrows above the stats to change both (shift-click steps by 5). Damage numbers " +
                "in move descriptions use the creature's own power at that level.\n\n" +
                "Search matches names, factions and types. The arrows next to the search box " +
                "filter by type.");
        }

        // ── detail ──────────────────────────────────────────────────────────

        protected override void FillDetail(object data)
        {
            EnemyEntry e = (EnemyEntry)data;
            CharacterInfo info = e.Info;

            // The tag builds up as type, then faction when one is set, then the level range and
            // the special note, each on a line of its own.
            string tag = Color(TypeName(e.Type), TypeColor(e.Type));
            if (!string.IsNullOrEmpty(e.Faction)) tag += "  ·  " + e.Faction;

            string range = LevelRange(info);
            if (range != null) tag += "\n" + range;
            if (e.Special) tag += "\nNot part of random encounters";

            DHeader(e.Name, null, tag);

            // level / party pickers
            RectTransform pickers = DRow(16f);
            // Both steppers write the shared CodexState and redraw the detail so the stats below
            // are recomputed; level is kept to 1–60 and party to 1–6.
            Ui.Stepper(pickers, "Level", () => CodexState.Level,
                v => { CodexState.Level = v; RedrawDetail(); }, 1, 60);
            Ui.Stepper(pickers, "Party", () => CodexState.Party,
                v => { CodexState.Party = v; RedrawDetail(); }, 1, 6);

            EnemyStats st = EnemyStats.Compute(info, e.Type, CodexState.Level, CodexState.Party);

            DSection("Stats");
            DStats(new List<(string, string)>
            {
                ("Health", GameText.Num(st.Health)),
                ("Mana", GameText.Num(st.Mana)),
                ("Attack Power", GameText.Num(st.AttackPower)),
                ("Spell Power", GameText.Num(st.SpellPower)),
                ("Armor", GameText.Num(st.Armor)),
                ("Magic Armor", GameText.Num(st.MagicArmor)),
                ("Movement", st.Movement.ToString()),
                ("Attacks with", GameText.DamageTypeName(info.basicAttackDamageType)),
                ("Fire Resist", Pct(st.FireResist)),
                ("Cold Resist", Pct(st.ColdResist)),
                ("Lightning Res.", Pct(st.LightningResist)),
                ("Physical Res.", Pct(st.PhysicalResist)),
            });

            // A null Difficulty means no run is loaded and the figures are the unscaled base
            // values.
            string diff = st.Difficulty == null ? "Base values (no run loaded)" : (st.Difficulty + " difficulty");
            if (EnemyStats.PlayingRoguelike()) diff += ", roguelike scaling";
            DText(diff + ".", 11f, Ui.DimColor);

            List<string> traits = Traits(info);
            if (traits.Count > 0)
            {
                DSection("Traits");
                DText(string.Join("\n", traits.Select(t => "•  " + t)), 13f);
            }

            List<(SkillInfo skill, SkillAndAI ai, int phase)> moves = CodexData.Moves(info);
            // The heading is "Move" for exactly one entry and "Moves (n)" otherwise, so an empty
            // list reads "Moves (0)" followed by the no-moves note.
            DSection(moves.Count == 1 ? "Move" : ("Moves (" + moves.Count + ")"));

            if (moves.Count == 0) DText("No special moves.", 13f, Ui.DimColor);

            // One context from the current level's stats is shared by every move, so all
            // descriptions resolve against the same numbers.
            StatContext ctx = st.Context(CodexState.Level);
            foreach (var m in moves)
                Move(m.skill, m.ai, m.phase, ctx);
        }

        private static string Color(string text, Color c)
        {
            return GameText.Color(text, c);
        }

        /// <summary>
        /// Zero prints as "0%". Positive values get an explicit "+", so 15 shows as "+" followed by
        /// GameText.Trim(15) and "%", while negatives keep whatever sign Trim writes.
        /// </summary>
        private static string Pct(float v)
        {
            if (v == 0f) return "0%";
            return (v > 0f ? "+" : "") + GameText.Trim(v) + "%";
        }

        /// <summary>
        /// A MaxLevel of 0 or less, or of 99 and up, counts as no upper bound. Examples: 1 and 0
        /// give null (no line shown), 5 and 0 give "Appears from level 5", 3 and 7 give "Appears at
        /// levels 3–7", and 4 and 4 give "Appears at level 4".
        /// </summary>
        private static string LevelRange(CharacterInfo info)
        {
            int min = info.MinLevel, max = info.MaxLevel;
            if (min <= 1 && (max <= 0 || max >= 99)) return null;
            if (max <= 0 || max >= 99) return "Appears from level " + min;
            if (min != max) return "Appears at levels " + min + "–" + max;
            return "Appears at level " + min;
        }

        /// <summary>
        /// Collects trait lines in a fixed order: special effects, enemy mods, attribute effects,
        /// enrage, untargetable, spawn companions, then the gold and experience multipliers. Null
        /// lists are skipped.
        /// </summary>
        private List<string> Traits(CharacterInfo info)
        {
            var t = new List<string>();

            if (info.SpecialEffects != null)
            {
                // Distinct keeps a repeated effect from being listed twice.
                foreach (SpecialEffect e in info.SpecialEffects.Distinct())
                    t.Add(Color(GameText.SplitCamel(e.ToString()), Ui.TermColor));
            }

            if (info.EnemyMods != null)
            {
                foreach (EnemyMod mod in info.EnemyMods.Where(m => m != null))
                {
                    string name = GameText.L(GameText.SplitCamel(mod.name), LanguageGender.masculine, Gender.unspecified);
                    string desc = GameText.L(mod.description, LanguageGender.masculine, Gender.unspecified);
                    // A mod with a blank description shows only its highlighted name.
                    t.Add(Color(name, Ui.TermColor) + (string.IsNullOrWhiteSpace(desc) ? "" : ": " + desc));
                }
            }

            if (info.CharacterEffects != null)
            {
                foreach (CharacterEffectInfo ce in info.CharacterEffects)
                {
                    // Effects for which AttributeEffect returns null produce no line.
                    string line = GameText.AttributeEffect(ce, null, 1f);
                    if (line != null) t.Add(line);
                }
            }

            if (info.CanEnrage) t.Add("Can become " + Color("enraged", Ui.TermColor));
            if (info.Untargetable) t.Add("Can't be targeted");

            if (info.SpawnsWith != null && info.SpawnsWith.Length > 0)
                t.Add("Spawns with " + string.Join(", ",
                    info.SpawnsWith.Where(c => c != null).Select(c => GameText.L(c.name, LanguageGender.masculine, Gender.unspecified))));

            // Multipliers within 0.01 of 1 count as normal and are hidden, and non-positive ones
            // are never shown; 1.005 is skipped, while 1.5 adds "Gold ×" with the trimmed 1.5.
            if (Mathf.Abs(info.GoldModifier - 1f) > 0.01f && info.GoldModifier > 0f)
                t.Add("Gold ×" + GameText.Trim(info.GoldModifier));
            if (Mathf.Abs(info.ExpModifier - 1f) > 0.01f && info.ExpModifier > 0f)
                t.Add("Experience ×" + GameText.Trim(info.ExpModifier));

            return t;
        }

        /// <summary>
        /// One of an enemy's moves. The skill supplies the description, the
        /// action supplies range / cooldown / damage type, and the SkillAndAI can
        /// override the cooldown and the range or make the move start on cooldown.
        /// </summary>
        private void Move(SkillInfo skill, SkillAndAI ai, int phase, StatContext ctx)
        {
            DSpacer(2f);

            string name = GameText.L(skill.SkillName, LanguageGender.masculine, Gender.unspecified);
            if (string.IsNullOrWhiteSpace(name)) name = GameText.SplitCamel(skill.name);
            // Phase is the origin number from CodexData.Moves. An origin of 0 from the base lists
            // adds nothing, while SkillSetOverrides[0] arrives as 2 and shows "phase 2".
            if (phase > 0) name += Color("   phase " + phase, Ui.DimColor);

            TMP_Text heading = Ui.Text(DetailContent, name, 15f, bold: true);
            // Lets long move names wrap onto further lines instead of running on in a single line.
            heading.textWrappingMode = TextWrappingModes.Normal;

            // Only the first non-null granted action is described; a skill with none is labelled
            // passive.
            ActionInfo act = skill.ActionsGranted != null ? skill.ActionsGranted.FirstOrDefault(a => a != null) : null;

            string meta;
            if (act == null)
            {
                meta = "Passive";
            }
            else
            {
                // Overrides are passed only when the AI entry enables them; otherwise null goes in
                // their place.
                meta = GameText.ActionMeta(act,
                    ai != null && ai.UseCooldownOverride ? ai.CooldownOverride : (int?)null,
                    ai != null && ai.UseRangeOverride ? ai.RangeOverride : (int?)null,
                    null);

                // The skill's damage type wins over the action's. For example, a skill with
                // Undefined and an action with Fire shows Fire, and nothing is appended when both
                // are Undefined.
                DamageType dt = skill.DamageType != DamageType.Undefined ? skill.DamageType : act.DamageType;
                if (skill.DamageType != DamageType.Undefined || act.DamageType != DamageType.Undefined)
                    meta += "  ·  " + GameText.DamageTypeName(dt);
            }

            // Applies to passive moves too, since it depends only on the AI entry.
            if (ai != null && ai.StartsOnCooldown) meta += "  ·  starts on cooldown";
            DText(meta, 11f, Ui.DimColor);

            // Skill description, or the action's if the skill has none.
            string desc = GameText.Description(skill.Description, skill.DescriptionExpressions, ctx);
            if (string.IsNullOrEmpty(desc) && act != null)
                desc = GameText.Description(act.Description, act.DescriptionExpressions, ctx);
            if (!string.IsNullOrEmpty(desc)) DText(desc);
        }
    }
}
