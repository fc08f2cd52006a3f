/*
 * Builds the configuration panel for one control map by cloning template cells. Configure first
 * adds a part-and-mapping cell. For a dimensional movement map it then adds one cell per dimension
 * sub-map; for any other map it adds cells for the map itself. CreateConfigCellForControlMap picks
 * templates by the runtime type of the map's live axis, and adds a REST API cell when the first
 * binding's input provider is a REST API provider. Confirm ends editing by sending three UI
 * events.
 */
using JalveVio.Bottango;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;

public class ControlSchemeMapConfigurationPanel : BaseMenu
{
    /// <summary>
    /// Each template field holds a scene object used as a prototype. Its clones are created under
    /// the same parent, so they appear in the same container.
    /// </summary>
    [SerializeField]
    ControlMapConfiguration_PartAndMappingCell partAndMappingTemplate;

    [SerializeField]
    ControlMapConfiguration_StickMovementCell stickMovementTemplate;
    [SerializeField]
    ControlMapConfiguration_ButtonMovementCell buttonMovementTemplate;
    [SerializeField]
    ControlMapConfiguration_DigitalButtonMovementCell digitalButtonMovementTemplate;
    [SerializeField]
    ControlMapConfiguration_DigitalButtonOnOffCell digitalButtonOnOffTemplate;
    [SerializeField]
    ControlMapConfiguration_AnalogButtonOnOffCell analogButtonOnOffTemplate;
    [SerializeField]
    ControlMapConfiguration_DigitalButtonTriggerCell digitalButtonTriggerTemplate;
    [SerializeField]
    ControlMapConfiguration_AnalogButtonTriggerCell analogButtonTriggerTemplate;
    [SerializeField]
    ControlMapConfiguration_AudioMovementCell audioMovementTemplate;
    [SerializeField]
    ControlMapConfiguration_AudioOnOffCell audioOnOffTemplate;
    [SerializeField]
    ControlMapConfiguration_AudioTriggerCell audioTriggerTemplate;
    [SerializeField]
    ControlMapConfiguration_SignedDigitalMovementCell signedDigitalMovementTemplate;
    [SerializeField]
    ControlMapConfiguration_ClosedLoopMovementCell closedLoopMovementTemplate;
    [SerializeField]
    ControlMapConfiguration_RestAPICell restApiTemplate;
    [SerializeField]
    ControlMapConfiguration_NullControlAxis nullMappingTemplate;


    public void Configure(ILiveControlMap controlMap)
    {
        // These templates are deactivated before any cloning starts. Each one is re-enabled only
        // for the moment it is cloned.
        partAndMappingTemplate.gameObject.SetActive(false);
        stickMovementTemplate.gameObject.SetActive(false);
        buttonMovementTemplate.gameObject.SetActive(false);
        digitalButtonMovementTemplate.gameObject.SetActive(false);
        digitalButtonOnOffTemplate.gameObject.SetActive(false);
        analogButtonOnOffTemplate.gameObject.SetActive(false);
        audioOnOffTemplate.gameObject.SetActive(false);
        nullMappingTemplate.gameObject.SetActive(false);
        audioTriggerTemplate.gameObject.SetActive(false);
        signedDigitalMovementTemplate.gameObject.SetActive(false);


        restApiTemplate.gameObject.SetActive(false);

        // Activate, clone, deactivate: Instantiate copies the template's active state, so the
        // clone starts active while the template returns to inactive. Passing the template's
        // parent makes the clone a sibling in the same container.
        partAndMappingTemplate.gameObject.SetActive(true);
        // The part-and-mapping cell is created before any axis-specific cell, for every kind of
        // map.
        Instantiate(partAndMappingTemplate.gameObject, partAndMappingTemplate.gameObject.transform.parent).GetComponent<ControlMapConfiguration_PartAndMappingCell>().Configure(controlMap);
        partAndMappingTemplate.gameObject.SetActive(false);

        // A dimensional movement map holds a sub-map per dimension, each with its own axis, so
        // each dimension gets its own cell.
        if (controlMap is ControlMap_DimensionalMovement)
        {
            ControlMap_DimensionalMovement dimControlMap = controlMap as ControlMap_DimensionalMovement;
            // The dimension count is queried on every pass, and animatable must implement
            // IDimensionalAnimatable.
            for (int i = 0; i < (dimControlMap.animatable as IDimensionalAnimatable).GetNumberOfAnimatableDimensions(); ++i)
            {
                if (dimControlMap.animatable is PoseBlend)
                {
                    // Trace: in the first pass i becomes 1, then ++i makes it 2. With a dimension
                    // count of 1 or 2 the loop therefore runs once, on subMaps[1].
                    if ((dimControlMap.animatable as PoseBlend).blendDimensions == PoseBlend.BlendDimensions.OneDimension)
                    {
                        // A one-dimension pose blend animates only index 1 (the y axis), so its
                        // single pass uses sub-map 1.
                        i = 1;
                    }
                }
                // subMaps must have an entry for every index the loop reaches, including index 1
                // in the one-dimension case.
                ILiveControlMap subMap = dimControlMap.subMaps[i];
                // A sub-map with no live axis gets a null-mapping cell instead of a typed one, so
                // the dimension still gets a cell.
                if (subMap.liveControlAxis != null)
                {
                    CreateConfigCellForControlMap(subMap);
                }
                else
                {
                    nullMappingTemplate.gameObject.SetActive(true);
                    Instantiate(nullMappingTemplate.gameObject, nullMappingTemplate.gameObject.transform.parent).GetComponent<ControlMapConfiguration_NullControlAxis>().Configure(subMap);
                    nullMappingTemplate.gameObject.SetActive(false);
                }
            }
        }
        else
        {
            // A map that is not dimensional gets its typed cells from the map itself.
            CreateConfigCellForControlMap(controlMap);
        }
        
    }

