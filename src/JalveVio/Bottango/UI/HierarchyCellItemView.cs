/*
 * Shows one part as a row of the hierarchy tree, with name, icon, motor or event status, lock
 * badge, sub-joint marker and a label alpha that follows visibility. Configure binds the row to
 * the part in its item data and registers it for app events and with the part selection set.
 * HandleDestroy undoes both registrations. SetInfo rebuilds all styling from the part and the
 * current mode, and HandleEvent reruns it when this part, a chain using it or its IK lock changes.
 * The selection set drives the indication methods, whose pulsing alpha comes from one tween shared
 * by every row and copied into each indicating row's effect in Update.
 */
using DG.Tweening;
using TMPro;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.UI;

namespace JalveVio.Bottango.UI
{
    public class HierarchyCellItemView : TonicTreeViewExpandableItemView, IEventResponder, ISelectableView, IIndicatableView
    {
        public Image cellImage;
        public TextMeshProUGUI itemNameLabel;

        public Image indicationFX;

        public GameObject motorStatusIndicatorParent;
        public EffectorStatusIndicator motorStatusIndicator;

        public GameObject lockedImage;

        public Color normalTextColor;
        public Color lockedTextColor;
        public Color subJointTextColor;
        public GameObject subJointIcon;

        public SerializedIconProvider iconProvider;

        /// <summary>
        /// True between SetValidIndicatable and ClearIndicatable; only then does Update copy the
        /// shared pulse colour into this row.
        /// </summary>
        bool indicationInProgress = false;
        /// <summary>
        /// Static, so it is shared by all rows. The first row to start indication creates the
        /// looping tween and later rows reuse it, so every indicated row pulses in step, with the
        /// RGB that the first row supplied.
        /// </summary>
        static Tweener indicationTweener = null;
        /// <summary>
        /// Written by indicationTweener and read each frame by every row whose indication is in
        /// progress.
        /// </summary>
        static Color indicationColor;

        public override void Configure(TonicTreeViewItem item)
        {
            base.Configure(item);

            // target must be set before SetInfo and the registrations below, which all read it;
            // item.data is expected to be a HierarchyCellItemData.
            target = (item.data as HierarchyCellItemData).target;

            EventsManager.Instance.RegisterResponder(this, true);

            SetInfo();

            // Registered under its part so the selection set can reach this row for selection and
            // indication calls; the selection callback keeps the sub-joint styling current.
            StudioSelectionManager.Instance.PartSelectionSet.RegisterSelectableView(target, this);
            StudioSelectionManager.Instance.PartSelectionSet.onSingleItemSelectionChanged += OnSingleItemSelectionChanged;
        }

        public override void HandleDestroy()
        {
            base.HandleDestroy();

            // Either manager instance may already be null when rows are torn down, so each
            // deregistration is guarded.
            if (EventsManager.Instance != null)
            {
                EventsManager.Instance.RegisterResponder(this, false);
            }
            if (StudioSelectionManager.Instance != null)
            {
                StudioSelectionManager.Instance.PartSelectionSet.DeregisterSelectableView(target, this);
                StudioSelectionManager.Instance.PartSelectionSet.onSingleItemSelectionChanged -= OnSingleItemSelectionChanged;
            }
        }
        /// <summary>
        /// The part this row shows; every styling method reads it and GetSelectable returns it.
        /// </summary>
        Part target;

