/*
 * Drives a settings panel for one physics chain, reached through a structure's chain root, and
 * lets the user switch between a simple preset slider and advanced settings, add or remove joints,
 * and delete the chain. Configure must run first, because every other method reads the root it
 * stores. Each edit changes the chain or its configuration, registers an undo command, and then
 * refreshes the matching widgets. HandleEvent listens for undo-stack changes and refreshes the
 * same widgets when one of this panel's command types is undone or redone, so the panel follows
 * changes it did not make itself.
 */
using System;
using System.Collections.Generic;
using TMPro;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.UI;

public class PhysicsChainRootConfigCell : BaseMenu
{
    public void Configure(Part part)
    {
        // The cast assumes the part is a Structure with a chain root; root is then shared by all
        // other members.
        root = (part as Structure).associatedChainRoot;

        UpdateView();
        // Dropdown index 0 means Simple, and index 1 stands for any other config type.
        configTypeDropdown.value = root.parentChain.configType == PhysicsChain.ConfigType.Simple ? 0 : 1;
        UpdateRemoveJointsButton();
        base.Configure();
    }

    /// <summary>
    /// Assigned only in Configure; every other method dereferences it without a null check.
    /// </summary>
    PhysicsChainRoot root;

    [SerializeField] TMP_Dropdown configTypeDropdown;
    [SerializeField] Slider simpleSlider;
    [SerializeField] TextMeshProUGUI sliderDescription;

    [SerializeField] TextMeshProUGUI detailsStiffnessValue;
    [SerializeField] TextMeshProUGUI detailsTorqueValue;
    [SerializeField] TextMeshProUGUI detailsDampingValue;
    [SerializeField] TextMeshProUGUI detailsMassValue;

    /// <summary>
    /// Widgets shown only in Simple mode; advancedObjects holds those shown only in the other mode,
    /// and UpdateView toggles both lists.
    /// </summary>
    [SerializeField] List<GameObject> simpleObjects;
    [SerializeField] List<GameObject> advancedObjects;

    [SerializeField] JalveVioButton removeJointsButton;
    [SerializeField] GameObject noJointsWarning;

    [SerializeField] GameObject detailsParent;

    public void SetConfigType(int type)
    {
        // The command is built from the chain before the type changes, and Capture is called after
        // the change, so the order of these steps matters.
        PhysicsChainConfigurationTypeChanged command = new PhysicsChainConfigurationTypeChanged(root.parentChain);
        // Any index other than 0 maps to 1, so an index of 2 also selects the second config type.
        root.parentChain.SetConfigType((PhysicsChain.ConfigType)(type == 0 ? 0 : 1));
        command.Capture();
        StudioUndo.Instance.RegisterCommandState(command);

        UpdateView();
    }

    /// <summary>
    /// Layout root that is rebuilt after widgets are shown or hidden, so sizes update in the same
    /// frame.
    /// </summary>
    [SerializeField] RectTransform rebuildTransform;
    private void UpdateView()
    {
        if (root.parentChain.configType == PhysicsChain.ConfigType.Simple)
        {
            foreach (var simpleObject in simpleObjects)
            {
                simpleObject.SetActive(true);
            }
            foreach (var advObject in advancedObjects)
            {
                advObject.SetActive(false);
            }

            // Only Simple mode refreshes the details, slider and description, because those
            // widgets are hidden in the other mode.
            UpdateDetails();
            UpdateSlider();
            UpdateSliderDescription();
            LayoutRebuilder.ForceRebuildLayoutImmediate(rebuildTransform);
        }
        else
        {
            foreach (var simpleObject in simpleObjects)
            {
                simpleObject.SetActive(false);
            }
            foreach (var advObject in advancedObjects)
            {
                advObject.SetActive(true);
            }
            LayoutRebuilder.ForceRebuildLayoutImmediate(rebuildTransform);
        }


    }