    /// <summary>
    /// The checks are independent ifs, not else-ifs. An axis that is an instance of more than one
    /// listed type gets one cell per match, and an axis matching none gets no typed cell.
    /// </summary>
    void CreateConfigCellForControlMap(ILiveControlMap controlMap)
    {
        if (controlMap.liveControlAxis is StickMovementControlAxis)
        {
            stickMovementTemplate.gameObject.SetActive(true);
            Instantiate(stickMovementTemplate.gameObject, stickMovementTemplate.gameObject.transform.parent).GetComponent<ControlMapConfiguration_StickMovementCell>().Configure(controlMap);
            stickMovementTemplate.gameObject.SetActive(false);
        }

        if (controlMap.liveControlAxis is AnalogButtonMovementControlAxis)
        {
            buttonMovementTemplate.gameObject.SetActive(true);
            // Each branch configures its clone before the template is deactivated again.
            GameObject newCell = Instantiate(buttonMovementTemplate.gameObject, buttonMovementTemplate.gameObject.transform.parent);
            newCell.GetComponent<ControlMapConfiguration_ButtonMovementCell>().Configure(controlMap);
            buttonMovementTemplate.gameObject.SetActive(false);
        }

        if (controlMap.liveControlAxis is DigitalButtonMovementControlAxis)
        {
            digitalButtonMovementTemplate.gameObject.SetActive(true);
            GameObject newCell = Instantiate(digitalButtonMovementTemplate.gameObject, digitalButtonMovementTemplate.gameObject.transform.parent);
            newCell.GetComponent<ControlMapConfiguration_DigitalButtonMovementCell>().Configure(controlMap);
            digitalButtonMovementTemplate.gameObject.SetActive(false);
        }

        if(controlMap.liveControlAxis is DigitalButtonOnOffControlAxis)
        {
            digitalButtonOnOffTemplate.gameObject.SetActive(true);
            ControlMapConfiguration_DigitalButtonOnOffCell newCell = Instantiate(digitalButtonOnOffTemplate.gameObject, digitalButtonOnOffTemplate.gameObject.transform.parent).GetComponent<ControlMapConfiguration_DigitalButtonOnOffCell>();
            newCell.Configure(controlMap);
            digitalButtonOnOffTemplate.gameObject.SetActive(false);
        }

        if (controlMap.liveControlAxis is AnalogButtonOnOffControlAxis)
        {
            analogButtonOnOffTemplate.gameObject.SetActive(true);
            ControlMapConfiguration_AnalogButtonOnOffCell newCell = Instantiate(analogButtonOnOffTemplate.gameObject, analogButtonOnOffTemplate.gameObject.transform.parent).GetComponent<ControlMapConfiguration_AnalogButtonOnOffCell>();
            newCell.Configure(controlMap);
            analogButtonOnOffTemplate.gameObject.SetActive(false);
        }

        if (controlMap.liveControlAxis is DigitalButtonTriggerControlAxis)
        {
            digitalButtonTriggerTemplate.gameObject.SetActive(true);
            ControlMapConfiguration_DigitalButtonTriggerCell newCell = Instantiate(digitalButtonTriggerTemplate.gameObject, digitalButtonTriggerTemplate.gameObject.transform.parent).GetComponent<ControlMapConfiguration_DigitalButtonTriggerCell>();
            newCell.Configure(controlMap);
            digitalButtonTriggerTemplate.gameObject.SetActive(false);
        }

        if (controlMap.liveControlAxis is AnalogButtonTriggerControlAxis)
        {
            analogButtonTriggerTemplate.gameObject.SetActive(true);
            GameObject newCell = Instantiate(analogButtonTriggerTemplate.gameObject, analogButtonTriggerTemplate.gameObject.transform.parent);
            newCell.GetComponent<ControlMapConfiguration_AnalogButtonTriggerCell>().Configure(controlMap);
            analogButtonTriggerTemplate.gameObject.SetActive(false);
        }

        if (controlMap.liveControlAxis is AudioMovementControlAxis)
        {
            audioMovementTemplate.gameObject.SetActive(true);
            Instantiate(audioMovementTemplate.gameObject, audioMovementTemplate.gameObject.transform.parent).GetComponent<ControlMapConfiguration_AudioMovementCell>().Configure(controlMap);
            audioMovementTemplate.gameObject.SetActive(false);
        }

        if (controlMap.liveControlAxis is AudioOnOffControlAxis)
        {
            audioOnOffTemplate.gameObject.SetActive(true);
            Instantiate(audioOnOffTemplate.gameObject, audioOnOffTemplate.gameObject.transform.parent).GetComponent<ControlMapConfiguration_AudioOnOffCell>().Configure(controlMap);
            audioOnOffTemplate.gameObject.SetActive(false);
        }

        if (controlMap.liveControlAxis is AudioTriggerControlAxis)
        {
            audioTriggerTemplate.gameObject.SetActive(true);
            Instantiate(audioTriggerTemplate.gameObject, audioTriggerTemplate.gameObject.transform.parent).GetComponent<ControlMapConfiguration_AudioTriggerCell>().Configure(controlMap);
            audioTriggerTemplate.gameObject.SetActive(false);
        }

        if (controlMap.liveControlAxis is SignedDigitalMovementControlAxis)
        {
            signedDigitalMovementTemplate.gameObject.SetActive(true);
            Instantiate(signedDigitalMovementTemplate.gameObject, signedDigitalMovementTemplate.gameObject.transform.parent).GetComponent<ControlMapConfiguration_SignedDigitalMovementCell>().Configure(controlMap);
            signedDigitalMovementTemplate.gameObject.SetActive(false);
        }

        if (controlMap.liveControlAxis is ClosedLoopEffectorMovementControlAxis)
        {
            closedLoopMovementTemplate.gameObject.SetActive(true);
            GameObject newCell = Instantiate(closedLoopMovementTemplate.gameObject, closedLoopMovementTemplate.gameObject.transform.parent);
            newCell.GetComponent<ControlMapConfiguration_ClosedLoopMovementCell>().Configure(controlMap);
            closedLoopMovementTemplate.gameObject.SetActive(false);
        }


        // This check looks at the first binding's input provider rather than the axis, so a REST
        // API-bound map gets this cell in addition to any axis cell above.
        if (controlMap.GetInputProviderAtBindingIndex(0) is ControlMapInputProvider_RestAPI)
        {
            restApiTemplate.gameObject.SetActive(true);
            Instantiate(restApiTemplate.gameObject, restApiTemplate.gameObject.transform.parent).GetComponent<ControlMapConfiguration_RestAPICell>().Configure(controlMap);
            restApiTemplate.gameObject.SetActive(false);
        }

    }

    public void Confirm()
    {
        // The three events go out in this order: end the hint, request the edit control scheme
        // modal, then end control map editing.
        EventsManager.Instance.SendEvent(new UIEvent_EndHint());
        EventsManager.Instance.SendEvent(new UIEvent_ShowEditControlSchemeModal());
        EventsManager.Instance.SendEvent(new UIEvent_ControlMapEditingEnded());
    }



}
