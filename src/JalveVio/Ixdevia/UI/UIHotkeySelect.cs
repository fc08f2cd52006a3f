/*
 * Adds keyboard navigation across interactable TMP input fields and Dropdowns. Tab moves focus
 * forward and Shift+Tab backward, both wrapping at the ends, and holding Tab repeats the move.
 * Return or keypad Enter, while a text input field is focused, applies the Enter rule to the next
 * control without wrapping. Each keypress rebuilds the order from the current scene, sorted top to
 * bottom and then left to right by transform position. All keyboard handling pauses between the
 * file-browser-opened and file-browser-closed events.
 */
using System;
using System.Collections.Generic;

using JalveVio.Core.Events;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Linq;
using JalveVio.Bottango.UI;

namespace JalveVio.Ixdevia.UI
{
    public class UIHotkeySelect : MonoBehaviour, IEventResponder
    {
        /// <summary>
        /// Rebuilt by SortSelectables at the start of every navigation, so controls that appear,
        /// vanish or move are picked up.
        /// </summary>
        List<Selectable> m_orderedSelectables;

        /// <summary>
        /// Hold-repeat state: tabTime grows while Tab is held; the first repeat needs more than
        /// 0.45 s and each later one more than 0.075 s.
        /// </summary>
        bool initialTabHold = false;
        float initialTimeBetweenHoldTabs = 0.45f;
        float timeBetweenHoldTabs = 0.075f;
        float tabTime = 0f;

        /// <summary>
        /// Set while a file browser is open; Update then ignores all keys.
        /// </summary>
        bool supressKeyboard = false;

        private void Awake()
        {
            m_orderedSelectables = new List<Selectable>();
            // EventsManager.Instance must already exist here; registering is what delivers the
            // file browser events to HandleEvent.
            EventsManager.Instance.RegisterResponder(this, true);
        }

        private void OnDestroy()
        {
            if (EventsManager.Instance != null)
            {
                EventsManager.Instance.RegisterResponder(this, false);
            }
        }

        private void Update()
        {
            if(supressKeyboard)
            {
                return;
            }

            if (Input.GetKeyDown(KeyCode.Tab))
            {
                // The press moves focus once immediately; the hold timer below handles the
                // repeats.
                HandleHotkeySelect(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift), true, false);
            }

            if(Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                HandleHotkeySelect(false, false, true);
            }

            if(Input.GetKey(KeyCode.Tab))
            {
                tabTime += Time.deltaTime;
            }

            // Example: after a press, the first repeat fires on the frame tabTime passes 0.45 s.
            // Each later repeat fires when it passes 0.075 s again, about 13 moves a second,
            // limited by frame timing.
            if ((!initialTabHold && tabTime > initialTimeBetweenHoldTabs) || (initialTabHold && tabTime > timeBetweenHoldTabs))
            {
                if (!initialTabHold)
                {
                    initialTabHold = true;
                }
                HandleHotkeySelect(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift), true, false);
                tabTime = 0;
            }