        public void SetInfo()
        {
            itemNameLabel.text = target.Name;
            // Hidden first so the status indicator shows only for Motor or EventCaster targets.
            motorStatusIndicatorParent.SetActive(false);

            iconProvider.SetIcon(cellImage, target);

            if (target is Motor)
            {
                motorStatusIndicatorParent.SetActive(true);
                motorStatusIndicator.Configure(target as Motor);
            }
            // A joint that belongs to the chain of the currently selected structure gets the
            // sub-joint colour and icon.
            if (target is ArticulationJoint)
            {
                if (TargetShouldShowSubjointView())
                {
                    itemNameLabel.color = subJointTextColor;
                    subJointIcon.gameObject.SetActive(true);
                }
                else
                {
                    subJointIcon.gameObject.SetActive(false);
                    itemNameLabel.color = normalTextColor;
                }
            };
            if (target is EventCaster)
            {
                motorStatusIndicatorParent.SetActive(true);
                motorStatusIndicator.Configure(target as EventCaster);
            }
            if (target is IKChain)
            {
                lockedImage.SetActive((target as IKChain).animLocked
                    && EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate);
            }

            // This block runs after the sub-joint step and decides the final colour. A locked part
            // outside ModelSolo mode gets the badge and the locked colour, replacing the sub-joint
            // colour. Otherwise the badge falls back to the IK anim-lock rule, and the colour is
            // the normal or sub-joint one.
            if (target.Locked
                && EventsDispatcherManager.Instance.GetCurrentMode() != EventsDispatcherManager.Mode.ModelSolo)
            {
                lockedImage.SetActive(true);
                itemNameLabel.color = lockedTextColor;
            }
            else
            {
                lockedImage.SetActive(target is IKChain && (target as IKChain).animLocked
                    && EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate);
                itemNameLabel.color = normalTextColor;

                if (TargetShouldShowSubjointView())
                {
                    itemNameLabel.color = subJointTextColor;
                }
            }

            // Runs last so the alpha reflects visibility whatever colour was chosen above.
            UpdateTextVisibility();
        }

        void Update()
        {
            // The tween only writes the static indicationColor, so each indicating row copies it
            // every frame.
            if (indicationInProgress)
            {
                indicationFX.color = indicationColor;
            }
        }

        /// <summary>
        /// Keeps the label's RGB and sets alpha to 1 when the part's view should be visible, else
        /// to 0.25.
        /// </summary>
        void UpdateTextVisibility()
        {
            if (target.partView.ShouldBeVisible())
            {
                itemNameLabel.color = new Color(itemNameLabel.color.r, itemNameLabel.color.g, itemNameLabel.color.b, 1f);
            }
            else
            {
                itemNameLabel.color = new Color(itemNameLabel.color.r, itemNameLabel.color.g, itemNameLabel.color.b, 0.25f);
            }
        }

        public void HandleEvent(BaseEvent baseEvent)
        {
            switch (baseEvent)
            {
                case UIEvent_PartChangedForHierarchy typedEvent:

                    // Each row receives every event, so each case filters for events about its own
                    // part.
                    if (typedEvent.part != target) break;

                    SetInfo();

                    break;
                case UIEvent_PhysicsChainCreated typedEvent:

                    // Refreshes if the new chain is rooted at this part or uses it as a node
                    // joint; the break inside the if leaves the switch.
                    if (typedEvent.chain.root.rootStructure == target)
                    {
                        SetInfo();
                        break;
                    }
                    foreach (var item in typedEvent.chain.nodes)
                    {
                        if (item.nodeJoint == target)
                        {
                            SetInfo();
                        }
                    }

                    break;
                case UIEvent_IKLockChanged typedEvent:
                    if (typedEvent.iKChain != target) break;

                    lockedImage.SetActive((target as IKChain).animLocked
                        && EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate);
                    break;
                // Configure mode never shows the IK anim-lock badge, while Animate mode shows it
                // from animLocked.
                case UIEvent_SetModeConfigure typedEvent:
                    if (target is IKChain == false) break;

                    lockedImage.SetActive(false);
                    break;
                case UIEvent_SetModeAnimate typedEvent:
                    if (target is IKChain == false) break;

                    lockedImage.SetActive((target as IKChain).animLocked);
                    break;
                case UIEvent_PartVisibilityChanged typedEvent:

                    UpdateTextVisibility();

                    break;
                case UIEvent_UndoStackChanged typedEvent:
                    // Handles only undo or redo of a visibility change, not a newly added command,
                    // and refreshes the label when the change targeted this part or any of its
                    // ancestors.
                    if (StudioUndo.CommandStateIsOrContainsType<PartVisibilityChangedCommandState>(typedEvent.commandState) && typedEvent.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Added)
                    {
                        foreach (var state in StudioUndo.GetCommandStates<PartVisibilityChangedCommandState>(typedEvent.commandState))
                        {
                            if (state.target == target || PartDepot.Instance.GetAllParentsInAscendingOrderOfPart(target).Contains(state.target))
                            {
                                UpdateTextVisibility();
                            }
                        }
                    }
                    break;
            }
        }

        public void SetViewSelected()
        {
        }

