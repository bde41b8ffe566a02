/*
 * Builds the Codex's widgets in code from stock Unity UI and TextMeshPro parts. FromOptions
 * creates an instance that carries the font and header colour taken from an Options tab label. Its
 * instance methods (text, buttons, steppers, search box, scroll view) use that font, while the
 * static helpers set anchors, layout groups and preferred sizes and convert colours. Controls are
 * built from one another: a TextButton is a Text with a Clickable on it, and a Stepper is a row
 * holding a label, two TextButtons and a value Text.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Codex
{
    // -----------------------------------------------------------------------
    // The Codex's widgets, built from plain UI components in one dark theme,
    // with the game's own font and header colour taken from its Options window.
    // -----------------------------------------------------------------------
    internal class Ui
    {
        /// <summary>
        /// Each colour is written as 0xRRGGBB and converted by Hex once, when the class is first
        /// used.
        /// </summary>
        public static readonly Color RuleColor = Hex(0x3B302A);
        public static readonly Color DimColor = Hex(0x9A8F84);
        public static readonly Color ValueColor = Hex(0xF2E3C6);
        public static readonly Color ScalingColor = Hex(0x7FC8F0);
        public static readonly Color TermColor = Hex(0xE8C06A);
        public static readonly Color StatusColor = Hex(0xC9A0F0);
        public static readonly Color GroupColor = Hex(0x2A221D);
        public static readonly Color PaneColor = Hex(0x1A1512);
        public static readonly Color RowHover = Hex(0x2E2520);
        public static readonly Color RowPressed = Hex(0x3A2E27);
        public static readonly Color RowSelected = Hex(0x3D3128);
        public static readonly Color RowSelectedHover = Hex(0x4A3B30);
        /// <summary>
        /// Used by Text when no colour is passed.
        /// </summary>
        private static readonly Color TextColor = Hex(0xE6DCCB);

        /// <summary>The previous / next labels of steppers and cyclers.</summary>
        public static readonly (string, string) Arrows = ("‹", "›");

        /// <summary>The colour of the game's tab labels.</summary>
        public Color HeaderColor = TermColor;
        /// <summary>
        /// Null until FromOptions finds a label, and then Text leaves TextMeshPro's default font in
        /// place.
        /// </summary>
        private TMP_FontAsset _font;

        /// <summary>Takes the font and colour of the template tab's label.</summary>
        public static Ui FromOptions(OptionsManager options, MenuTab templateTab, MenuTabManager tabs)
        {
            // If the template tab has no TMP_Text, the instance keeps a null font and TermColor as
            // its header colour.
            var ui = new Ui();
            // Inactive children are searched too, so a hidden label still supplies the font.
            var label = templateTab.GetComponentInChildren<TMP_Text>(true);
            if (label != null)
            {
                ui._font = label.font;
                ui.HeaderColor = label.color;
            }
            return ui;
        }

        /// <summary>
        /// Strips a cloned tab of what made it the original: each Button gets a fresh onClick (a
        /// new event also drops listeners wired in the editor), and every component other than the
        /// engine's, TextMeshPro's and the MenuTab goes.
        /// </summary>
        public static void Sanitize(GameObject go)
        {
            // Inactive children are included, and the Transform and RectTransform stay because
            // their namespace begins with UnityEngine.
            foreach (Component c in go.transform.GetComponentsInChildren<Component>(true))
            {
                // Namespace is null for types outside any namespace, hence the empty fallback.
                // UnityEngine.UI and anything else under UnityEngine are kept, and TMPro only by
                // an exact match. Destroy removes a component at the end of the frame, not at
                // once.
                if (c is Button b) b.onClick = new Button.ButtonClickedEvent();
                else if (!(c is MenuTab) && !(c.GetType().Namespace ?? "").StartsWith("UnityEngine") && c.GetType().Namespace != "TMPro")
                    UnityEngine.Object.Destroy(c);
            }
        }

        public static string Html(Color c)
        {
            // Each channel is clamped to 0..1 before scaling, so 1.2 gives 255 ("FF") and -0.1
            // gives 0 ("00"). Alpha is not written.
            int Byte(float v) => (int)Mathf.Round(Math.Max(0f, Math.Min(1f, v)) * 255f);
            return "#" + Byte(c.r).ToString("X2") + Byte(c.g).ToString("X2") + Byte(c.b).ToString("X2");
        }

        public static Color Hex(int rgb)
        {
            // Splits the bytes and divides each by 255, with full alpha: 0x7FC8F0 gives red
            // 127/255 ≈ 0.498, green 200/255 ≈ 0.784 and blue 240/255 ≈ 0.941.
            return new Color(((rgb >> 16) & 0xFF) / 255f, ((rgb >> 8) & 0xFF) / 255f, (rgb & 0xFF) / 255f, 1f);
        }

        // -------------------------------------------------------------------
        // Rects and layout
        // -------------------------------------------------------------------
        public static RectTransform NewRect(Transform parent, string name)
        {
            var rt = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            // With worldPositionStays false, the new rect keeps its local values under the parent
            // instead of keeping its world position.
            rt.SetParent(parent, false);
            return rt;
        }

        /// <summary>Full width, `top` below the parent's top edge, `height` tall.</summary>
        public static RectTransform TopStrip(RectTransform rt, float top, float height)
        {
            rt.anchorMin = new Vector2(0f, 1f);
            rt.anchorMax = new Vector2(1f, 1f);
            rt.pivot = new Vector2(0.5f, 1f);
            // With top 10 and height 30, the bottom edge sits 40 and the top edge 10 below the
            // parent's top. Height 0 gives an empty strip that a ContentSizeFitter can grow.
            rt.offsetMin = new Vector2(0f, -top - height);
            rt.offsetMax = new Vector2(0f, -top);
            return rt;
        }

        /// <summary>Fills the parent, inset by the given margins.</summary>
        public static RectTransform Stretch(RectTransform rt, float left = 0f, float top = 0f, float right = 0f, float bottom = 0f)
        {
            rt.anchorMin = new Vector2(0f, 0f);
            rt.anchorMax = new Vector2(1f, 1f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.offsetMin = new Vector2(left, bottom);
            // Right and top are negated because offsetMax is measured inward from the upper-right
            // corner.
            rt.offsetMax = new Vector2(-right, -top);
            return rt;
        }

        public static void HRow(GameObject go, float spacing, TextAnchor alignment = TextAnchor.MiddleLeft, RectOffset padding = null)
        {
            var row = go.AddComponent<HorizontalLayoutGroup>();
            row.spacing = spacing;
            row.childAlignment = alignment;
            if (padding != null) row.padding = padding;
            // The row sizes its children but does not stretch them, so each takes its preferred
            // width and height.
            row.childControlWidth = row.childControlHeight = true;
            row.childForceExpandWidth = row.childForceExpandHeight = false;
        }

        public VerticalLayoutGroup VColumn(GameObject go, float spacing)
        {
            var column = go.AddComponent<VerticalLayoutGroup>();
            column.spacing = spacing;
            column.childAlignment = TextAnchor.UpperLeft;
            column.childControlWidth = column.childControlHeight = true;
            // Rows fill the column's width but keep their preferred heights. The group is returned
            // so the caller can set padding.
            column.childForceExpandWidth = true;
            column.childForceExpandHeight = false;
            return column;
        }

        /// <summary>The object's one LayoutElement with these preferred sizes; -1 leaves a value unset.</summary>
        public static LayoutElement Size(Component target, float width, float height, float flexibleWidth = -1f)
        {
            var le = target.GetComponent<LayoutElement>();
            // An existing LayoutElement is reused, so repeated calls update one element instead of
            // adding another.
            if (le == null) le = target.gameObject.AddComponent<LayoutElement>();
            // A negative value leaves a size as it was, so Size(x, -1, 20) changes only the
            // preferred height.
            if (width >= 0f) le.preferredWidth = width;
            if (height >= 0f) le.preferredHeight = height;
            if (flexibleWidth >= 0f) le.flexibleWidth = flexibleWidth;
            return le;
        }

        public static Image Rect(Transform parent, string name, Color color, bool raycast = false)
        {
            var image = NewRect(parent, name).gameObject.AddComponent<Image>();
            image.color = color;
            // Raycasting is off by default, so a decorative rectangle does not catch pointer
            // events meant for what lies under it.
            image.raycastTarget = raycast;
            return image;
        }

        /// <summary>A vertical list that scrolls; `content` grows with its children.</summary>
        public ScrollRect ScrollView(RectTransform parent, out RectTransform content, RectOffset padding, float spacing)
        {
            // The parent itself becomes the background pane and the ScrollRect, and the viewport
            // fills it.
            parent.gameObject.AddComponent<Image>().color = PaneColor;
            var scroll = parent.gameObject.AddComponent<ScrollRect>();
            var viewport = Stretch(NewRect(parent, "Viewport"));
            // Clips the scrolled content to the viewport's rect.
            viewport.gameObject.AddComponent<RectMask2D>();
            // Content starts pinned to the top with zero height. The ContentSizeFitter then sets
            // its height from the column's preferred height, and the ScrollRect scrolls that
            // height.
            content = TopStrip(NewRect(viewport, "Content"), 0f, 0f);
            VColumn(content.gameObject, spacing).padding = padding;
            content.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            scroll.viewport = viewport;
            scroll.content = content;
            scroll.horizontal = false;
            return scroll;
        }

        public void ClearChildren(Transform parent)
        {
            // Walks from the last child down, so each index still refers to a child however
            // destruction is timed.
            for (int i = parent.childCount - 1; i >= 0; i--)
                UnityEngine.Object.Destroy(parent.GetChild(i).gameObject);
        }

        // -------------------------------------------------------------------
        // Text and controls
        // -------------------------------------------------------------------
        public TextMeshProUGUI Text(Transform parent, string text, float size, bool bold = false, Color? color = null, string name = "Text")
        {
            var t = NewRect(parent, name).gameObject.AddComponent<TextMeshProUGUI>();
            // Applied only when FromOptions found a label font.
            if (_font != null) t.font = _font;
            t.text = text;
            t.fontSize = size;
            t.fontStyle = bold ? FontStyles.Bold : FontStyles.Normal;
            t.color = color ?? TextColor;
            // Plain text lets pointer events pass through to what is behind it; TextButton turns
            // this back on.
            t.raycastTarget = false;
            return t;
        }

        public Clickable TextButton(Transform parent, string label, float size, Action onClick, bool bold, string name)
        {
            var t = Text(parent, label, size, bold, DimColor, name);
            // The text must be a raycast target so the Clickable on the same object receives the
            // pointer.
            t.raycastTarget = true;
            t.alignment = TextAlignmentOptions.Center;
            var button = t.gameObject.AddComponent<Clickable>();
            button.Init(t, DimColor, TextColor, ValueColor, HeaderColor, TextColor);
            button.OnClick = onClick;
            return button;
        }

        /// <summary>"Label  ‹ value ›": an arrow steps by 1, with shift by 5, within min..max.</summary>
        public void Stepper(RectTransform parent, string label, Func<int> get, Action<int> set, int min, int max)
        {
            // The row is named after the label and each arrow after the label plus " -" or " +",
            // which lets Host's click command find them by name.
            var holder = NewRect(parent, label);
            HRow(holder.gameObject, 4f);
            Text(holder, label + " ", 13f, false, DimColor, "Label");
            TextMeshProUGUI value = null;
            void Step(int dir)
            {
                // Either Shift key makes a step move by 5 instead of 1.
                bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
                // From 3 with min 0, Shift and the left arrow give 3 - 5 = -2, clamped to 0. If
                // the value is already 0, v equals get() and set is not called.
                int v = Mathf.Clamp(get() + dir * (shift ? 5 : 1), min, max);
                if (v == get()) return;
                set(v);
                // Reads back through get, so the label shows what the setter actually stored.
                value.text = get().ToString();
            }
            TextButton(holder, Arrows.Item1, 14f, () => Step(-1), true, label + " -");
            // Assigned before either arrow can be clicked, so Step never finds value null.
            value = Text(holder, get().ToString(), 13f, true, ValueColor, "Value");
            TextButton(holder, Arrows.Item2, 14f, () => Step(1), true, label + " +");
        }

        public TMP_InputField SearchField(RectTransform parent, Action<string> onChanged)
        {
            // The box takes raycasts so clicks on it reach the input field.
            var box = Rect(parent, "Search", PaneColor, true);
            var field = box.gameObject.AddComponent<TMP_InputField>();
            // The text area is inset 8 left and right and 2 top and bottom, and masked so long
            // input does not spill out of the box.
            var area = Stretch(NewRect(box.rectTransform, "Text Area"), 8f, 2f, 8f, 2f);
            area.gameObject.AddComponent<RectMask2D>();
            var placeholder = Text(area, "Search…", 13f, false, DimColor, "Placeholder");
            var text = Text(area, "", 13f, false, null, "Text");
            foreach (var t in new[] { placeholder, text })
            {
                Stretch(t.rectTransform);
                t.alignment = TextAlignmentOptions.MidlineLeft;
                // Both texts stay on a single line.
                t.textWrappingMode = TextWrappingModes.NoWrap;
            }
            field.textViewport = area;
            field.textComponent = text;
            field.placeholder = placeholder;
            // Each change to the text, including one set from code such as Host's type command, is
            // forwarded to onChanged.
            field.onValueChanged.AddListener(s => onChanged(s));
            return field;
        }
    }
}