    public void SetSimpleConfigValue(float simpleValue)
   {
        PhysicsChainNodeConfigurationChanged command = new PhysicsChainNodeConfigurationChanged(root);

        // The slider's float is rounded to a preset index; 2.6 becomes 3 and 2.5 becomes 2,
        // because RoundToInt rounds halves to even.
        root.configuration.SetConfigForSimpleValue(Mathf.RoundToInt(simpleValue));

        // Captured after the configuration changes, so the command records the new preset; it is
        // registered only after the labels are refreshed.
        command.Capture();

        UpdateDetails();
        UpdateSliderDescription();

        StudioUndo.Instance.RegisterCommandState(command);
    }
    private void UpdateSlider()
    {
        simpleSlider.value = (float)root.configuration.simpleValue;
    }
    private void UpdateSliderDescription()
    {
        // Preset indices 0 to 4 get a label; any other value leaves the previous text in place.
        switch (root.configuration.simpleValue)
        {
            case 0:
                sliderDescription.text = "Very Weak";
                break;
            case 1:
                sliderDescription.text = "Weak";
                break;
            case 2:
                sliderDescription.text = "Normal";
                break;
            case 3:
                sliderDescription.text = "Strong";
                break;
            case 4:
                sliderDescription.text = "Very Strong";
                break;
        }
    }
    private void UpdateDetails()
    {
        detailsStiffnessValue.text = root.configuration.Stiffness.ToString();
        // Torque and mass get unit suffixes; stiffness and damping are shown as bare numbers.
        detailsTorqueValue.text = root.configuration.Torque.ToString() + " N/m";
        detailsDampingValue.text = root.configuration.Damping.ToString();
        detailsMassValue.text = root.configuration.Mass.ToString() + " Kg";
    }

