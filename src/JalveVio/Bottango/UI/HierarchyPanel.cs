/*
 * Keeps a tree view of the project's parts in step with the scene and records tree edits for undo.
 * Configure wires the tree to the part selection set and three handlers: selection changes become
 * PartSelectionCommandState entries, drag-and-drop hierarchy changes move the part transforms and
 * become one PartsHierarchyChangedCommandState, and invalid drags report a locked part. In the
 * other direction, HandleEvent mirrors part creation, destruction, reparenting and reordering into
 * the tree, and tracks mode, indication and project type to gate dragging and the create button.
 * Rows are cloned from viewTemplate through CreateViewForItem, and RebuildForAllParts refills the
 * tree from PartDepot.
 */
using System.Collections.Generic;
using TMPro;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;
using JalveVio.Core.Transitionable;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.UI;

namespace JalveVio.Bottango.UI
{
    public class HierarchyPanel : ActivatableBaseMenu, ITreeViewViewProvider
    {
        public TonicTreeView treeView;
        public TonicTreeViewItemView viewTemplate;
        public JalveVioButton createButton;
        public TransitionableObject createButtonTransition;

        List<Part> validIndicatedParts = null;

        /// <summary>
        /// rebuildOnModeChange is set when ModelSolo clears the tree, so the next Animate,
        /// Configure or Media switch refills it once. ignoreReparentEvents is true only while
        /// OnTreeViewHierarchyChanged applies a drag.
        /// </summary>
        bool rebuildOnModeChange = false, ignoreReparentEvents;

        public override void Configure()
        {
            base.Configure();

            treeView.Configure(this, StudioSelectionManager.Instance.PartSelectionSet);

            treeView.onSelectionChanged += OnTreeViewSelectionChanged;
            treeView.onHierarchyChanged += OnTreeViewHierarchyChanged;
            treeView.onInvalidDragStarted += OnInvalidDragStarted;
            // The template stays inactive and only serves as the source for CreateViewForItem
            // clones.
            viewTemplate.gameObject.SetActive(false);

            StudioSelectionManager.Instance.PartSelectionSet.onSelectionChanged += HandlePartSelectionChanged;

            bgImage.color = ProjectDefaults.Instance.BoltProject ? boltBGColor : studioBGColor;

            // Creating and dragging parts are offered only for studio projects, and Animate mode
            // below turns both off.
            createButton.gameObject.SetActive(ProjectDefaults.Instance.StudioProject);
            treeView.SetCanDrag(ProjectDefaults.Instance.StudioProject);

            if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate)
            {
                createButton.desiredInteractableState = false;
                createButtonTransition.Hide(false);
                treeView.SetCanDrag(false);
            }
            else
            {
                createButton.desiredInteractableState = true;
            }
        }


        public override void OnDestroy()
        {
            // Handlers are attached in Configure, so they are detached only if it ran.
            if (configured)
            {
                treeView.onSelectionChanged -= OnTreeViewSelectionChanged;
                treeView.onHierarchyChanged -= OnTreeViewHierarchyChanged;
                treeView.onInvalidDragStarted -= OnInvalidDragStarted;

                treeView.ClearAllItems();

                if (StudioSelectionManager.Instance != null)
                {
                    StudioSelectionManager.Instance.PartSelectionSet.onSelectionChanged -= HandlePartSelectionChanged;
                }
            }
        }

        /// <summary>
        /// Expands the parent row of each selected part so that selections made elsewhere show in
        /// the tree; only direct parents are passed to ExpandItems.
        /// </summary>
        private void HandlePartSelectionChanged(List<ISelectable> selectedItems, List<ISelectable> newlySelected, List<ISelectable> unselected)
        {
            List<Part> currentSelection = SelectionUtil.CurrentSelectionToParts();

            List<TonicTreeViewItem> parentsToExpand = new List<TonicTreeViewItem>();

            foreach (var part in currentSelection)
            {
                TonicTreeViewItem item = treeView.GetItem(new HierarchyCellItemData(part));

                TonicTreeViewItem parent = treeView.GetItemParent(item);

                if (parent != null)
                {
                    parentsToExpand.Add(parent);
                }
            }

            treeView.ExpandItems(parentsToExpand);
        }

