using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using HarmonyLib;
using UnityEngine;

namespace Codex
{
    // -----------------------------------------------------------------------
    // Game text. Descriptions are localised and their decorations rewritten:
    //
    //   *3 / [3] -> the value of Expression[3], as a number when the
    //               StatContext knows the stat it scales with, otherwise as a
    //               percentage of that stat ("45% Spell Power").
    //   @ ... @  -> a term, in the term colour.
    //   { ... }  -> content markup: the text after the last '|', in the
    //               reference colour.
    //
    // Expressions too complex to word are cleaned up and shown as they are,
    // or as "X" when too long to read.
    // -----------------------------------------------------------------------
    internal static class GameText
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        // -------------------------------------------------------------------
        // Language
        // -------------------------------------------------------------------
        public static string L(string s, LanguageGender lg = LanguageGender.masculine, Gender g = Gender.NONE)
        {
            // A null input returns an empty string; an empty one returns unchanged.
            if (string.IsNullOrEmpty(s)) return s ?? "";
            try
            {
                string r = OptionsManager.Localize(s, lg, g);
                // An empty or failing lookup falls back to the key itself, so untranslated text
                // still shows.
                return string.IsNullOrEmpty(r) ? s : r;
            }
            catch { return s; }
        }

        public static string Enum<T>(T value) where T : Enum
        {
            try
            {
                string r = OptionsManager.LocalizeEnum(value, LanguageGender.masculine);
                if (!string.IsNullOrEmpty(r)) return r;
            }
            catch { }
            // Falls back to the enum name split into words, e.g. "SpellPower" to "Spell Power".
            return SplitCamel(value.ToString());
        }