    public void DeleteChain()
    {
        // Deletion happens only in the confirm callback; the undo command is built while the chain
        // still exists, before SimulationManager deletes it.
        GenericModalData modalData = new GenericModalData("Delete Physics Chain?", "Are you sure you want to delete this Physics Chain?", 
            () => 
            {
                StudioUndo.Instance.RegisterCommandState(new PhysicsChainDeletedCommandState(root.parentChain));
                SimulationManager.Instance.DeleteChain(root.parentChain);
            });
        EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(modalData));
    }

    public void AddJoints()
    {
        //get all child joints of this part
        List<ArticulationJoint> targetJoints = new List<ArticulationJoint>();
        // Candidates are every joint below the chain's root structure, minus those that are
        // already nodes of this chain.
        foreach (var part in PartDepot.Instance.GetAllChildPartsRecursive(root.rootStructure))
        {
            if (part is ArticulationJoint)
            {
                targetJoints.Add(part as ArticulationJoint);
            }
        }

        //find child joints already in the chain. Don't allow them to be reselected
        foreach (var node in root.parentChain.nodes)
        {
            if (targetJoints.Contains(node.nodeJoint))
            {
                targetJoints.Remove(node.nodeJoint);
            }
        }

        List<ISelectable> indicactionTargets = new List<ISelectable>();
        foreach(var target in targetJoints)
        {
            indicactionTargets.Add(target);
        }
        Action<ISelectable> onIndicationFinished = (selected) =>
        {
            EventsManager.Instance.SendEvent(new UIEvent_EndHint());

            // A null selection means the indication ended without a pick, so nothing is added.
            if (selected == null)
            {
                return;
            }

            //get selected part and all parent joints until we hit another Chain. Traverse in ascending order of part (first parent, second parent, etc)
            List<ArticulationJoint> toAdd = new List<ArticulationJoint>();
            toAdd.Add(selected as ArticulationJoint);
            // Walks up from the pick, nearest parent first, adding each joint not yet in the
            // chain. It stops at the first structure with a chain root, and that includes this
            // chain's own root structure. For example, picking joint C under joint B under root
            // structure S adds C, then B, then stops at S.
            foreach (var part in PartDepot.Instance.GetAllParentsInAscendingOrderOfPart(selected as Part))
            {
                if (part is ArticulationJoint)
                {
                    if (root.parentChain.GetNodeForPart(part as ArticulationJoint) == null)
                    {
                        toAdd.Add(part as ArticulationJoint);
                    }
                }
                else if (part is Structure)
                {
                    if ((part as Structure).associatedChainRoot != null)
                    {
                        break;
                    }
                }
            }

            //add joints
            root.parentChain.AddNodes(toAdd);

            //fire UI events and create command states
            List<PhysicsChainNode> addedNodes = new List<PhysicsChainNode>();
            // Nodes are looked up after AddNodes, so the UI events and the undo command get the
            // node objects that now sit in the chain.
            foreach (var joint in toAdd)
            {
                var node = root.parentChain.GetNodeForPart(joint);

                addedNodes.Add(node as PhysicsChainNode);
                EventsManager.Instance.SendEvent(new UIEvent_PartChangedForHierarchy(joint));
            }
            EventsManager.Instance.SendEvent(new UIEvent_PhysicsNodesAdded(root.parentChain, addedNodes));

            UpdateRemoveJointsButton();
            StudioUndo.Instance.RegisterCommandState(new PhysicsChainJointsAdded(addedNodes));
        };

        StudioSelectionManager.Instance.PartSelectionSet.BeginIndication(indicactionTargets, onIndicationFinished, false);
    }

    public void RemoveJoints()
    {
        //first, fill the list with all known chain joints
        List<ISelectable> indicactionTargets = new List<ISelectable>();
        // Only joints already in the chain can be picked for removal.
        foreach (var node in root.parentChain.nodes)
        {
            indicactionTargets.Add(node.nodeJoint);
        }

        Action<ISelectable> onIndicationFinished = (selected) =>
        {
            EventsManager.Instance.SendEvent(new UIEvent_EndHint());

            if (selected == null)
            {
                return;
            }

            //get all child joints on this selected part, then remove them from the chain
            List<PhysicsChainNode> toRemove = new List<PhysicsChainNode>();
            // The picked joint came from the chain's own nodes, so its node is always found.
            toRemove.Add(root.parentChain.GetNodeForPart(selected as ArticulationJoint) as PhysicsChainNode);
            // Descendant joints that are also chain nodes are removed together with the pick;
            // descendants outside the chain are skipped.
            foreach (var part in PartDepot.Instance.GetAllChildPartsRecursive(selected as Part))
            {
                if (part is ArticulationJoint)
                {
                    //add
                    var chainNode = root.parentChain.GetNodeForPart(part as ArticulationJoint) as PhysicsChainNode;
                    if(chainNode != null)
                    {
                        toRemove.Add(chainNode);
                    }
                }
            }

            SimulationManager.Instance.RemoveNodes(root.parentChain, toRemove);

            UpdateRemoveJointsButton();
            StudioUndo.Instance.RegisterCommandState(new PhysicsChainJointsRemoved(toRemove));
        };

        StudioSelectionManager.Instance.PartSelectionSet.BeginIndication(indicactionTargets, onIndicationFinished, false);
    }

    /// <summary>
    /// With zero nodes the remove button is disabled, the details are hidden and the no-joints
    /// warning is shown; any node reverses all three.
    /// </summary>
    private void UpdateRemoveJointsButton()
    {
        removeJointsButton.desiredInteractableState = root.parentChain.nodes.Count > 0;
        detailsParent.SetActive(root.parentChain.nodes.Count > 0);
        noJointsWarning.SetActive(root.parentChain.nodes.Count == 0);
    }

    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        if (baseEvent is UIEvent_UndoStackChanged undoEvent)
        {
            // Newly added commands are ignored here. Each branch returns, so
            // a compound command refreshes only for the first matching type.
            if (StudioUndo.CommandStateIsOrContainsType<PhysicsChainJointsAdded>(undoEvent.commandState) && undoEvent.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Added)
            {
                UpdateRemoveJointsButton();
                return;
            }

            if (StudioUndo.CommandStateIsOrContainsType<PhysicsChainJointsRemoved>(undoEvent.commandState) && undoEvent.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Added)
            {
                UpdateRemoveJointsButton();
                return;
            }

            if (StudioUndo.CommandStateIsOrContainsType<PhysicsChainNodeConfigurationChanged>(undoEvent.commandState) && undoEvent.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Added)
            {
                UpdateSlider();
                UpdateDetails();
                return;
            }

            if (StudioUndo.CommandStateIsOrContainsType<PhysicsChainConfigurationTypeChanged>(undoEvent.commandState) && undoEvent.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Added)
            {
                UpdateView();
                // SetValueWithoutNotify syncs the dropdown without firing its change listeners.
                configTypeDropdown.SetValueWithoutNotify(root.parentChain.configType == PhysicsChain.ConfigType.Simple ? 0 : 1);
                return;
            }
        }
    }
}
