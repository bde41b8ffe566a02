/*
 * Shows the skill trees: a toolbar row of one toggle per tree plus a search box, a list of every
 * skill grouped by tier, and a detail pane for the chosen skill. Rows yields every skill of every
 * tree and records each skill's tree in _treeOf. PassesFilters then uses that map to show only the
 * current tree, unless a search is active, in which case all trees show. Selecting a tree swaps
 * the highlighted toggle, clears the search and refilters. FillOverview describes the tier unlock
 * rules of the current tree, and FillDetail renders one skill's costs, links, actions and text.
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
    /// <summary>Skills: one column per skill tree, one page per skill, with unlock rules and description.</summary>
    internal sealed class SkillTreesPage : ListPage
    {
        private static readonly Color IconFrame = Ui.Hex(0x1D1613);

        /// <summary>
        /// Index into both CodexData.Trees and _treeButtons. The two stay aligned because the
        /// buttons are built in the same order as the trees.
        /// </summary>
        private int _tree;
        private readonly List<Clickable> _treeButtons = new List<Clickable>();

        public SkillTreesPage(Ui ui) : base(ui) { }

        public override string Title => "Skill Trees";

        private SkillTree Current => CodexData.Trees.Count == 0 ? null : CodexData.Trees[_tree];

        protected override void BuildToolbar()
        {
            AddSearch(150f);

            var trees = CodexData.Trees;
            // The 438-pixel row is split among the trees and capped at 28. For example, 5 trees
            // give 438/5−4 = 83.6, so 28 is used, while 20 trees give 17.9. Max(1, …) keeps the
            // division defined when there are no trees.
            float size = Mathf.Min(28f, 438f / Mathf.Max(1, trees.Count) - 4f);
            var row = Ui.NewRect(Toolbar, "Trees");
            Ui.HRow(row.gameObject, 4f);
            for (int i = 0; i < trees.Count; i++)
            {
                // A copy is taken so each click lambda captures its own index rather than the
                // shared loop variable.
                int index = i;
                var slot = Ui.Rect(row, "Tree (" + trees[i].Type + ")", IconFrame, raycast: true);
                Ui.Size(slot, size, size);
                var icon = Ui.Rect(slot.transform, "Icon", Color.white, raycast: false);
                Ui.Stretch(icon.rectTransform, 2f, 2f, 2f, 2f);
                icon.sprite = trees[i].Icon;
                icon.preserveAspect = true;
                // Trees without an icon show the first letter of their name in place of the hidden
                // image.
                if (trees[i].Icon == null)
                {
                    icon.enabled = false;
                    var letter = Ui.Text(slot.transform, trees[i].Name.Substring(0, 1), 14f);
                    Ui.Stretch(letter.rectTransform);
                    letter.alignment = TextAlignmentOptions.Center;
                }
                var c = slot.gameObject.AddComponent<Clickable>();
                // The selected colors come from the rule and hover palette, so the current tree
                // stands out from the plain frame color.
                c.Init(slot, IconFrame, Ui.RowHover, Ui.RowPressed, Ui.RuleColor, Ui.Hex(0x66574A));
                c.OnClick = () => SelectTree(index);
                _treeButtons.Add(c);
            }
            // This matches _tree starting at 0, so the first tree is highlighted on open.
            if (_treeButtons.Count > 0) _treeButtons[0].Selected = true;
        }

        private void SelectTree(int index)
        {
            // Clicking the current tree does nothing, unless a search is active; then the same
            // click returns from the cross-tree search to this tree.
            if (index == _tree && SearchText.Length == 0) return;
            // The old button is deselected before _tree changes, otherwise the wrong button would
            // keep its highlight.
            _treeButtons[_tree].Selected = false;
            _tree = index;
            _treeButtons[_tree].Selected = true;
            // The search is cleared before filtering, so the filter runs with an empty search box
            // and limits rows to the new tree.
            ClearSearch();
            ApplyFilter();
            ClearSelection();
        }

        protected override IEnumerable<RowSpec> Rows()
        {
            foreach (var tree in CodexData.Trees)
                foreach (var e in tree.Skills)
                {
                    // This map is filled only while Rows is being enumerated. PassesFilters and
                    // FillDetail look skills up in it, so a skill not yet mapped fails the tree
                    // filter and shows its skill type instead of a tree name.
                    _treeOf[e.Info] = tree;
                    var action = e.Info.ActionsGranted?.FirstOrDefault(a => a != null);
                    yield return new RowSpec
                    {
                        Data = e,
                        Label = e.Name,
                        Tag = e.Passive ? "Passive" : GameText.ConstOrNull(action?.Cost) is string c ? c + " AP" : null,
                        TagColor = e.Passive ? Ui.DimColor : Ui.ValueColor,
                        Icon = e.Info.Icon,
                        Search = e.Search,
                        GroupKey = tree.Type + "/" + e.Info.Tier,
                        GroupLabel = TierLabel(e.Info.Tier),
                        GroupLabelSearching = $"{tree.Name}  ·  Tier {e.Info.Tier}",
                    };
                }
        }

        private static string TierLabel(int tier)
        {
            // For example, if TierUnlock(3) returns 10, the label reads "Tier 3  ·  10 points in
            // tree"; a result of 0 or less gives just "Tier 3".
            int need = CodexData.TierUnlock(tier);
            return need > 0 ? $"Tier {tier}  ·  {need} points in tree" : $"Tier {tier}";
        }

        protected override bool PassesFilters(object data, bool searching)
        {
            var e = (SkillEntry)data;
            // Any search bypasses the tree check, so searching covers every tree, as the overview
            // text tells the user.
            return searching || (Current != null && _treeOf.TryGetValue(e.Info, out var t) && t == Current);
        }

        private readonly Dictionary<SkillInfo, SkillTree> _treeOf = new Dictionary<SkillInfo, SkillTree>();

        protected override void FillOverview()
        {
            var tree = Current;
            // With no trees loaded, Current is null and only a notice is drawn.
            if (tree == null) { DText("No skill trees found.", 13f, Ui.DimColor); return; }
            int active = tree.Skills.Count(s => !s.Passive);
            DHeader(tree.Name, null,
                $"{tree.Skills.Count} skills  ·  {active} active, {tree.Skills.Count - active} passive", tree.Icon);

            DSection("How tiers unlock");
            var lines = new List<string>();
            // Only tiers 1 to 5 are described, and a tier is skipped when the current tree has no
            // skill in it.
            for (int tier = 1; tier <= 5; tier++)
            {
                if (!tree.Skills.Any(s => s.Info.Tier == tier)) continue;
                int cost = CodexData.TierCost(tier);
                int need = CodexData.TierUnlock(tier);
                string gate = need > 0 ? $"after {need} points spent in this tree on lower tiers" : "available from the start";
                lines.Add(GameText.Color($"Tier {tier}", Ui.ValueColor) +
                          $"<pos=17%>{cost} point{(cost == 1 ? "" : "s")} per skill, {gate}");
            }
            DText(string.Join("\n", lines), 13f).lineSpacing = 4f;

            DSpacer(6f);
            DText("Pick a skill on the left for its full description. Numbers are shown as scaling (for example \"150% Spell " +
                  "Power\"), since the real value depends on the hero using it. Typing in the search box searches every tree.", 13f, Ui.DimColor);
        }

        protected override void FillDetail(object data)
        {
            var entry = (SkillEntry)data;
            var info = entry.Info;
            // The tree may be missing from the map, and then the header falls back to the skill's
            // type name.
            _treeOf.TryGetValue(info, out var tree);
            int cost = CodexData.TierCost(info.Tier);
            string meta = $"{tree?.Name ?? GameText.Enum(info.SkillType)}  ·  Tier {info.Tier}  ·  " +
                          (entry.Passive ? "Passive" : "Active") + $"  ·  {cost} skill point{(cost == 1 ? "" : "s")}";
            DHeader(entry.Name, null, meta, info.Icon);

            var links = new List<string>();
            if (info.Dependency != null) links.Add("Requires " + SkillName(info.Dependency));
            if (info.DisablingSkills != null && info.DisablingSkills.Length > 0)
                links.Add("Can't be combined with " + string.Join(", ", info.DisablingSkills.Where(x => x != null).Select(SkillName)));
            // Replacement skills are listed only when the skill does not set HideReplaceText. Null
            // entries are dropped from both lists before naming.
            if (info.SkillsThatReplace != null && info.SkillsThatReplace.Length > 0 && !info.HideReplaceText)
                links.Add("Replaced by " + string.Join(", ", info.SkillsThatReplace.Where(x => x != null).Select(SkillName)));
            if (links.Count > 0) DText(string.Join("\n", links), 12f, Ui.TermColor);

            if (info.ActionsGranted != null)
                foreach (var a in info.ActionsGranted.Where(a => a != null))
                {
                    string meta2 = GameText.ActionMeta(a);
                    // A damage type set on the skill overrides the action's own type; the action's
                    // type is used only when the skill's is Undefined.
                    var type = info.DamageType != DamageType.Undefined ? info.DamageType : a.DamageType;
                    if (type != DamageType.Undefined) meta2 += "  ·  " + GameText.DamageTypeName(type);
                    DText(meta2, 12f, Ui.DimColor);
                }

            DSpacer(2f);
            // Passive skills carry their text on the action they grant instead of on the
            // skill itself, so fall back to it before settling for an empty description.
            string desc = GameText.Description(info.Description, info.DescriptionExpressions);
            if (string.IsNullOrEmpty(desc))
            {
                var granted = info.ActionsGranted?.FirstOrDefault(a => a != null);
                if (granted != null) desc = GameText.Description(granted.Description, granted.DescriptionExpressions);
            }
            // The fallback text is shown only when neither the skill nor its first action gives
            // any text.
            DText(string.IsNullOrEmpty(desc) ? "No description." : desc, 14f);

            if (!string.IsNullOrWhiteSpace(info.UpgradeText))
            {
                DSection("Upgrade");
                // Upgrade text is expanded with the skill's own description expressions.
                DText(GameText.Description(info.UpgradeText, info.DescriptionExpressions), 13f);
            }
            if (info.SkillTags != null && info.SkillTags.Count > 0)
            {
                DSpacer(4f);
                // Each tag's enum name is split at camel-case boundaries for display.
                DText(string.Join("  ·  ", info.SkillTags.Select(t => GameText.SplitCamel(t.ToString()))), 11f, Ui.DimColor);
            }
        }

        private static string SkillName(SkillInfo s)
        {
            string name = GameText.L(s.SkillName);
            // A blank localized name falls back to the asset name split at camel case.
            return string.IsNullOrWhiteSpace(name) ? GameText.SplitCamel(s.name) : name;
        }
    }
}