            // Resetting both on release makes the next press wait the long initial delay again.
            if (Input.GetKeyUp(KeyCode.Tab))
            {
                tabTime = 0;
                initialTabHold = false;
            }

            
        }

        /// <summary>
        /// Rebuilds the order and then moves relative to the current selection. A missing or
        /// inactive selection, or one without a Selectable, goes to the first control. Enter on
        /// something other than an input field does nothing. Tab does nothing when no neighbour is
        /// found, for example with a single control.
        /// </summary>
        void HandleHotkeySelect(bool _isNavigateBackward, bool _isWrapAround, bool _isEnterSelect)
        {
            SortSelectables();

            GameObject current = EventSystem.current.currentSelectedGameObject;
            if (current != null && current.activeInHierarchy)
            {
                Selectable currentSelectable = current.GetComponent<Selectable>();

                if(currentSelectable != null)
                {
                    // Enter acts only when the current selection has an InputField or TMP input field.
                    // Otherwise the key does nothing.
                    if (_isEnterSelect)
                    {
                        InputField inputField = currentSelectable.GetComponent<InputField>();
                        if (inputField != null || currentSelectable.GetComponent<TMPro.TMP_InputField>() != null)
                        {
                            // Wrapping is off for Enter, so Enter on the last field does nothing.
                            // A focused field that is not in the order, such as a legacy
                            // InputField, has index -1 and moves to the first entry.
                            ApplyEnterSelect(FindNextSelectable(m_orderedSelectables.IndexOf(currentSelectable), _isNavigateBackward, _isWrapAround));
                            return;
                        }
                    }
                    else
                    {
                        // An index of -1, meaning the selection is not in the order, goes to the
                        // first entry when moving forward and wraps to the last when moving
                        // backward.
                        Selectable nextSelectable = FindNextSelectable(m_orderedSelectables.IndexOf(currentSelectable), _isNavigateBackward, _isWrapAround);
                        if (nextSelectable != null)
                        {
                            nextSelectable.Select();
                            return;
                        }
                    }
                }
                else//nothing selected, select first value
                {
                    SelectFirstSelectable(_isEnterSelect);
                    return;
                }
            }
            else //select first value
            {
                SelectFirstSelectable(_isEnterSelect);
            }
        }

        /// <summary>
        /// Input fields are only selected, and buttons are selected and then sent a pointer click.
        /// A null or any other control, including a Dropdown, is ignored.
        /// </summary>
        void ApplyEnterSelect(Selectable _selectionToApply)
        {
            if(_selectionToApply != null)
            {
                InputField inputField = _selectionToApply.GetComponent<InputField>();
                if(inputField != null || _selectionToApply.GetComponent<TMPro.TMP_InputField>() != null)
                {
                    _selectionToApply.Select();
                    return;
                }

                Button button = _selectionToApply.GetComponent<Button>();
                if (button != null)
                {
                    _selectionToApply.Select();
                    button.OnPointerClick(new PointerEventData(EventSystem.current));
                    return;
                }
            }
        }

        /// <summary>
        /// An empty order does nothing; otherwise the first control is selected, or given the Enter
        /// rule when Enter was pressed.
        /// </summary>
        void SelectFirstSelectable(bool _isEnterSelect)
        {
            if(m_orderedSelectables.Count <= 0)
            {
                return;
            }

            Selectable firstSelectable = m_orderedSelectables[0];
            if(_isEnterSelect)
            {
                ApplyEnterSelect(firstSelectable);
            }
            else
            {
                firstSelectable.Select();
            }
        }

        /// <summary>
        /// Returns the list neighbour of the given index, or null when there are fewer than two
        /// entries. At an end it returns the opposite end only when wrapping. Example: with 5
        /// entries, index 4 going forward gives index 0 when wrapping and null otherwise, and index
        /// 0 going backward gives index 4 or null.
        /// </summary>
        Selectable FindNextSelectable(int _currentSelectableIndex, bool _isNavigateBackward, bool _isWrapAround)
        {
            Selectable nextSelectable = null;

            int selectableCount = m_orderedSelectables.Count;            
            if (selectableCount > 1)// if only 1 selectable, there is no next selectable, return null
            {
                if (_isNavigateBackward)
                {
                    if (_currentSelectableIndex <= 0)
                    {
                        nextSelectable = _isWrapAround ? m_orderedSelectables[selectableCount - 1] : null;
                    }
                    else
                    {
                        nextSelectable = m_orderedSelectables[_currentSelectableIndex - 1];
                    }
                }
                else
                {
                    if (_currentSelectableIndex == selectableCount - 1)
                    {
                        nextSelectable = _isWrapAround ? m_orderedSelectables[0] : null;
                    }
                    else
                    {
                        nextSelectable = m_orderedSelectables[_currentSelectableIndex + 1];
                    }
                }
            }
            return nextSelectable;
        }

        void SortSelectables()
        {

            Selectable[] allSelectables = Selectable.allSelectablesArray;

            List<Selectable> filtered = new List<Selectable>();

            foreach(Selectable selectable in allSelectables)
            {
                // Only TMP input fields and Dropdowns enter the order, so Tab never lands on
                // buttons, toggles or sliders.
                if(selectable is TMPro.TMP_InputField ||  selectable is Dropdown)
                {
                    if (selectable.IsInteractable())
                    {
                        filtered.Add(selectable);
                    }
                }
            }

            allSelectables = filtered.ToArray();

            int sCount = allSelectables.Length;
            m_orderedSelectables = new List<Selectable>(sCount);
            for (int i = 0; i < sCount; i++)
            {
                Selectable selectableToSort = allSelectables[i];
                // An insertion sort: each control is inserted at the slot found by scanning back
                // through the already sorted prefix.
                m_orderedSelectables.Insert(FindSortedIndexForSelectable(i, selectableToSort), selectableToSort);
            }

            
        }


        /// <summary>
        /// Walks back from the end of the sorted prefix, comparing with the entry just before the
        /// slot. It moves past entries that are lower (smaller y) or at exactly the same y but
        /// further right, and it stops at the first other entry. Example: given sorted [A y100, B
        /// y50], inserting C at y80 passes B and stops at A, giving [A, C, B]. Recursion depth can
        /// reach the list length.
        /// </summary>
        private int FindSortedIndexForSelectable(int _selectableIndex, Selectable _selectableToSort)
        {

            
            int sortedIndex = _selectableIndex;
            if (_selectableIndex > 0)// if the first obj, then is already sorted at 0
            {
                int moreGreatestIndex = _selectableIndex - 1;
                Vector3 greaterSelectablePosition = m_orderedSelectables[moreGreatestIndex].transform.position;
                Vector3 sortingSelectablePosition = _selectableToSort.transform.position;
                // The y values are compared exactly, so controls a fraction apart count as
                // separate rows.
                if (greaterSelectablePosition.y == sortingSelectablePosition.y)
                {
                    if (greaterSelectablePosition.x > sortingSelectablePosition.x)
                    {
                        sortedIndex = FindSortedIndexForSelectable(moreGreatestIndex, _selectableToSort);
                    }
                }
                else if(greaterSelectablePosition.y < sortingSelectablePosition.y)
                {
                    sortedIndex = FindSortedIndexForSelectable(moreGreatestIndex, _selectableToSort);
                }
            }

            return sortedIndex;
        }

        public void HandleEvent(BaseEvent baseEvent)
        {
            if (baseEvent is UIEvent_FileBrowswerOpened)
            {
                supressKeyboard = true;
                return;
            }
            if (baseEvent is UIEvent_FileBrowswerClosed)
            {
                supressKeyboard = false;
                return;
            }
        }
    }
}