        public static string SplitCamel(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            s = s.Replace('_', ' ');
            var sb = new StringBuilder(s.Length + 8);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                // A capital starts a new word after a lowercase letter, or before one inside an
                // acronym: "HPRegen" gives "HP Regen".
                if (i > 0 && char.IsUpper(c) && s[i - 1] != ' ')
                    if (char.IsLower(s[i - 1]) ||
                        (i + 1 < s.Length && char.IsLower(s[i + 1]))) sb.Append(' ');
                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>A whole number, `N0` (thousands separators), as a string.</summary>
        public static string Num(float v) { return Mathf.Round(v).ToString("N0", Inv); }
        /// <summary>An effect amount: rounded to two decimals,
        /// trailing zeroes dropped ("10", "0.25", "-7").</summary>
        public static string Trim(float v)
        {
            // Values within 0.001 of a whole number print without decimals, so 9.9996 prints "10",
            // not "10.00".
            return Mathf.Abs(v - Mathf.Round(v)) < 0.001f
                ? Mathf.Round(v).ToString("0", Inv)
                : v.ToString("0.##", Inv);
        }

        public static string Color(string text, Color c) { return "<color=" + Ui.Html(c) + ">" + text + "</color>"; }

        /// <summary>The colour a damage type is shown in.</summary>
        public static Color DamageTypeColor(DamageType t)
        {
            switch (t)
            {
                case DamageType.Physical: return Ui.Hex(0xF08A4B);
                case DamageType.Piercing: return Ui.Hex(0x7CC6F2);
                case DamageType.Fire: return Ui.Hex(0xF2DF63);
                case DamageType.Frost: return Ui.Hex(0xB48AD8);
                case DamageType.Lightning: return Ui.Hex(0xF5E6A6);
                case DamageType.Poison: return Ui.Hex(0x86DB86);
                case DamageType.Shadowbleed: return Ui.Hex(0x7FA2F0);
                default: return Ui.Hex(0xD6C6A8);
            }
        }

        public static string DamageTypeName(DamageType t) { return Color(Enum(t), DamageTypeColor(t)); }

        public static Color RarityColor(ItemQuality q)
        {
            try
            {
                Color c = GlobalSettingsManager.instance.globalSettings.GetItemQualityColor(q);
                // An almost transparent game colour counts as unset; any usable one is forced
                // fully opaque.
                if (c.a > 0.01f) return new Color(c.r, c.g, c.b, 1f);
            }
            catch { }
            switch (q)
            {
                case ItemQuality.Uncommon: return Ui.Hex(0x5FC85F);
                case ItemQuality.Rare: return Ui.Hex(0x5A9BEA);
                case ItemQuality.Epic: return Ui.Hex(0xE89A3C);
                case ItemQuality.Legendary: return Ui.Hex(0xE05A5A);
                default: return Ui.Hex(0xD9CDBB);
            }
        }

        // -------------------------------------------------------------------
        // Descriptions
        // -------------------------------------------------------------------
        private static readonly Regex ValueToken = new Regex(@"\*(\d)|\[(\d)\]");
        /// <summary>
        /// At most 40 characters and no line break, so a stray '@' cannot colour a whole paragraph.
        /// </summary>
        private static readonly Regex TermToken = new Regex(@"@([^@\n]{1,40})@");
        private static readonly Regex LinkToken = new Regex(@"\{(\w+)=([^}]*)\}");
        /// <summary>
        /// Accepts an optionally bracketed number with a C# 'f' suffix, e.g. "(0.45f)".
        /// </summary>
        private static readonly Regex NumberFactor = new Regex(@"^\(?\s*(-?\d*\.?\d+)\s*f?\s*\)?$");
        private static readonly Regex SourceMember = new Regex(@"^(Source|Target)\s*\.\s*(\w+)\s*(\(\s*(""\w*"")?\s*\))?$");
        private static readonly Regex SourceIndexer = new Regex(@"^(Source|Target)\s*\[\s*""(\w+)""\s*\]$");
        private static readonly Dictionary<string, string> StatNames = new Dictionary<string, string>
        {
            // Display names of the stat members an expression reads.
            { "AttackPower", "Attack Power" }, { "SpellPower", "Spell Power" }, { "SpellPowerWithMight", "Spell Power" },
            { "GetFlatDamageValue", "Flat Damage" }, { "HighestStatValue", "highest attribute" },
            { "MaxHealth", "Max Health" }, { "HealthRatioInverse", "missing health %" },
        };
        private static readonly Regex NumberSuffix = new Regex(@"(\d)f\b");
        private static readonly Regex IndexerClean = new Regex(@"(Source|Target)\[\\?""(\w+)\\?""\]");

        public static string Description(string text, string[] expressions = null, StatContext ctx = null)
        {
            if (string.IsNullOrWhiteSpace(text)) return "";
            // Localised first, so the tokens are replaced in the translated text.
            text = L(text);
            text = ValueToken.Replace(text, m =>
            {
                int i = int.Parse(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value, Inv);
                // An index beyond the expressions array shows as "X".
                string e = expressions != null && i < expressions.Length ? expressions[i] : null;
                return Color(Expression(e, ctx), Ui.ScalingColor);
            });
            text = TermToken.Replace(text, m => Color(m.Groups[1].Value, Ui.TermColor));
            // The game's own {TAG=text} content markup: show only the text
            // after the last '|'.
            text = LinkToken.Replace(text, m =>
            {
                string shown = m.Groups[2].Value;
                int bar = shown.LastIndexOf('|');
                if (bar >= 0) shown = shown.Substring(bar + 1);
                return Color(L(shown), Ui.StatusColor);
            });
            return text.Trim();
        }

        /// <summary>An engine expression, written as words: a plain number;
        /// with a StatContext that knows the stat "125"; otherwise a
        /// percentage of the stat ("45% target's Max Health").</summary>
        public static string Expression(string expr, StatContext ctx = null)
        {
            if (string.IsNullOrWhiteSpace(expr)) return "X";
            expr = expr.Trim();

            float number = 1f;
            string bonus = null;   // name of the stat the percentage applies to
            string bonusKey = null;

            bool translatable = true;
            // The expression is read as a product: number factors multiply together, and at most
            // one stat may appear.
            foreach (string term in SplitTopLevel(expr, '*'))
            {
                string t = term.Trim();
                Match m;
                if ((m = NumberFactor.Match(t)).Success) number *= float.Parse(m.Groups[1].Value, Inv);
                else if ((m = SourceMember.Match(t)).Success || (m = SourceIndexer.Match(t)).Success)
                {
                    bool target = m.Groups[1].Value == "Target";
                    string member = m.Groups[2].Value;
                    // Damage modifier factors are dropped from the wording.
                    if (member.StartsWith("DamageMod")) continue;
                    // A second stat cannot be worded as one percentage, so the expression is shown
                    // cleaned.
                    if (bonus != null) { translatable = false; break; }
                    bonusKey = (target ? "Target." : "") + member;
                    string n;
                    bonus = (target ? "target's " : "") + (StatNames.TryGetValue(member, out n) ? n : SplitCamel(member));
                }
                else { translatable = false; break; }
            }
            if (!translatable) return Clean(expr);
            // With no stat the product is a plain number: "0.5 * 3" gives "1.5".
            if (bonus == null) return Trim(number);

            float value;
            // The actual number, whenever the context knows the stat.
            if (ctx != null && ctx.TryGet(bonusKey, out value))
                return Num(number * value);
            // Level scales as a multiplier, not a percentage: "2 * Source.Level" gives "2 ×
            // level".
            if (bonusKey == "Level" || bonusKey == "Target.Level")
                return Trim(number) + " × " + (bonusKey == "Level" ? "level" : "target level");
            // Otherwise, "0.45 * Target.MaxHealth" gives "45% target's Max Health".
            return Trim(number * 100f) + "% " + bonus;
        }

        private static List<string> SplitTopLevel(string s, char sep)
        {
            var parts = new List<string>();
            int depth = 0, start = 0;
            bool str = false;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                // Characters inside quoted strings are ignored, so operators in stat keys do not
                // split.
                if (c == '"') str = !str;
                if (str) continue;
                if (c == '(' || c == '[') depth++;
                else if (c == ')' || c == ']') depth--;
                else if (depth == 0 && i > 0 && (c == '+' || c == '-' || c == '/' || c == '?')) return new List<string> { s };
                else if (depth == 0 && c == sep) { parts.Add(s.Substring(start, i - start)); start = i + 1; }
            }
            parts.Add(s.Substring(start));
            return parts;
        }

