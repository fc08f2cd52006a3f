using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace JalveVio.Core.UI
{
    /// <summary>
    /// Toggles of which exactly one is on, known by its index in the list. A click on another
    /// toggle selects it and calls onSelectedToggleChanged with its index.
    /// </summary>
    public class JalveVioToggleGroup : MonoBehaviour
    {
        [SerializeField] private List<JalveVioToggle> toggles = new List<JalveVioToggle>();

        public UnityEvent<int> onSelectedToggleChanged = new UnityEvent<int>();

        public int SelectedIndex { get; private set; } = -1;

        /// <summary>
        /// Joins every toggle to this group and selects startIndex without calling the listeners.
        /// </summary>
        public void Configure(bool animated = false, int startIndex = 0)
        {
            foreach (JalveVioToggle toggle in toggles)
            {
                toggle.Group = this;
            }
            SetSelectedToggle(startIndex, animated, false);
        }

        public void SetSelectedToggle(int index, bool animated = true, bool notify = false)
        {
            SelectedIndex = index;
            for (int i = 0; i < toggles.Count; i++)
            {
                toggles[i].SetState(i == index, animated, updateGroup: false);
            }

            if (notify)
            {
                onSelectedToggleChanged.Invoke(index);
            }
        }

        /// <summary>
        /// A click on the toggle already selected changes nothing.
        /// </summary>
        public void HandleToggleClicked(JalveVioToggle toggle)
        {
            int index = toggles.IndexOf(toggle);
            if (index < 0 || index == SelectedIndex)
            {
                return;
            }
            SetSelectedToggle(index, true, true);
        }

        /// <summary>
        /// Follows a toggle set from code: on selects it, off clears the selection if it held it.
        /// </summary>
        public void HandleToggleStateSet(JalveVioToggle toggle, bool animated)
        {
            int index = toggles.IndexOf(toggle);
            if (index < 0)
            {
                return;
            }
            if (toggle.isOn)
            {
                SetSelectedToggle(index, animated, false);
            }
            else if (index == SelectedIndex)
            {
                SelectedIndex = -1;
            }
        }
    }
}
