// Stand-in for UnityEngine.TextEditor: a text with a selection; Copy puts the selected text on the clipboard.
namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's TextEditor, this stub has no Paste or Cut; only SelectAll and Copy act on the
    /// selection.
    /// </summary>
    public class TextEditor
    {
        private string m_Text = string.Empty;

        public int cursorIndex { get; set; }
        public int selectIndex { get; set; }

        public string text
        {
            get { return m_Text; }
            set
            {
                m_Text = value ?? string.Empty;
                cursorIndex = Mathf.Min(cursorIndex, m_Text.Length);
                selectIndex = Mathf.Min(selectIndex, m_Text.Length);
            }
        }

        public string SelectedText
        {
            get
            {
                int start = Mathf.Min(cursorIndex, selectIndex);
                return m_Text.Substring(start, Mathf.Abs(cursorIndex - selectIndex));
            }
        }

        public void SelectAll()
        {
            selectIndex = 0;
            cursorIndex = m_Text.Length;
        }

        public void Copy()
        {
            if (cursorIndex != selectIndex)
            {
                GUIUtility.systemCopyBuffer = SelectedText;
            }
        }
    }
}