        /// <summary>A bare engine expression, cleaned enough to read as what it
        /// means, or the placeholder "X" when it is too long to read.</summary>
        private static string Clean(string expr)
        {
            string s = IndexerClean.Replace(expr, m => (m.Groups[1].Value == "Target" ? "target " : "") + SplitCamel(m.Groups[2].Value));
            s = s.Replace("Source.", "").Replace("Target.", "target ").Replace("()", "");
            s = NumberSuffix.Replace(s, "$1");
            s = Regex.Replace(s, @"\s*\*\s*DamageMod\w+", "");
            // Over 60 characters of cleaned text become "X".
            return s.Length <= 60 ? s : "X";
        }

        /// <summary>One flat-modifier effect: a constant amount (times `scale`)
        /// as a signed value, with "%" for percentage attributes, before the
        /// attribute's name; any other amount as the attribute's name and the
        /// worded expression.</summary>
        public static string AttributeEffect(Burst2Flame.CharacterEffectInfo e, StatContext ctx = null, float scale = 1f)
        {
            if (e == null || e.CharacterAttribute == null) return null;
            var attr = e.CharacterAttribute;
            string name = "";
            try { name = attr.GetTooltipDisplayName(); } catch { }
            if (string.IsNullOrWhiteSpace(name)) name = attr.DisplayName;
            if (string.IsNullOrWhiteSpace(name)) name = SplitCamel(attr.name);
            name = L(name);
            float v = 0f;
            bool constant = false;
            // The game's own constant check comes first; a plain numeric literal such as "5f" is
            // the fallback.
            try { constant = e.TryGetConstantAmount(ref v); } catch { }
            if (!constant)
            {
                float parsed;
                if (float.TryParse((e.Amount ?? "").Trim().TrimEnd('f'), NumberStyles.Float, Inv, out parsed)) { v = parsed; constant = true; }
            }
            if (constant)
            {
                v *= scale;
                // Rounded to two decimals after scaling: 0.125 with scale 2 gives "+0.25".
                return Color((v >= 0f ? "+" : "") + Trim(Mathf.Round(v * 100f) / 100f) + (attr.OverrideAsPercentage ? "%" : ""), Ui.ValueColor) + " " + name;
            }
            return name + ": " + Color(Expression(e.Amount, ctx), Ui.ScalingColor);
        }