        void OnTreeViewSelectionChanged(List<TonicTreeViewItem> newSelection,
                            List<TonicTreeViewItem> oldSelection)
        {
            // Tree items whose selectable is not a Part are left out of both lists.
            List<Part> oldSelectionParts = new List<Part>();
            foreach (var item in oldSelection)
            {
                ISelectable selectable = item.data.GetSelectable();
                if (selectable is Part)
                {
                    oldSelectionParts.Add(selectable as Part);
                }
            }
            List<Part> newSelectionParts = new List<Part>();
            foreach (var item in newSelection)
            {
                ISelectable selectable = item.data.GetSelectable();
                if (selectable is Part)
                {
                    newSelectionParts.Add(selectable as Part);
                }
            }

            // The old and new part lists go to undo as one selection command state.
            PartSelectionCommandState commandState = new PartSelectionCommandState(oldSelectionParts, newSelectionParts);

            StudioUndo.Instance.RegisterCommandState(commandState);
        }

        /// <summary>
        /// Applies a drag-and-drop batch to the part transforms and records the whole batch as one
        /// undo step.
        /// </summary>
        void OnTreeViewHierarchyChanged(List<TonicTreeView.TreeViewHierarchyChange> changes)
        {
            List<ICommandState> commandStates = new List<ICommandState>();
            List<Part> modifiedParts = new List<Part>();

            // While this is set, HandleEvent ignores UIEvent_PartReparented. The tree already
            // shows the new layout, and the events sent below would otherwise move its items
            // again.
            ignoreReparentEvents = true;

            foreach (var change in changes)
            {
                Part partChanged = (change.item.data as HierarchyCellItemData).target;
                // Collects each moved part and all its descendants, once each; after the loop they
                // are checked for physics-chain membership.
                if (!modifiedParts.Contains(partChanged))
                {
                    modifiedParts.Add(partChanged);
                }

                foreach (var item in PartDepot.Instance.GetAllChildPartsRecursive(partChanged))
                {
                    if (!modifiedParts.Contains(item))
                    {
                        modifiedParts.Add(item);
                    }
                }

                // The old parent and sibling index are read before the transform moves, for the
                // undo record.
                Part oldParentPart = partChanged.GetParent();
                int oldSiblingIndex = partChanged.partView.transform.GetSiblingIndex();

                Part newParentPart = null;
                if (change.newParent != null)
                {
                    newParentPart = (change.newParent.data as HierarchyCellItemData).target;
                }

                // Reparents with the world pose kept, under the new parent's view or the top-level
                // parent when newParent is null, and places the part at change.newIndex. The home
                // local position and rotation are then re-read in the new parent's space, and
                // UIEvent_PartReparented announces the move.
                if (oldParentPart != newParentPart)
                {
                    if (change.newParent != null)
                    {
                        partChanged.partView.transform.SetParent(newParentPart.partView.transform, true);
                        partChanged.partView.transform.SetSiblingIndex(change.newIndex);
                    }
                    else
                    {
                        partChanged.partView.transform.SetParent(PartSpawner.Instance.partTopLevelParent, true);
                        partChanged.partView.transform.SetSiblingIndex(change.newIndex);
                    }
                    partChanged.SetHomeLocalPosition(partChanged.partView.transform.localPosition, false);
                    partChanged.SetHomeLocalRotation(partChanged.partView.transform.localRotation, false);

                    EventsManager.Instance.SendEvent(new UIEvent_PartReparented(partChanged, newParentPart));
                }
                else if (partChanged.GetSiblingIndex() != change.newIndex)
                {
                    partChanged.partView.transform.SetSiblingIndex(change.newIndex);
                }

                PartHierarchyChangedCommandState commandState = new PartHierarchyChangedCommandState(
                    partChanged, newParentPart, change.newIndex, oldParentPart, oldSiblingIndex);

                commandStates.Add(commandState);
            }

            ignoreReparentEvents = false;

            Dictionary<PhysicsChain, List<PhysicsChainNode>> physicsChainUpdates =
                new Dictionary<PhysicsChain, List<PhysicsChainNode>>();

            // A moved joint whose chain's root structure is no longer among its ancestors leaves
            // that chain. Nodes are grouped per chain so RemoveNodes runs once per chain, and the
            // same map goes into the undo state. Example: dragging joint J out from under
            // structure S, whose chain holds J, removes J's node from that chain.
            foreach (var part in modifiedParts)
            {
                if (part is ArticulationJoint
                    && (part as ArticulationJoint).associatedNode != null)
                {
                    ArticulationJoint joint = part as ArticulationJoint;
                    Structure structure = joint.associatedNode.parentChain.root.rootStructure;

                    if (!PartDepot.Instance.GetAllParentsInAscendingOrderOfPart(
                        joint).Contains(structure))
                    {
                        if (!physicsChainUpdates.ContainsKey(joint.associatedNode.parentChain))
                        {
                            physicsChainUpdates.Add(joint.associatedNode.parentChain, new List<PhysicsChainNode>());
                        }
                        physicsChainUpdates[joint.associatedNode.parentChain].Add(joint.associatedNode);
                    }
                }
            }

            foreach (var chain in physicsChainUpdates.Keys)
            {
                chain.RemoveNodes(physicsChainUpdates[chain]);
            }

            PartsHierarchyChangedCommandState stackState = new PartsHierarchyChangedCommandState(commandStates, physicsChainUpdates);

            StudioUndo.Instance.RegisterCommandState(stackState);
        }

