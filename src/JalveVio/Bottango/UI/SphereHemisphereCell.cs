/*
 * Shows and edits a StructureSphere's Hemisphere value with a slider and a text readout. Configure
 * binds the sphere and the slider listener. Once the cell is configured, Update calls SetInfo
 * every frame, so the controls follow the value even when it changes elsewhere. A drag is recorded
 * as one undo step: OnSliderStart or the first ValueChangeCheck creates a
 * SphereHemisphereCommandState, and OnSliderEnd fills endingHemisphere and registers it. Joint
 * panel and indication events fade the cell and block raycasts.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using JalveVio.Core.Events;
using JalveVio.Bottango.Articulation;
using DG.Tweening;

namespace JalveVio.Bottango.UI
{
    public class SphereHemisphereCell : Core.UI.BaseMenu
    {
        public Slider slider;
        public TextMeshProUGUI textValue;

        bool interactivityLocked;

        public CanvasGroup lockCanvasGroup;

        StructureSphere sphere;

        /// <summary>
        /// Pending command for the current drag; null between drags.
        /// </summary>
        SphereHemisphereCommandState commandState;

        public void Configure(Part part)
        {
            Configure();
            sphere = (StructureSphere)part;
            if (sphere == null)
            {
                Debug.LogError("Sphere hemistphere cell passed a part that wasn't a Sphere");
            }

            slider.onValueChanged.AddListener(ValueChangeCheck);

            SetInfo();
        }

        void OnDisable()
        {
            slider.onValueChanged.RemoveListener(ValueChangeCheck);
        }

        private void Update()
        {
            // configured comes from the base menu; it keeps SetInfo from running before Configure
            // has bound the sphere.
            if (!configured)
                return;

            SetInfo();
        }

        void SetInfo()
        {
            if(sphere == null || sphere.partView == null)
            {
                return;
            }
            slider.value = sphere.Hemisphere;
            // Fixed-point format with the culture's default number of decimals; for example, 0.5
            // usually shows as "0.50".
            textValue.text = sphere.Hemisphere.ToString("F");
        }

        public void ValueChangeCheck(float newVal)
        {
            // The command is created before Hemisphere is written, so a change that arrives
            // without OnSliderStart is still built from the sphere's value before that change.
            if(commandState == null)
            {
                commandState = new SphereHemisphereCommandState(sphere);
            }
            sphere.Hemisphere = newVal;
            SetInfo();
        }

        public void OnSliderStart()
        {
            if (commandState == null)
            {
                commandState = new SphereHemisphereCommandState(sphere);
            }
        }

        public void OnSliderEnd()
        {
            // Registers the pending command once, then clears it so the next drag starts a new
            // one.
            if(commandState != null)
            {
                commandState.endingHemisphere = sphere.Hemisphere;
                StudioUndo.Instance.RegisterCommandState(commandState);
                commandState = null;
            }
        }

        public override void HandleEvent(BaseEvent baseEvent)
        {
            if (baseEvent is UIEvent_UndoStackChanged)
            {
                if ((baseEvent as UIEvent_UndoStackChanged).commandState is SphereHemisphereCommandState)
                {
                    // After an undo or redo of a hemisphere command, the slider is refreshed and
                    // the pending command is replaced by one built from the sphere's restored
                    // state.
                    if ((baseEvent as UIEvent_UndoStackChanged).stackChangeType == UIEvent_UndoStackChanged.StackChangeType.Apply || (baseEvent as UIEvent_UndoStackChanged).stackChangeType == UIEvent_UndoStackChanged.StackChangeType.Revert)
                    {
                        SetInfo();
                        commandState = new SphereHemisphereCommandState(sphere);
                        return;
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
        /// Fades to 40% over 0.25 s and blocks raycasts while locked; restores both when unlocked.
        /// </summary>
        private void LockInteractivity(bool locked)
        {
            if (locked && !interactivityLocked)
            {
                lockCanvasGroup.DOFade(0.4f, 0.25f);
                lockCanvasGroup.blocksRaycasts = false;
                interactivityLocked = true;
            }
            else if(!locked && interactivityLocked)
            {
                lockCanvasGroup.DOFade(1f, 0.25f);
                lockCanvasGroup.blocksRaycasts = true;
                interactivityLocked = false;
            }
        }
    }
}
