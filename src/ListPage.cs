/*
 * Runs one Codex page through a fixed sequence. Build lays out the toolbar, the list column and
 * the detail pane, then leaves the page inactive. The first Show asks the subclass for its rows
 * and turns each into a clickable widget under its group header. It then filters them and shows
 * the overview. After that, every search edit, cycler step or page-driven refilter goes through
 * ApplyFilter, which toggles rows and group headers and drops a selection that became hidden.
 * Selecting or clearing a row wipes the detail pane and refills it through FillDetail or
 * FillOverview, using the D* helpers.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Codex
{
    /// <summary>
    /// One page of the Codex: holds a filterable, grouped list on the left and a
    /// detail pane on the right. Subclasses declare WHAT rows they have (and the
    /// page-specific filters); this class owns the plumbing — building the row
    /// widgets once, showing/hiding them against the current search text, list
    /// selection, and detail header/section/stat-table helpers. A page builds its
    /// rows ONCE (the first time it is shown) and then only filters/shows.
    /// </summary>
    internal abstract class ListPage
    {
        /// <summary>
        /// Fixed pixel width of the list column; the detail pane starts at ListWidth + 6, leaving a
        /// 6-pixel gap between them.
        /// </summary>
        protected const float ListWidth = 200f;
        /// <summary>
        /// The body below is offset by ToolbarHeight + 8, so the toolbar always has 8 pixels of
        /// clearance.
        /// </summary>
        protected const float ToolbarHeight = 30f;
        /// <summary>
        /// Also used as the horizontal step past a row icon: an 18-pixel icon placed at x = 9 moves
        /// the label start to 9 + 24 = 33.
        /// </summary>
        protected const float RowHeight = 24f;

        protected readonly Ui Ui;
        public GameObject Root { get; private set; }
        protected RectTransform Toolbar;
        protected RectTransform ListContent;
        protected RectTransform DetailContent;
        protected ScrollRect ListScroll;
        protected ScrollRect DetailScroll;

        /// <summary>
        /// The search callback stores this trimmed and lower-cased, so ApplyFilter can use a plain
        /// Contains; an empty string means no search is active.
        /// </summary>
        protected string SearchText = "";
        /// <summary>
        /// Every built row in build order, grouped or not; ApplyFilter walks this list.
        /// </summary>
        private readonly List<Row> _rows = new List<Row>();
        /// <summary>
        /// Groups in the order their first row arrived; the same key reappearing after a different
        /// key gets a second, separate group.
        /// </summary>
        private readonly List<Group> _groups = new List<Group>();
        /// <summary>
        /// The highlighted row, or null while the overview is shown.
        /// </summary>
        private Row _selected;
        /// <summary>
        /// Flipped at the start of the first Show; until then ApplyFilter returns early, so toolbar
        /// callbacks fired before rows exist have no effect.
        /// </summary>
        private bool _rowsBuilt;
        /// <summary>
        /// Created after all rows, so it sits below them in the list content.
        /// </summary>
        private TextMeshProUGUI _emptyLabel;
        /// <summary>
        /// Stays null unless the subclass called AddSearch; ClearSearch checks for that.
        /// </summary>
        private TMP_InputField _search;

        protected ListPage(Ui ui)
        {
            Ui = ui;
        }

        /// <summary>The page's title.</summary>
        public abstract string Title { get; }

        /// <summary>
        /// Called at the end of Build, after Toolbar exists with its horizontal layout, so
        /// AddSearch and AddCycler can be used from here.
        /// </summary>
        protected abstract void BuildToolbar();
        /// <summary>
        /// Enumerated once, on the first Show; rows of one group must come consecutively to share a
        /// header.
        /// </summary>
        protected abstract IEnumerable<RowSpec> Rows();
        /// <summary>
        /// The page-specific test, applied before the text search; searching is true when
        /// SearchText is non-empty.
        /// </summary>
        protected abstract bool PassesFilters(object data, bool searching);
        /// <summary>
        /// Receives a selected row's Data, which is non-null here; any exception it throws is
        /// caught and logged by ShowDetail.
        /// </summary>
        protected abstract void FillDetail(object data);
        /// <summary>
        /// Fills the detail pane when no row is selected, including on first show.
        /// </summary>
        protected abstract void FillOverview();

        /// <summary>
        /// Creates every rect transform the other members use, so it has to run before Show, Hide
        /// or any D* helper.
        /// </summary>
        public void Build(RectTransform host)
        {
            var page = Ui.Stretch(Ui.NewRect(host, "Page (" + Title + ")"), 0f, 0f, 0f, 0f);
            Root = page.gameObject;

            Toolbar = Ui.TopStrip(Ui.NewRect(page, "Toolbar"), 0f, ToolbarHeight);
            Ui.HRow(Toolbar.gameObject, 8f, TextAnchor.MiddleLeft);

            var body = Ui.Stretch(Ui.NewRect(page, "Body"), 0f, ToolbarHeight + 8f, 0f, 0f);

            // Entry list on the left, detail on the right.
            var list = Ui.NewRect(body, "List");
            // Anchored to the left edge at full height, ListWidth pixels wide.
            list.anchorMin = new Vector2(0f, 0f);
            list.anchorMax = new Vector2(0f, 1f);
            list.pivot = new Vector2(0f, 0.5f);
            list.offsetMin = Vector2.zero;
            list.offsetMax = new Vector2(ListWidth, 0f);
            ListScroll = Ui.ScrollView(list, out ListContent, new RectOffset(0, 0, 2, 2), 0f);

            // Starts ListWidth + 6 from the left, filling the rest of the body beside the list.
            var detail = Ui.Stretch(Ui.NewRect(body, "Detail"), ListWidth + 6f, 0f, 0f, 0f);
            DetailScroll = Ui.ScrollView(detail, out DetailContent, new RectOffset(14, 16, 12, 16), 6f);

            BuildToolbar();
            // Pages start hidden; Show is what activates them.
            Root.SetActive(false);
        }

        /// <summary>
        /// Show the page. The first time, builds the rows and greets the player
        /// with the overview; after that it just shows the page as it was left.
        /// </summary>
        public void Show()
        {
            Root.SetActive(true);
            // Rows are built lazily, so a page that is never opened never creates its row widgets.
            if (!_rowsBuilt)
            {
                // Set before BuildRows so that the ApplyFilter call just below does not return
                // early.
                _rowsBuilt = true;
                BuildRows();
                ApplyFilter();
                // Null means no selection, which renders the overview.
                ShowDetail(null);
            }
        }

        public void Hide()
        {
            Root.SetActive(false);
        }

        private void BuildRows()
        {
            // Grouping works on runs: only a change of GroupKey between consecutive specs opens a
            // header. For keys A, A, null, A this gives group A with two rows, then one ungrouped
            // row, then a second group A with its own header.
            Group current = null;
            foreach (var spec in Rows())
            {
                if (spec.GroupKey != null && (current == null || current.Key != spec.GroupKey))
                {
                    current = new Group
                    {
                        Key = spec.GroupKey,
                        Label = spec.GroupLabel,
                        SearchLabel = spec.GroupLabelSearching,
                    };
                    // The header is created before the run's first row, so it appears above it in
                    // the list.
                    current.Header = BuildGroupHeader(current.Label);
                    _groups.Add(current);
                }
                else if (spec.GroupKey == null)
                {
                    // An ungrouped row ends the current run, so a later row with the same key
                    // starts a fresh group.
                    current = null;
                }

                var row = BuildRow(spec);
                row.Group = current;
                if (current != null)
                    current.Rows.Add(row);
                _rows.Add(row);
            }

            // Added after every row, so it appears at the bottom of the list when shown.
            _emptyLabel = Ui.Text(ListContent, "Nothing matches.", 13f, false, Ui.DimColor, "Empty");
            _emptyLabel.margin = new Vector4(10f, 8f, 10f, 0f);
            _emptyLabel.gameObject.SetActive(false);
        }

        /// <summary>
        /// Returns the header text rather than its band; ApplyFilter hides the whole band by going
        /// through the text's parent.
        /// </summary>
        private TextMeshProUGUI BuildGroupHeader(string label)
        {
            var band = Ui.Rect(ListContent, "Group", Ui.GroupColor);
            Ui.Size(band, -1f, 20f);
            var header = Ui.Text(band.transform, label, 12f, true);
            Ui.Stretch(header.rectTransform, 8f, 0f, 6f, 0f);
            header.alignment = TextAlignmentOptions.MidlineLeft;
            header.textWrappingMode = TextWrappingModes.NoWrap;
            header.overflowMode = TextOverflowModes.Ellipsis;
            return header;
        }

        /// <summary>
        /// Lays out, from left to right, an optional icon, the label and an optional right-aligned
        /// tag, then wires the row's click to Select.
        /// </summary>
        private Row BuildRow(RowSpec spec)
        {
            var go = Ui.Rect(ListContent, "Row", Ui.PaneColor, true);
            Ui.Size(go, -1f, RowHeight);

            var row = new Row { Spec = spec, Go = go.gameObject };

            // Selection accent bar (on the row's left edge), shown when selected.
            var accent = Ui.Rect(go.transform, "Accent", Ui.HeaderColor);
            var accentRt = accent.rectTransform;
            accentRt.anchorMin = new Vector2(0f, 0f);
            accentRt.anchorMax = new Vector2(0f, 1f);
            accentRt.pivot = new Vector2(0f, 0.5f);
            accentRt.offsetMin = Vector2.zero;
            accentRt.offsetMax = new Vector2(3f, 0f);
            accent.gameObject.SetActive(false);
            row.Accent = accent.gameObject;

            // Left inset of the label: 9 without an icon, 33 with one.
            float x = 9f;
            if (spec.Icon != null)
            {
                var art = Ui.Rect(go.transform, "Icon", Color.white);
                art.sprite = spec.Icon;
                art.preserveAspect = true;
                var irt = art.rectTransform;
                irt.anchorMax = irt.anchorMin = new Vector2(0f, 0.5f);
                irt.pivot = new Vector2(0f, 0.5f);
                irt.sizeDelta = new Vector2(18f, 18f);
                irt.anchoredPosition = new Vector2(x, 0f);
                x += RowHeight;
            }

            TextMeshProUGUI tag = null;
            float tagWidth = 0f;
            if (!string.IsNullOrEmpty(spec.Tag))
            {
                tag = Ui.Text(go.transform, spec.Tag, 11f, false, spec.TagColor ?? Ui.DimColor);
                // Measured at the tag's own font size and rounded up, so the fixed-width tag rect
                // holds its text on one line.
                tagWidth = Mathf.Ceil(tag.GetPreferredValues(spec.Tag).x);
            }

            var label = Ui.Text(go.transform, spec.Label, 14f, false, spec.LabelColor);
            // Reserves the tag width plus 16 on the right, or 6 without a tag. A 40-pixel tag sits
            // 10 to 50 pixels from the right edge, and the label stops at 56, leaving a 6-pixel
            // gap.
            Ui.Stretch(label.rectTransform, x, 0f, tag != null ? tagWidth + 16f : 6f, 0f);
            label.alignment = TextAlignmentOptions.MidlineLeft;
            label.textWrappingMode = TextWrappingModes.NoWrap;
            label.overflowMode = TextOverflowModes.Ellipsis;

            if (tag != null)
            {
                var trt = tag.rectTransform;
                trt.anchorMin = new Vector2(1f, 0f);
                trt.anchorMax = new Vector2(1f, 1f);
                trt.pivot = new Vector2(1f, 0.5f);
                trt.sizeDelta = new Vector2(tagWidth, 0f);
                // Pinned 10 pixels in from the row's right edge, growing leftwards from its
                // right-side pivot.
                trt.anchoredPosition = new Vector2(-10f, 0f);
                tag.alignment = TextAlignmentOptions.MidlineRight;
                tag.textWrappingMode = TextWrappingModes.NoWrap;
            }

            row.Click = go.gameObject.AddComponent<Clickable>();
            row.Click.Init(go, Ui.PaneColor, Ui.RowHover, Ui.RowPressed, Ui.RowSelected, Ui.RowSelectedHover);
            // The closure captures this row, so a click selects exactly this entry.
            row.Click.OnClick = () => Select(row);

            return row;
        }

        /// <summary>Adds a search field across the toolbar; the page reads SearchText.</summary>
        protected void AddSearch(float width)
        {
            _search = Ui.SearchField(Toolbar, s =>
            {
                // Normalised once here so every row comparison uses the same trimmed, lower-case
                // text; null counts as empty.
                SearchText = (s ?? "").Trim().ToLowerInvariant();
                ApplyFilter();
            });
            // A negative width lets the field stretch over the toolbar's leftover space through
            // flexibleWidth.
            Ui.Size(_search, width, 28f).flexibleWidth = width < 0f ? 1f : 0f;
        }

        protected void ClearSearch()
        {
            // The field's callback is not fired and the rows are not refiltered, so callers that
            // want the list updated must call ApplyFilter themselves.
            SearchText = "";
            if (_search != null)
                _search.SetTextWithoutNotify("");
        }

        /// <summary>An inline "‹  Label  ›" stepper in the toolbar.</summary>
        protected void AddCycler(float width, Func<string> label, Action<int> step)
        {
            // step is called with -1 or +1; after it runs, label() is read again for the display
            // and the list is refiltered.
            var holder = Ui.NewRect(Toolbar, "Cycler");
            Ui.HRow(holder.gameObject, 2f, TextAnchor.MiddleCenter);
            Ui.Size(holder, width, 28f);
            holder.gameObject.AddComponent<Image>().color = Ui.PaneColor;

            // Declared before the buttons because the Prev closure refers to it; it is assigned
            // before any click can happen.
            TextMeshProUGUI valueText = null;
            Ui.Size(Ui.TextButton(holder, Ui.Arrows.Item1, 13f, () =>
            {
                step(-1);
                valueText.text = label();
                ApplyFilter();
            }, true, "Prev"), 20f, 28f);

            valueText = Ui.Text(holder, label(), 13f, false, Ui.ValueColor, "Value");
            valueText.alignment = TextAlignmentOptions.Center;
            valueText.textWrappingMode = TextWrappingModes.NoWrap;
            valueText.overflowMode = TextOverflowModes.Ellipsis;
            valueText.enableAutoSizing = true;
            valueText.fontSizeMin = 10f;
            valueText.fontSizeMax = 13f;
            // Takes the width left after the two 20-pixel arrows and spacing, so a 140-wide cycler
            // gives the value 94 pixels.
            Ui.Size(valueText, width - 46f, 28f);

            Ui.Size(Ui.TextButton(holder, Ui.Arrows.Item2, 13f, () =>
            {
                step(1);
                valueText.text = label();
                ApplyFilter();
            }, true, "Next"), 20f, 28f);
        }

        /// <summary>
        /// Keeps the result in 0..count-1 even for negative i, which C#'s % alone does not:
        /// Wrap(-1, 5) = ((-1 % 5) + 5) % 5 = 4. A count of zero throws DivideByZeroException.
        /// </summary>
        protected static int Wrap(int i, int count)
        {
            return ((i % count) + count) % count;
        }

        /// <summary>Re-apply the search text and the page filters to the rows.</summary>
        protected void ApplyFilter()
        {
            if (!_rowsBuilt)
                return;

            bool searching = SearchText.Length > 0;

            int shown = 0;
            foreach (var row in _rows)
            {
                // The page filter must pass first. While searching, Search is compared as given,
                // so it has to be lower-case already, while the label fallback is lowered here.
                bool ok = PassesFilters(row.Spec.Data, searching)
                          && (!searching || (row.Spec.Search ?? row.Spec.Label.ToLowerInvariant()).Contains(SearchText));
                row.Go.SetActive(ok);
                if (ok) shown++;
            }

            // A header stays visible only while at least one of its rows passed the loop above.
            foreach (var group in _groups)
            {
                bool any = false;
                foreach (var row in group.Rows)
                    if (row.Go.activeSelf)
                    {
                        any = true;
                        break;
                    }
                group.Header.transform.parent.gameObject.SetActive(any);
                // While searching, the alternate header text is used if one was given; otherwise
                // the normal label is kept.
                group.Header.text = searching && group.SearchLabel != null ? group.SearchLabel : group.Label;
            }

            // shown == 0 also covers a page with no rows at all.
            _emptyLabel.gameObject.SetActive(shown == 0);

            // Drop the selection if its row just got filtered away.
            if (_selected != null && !_selected.Go.activeSelf)
                Select(null);

            // Rebuilding now gives the list its correct size this frame before it is scrolled back
            // to the top.
            LayoutRebuilder.ForceRebuildLayoutImmediate(ListContent);
            ListContent.anchoredPosition = Vector2.zero;
        }

        /// <summary>
        /// Null clears the highlight and shows the overview. Any call redraws the detail pane, even
        /// when the same row is selected again.
        /// </summary>
        private void Select(Row row)
        {
            if (_selected != null)
            {
                _selected.Click.Selected = false;
                _selected.Accent.SetActive(false);
            }

            _selected = row;

            if (row != null)
            {
                row.Click.Selected = true;
                row.Accent.SetActive(true);
            }

            ShowDetail(row?.Spec.Data);
        }

        protected void ClearSelection() { Select(null); }

        // -------------------------------------------------- detail rendering --

        private void ShowDetail(object data)
        {
            // Old detail widgets are removed first, so the fill methods always start from an empty
            // pane.
            Ui.ClearChildren(DetailContent);
            try
            {
                // A failure is logged and replaced by a short message; the layout rebuild below
                // still runs either way.
                if (data == null) FillOverview();
                else FillDetail(data);
            }
            catch (Exception e)
            {
                Plugin.ModLog.LogError("Codex: couldn't show " + Title + " entry: " + e);
                DText("Couldn't read this entry (see the BepInEx log).", 13f, Ui.DimColor);
            }
            LayoutRebuilder.ForceRebuildLayoutImmediate(DetailContent);
            // Scrolls the detail back to the top; RedrawDetail restores the previous position when
            // it needs to.
            DetailContent.anchoredPosition = Vector2.zero;
        }

        /// <summary>Re-render the current detail entry in place (scroll position kept).</summary>
        protected void RedrawDetail()
        {
            // Saved because ShowDetail resets the scroll to zero; put back afterwards.
            var at = DetailContent.anchoredPosition;
            ShowDetail(_selected?.Spec.Data);
            DetailContent.anchoredPosition = at;
        }

        /// <summary>
        /// Adds text to the detail pane unless a parent is given; the negative line spacing
        /// tightens wrapped lines.
        /// </summary>
        protected TextMeshProUGUI DText(string text, float size = 13f, Color? color = null, Transform parent = null)
        {
            var t = Ui.Text(parent ?? DetailContent, text, size, false, color);
            t.lineSpacing = -4f;
            return t;
        }

        /// <summary>
        /// Lays out an optional 40x40 icon beside a column holding the wrapping title and an
        /// optional dim subtitle.
        /// </summary>
        protected void DHeader(string title, Color? titleColor, string subtitle, Sprite icon = null)
        {
            var row = Ui.NewRect(DetailContent, "Title");
            Ui.HRow(row.gameObject, 10f, TextAnchor.UpperLeft);

            if (icon != null)
            {
                var art = Ui.Rect(row, "Icon", Color.white);
                art.sprite = icon;
                art.preserveAspect = true;
                Ui.Size(art, 40f, 40f);
            }

            var column = Ui.NewRect(row, "Text");
            Ui.VColumn(column.gameObject, 1f);
            Ui.Size(column, -1f, -1f, 1f);

            var head = Ui.Text(column, title, 20f, true, titleColor);
            head.textWrappingMode = TextWrappingModes.Normal;

            if (!string.IsNullOrEmpty(subtitle))
                DText(subtitle, 12f, Ui.DimColor, column);
        }

        protected void DSection(string title)
        {
            // A small gap above, an upper-case letter-spaced title, then a 1-pixel rule.
            DSpacer(4f);
            var label = Ui.Text(DetailContent, title.ToUpperInvariant(), 13f, true);
            label.characterSpacing = 2f;
            Ui.Size(Ui.Rect(DetailContent, "Rule", Ui.RuleColor), -1f, 1f);
        }

        protected void DSpacer(float h)
        {
            Ui.Size(Ui.NewRect(DetailContent, "Spacer"), -1f, h);
        }

        /// <summary>
        /// A stat table. Entries go TWO to a line whenever both label/value pairs
        /// fit side by side in the pane; otherwise one per line, with a single
        /// shared column for the labels.
        /// </summary>
        protected void DStats(IList<(string Label, string Value)> stats)
        {
            // Tab stops as pixel positions; labels and values share them.
            string Pos(float x) => "<pos=" + Mathf.Ceil(x).ToString(System.Globalization.CultureInfo.InvariantCulture) + ">";

            // The pairs fit side by side if the widest labels and values of both
            // columns fit into the pane width.
            var t = DText("");
            // Measures with the table's own text object, so widths match what will be drawn; null
            // or empty strings count as zero.
            float Width(string s)
            {
                return string.IsNullOrEmpty(s) ? 0f : t.GetPreferredValues(s).x;
            }
            // lw and vw are the widest label and value among even entries (left pair), rw and sw
            // among odd entries (right pair).
            float lw = 0f, vw = 0f, rw = 0f, sw = 0f;
            for (var i = 0; i < stats.Count; i++)
            {
                if (i % 2 == 0)
                {
                    lw = Mathf.Max(lw, Width(stats[i].Label));
                    vw = Mathf.Max(vw, Width(stats[i].Value));
                }
                else
                {
                    rw = Mathf.Max(rw, Width(stats[i].Label));
                    sw = Mathf.Max(sw, Width(stats[i].Value));
                }
            }

            var pad = DetailContent.GetComponent<VerticalLayoutGroup>().padding;
            // Usable width is the content width minus the layout group's left and right padding.
            var pane = DetailContent.rect.width - pad.horizontal;
            if (pane < 100f) pane = 360f; // first build, before the layout has a size
            // Tab stop for values: the widest left-pair label plus 8 pixels.
            float middle = lw + 8f;
            // A gutter between the value column and the second pair, and never
            // inside the first half of the pane.
            float tab2 = Mathf.Max(middle + vw + 18f, pane * 0.5f);
            float tab3 = tab2 + rw + 8f;
            // For a 400-pixel pane with lw 60, vw 50, rw 70 and sw 40: middle is 68, tab2 =
            // max(136, 200) = 200, tab3 = 278, and 278 + 40 = 318 fits, so entries go two to a
            // line.
            bool columns = tab3 + sw <= pane;
            if (!columns)
                middle = Mathf.Max(lw, rw) + 8f;

            var sb = new System.Text.StringBuilder();
            string dim = Ui.Html(Ui.DimColor), val = Ui.Html(Ui.ValueColor);
            // Formats one entry as a dim label, a jump to the value stop and the coloured value.
            string Pair(int i) => "<color=" + dim + ">" + stats[i].Label + "</color>" + Pos(middle) + "<color=" + val + ">" + stats[i].Value + "</color>";

            // A little air between lines.
            t.lineSpacing = 6f;
            for (var i = 0; i < stats.Count; i++)
            {
                // In single-column mode every entry after the first starts a new line; in columns
                // only even entries do, so each odd entry joins the line before it.
                if (i > 0 && (!columns || i % 2 == 0))
                    sb.Append('\n');
                if (columns && i % 2 == 1)
                    sb.Append(Pos(tab2) + "<color=" + dim + ">" + stats[i].Label + "</color>" + Pos(tab3) + "<color=" + val + ">" + stats[i].Value + "</color>");
                else
                    sb.Append(Pair(i));
            }
            // An empty stats list leaves this as empty text in the pane.
            t.text = sb.ToString();
        }

        /// <summary>A horizontal detail row (e.g. defense | threats).</summary>
        protected RectTransform DRow(float spacing = 16f)
        {
            // Returned so callers can put DText or other widgets into it side by side.
            var row = Ui.NewRect(DetailContent, "Row");
            Ui.HRow(row.gameObject, spacing, TextAnchor.MiddleLeft);
            return row;
        }

        // ------------------------------------------------ row/group records --

        /// <summary>One entry in the list plus where it stands.</summary>
        protected sealed class RowSpec
        {
            /// <summary>
            /// Passed back to PassesFilters and FillDetail; a null here makes clicking the row show
            /// the overview.
            /// </summary>
            public object Data;
            public string Label;
            public Color? LabelColor;
            /// <summary>
            /// Drawn right-aligned at its measured width; null or empty means no tag and a wider
            /// label.
            /// </summary>
            public string Tag;
            public Color? TagColor;
            public Sprite Icon;
            public string Search;         // lowercase search text; the label is used when null
            public string GroupKey;        // rows sharing a key sit under one group header
            public string GroupLabel;      // the group header
            public string GroupLabelSearching; // the header while searching (may be null)
        }

        /// <summary>
        /// Widget-side state of one built row, kept alongside its spec.
        /// </summary>
        private sealed class Row
        {
            public RowSpec Spec;
            public GameObject Go;
            public GameObject Accent;
            public Clickable Click;
            /// <summary>
            /// Null for rows outside any group.
            /// </summary>
            public Group Group;
        }

        /// <summary>
        /// One header together with the consecutive run of rows under it.
        /// </summary>
        private sealed class Group
        {
            public string Key;
            public string Label;
            public string SearchLabel;
            public TextMeshProUGUI Header;
            public readonly List<Row> Rows = new List<Row>();
        }
    }
}