        public void SetViewUnselected()
        {
        }

        /// <summary>
        /// Rows that cannot be picked during indication are marked unselectable.
        /// </summary>
        public void SetInvalidIndicatable()
        {
            SetSelectable(false);
        }

        public void SetValidIndicatable()
        {
            // Starts at 20% alpha. The shared tween goes from that colour to 75% alpha over 0.75 s
            // and back, looping endlessly (-1 loops, yoyo) until ClearIndicatable kills it.
            indicationFX.color = new Color(indicationFX.color.r, indicationFX.color.g, indicationFX.color.b, 0.2f);
            indicationInProgress = true;

            if (indicationTweener == null)
            {
                indicationColor = indicationFX.color;

                Color endColor = indicationFX.color;
                endColor.a = 0.75f;
                indicationTweener = DOTween.To(() => indicationColor, x => indicationColor = x, endColor, 0.75f)
                    .SetEase(Ease.InOutQuad)
                    .SetLoops(-1, LoopType.Yoyo);
            }

            SetSelectable(true);
        }

        /// <summary>
        /// Sets label alpha to 1 or 0.3, then calls UpdateTextVisibility, which writes the alpha
        /// again from the part's visibility.
        /// </summary>
        protected override void UpdateViewSelectable(bool selectable)
        {
            if (selectable == true)
            {
                var c1 = itemNameLabel.color;
                c1.a = 1;
                itemNameLabel.color = c1;
            }
            else
            {
                var c1 = itemNameLabel.color;
                c1.a = 0.3f;
                itemNameLabel.color = c1;
            }

            UpdateTextVisibility();
        }

        public void ClearIndicatable(bool isIndicated)
        {
            // Killing the shared tween stops the pulse source for all rows; setting it to null
            // lets the next SetValidIndicatable start a new one.
            if (indicationTweener != null)
            {
                indicationTweener.Kill(false);
            }
            indicationTweener = null;

            indicationInProgress = false;

            // The indicated row flashes: from alpha 0 it fades to 1 in 0.1 s with 4 yoyo loops
            // (0→1→0→1→0, 0.4 s), then is set back to 0. Other rows fade out in 0.1 s.
            if (isIndicated)
            {
                indicationFX.color = new Color(indicationFX.color.r, indicationFX.color.g, indicationFX.color.b, 0);
                indicationFX.DOFade(1, 0.1f).SetEase(Ease.InOutQuad)
                    .SetLoops(4, LoopType.Yoyo)
                    .OnComplete(() =>
                    {
                        indicationFX.color = new Color(indicationFX.color.r, indicationFX.color.g, indicationFX.color.b, 0);
                    });
            }
            else
            {
                indicationFX.DOFade(0, 0.1f).SetEase(Ease.InQuad);
            }

            // Restores the row after any SetInvalidIndicatable call.
            UpdateViewSelectable(true);
            SetSelectable(true);
        }

        public GameObject GetGameObject()
        {
            return gameObject;
        }

        public ISelectable GetSelectable()
        {
            return target;
        }

        /// <summary>
        /// Sub-joint styling depends on which structure is selected, so joint rows recompute it on
        /// every single-selection change, and other rows ignore it.
        /// </summary>
        void OnSingleItemSelectionChanged(ISelectable selectable)
        {
            if (target is ArticulationJoint)
            {
                if (TargetShouldShowSubjointView())
                {
                    itemNameLabel.color = subJointTextColor;
                    subJointIcon.gameObject.SetActive(true);
                }
                else
                {
                    subJointIcon.gameObject.SetActive(false);
                    itemNameLabel.color = normalTextColor;
                }

                UpdateTextVisibility();
            }
        }

        /// <summary>
        /// True only for a joint row when the single-selection query returns a Structure with an
        /// associated chain root whose parent chain has a node whose nodeJoint is this part.
        /// Example: selecting a structure whose chain holds joints A and B marks rows A and B.
        /// </summary>
        bool TargetShouldShowSubjointView()
        {
            if (target is ArticulationJoint)
            {
                var ss = StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected();

                if (ss != null && (ss is Structure) && (ss as Structure).associatedChainRoot != null)
                {
                    foreach (var item in (ss as Structure).associatedChainRoot.parentChain.nodes)
                    {
                        if (item.nodeJoint == target)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}
