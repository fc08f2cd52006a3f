// Stand-in for TextMeshPro: TMP_InputField keeps its text (filtered by its line type), its focus, and calls its events.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }

        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        [SerializeField] protected string m_Text = string.Empty;
        private bool m_HasFocus;
        private bool m_WasCanceled;
        private string m_OriginalText = string.Empty;
        private int m_CaretPosition;
        private int m_SelectionAnchor;

        public TMP_Text textComponent;
        public Graphic placeholder;
        public LineType lineType = LineType.SingleLine;

        public SubmitEvent onEndEdit = new SubmitEvent();
        public SelectionEvent onSelect = new SelectionEvent();
        public OnChangeEvent onValueChanged = new OnChangeEvent();

        public bool isFocused { get { return m_HasFocus; } }
        public bool wasCanceled { get { return m_WasCanceled; } }

        public string text
        {
            get { return m_Text; }
            set { SetText(value, true); }
        }

        // A single-line field drops line breaks.
        private string Filter(string value)
        {
            value = value ?? string.Empty;
            if (lineType == LineType.SingleLine)
            {
                value = value.Replace("\n", string.Empty).Replace("\r", string.Empty);
            }
            return value;
        }

        private void SetText(string value, bool sendCallback)
        {
            value = Filter(value);
            if (m_Text == value)
            {
                return;
            }
            m_Text = value;
            m_CaretPosition = Mathf.Clamp(m_CaretPosition, 0, m_Text.Length);
            m_SelectionAnchor = Mathf.Clamp(m_SelectionAnchor, 0, m_Text.Length);
            if (textComponent != null)
            {
                textComponent.text = m_Text;
            }
            if (placeholder != null)
            {
                placeholder.enabled = m_Text.Length == 0;
            }
            if (sendCallback)
            {
                onValueChanged.Invoke(m_Text);
            }
        }

        /// <summary>
        /// Here this only takes focus and selects the whole text, with the anchor at 0 and the
        /// caret at the end. Unlike TextMeshPro's field, this stub reads no keyboard or touch input
        /// and draws no caret, so its text changes only through the text property.
        /// </summary>
        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable() || m_HasFocus)
            {
                return;
            }
            m_HasFocus = true;
            m_WasCanceled = false;
            m_OriginalText = m_Text;
            m_SelectionAnchor = 0;
            m_CaretPosition = m_Text.Length;
        }

        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!m_HasFocus)
            {
                return;
            }
            m_HasFocus = false;
            if (m_WasCanceled)
            {
                SetText(m_OriginalText, true);
            }
            if (clearSelection)
            {
                m_SelectionAnchor = m_CaretPosition;
            }
            onEndEdit.Invoke(m_Text);
        }

        public void MoveTextStart(bool shift)
        {
            m_CaretPosition = 0;
            if (!shift) m_SelectionAnchor = 0;
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            onSelect.Invoke(m_Text);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        // Escape: the edit is cancelled and the original text comes back.
        public virtual void OnCancel(BaseEventData eventData)
        {
            if (!m_HasFocus)
            {
                return;
            }
            m_WasCanceled = true;
            DeactivateInputField();
        }
    }
}
