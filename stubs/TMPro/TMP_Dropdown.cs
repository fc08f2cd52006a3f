// Stand-in for TextMeshPro: TMP_Dropdown keeps its options and value (an index, or a bit per option when multi-select), shows the caption and calls onValueChanged.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;
            [SerializeField] private Sprite m_Image;

            public OptionData() { }
            public OptionData(string text) { m_Text = text; }

            public string text { get { return m_Text; } set { m_Text = value; } }
            public Sprite image { get { return m_Image; } set { m_Image = value; } }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] private int m_Value;
        [SerializeField] private bool m_MultiSelect;
        private List<OptionData> m_Options = new List<OptionData>();
        private bool m_Expanded;

        public TMP_Text captionText;
        public Image captionImage;
        public DropdownEvent onValueChanged = new DropdownEvent();

        // Captions shown in multi-select mode when no option, every option, or several options are chosen.
        public OptionData k_NothingOptionCUSTOM = new OptionData("Nothing");
        public OptionData k_EverythingOptionCUSTOM = new OptionData("Everything");
        public OptionData k_MixedOptionCUSTOM = new OptionData("Mixed...");

        public bool MultiSelect { get { return m_MultiSelect; } set { m_MultiSelect = value; RefreshShownValue(); } }

        public List<OptionData> options
        {
            get { return m_Options; }
            set { m_Options = value ?? new List<OptionData>(); RefreshShownValue(); }
        }

        public int value
        {
            get { return m_Value; }
            set { SetValue(value, true); }
        }

        public void SetValueWithoutNotify(int input)
        {
            SetValue(input, false);
        }

        private void SetValue(int input, bool sendCallback)
        {
            int v = m_MultiSelect ? input : (m_Options.Count == 0 ? input : Mathf.Clamp(input, 0, m_Options.Count - 1));
            if (v == m_Value)
            {
                return;
            }
            m_Value = v;
            RefreshShownValue();
            if (sendCallback)
            {
                onValueChanged.Invoke(m_Value);
            }
        }

        public void RefreshShownValue()
        {
            OptionData shown = null;
            if (m_MultiSelect)
            {
                int all = m_Options.Count >= 32 ? -1 : (1 << m_Options.Count) - 1;
                int chosen = 0, last = -1;
                for (int i = 0; i < m_Options.Count && i < 32; i++)
                {
                    if ((m_Value & (1 << i)) != 0) { chosen++; last = i; }
                }
                if (chosen == 0) shown = k_NothingOptionCUSTOM;
                else if ((m_Value & all) == all) shown = k_EverythingOptionCUSTOM;
                else if (chosen == 1) shown = m_Options[last];
                else shown = k_MixedOptionCUSTOM;
            }
            else if (m_Value >= 0 && m_Value < m_Options.Count)
            {
                shown = m_Options[m_Value];
            }
            if (captionText != null)
            {
                captionText.text = shown != null && shown.text != null ? shown.text : string.Empty;
            }
            if (captionImage != null)
            {
                captionImage.sprite = shown != null ? shown.image : null;
                captionImage.enabled = captionImage.sprite != null;
            }
        }

        public void AddOptions(List<OptionData> list)
        {
            m_Options.AddRange(list);
            RefreshShownValue();
        }

        public void AddOptions(List<string> list)
        {
            foreach (string s in list) m_Options.Add(new OptionData(s));
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        /// <summary>
        /// Here Show only marks the dropdown as expanded. TextMeshPro's Show builds the option list
        /// from its template and adds a blocker, but in this stub no list appears and no option can
        /// be picked by clicking.
        /// </summary>
        public void Show()
        {
            if (IsActive() && IsInteractable())
            {
                m_Expanded = true;
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            Show();
        }
    }
}