        /// <summary>An active action's header line: "2 AP  ·  1 turn
        /// cooldown  ·  Range 60". A free action says so; a constant cost is
        /// an AP figure; a cost of "Source.WeaponCost" uses `weaponCost` when
        /// given; anything else is shown as the cleaned expression.</summary>
        public static string ActionMeta(Burst2Flame.ActionInfo a, int? cooldownOverride = null, int? rangeOverride = null, float? weaponCost = null)
        {
            if (a == null) return "";
            var bits = new List<string>();
            try
            {
                if (a.ActionType == ActionType.FreeAction) bits.Add("Free action");
                else
                {
                    string c = ConstOrNull(a.Cost);
                    // The weapon-cost form is matched exactly, ignoring only surrounding
                    // whitespace.
                    bool weapon = (a.Cost ?? "").Trim() == "Source.WeaponCost";
                    if (c == null && weapon && weaponCost.HasValue) c = Trim(weaponCost.Value);
                    if (c != null) bits.Add(c + " AP");
                    else bits.Add(weapon ? "Weapon's AP cost" : "AP: " + Clean(a.Cost ?? "?"));
                }
            }
            catch { }
            string cd = cooldownOverride.HasValue ? cooldownOverride.Value.ToString(Inv) : ConstOrNull(a.Cooldown);
            if (cd == null && !string.IsNullOrWhiteSpace(a.Cooldown)) cd = Clean(a.Cooldown);
            // A zero cooldown is omitted; an unparseable one is shown cleaned.
            if (cd != null && cd != "0") bits.Add(cd == "1" ? "1 turn cooldown" : cd + " turn cooldown");
            if (a.HasCharges)
            {
                string ch = ConstOrNull(a.MaxCharges);
                if (ch != null) bits.Add(ch + " charges");
            }
            int r = rangeOverride ?? SimpleRange(a);
            // A range of 1 is worded as melee; 0 or less adds nothing.
            if (r > 0) bits.Add(r == 1 ? "Melee" : string.Format("Range {0}", r));
            return string.Join("  ·  ", bits);
        }

        /// <summary>A plain max range for an active, 0 otherwise: the action's
        /// range override, or the game's GetSimpleRange for its first
        /// TargetInfo.</summary>
        private static int SimpleRange(Burst2Flame.ActionInfo a)
        {
            try
            {
                if (a.UseMaxRangeOverride) return a.MaxRangeOverride;
                if (a.Targets == null) return 0;
                foreach (Burst2Flame.ITargetInfo target in a.Targets)
                    if (target is Burst2Flame.TargetInfo ti) return a.GetSimpleRange(ti);
            }
            catch { }
            return 0;
        }

        public static string ConstOrNull(string expr)
        {
            if (string.IsNullOrWhiteSpace(expr)) return null;
            float v;
            // Trailing 'f' suffixes are stripped: "2f" gives "2", "1.50" gives "1.5".
            return float.TryParse(expr.Trim().TrimEnd('f'), NumberStyles.Float, Inv, out v) ? Trim(v) : null;
        }
    }

    /// <summary>
    /// The stat values a description's expressions are resolved against,
    /// keyed as the expression names them ("SpellPower", "Target.MaxHealth").
    /// </summary>
    internal sealed class StatContext
    {
        private readonly Dictionary<string, float> _values = new Dictionary<string, float>();

        /// <summary>
        /// Returns itself so values can be chained; setting a key again overwrites it.
        /// </summary>
        public StatContext Set(string key, float value) { _values[key] = value; return this; }
        public bool TryGet(string key, out float value) { return _values.TryGetValue(key, out value); }
    }
}
