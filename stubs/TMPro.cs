// Plain stand-in for TextMeshPro (TMPro) that lets the mod run here: text components as holders
// of what is set on them, and an input field that raises onValueChanged. No fonts are rendered:
// preferred sizes are a plain estimate from the text's length and font size.
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : Object { }

    public enum FontStyles { Normal = 0, Bold = 1 }
    public enum TextAlignmentOptions { TopLeft, MidlineLeft, Center, MidlineRight }
    public enum TextWrappingModes { NoWrap, Normal }
    public enum TextOverflowModes { Overflow, Ellipsis }

    public abstract class TMP_Text : MaskableGraphic
    {
        public string text = "";
        public TMP_FontAsset font;
        public float fontSize = 36f, fontSizeMin, fontSizeMax;
        public FontStyles fontStyle;
        public TextAlignmentOptions alignment;
        public TextWrappingModes textWrappingMode = TextWrappingModes.Normal;
        public TextOverflowModes overflowMode;
        public Vector4 margin;
        public float lineSpacing, characterSpacing;
        public bool enableAutoSizing;

        public float preferredWidth => GetPreferredValues(text).x;

        /// <summary>An estimate: half the font size per character of the longest line, 1.2 lines high.</summary>
        public Vector2 GetPreferredValues(string text)
        {
            var lines = Regex.Replace(text ?? "", "<[^>]*>", "").Split('\n');
            return new Vector2(lines.Max(l => l.Length) * fontSize * 0.5f, lines.Length * fontSize * 1.2f);
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public RectTransform textViewport;
        public TMP_Text textComponent;
        public Graphic placeholder;
        private string _text = "";

        /// <summary>Setting the text shows it (or the placeholder when empty) and raises onValueChanged.</summary>
        public string text
        {
            get => _text;
            set { SetTextWithoutNotify(value); onValueChanged.Invoke(_text); }
        }

        public void SetTextWithoutNotify(string input)
        {
            _text = input ?? "";
            if (textComponent != null) textComponent.text = _text;
            if (placeholder != null) placeholder.enabled = _text.Length == 0;
        }
    }
}
