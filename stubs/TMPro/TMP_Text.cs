// Stand-in for TextMeshPro: text components store their text and settings; preferred sizes are estimated from the text and font size.
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64, Superscript = 128, Subscript = 256, Highlight = 512 }

    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264,
        Left = 513, Center = 514, Right = 516, Justified = 520,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, BottomJustified = 1032,
        BaselineLeft = 2049, Baseline = 2050, BaselineRight = 2052,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100,
        CaplineLeft = 8193, Capline = 8194, CaplineRight = 8196,
    }

    public enum TextOverflowModes { Overflow = 0, Ellipsis = 1, Masking = 2, Truncate = 3, ScrollRect = 4, Page = 5, Linked = 6 }

    public class TMP_FontAsset : UnityEngine.Object
    {
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        private static readonly Regex s_Tags = new Regex("<[^<>]*>");

        [SerializeField] protected string m_text = string.Empty;

        public TMP_FontAsset font;
        public float fontSize = 36f;
        public FontStyles fontStyle = FontStyles.Normal;
        public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
        public bool enableWordWrapping = true;
        public bool enableAutoSizing;
        public TextOverflowModes overflowMode = TextOverflowModes.Overflow;
        public bool richText = true;
        public Vector4 margin;
        public int maxVisibleCharacters = 99999;
        public float characterSpacing;
        public float lineSpacing;

        public virtual string text
        {
            get { return m_text; }
            set
            {
                value = value ?? string.Empty;
                if (m_text == value)
                {
                    return;
                }
                m_text = value;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        public void SetText(string sourceText)
        {
            text = sourceText;
        }

        public void SetText(string sourceText, bool syncTextInputBox)
        {
            text = sourceText;
        }

        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            Rebuild(CanvasUpdate.PreRender);
        }

        // The text as shown: rich-text tags removed when enabled.
        public string GetParsedText()
        {
            return richText ? s_Tags.Replace(m_text ?? string.Empty, string.Empty) : (m_text ?? string.Empty);
        }

        // Rough metrics: each character half the font size wide, each line 1.2 times the font size high.
        private float CharWidth { get { return fontSize * 0.5f + characterSpacing; } }
        private float LineHeight { get { return fontSize * 1.2f + lineSpacing; } }

        private Vector2 Measure(string source, float width)
        {
            string shown = richText ? s_Tags.Replace(source ?? string.Empty, string.Empty) : (source ?? string.Empty);
            if (shown.Length == 0)
            {
                return new Vector2(0f, 0f);
            }
            string[] lines = shown.Split('\n');
            float widest = 0f;
            int lineCount = 0;
            foreach (string line in lines)
            {
                float w = line.TrimEnd('\r').Length * CharWidth;
                if (enableWordWrapping && width > 0f && w > width)
                {
                    lineCount += Mathf.CeilToInt(w / width);
                    widest = Mathf.Max(widest, width);
                }
                else
                {
                    lineCount++;
                    widest = Mathf.Max(widest, w);
                }
            }
            return new Vector2(widest + margin.x + margin.z, lineCount * LineHeight + margin.y + margin.w);
        }

        public float preferredWidth { get { return Measure(m_text, 0f).x; } }
        public float preferredHeight { get { return Measure(m_text, 0f).y; } }
        public float renderedWidth { get { return Mathf.Min(preferredWidth, rectTransform.rect.width); } }
        public float renderedHeight { get { return Mathf.Min(preferredHeight, rectTransform.rect.height); } }

        public bool isTextOverflowing
        {
            get { Rect r = rectTransform.rect; return Measure(m_text, r.width).y > r.height; }
        }

        public Vector2 GetPreferredValues()
        {
            return Measure(m_text, 0f);
        }

        public Vector2 GetPreferredValues(float width, float height)
        {
            return Measure(m_text, width);
        }

        public Vector2 GetPreferredValues(string text)
        {
            return Measure(text, 0f);
        }

        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            return Measure(text, width);
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }
}
