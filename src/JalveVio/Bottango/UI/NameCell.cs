/*
 * Drives one part's row in a menu: an editable name, a colour swatch with a fold-out picker, a
 * model-colour dropdown for custom models, and a visibility toggle. Configure binds the cell to a
 * Part and copies the part's state into these controls. After that, user edits write straight to
 * the part and are recorded on StudioUndo. A colour drag becomes a single undo step: the first
 * HandleColorChange captures a command, and Update commits it when the left mouse button is
 * released. HandleEvent keeps the controls in step with undo/redo and lock changes, and fades the
 * cell while joint panel, indication or target-pose modes are active.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions.ColorPicker;
using JalveVio.Core.Events;
using TMPro;
using JalveVio.Bottango.Articulation;
using DG.Tweening;

namespace JalveVio.Bottango.UI
{
    public class NameCell : Core.UI.BaseMenu
    {
        /// <summary>
        /// Bound in Configure to the part's name, with factories for its undo command.
        /// </summary>
        public StudioStringInputField nameField;

        public GameObject colorParent;
        public ColorPickerControl colorPicker;
        public NewColorPresets colorPresets;
        public Image colorImage;
        public Image expandImage;
        public GameObject pickerGroup;
        public CanvasGroup lockCanvasGroup;
        /// <summary>
        /// Shown only while the part is unlocked, both in Configure and when a lock-changed event
        /// arrives.
        /// </summary>
        public List<GameObject> nameObjects;
        /// <summary>
        /// Shown only when the target is a CustomModel.
        /// </summary>
        public List<GameObject> modelColorTypeObjects;
        /// <summary>
        /// Hidden while a CustomModel uses its imported material (dropdown index 0).
        /// </summary>
        public List<GameObject> colorPickerObjects;
        public TMP_Dropdown modelColorDropdown;
        public JalveVio.Core.UI.JalveVioToggle visibiltyToggle;
        public Core.Transitionable.TransitionableObject visibilityCross;

        private Part target;

        /// <summary>
        /// Gate for HandleColorChange. It stays false until Configure has pushed the part's colour
        /// into the picker, and it is cleared while undo events rewrite the picker, so calls made
        /// while the cell sets the picker itself are ignored.
        /// </summary>
        private bool assignColor = false;
        /// <summary>
        /// Whether the picker group is open; only HandleColorClick flips it.
        /// </summary>
        private bool expanded = false;
        /// <summary>
        /// True from the first colour change of a drag until Update sees the left button released;
        /// while it is true, colorChangeCommand holds the pending command.
        /// </summary>
        private bool colorChangeInProgressHack;
        PartColorChangeCommandState colorChangeCommand;

        /// <summary>
        /// Keeps LockInteractivity from repeating a fade when the same lock state is requested
        /// twice.
        /// </summary>
        bool interactivityLocked;


        public void Configure(Part target)
        {
            Configure();

            this.target = target;


            // The colour controls exist only for parts whose view reports a user-facing colour.
            colorParent.SetActive(target.partView.HasUserFacingColor());


            // The picker starts collapsed; the arrow rotated 90° about z marks the collapsed
            // state, matching HandleColorClick.
            expandImage.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 90));
            pickerGroup.SetActive(false);
            // The picker and swatch take the part's colour before assignColor is set, so this
            // initial assignment is never treated as a user edit.
            colorPicker.CurrentColor = target.Color;
            colorImage.color = target.Color;
            assignColor = true;
            colorPresets.Configure();
            // The name field gets a reader and a writer for target.Name, a factory that creates a
            // PartNameChangeCommandState, and a callback that stores the final string in the
            // command's newName.
            nameField.Configure(() => { return target.Name; }, (string s) => { target.Name = s;}, ()=> { return new PartNameChangeCommandState(target); }, (ICommandState command, string s) => { (command as PartNameChangeCommandState).newName = s; });


            foreach (GameObject obj in modelColorTypeObjects)
            {
                obj.SetActive(target is CustomModel);
            }

            foreach (GameObject obj in nameObjects)
            {
                obj.SetActive(!target.Locked);
            }
            if(target is CustomModel)
            {
                foreach (GameObject obj in colorPickerObjects)
                {
                    obj.SetActive(!(target as CustomModel).useImportedMaterial);
                }
                // Index 0 means the imported material and 1 means the picker colour; the value is
                // set without notify, so ChangeCustomModelColor is not called here.
                modelColorDropdown.SetValueWithoutNotify((target as CustomModel).useImportedMaterial ? 0 : 1);
                modelColorDropdown.onValueChanged.AddListener(ChangeCustomModelColor);
            }

            if(target.Locked)
            {
                // Locked parts hide their visibility controls; they are shown again once a
                // lock-changed event arrives for this part unlocked.
                visibiltyToggle.gameObject.SetActive(false);
                visibilityCross.gameObject.SetActive(false);
            }

            // The toggle and the cross mirror target.Visible; a hidden part shows the cross.
            if(!target.Visible)
            {
                visibiltyToggle.SetState(false, false);
                visibilityCross.Show(false);
            }
            else
            {
                visibiltyToggle.SetState(true, false);
                visibilityCross.Hide(false);
            }
        }

        /// <summary>
        /// Opening sets the arrow upright (identity) and shows the picker group; closing hides the
        /// group and rotates the arrow back to 90°.
        /// </summary>
        public void HandleColorClick()
        {
            if(!expanded)
            {
                expanded = true;
                pickerGroup.SetActive(true);
                expandImage.transform.localRotation = Quaternion.identity;
            }
            else
            {
                expanded = false;
                pickerGroup.SetActive(false);
                expandImage.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 90));
            }
        }

        /// <summary>
        /// For example, dragging from red to blue calls this many times. Only the first call
        /// creates the command, before any colour is written. Each call sets the colour, updates
        /// the swatch and sends UIEvent_PartChangedColor. Update later registers one command with
        /// newColor blue.
        /// </summary>
        public void HandleColorChange(Color color)
        {
            if (!assignColor)
                return;
            if(!colorChangeInProgressHack)
            {
                colorChangeInProgressHack = true;
                colorChangeCommand = new PartColorChangeCommandState(target);
            }

            target.Color = color;
            colorImage.color = target.Color;
            EventsManager.Instance.SendEvent(new UIEvent_PartChangedColor(target));
        }

        public void Update()
        {    
            // Commits the drag on left-button release. Clearing the command and the flag makes the
            // next drag start a fresh command.
            if(colorChangeInProgressHack && Input.GetMouseButtonUp(0))
            {
                colorChangeCommand.newColor = target.Color;
                StudioUndo.Instance.RegisterCommandState(colorChangeCommand);
                colorChangeCommand = null;
                colorChangeInProgressHack = false;
            }
        }

        public override void HandleEvent(BaseEvent baseEvent)
        {
            base.HandleEvent(baseEvent);

            // Every undo-stack event ends at the return below, whatever its command type.
            if (baseEvent is UIEvent_UndoStackChanged)
            {
                if ((baseEvent as UIEvent_UndoStackChanged).commandState is PartColorChangeCommandState)
                {
                    // Apply compares the command's newColor, and Revert its oldColor, with the
                    // part's current colour. The picker is rewritten only when that colour is what
                    // the part now shows. assignColor is off during these writes.
                    assignColor = false;
                    if ((baseEvent as UIEvent_UndoStackChanged).stackChangeType == UIEvent_UndoStackChanged.StackChangeType.Apply
                        && ((baseEvent as UIEvent_UndoStackChanged).commandState as PartColorChangeCommandState).newColor == target.Color)
                    {
                        colorPicker.CurrentColor = ((baseEvent as UIEvent_UndoStackChanged).commandState as PartColorChangeCommandState).newColor;
                        colorImage.color = colorPicker.CurrentColor;
                    }
                    else if ((baseEvent as UIEvent_UndoStackChanged).stackChangeType == UIEvent_UndoStackChanged.StackChangeType.Revert
                        && ((baseEvent as UIEvent_UndoStackChanged).commandState as PartColorChangeCommandState).oldColor == target.Color)
                    {
                        colorPicker.CurrentColor = ((baseEvent as UIEvent_UndoStackChanged).commandState as PartColorChangeCommandState).oldColor;
                        colorImage.color = colorPicker.CurrentColor;
                    }

                    assignColor = true;
                }
                return;
            }

            // Joint panel, indication and target-pose events each lock or unlock the cell as a
            // begin/end pair.
            if(baseEvent is UIEvent_ShowJointPanel)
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

            if (baseEvent is UIEvent_BeginSetTargetPose)
            {
                LockInteractivity(true);
                return;
            }

            if (baseEvent is UIEvent_EndSetTargetPose)
            {
                LockInteractivity(false);
                return;
            }

            if(baseEvent is UIEvent_PartLockChanged)
            {
                // Only lock changes for this cell's part matter here. Locking hides the visibility
                // controls and the name objects; unlocking shows them again.
                if((baseEvent as UIEvent_PartLockChanged).part == target)
                {
                    visibiltyToggle.gameObject.SetActive(!target.Locked);
                    visibilityCross.gameObject.SetActive(!target.Locked);
                    foreach (GameObject obj in nameObjects)
                    {
                        obj.SetActive(!target.Locked);
                    }
                }
            }
        }

        /// <summary>
        /// Locking fades the group to 40% over 0.25 s and stops raycasts and interaction; unlocking
        /// restores full opacity and input.
        /// </summary>
        private void LockInteractivity(bool locked)
        {
            if (locked && !interactivityLocked)
            {
                lockCanvasGroup.DOFade(0.4f, 0.25f);
                lockCanvasGroup.blocksRaycasts = false;
                lockCanvasGroup.interactable = false;
                interactivityLocked = true;
            }
            else if (!locked && interactivityLocked)
            {
                lockCanvasGroup.DOFade(1f, 0.25f);
                lockCanvasGroup.blocksRaycasts = true;
                lockCanvasGroup.interactable = true;
                interactivityLocked = false;
            }
        }

        /// <summary>
        /// Dropdown callback, registered in Configure only for a CustomModel. Index 0 selects the
        /// imported material and any other index selects the picker colour. The picker controls
        /// show only in the second case, and then the part view redraws its colour.
        /// </summary>
        public void ChangeCustomModelColor(int val)
        {
            if(val == 0)
            {
                (target as CustomModel).useImportedMaterial = true;
            }
            else
            {
                (target as CustomModel).useImportedMaterial = false;
            }

            foreach (GameObject obj in colorPickerObjects)
            {
                obj.SetActive(!(target as CustomModel).useImportedMaterial);
            }

            target.partView.UpdateColor();
        }

        public void ChangeVisibility(bool visibile)
        {
            // The change is applied and announced first, then registered as a command whose old
            // value is the inverse of the new one. For example, hiding registers (true → false).
            target.Visible = visibile;
            EventsManager.Instance.SendEvent(new UIEvent_PartVisibilityChanged(target));
            StudioUndo.Instance.RegisterCommandState(new PartVisibilityChangedCommandState(target, !visibile, visibile));
            if(visibile)
            {
                visibilityCross.Hide();
            }
            else
            {
                visibilityCross.Show();
            }
        }
    }
}
