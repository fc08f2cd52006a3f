// Stand-in for TextMeshPro: text components store their text and settings; preferred sizes are estimated from the text and font size.
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        private static readonly Regex s_Tags = new Regex("<[^<>]*>");

        [SerializeField] protected string m_text = string.Empty;

        public float fontSize = 36f;
        public bool enableWordWrapping = true;
        public bool richText = true;
        public Vector4 margin;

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

        // Rough metrics: each character half the font size wide, each line 1.2 times the font size high.
        private float CharWidth { get { return fontSize * 0.5f; } }
        private float LineHeight { get { return fontSize * 1.2f; } }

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

        /// <summary>
        /// TextMeshPro measures glyphs from the font asset, but this stub uses the rough metrics
        /// above. At font size 36 the line "Hello" gives 5 × 18 = 90 wide and 1 × 43.2 high, plus
        /// margins.
        /// </summary>
        public Vector2 GetPreferredValues()
        {
            return Measure(m_text, 0f);
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