        public void HandleCreateClicked()
        {
            EventsManager.Instance.SendEvent(new UIEvent_PartCreateButtonClicked());
        }

        public override void HandleEvent(BaseEvent baseEvent)
        {
            HierarchyCellItemData partData;
            HierarchyCellItemData parentPartData;

            switch (baseEvent)
            {
                case UIEvent_PartCreated typedEvent:

                    partData = new HierarchyCellItemData(typedEvent.part);
                    parentPartData = null;
                    if (typedEvent.parent != null)
                    {
                        parentPartData = new HierarchyCellItemData(typedEvent.parent);
                    }
                    // Under a parent the row goes among its part rows: the view's sibling index
                    // also counts the parent view's own children (its model and handle proxy).
                    treeView.AddItem(partData, parentPartData, typedEvent.parent == null ? typedEvent.siblingIndex : PartDepot.Instance.GetAllChildParts(typedEvent.parent).IndexOf(typedEvent.part));

                    // The parent row is expanded so the new row is shown.
                    if (typedEvent.parent != null)
                    {
                        treeView.ExpandItems(
                            new List<TonicTreeViewItem>() { treeView.GetItem(new HierarchyCellItemData(typedEvent.parent)) });
                    }
                    break;
                case UIEvent_PartsDestroyed typedEvent:

                    // Parts without a row are skipped.
                    List<TonicTreeViewItem> partsForRemoval = new List<TonicTreeViewItem>();
                    foreach (var item in typedEvent.parts)
                    {
                        ITreeViewItemData hierarchyCellItemData = new HierarchyCellItemData(item);
                        TonicTreeViewItem treeViewPartItem = treeView.GetItem(hierarchyCellItemData);
                        if (treeViewPartItem != null)
                        {
                            partsForRemoval.Add(treeViewPartItem);
                        }
                    }
                    treeView.RemoveItems(partsForRemoval);
                    break;


                case UIEvent_ShowTabCreate typedEvent:
                    createButton.desiredInteractableState = false;
                    break;

                // Closing the create tab or changing tab content re-enables the create button only
                // in Configure mode.
                case UIEvent_HideTabCreate typedEvent:
                case UIEvent_TabContentFillSpawned typedEvent2:
                case UIEvent_TabContentFillDeSpawned typedEvent3:

                    if (EventsDispatcherManager.Instance.GetCurrentMode() !=
                        EventsDispatcherManager.Mode.Configure) { break; }

                    createButton.desiredInteractableState = true;
                    break;

                // Indication blocks dragging and creating. EndIndication restores them only in
                // Configure mode, and dragging only for studio projects.
                case UIEvent_BeginIndication typedEvent:
                    treeView.SetCanDrag(false);
                    createButton.desiredInteractableState = false;
                    break;
                case UIEvent_EndIndication typedEvent:

                    if (EventsDispatcherManager.Instance.GetCurrentMode() !=
                        EventsDispatcherManager.Mode.Configure) { break; }

                    treeView.SetCanDrag(ProjectDefaults.Instance.StudioProject);
                    createButton.desiredInteractableState = true;
                    break;
                // Animate mode hides creation and blocks dragging, after doing any rebuild left
                // pending by ModelSolo.
                case UIEvent_SetModeAnimate typedEvent:

                    createButtonTransition.Hide();

                    if (rebuildOnModeChange)
                    {
                        RebuildForAllParts();
                        rebuildOnModeChange = false;
                    }
                    treeView.SetCanDrag(false);

                    break;
                case UIEvent_SetModeConfigure typedEvent:
                    createButtonTransition.Show();
                    createButton.desiredInteractableState = true;

                    if (rebuildOnModeChange)
                    {
                        RebuildForAllParts();
                        rebuildOnModeChange = false;
                    }

                    // Dragging is re-enabled only for studio projects.
                    if (!ProjectDefaults.Instance.StudioProject) break;

                    treeView.SetCanDrag(true);
                    break;
                case UIEvent_SetModeMedia typedEvent:
                    if (rebuildOnModeChange)
                    {
                        RebuildForAllParts();
                        rebuildOnModeChange = false;
                    }
                    break;


                // ModelSolo empties the tree and leaves the rebuild to whichever mode comes next.
                case UIEvent_SetModeModelSolo typedEvent:

                    treeView.ClearAllItems();
                    createButtonTransition.Hide();
                    rebuildOnModeChange = true;
                    treeView.SetCanDrag(false);

                    break;

                case UIEvent_ClearForFileOpening typedEvent:

                    treeView.ClearAllItems();

                    break;

                // Mirrors reparenting done elsewhere, and is skipped while this panel applies its
                // own drag.
                case UIEvent_PartReparented typedEvent:

                    if (ignoreReparentEvents) break;

                    var childItem = treeView.GetItem(new HierarchyCellItemData(typedEvent.part));
                    var parentItem = treeView.GetItem(new HierarchyCellItemData(typedEvent.newParent));

                    treeView.ReparentItem(childItem, parentItem, false);
                    if (parentItem != null)
                    {
                        treeView.ExpandItems(new List<TonicTreeViewItem>() { parentItem });
                    }
                    break;

                case UIEvent_PartIndexChanged typedEvent:

                    var indexChangedItem = treeView.GetItem(new HierarchyCellItemData(typedEvent.part));
                    treeView.ChangeItemIndex(indexChangedItem, typedEvent.newIndex, false);
                    break;

                // A newly opened, created or converted project may be of another type, so the
                // background, create button and dragging are refreshed.
                case UIEvent_FileOpened typedEvent:
                case UIEvent_NewProjectLoaded typedEvent2:
                case UIEvent_BoltToStudioConversion typedEvent3:
                    bgImage.color = ProjectDefaults.Instance.BoltProject ? boltBGColor : studioBGColor;

                    createButton.gameObject.SetActive(ProjectDefaults.Instance.StudioProject);
                    treeView.SetCanDrag(ProjectDefaults.Instance.StudioProject);
                    break;
            }

            // Base handling runs after the panel's own cases.
            base.HandleEvent(baseEvent);
        }

