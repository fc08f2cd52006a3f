/*
 * Shows and hides the tools panel's groups according to mode, project kind and selection. Mode and
 * pose events switch groups in HandleEvent and record the state in inAnimate and settingPose.
 * Selection changes go through OnPartSelectionChanged, which decides by those flags. In Animate
 * mode the handles and axis groups show only when every selected item is an IKChain, and lockGroup
 * is made non-interactable during indications and control map editing.
 */
using System.Collections.Generic;
using UnityEngine;
using JalveVio.Core.UI;
using JalveVio.Core.Events;
using JalveVio.Bottango.Articulation;

namespace JalveVio.Bottango.UI
{
    public class ToolsPanel : BaseMenu
    {
        public ToolsHandlesGroup handlesGroup;
        public ToolsAxisGroup axisGroup;
        public Ixdevia.UI.ToolsPivotGroup pivotGroup;
        public ToolsDuplicate duplicateGroup;
        public ToolsChildLockGroup childLockGroup;

        public Color studioColorSelected;
        public Color studioColorEnabled;
        public Color studioColorDisabled;
        public Color boltColorSelected;
        public Color boltColorEnabled;
        public Color boltColorDisabled;

        bool inAnimate = false;
        bool settingPose = false;

        /// <summary>
        /// Set during control map editing so that an indication ending does not make lockGroup
        /// interactable again before the editing ends.
        /// </summary>
        bool binding = false;
        public CanvasGroup lockGroup;
        /// <summary>
        /// Subscribes to selection changes and hides the pivot group. The child lock group is shown
        /// only if some selected part has at least one child part; the loop returns at the first
        /// such part.
        /// </summary>
        public override void Configure()
        {
            pivotGroup.gameObject.SetActive(false);
            StudioSelectionManager.Instance.PartSelectionSet.onSelectionChanged += OnPartSelectionChanged;
            var parts = SelectionUtil.CurrentSelectionToParts();
            foreach(var part in parts)
            {
                if(PartDepot.Instance.GetAllChildParts(part).Count > 0)
                {
                    childLockGroup.gameObject.SetActive(true);
                    return;
                }
            }
            childLockGroup.gameObject.SetActive(false);
        }

        public override void OnDestroy() 
        {
            if(StudioSelectionManager.Instance != null)
            {
                StudioSelectionManager.Instance.PartSelectionSet.onSelectionChanged -= OnPartSelectionChanged;
            }
        }

