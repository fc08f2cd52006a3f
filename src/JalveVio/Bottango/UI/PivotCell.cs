/*
 * Edits the pivot of a Structure part through a dropdown of Pivot values and, for the Custom
 * choice, three float fields for the custom pivot's x, y and z. Configure binds the target, wires
 * the dropdown and the fields, and calls SetInfo. SetInfo mirrors the current pivot into the
 * dropdown and shows the custom entry, with the taller cell height, only when Custom is selected.
 * Dropdown and field edits are recorded on StudioUndo, and undo/redo of pivot commands runs
 * SetInfo again. While joint panel or indication modes are active, the cell is faded and made
 * non-interactive.
 */
using UnityEngine;
using TMPro;
using JalveVio.Core.Events;
using JalveVio.Bottango.Articulation;
using UnityEngine.UI;
using DG.Tweening;

namespace JalveVio.Bottango.UI
{
    public class PivotCell : Core.UI.BaseMenu
    {
        public TMP_Dropdown dropdown;
        public GameObject customEntry;
        public StudioFloatInputField pivX;
        public StudioFloatInputField pivY;
        public StudioFloatInputField pivZ;
        public LayoutElement sizeLayoutElement;
        /// <summary>
        /// Preferred cell heights without (smallSize) and with (expandedSize) the custom pivot
        /// entry.
        /// </summary>
        public float smallSize;
        public float expandedSize;
        public CanvasGroup lockCanvasGroup;

        private Structure target;

        bool interactivityLocked;

        public void Configure(Part target)
        {
            Configure();
            this.target = (Structure)target;
            if (this.target == null)
            {
                Debug.LogError("Pivot cell passed a part that wasn't a structure");
            }

            // Paired with the RemoveListener call in OnDisable.
            dropdown.onValueChanged.AddListener(HandleValueChanged);


            // Each axis field reads one component of customPivot. A write passes SetPivot a copy
            // of the vector with only that component replaced; the undo callback does the same on
            // endingCustomPivot. For example, with a pivot of (1,2,3), entering 5 in pivY calls
            // SetPivot((1,5,3)).
            pivX.Configure(() => { return (target as Structure).customPivot.x; }, (float f) => { Vector3 newVec = (target as Structure).customPivot; newVec.x = f; (target as Structure).SetPivot(newVec); }, () => { return new StructurePivotCommandState(target); }, (ICommandState command, float f) => { Vector3 newVec = (command as StructurePivotCommandState).endingCustomPivot; newVec.x = f; (command as StructurePivotCommandState).endingCustomPivot = newVec; });
            pivY.Configure(() => { return (target as Structure).customPivot.y; }, (float f) => { Vector3 newVec = (target as Structure).customPivot; newVec.y = f; (target as Structure).SetPivot(newVec); }, () => { return new StructurePivotCommandState(target); }, (ICommandState command, float f) => { Vector3 newVec = (command as StructurePivotCommandState).endingCustomPivot; newVec.y = f; (command as StructurePivotCommandState).endingCustomPivot = newVec; });
            pivZ.Configure(() => { return (target as Structure).customPivot.z; }, (float f) => { Vector3 newVec = (target as Structure).customPivot; newVec.z = f; (target as Structure).SetPivot(newVec); }, () => { return new StructurePivotCommandState(target); }, (ICommandState command, float f) => { Vector3 newVec = (command as StructurePivotCommandState).endingCustomPivot; newVec.z = f; (command as StructurePivotCommandState).endingCustomPivot = newVec; });

            SetInfo();
        }

        void OnDisable()
        {
            dropdown.onValueChanged.RemoveListener(HandleValueChanged);
        }

        private void HandleValueChanged(int value)
        {
            // The dropdown index is cast straight to Pivot, matching SetInfo, which sets the index
            // from (int)GetPivot(). The command is registered before SetPivot runs, with the
            // chosen Pivot and the vector GetPivotVector returns at that moment.
            StudioUndo.Instance.RegisterCommandState(new StructurePivotCommandState(target, (Pivot)value, target.GetPivotVector()));
            target.SetPivot((Pivot)value);
            SetInfo();
        }

        public override void HandleEvent(BaseEvent baseEvent)
        {
            // Every undo-stack event returns here; only Apply or Revert of a pivot command
            // refreshes the controls.
            if (baseEvent is UIEvent_UndoStackChanged)
            {
                if ((baseEvent as UIEvent_UndoStackChanged).commandState is StructurePivotCommandState)
                {
                    if ((baseEvent as UIEvent_UndoStackChanged).stackChangeType == UIEvent_UndoStackChanged.StackChangeType.Revert || (baseEvent as UIEvent_UndoStackChanged).stackChangeType == UIEvent_UndoStackChanged.StackChangeType.Apply)
                    {
                        SetInfo();
                    }
                }
                return;
            }

            if (baseEvent is UIEvent_ShowJointPanel)
            {
                LockInteractivity(true);
                return;
            }

            if (baseEvent is UIEvent_HideJointPanel)
            {
                LockInteractivity(false);
                return;
            }

            if (baseEvent is Core.UI.UIEvent_BeginIndication)
            {
                LockInteractivity(true);
                return;
            }

            if (baseEvent is Core.UI.UIEvent_EndIndication)
            {
                LockInteractivity(false);
                return;
            }

        }

        /// <summary>
        /// Fades to 40% over 0.25 s and blocks input while locked; restores both when unlocked.
        /// </summary>
        private void LockInteractivity(bool locked)
        {
            if (locked && !interactivityLocked)
            {
                lockCanvasGroup.DOFade(0.4f, 0.25f);
                lockCanvasGroup.blocksRaycasts = false;
                interactivityLocked = true;
                lockCanvasGroup.interactable = false;
            }
            else if (!locked && interactivityLocked)
            {
                lockCanvasGroup.DOFade(1f, 0.25f);
                lockCanvasGroup.blocksRaycasts = true;
                interactivityLocked = false;
                lockCanvasGroup.interactable = true;
            }
        }

        void SetInfo()
        {
            // Skipped until a target with a part view is bound.
            if(target == null || target.partView == null)
            {
                return;
            }

            
            // Set without notify, so a refresh never reaches HandleValueChanged or registers
            // another command.
            dropdown.SetValueWithoutNotify((int)target.GetPivot());

            if (target.GetPivot() == Pivot.Custom)
            {
                customEntry.SetActive(true);
                sizeLayoutElement.preferredHeight = expandedSize;
            }
            else
            {
                customEntry.SetActive(false);
                sizeLayoutElement.preferredHeight = smallSize;
            }
  
        }
    }
}