        /// <summary>
        /// The tree calls this for each row. The template is activated only for Instantiate, so the
        /// clone starts active, and is then deactivated again.
        /// </summary>
        public TonicTreeViewItemView CreateViewForItem(ITreeViewItemData item)
        {
            viewTemplate.gameObject.SetActive(true);
            GameObject createdObj = GameObject.Instantiate(viewTemplate.gameObject);
            viewTemplate.gameObject.SetActive(false);

            return createdObj.GetComponent<TonicTreeViewItemView>();
        }


        public Color studioBGColor, boltBGColor;
        public Image bgImage;

        /// <summary>
        /// Clears the tree and re-adds every part: each top-level part first, then each part that
        /// PartHolder returns for it. RebuildPart takes the parent and index from PartDepot.
        /// </summary>
        public void RebuildForAllParts()
        {
            treeView.ClearAllItems();
            foreach (var part in PartDepot.Instance.GetTopLevelParts())
            {
                RebuildPart(part);
                PartHolder partHolder = new PartHolder(part);

                foreach (var item in partHolder.GetAllChildParts())
                {
                    RebuildPart(item);
                }
            }
        }

        void RebuildPart(Part part)
        {
            HierarchyCellItemData partData = new HierarchyCellItemData(part);
            HierarchyCellItemData parentPartData = null;
            var parentPart = PartDepot.Instance.GetPartParent(part);

            if (parentPart != null)
            {
                parentPartData = new HierarchyCellItemData(parentPart);
            }

            treeView.AddItem(partData, parentPartData, PartDepot.Instance.GetPartSiblingIndex(part));
        }


        /// <summary>
        /// Only the first locked part in the selection is told of the attempt.
        /// </summary>
        private void OnInvalidDragStarted()
        {
            List<Part> selectedParts = SelectionUtil.CurrentSelectionToParts();

            foreach (var item in selectedParts)
            {
                if (item.Locked)
                {
                    item.partView.HandleLockedEditAttempted();
                    return;
                }
            }
        }
    }
}