        public override void HandleEvent(BaseEvent baseEvent)
        {
            switch (baseEvent)
            {
                // EvaluateShowHandlesForIK runs after everything is hidden, so a selection made
                // only of IKChain items shows the handles and axis groups again at once.
                case UIEvent_SetModeAnimate e:
                    axisGroup.gameObject.SetActive(false);
                    handlesGroup.gameObject.SetActive(false);
                    pivotGroup.gameObject.SetActive(false);
                    duplicateGroup.gameObject.SetActive(false);
                    inAnimate = true;
                    EvaluateShowHandlesForIK();
                    break;
                    
                // Ending a target pose is handled like entering Configure mode; bolt projects keep
                // the axis, handles and duplicate groups hidden.
                case UIEvent_EndSetTargetPose _:
                case UIEvent_SetModeConfigure _:
                    inAnimate = false;
                    settingPose = false;
                    if(!ProjectDefaults.Instance.BoltProject)
                    {
                        axisGroup.gameObject.SetActive(true);
                        handlesGroup.gameObject.SetActive(true);
                        duplicateGroup.gameObject.SetActive(true);
                    }
                    break;

                case UIEvent_SetModeMedia _:
                case UIEvent_SetModeHardware _:
                    axisGroup.gameObject.SetActive(false);
                    pivotGroup.gameObject.SetActive(false);
                    handlesGroup.gameObject.SetActive(false);
                    duplicateGroup.gameObject.SetActive(false);
                    inAnimate = false;
                    break;

                // settingPose makes OnPartSelectionChanged ignore every selection change until the
                // pose ends or Configure mode is entered.
                case UIEvent_BeginSetTargetPose e:
                    axisGroup.gameObject.SetActive(false);
                    handlesGroup.gameObject.SetActive(false);
                    pivotGroup.gameObject.SetActive(false);
                    duplicateGroup.gameObject.SetActive(false);
                    settingPose = true;
                    break;

                case JalveVio.Core.UI.UIEvent_BeginIndication e:
                    lockGroup.interactable = false;
                    break;
                
                // While binding is set, lockGroup stays non-interactable until
                // UIEvent_ControlMapEditingEnded.
                case JalveVio.Core.UI.UIEvent_EndIndication e:
                    if(!binding)
                    {
                        lockGroup.interactable = true;
                    }
                    break;

                case UIEvent_FileOpened _:
                case UIEvent_NewProjectLoaded _:
                    // Only bolt projects change anything here; studio projects keep whichever
                    // groups were already shown.
                    if(ProjectDefaults.Instance.BoltProject)
                    {
                        axisGroup.gameObject.SetActive(false);
                        handlesGroup.gameObject.SetActive(false);
                        duplicateGroup.gameObject.SetActive(false);
                    }
                    break;

                case UIEvent_BoltToStudioConversion e:
                    axisGroup.gameObject.SetActive(true);
                    handlesGroup.gameObject.SetActive(true);
                    duplicateGroup.gameObject.SetActive(true);
                    break;

                case UIEvent_ControlMapEditingBegan e:
                    lockGroup.interactable = false;
                    binding = true;
                    break;

                case UIEvent_ControlMapEditingEnded e:
                    lockGroup.interactable = true;
                    binding = false;
                    break;
            }
    
            base.HandleEvent(baseEvent);
        }

        /// <summary>
        /// Outside Animate mode, bolt projects show handles only for a single ReferenceMedia
        /// selection, the pivot group shows for two or more items, and the child lock group follows
        /// the same child-part check as Configure. Example: selecting two parts shows the pivot
        /// group and selecting one hides it. In Animate mode the IKChain rule decides instead.
        /// </summary>
        void OnPartSelectionChanged(List<ISelectable> selectedItems, List<ISelectable> newlySelected, List<ISelectable> unselected)
        {
            if(settingPose)
            {
                return;
            }

            if(!inAnimate)
            {
                if (ProjectDefaults.Instance.BoltProject)
                {
                    if (selectedItems.Count == 1 && selectedItems[0] is ReferenceMedia)
                    {
                        handlesGroup.gameObject.SetActive(true);
                    }
                    else
                    {
                        handlesGroup.gameObject.SetActive(false);
                    }	
                }

                pivotGroup.gameObject.SetActive(selectedItems.Count > 1);

                var parts = SelectionUtil.CurrentSelectionToParts();
                foreach(var part in parts)
                {
                    if(PartDepot.Instance.GetAllChildParts(part).Count > 0)
                    {
                        childLockGroup.gameObject.SetActive(true);
                        return;
                    }
                }
                childLockGroup.gameObject.SetActive(false);
            }
            else
            {
                EvaluateShowHandlesForIK();
            }   
        }

        /// <summary>
        /// Shows the handles and axis groups only for a non-empty selection made entirely of
        /// IKChain items. Example: two IKChains show both groups, while an IKChain plus any other
        /// item, or an empty selection, hides them.
        /// </summary>
        private void EvaluateShowHandlesForIK()
        {
             bool show = true;

            if(StudioSelectionManager.Instance.PartSelectionSet.CurrentSelection.Count == 0)
            {
                show = false;
            }

            foreach(var i in StudioSelectionManager.Instance.PartSelectionSet.CurrentSelection)
            {
                if(!(i is IKChain))
                {
                    show = false;
                    break;
                }
            }

            handlesGroup.gameObject.SetActive(show);
            axisGroup.gameObject.SetActive(show);
        }
    }

}
