/*
 * Undoable edits to serial controller settings and to the project-wide live-on-launch default. A
 * concrete base class with empty Apply and Revert fixes the Driver domain and the effect on save
 * state. It also gives subclasses helpers that look up the controller's metadata through
 * SerialCommsManager and broadcast a controller-selected UI event. Each subclass records an old
 * and a new value. Most capture the old value in their constructor from current metadata and leave
 * the new one for the caller to fill in, while the boolean records take both values as arguments.
 * Apply writes the new value and Revert the old one; many records also stop the controller and
 * then send the selection event.
 */
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using JalveVio.Bottango;

/// <summary>
/// This class can be created directly; its own Apply and Revert do nothing and GetName returns a
/// generic label.
/// </summary>
public class SerialControllerCommandState : ICommandState
{
    /// <summary>
    /// This must be assigned before GetMetaData or SendSelectionEvent is used. In most subclasses
    /// that means inside the constructor, before the old value is read.
    /// </summary>
    public CalveVan.SerialController controller;
    public virtual void Apply()
    {
        
    }

    /// <summary>
    /// Virtual, but no subclass here overrides it, so every record reports the Driver domain.
    /// </summary>
    public virtual CommandStateDomain GetDomain()
    {
        return CommandStateDomain.Driver;
    }

    public virtual string GetName()
    {
        return "Driver Changed";
    }

    public virtual bool IsEquivilent()
    {
        return false;
    }

    public virtual void Revert()
    {

    }

    /// <summary>
    /// Not virtual: every record here, including the project-default one, reports that it affects
    /// save state.
    /// </summary>
    public bool EffectsSaveState()
    {
        return true;
    }

    /// <summary>
    /// Subclasses call this last, after writing, so listeners see the value just stored.
    /// </summary>
    protected void SendSelectionEvent()
    {
        EventsManager.Instance.SendEvent(new UIEvent_ControllerSelected(controller));
    }

    /// <summary>
    /// The lookup runs again on every call rather than being cached, so each read or write reaches
    /// whatever metadata SerialCommsManager returns at that moment.
    /// </summary>
    protected SerialControllerMetaData GetMetaData()
    {
        return SerialCommsManager.Instance.GetMetaDataForController(controller);
    }
}

public class SerialControllerNameChangedCommandState : SerialControllerCommandState
{
    /// <summary>
    /// The constructor captures oldName; newName stays null until the caller sets it.
    /// </summary>
    public string oldName;
    public string newName;

    /// <summary>
    /// A name change does not stop the controller, unlike the connection settings below.
    /// </summary>
    public override void Apply()
    {
        GetMetaData().Name = newName;
        SendSelectionEvent();
    }

    public override void Revert()
    {
        GetMetaData().Name = oldName;
        SendSelectionEvent();
    }

    public override bool IsEquivilent()
    {
        // Strings compare by value, so renaming "Arm" to "Arm" is equivalent.
        return oldName == newName;
    }

    public SerialControllerNameChangedCommandState(CalveVan.SerialController controller)
    {
        this.controller = controller;
        oldName = GetMetaData().Name;
    }

    public override string GetName()
    {
        return "Driver Name";
    }
}

public class ControllerBaudRateChangedComandState : SerialControllerCommandState
{
    public int oldRate;
    public int newRate;

    /// <summary>
    /// portConnectionMetaData takes priority, and the Dynamixel branch is used only when it is
    /// null. If neither branch applies, nothing is written, but the controller is still stopped and
    /// the event still sent.
    /// </summary>
    public override void Apply()
    {
        if (GetMetaData().communicationTypeMetaData.portConnectionMetaData != null)
        {
            GetMetaData().communicationTypeMetaData.portConnectionMetaData.BaudRate = newRate;
        }
        else
        if (GetMetaData().communicationTypeMetaData is SerialCommunicationType_Dynamixel_MetaData)
        {
            (GetMetaData().communicationTypeMetaData as SerialCommunicationType_Dynamixel_MetaData).baudRate = newRate;
        }
        // The controller is stopped after the write, in both Apply and Revert.
        SerialCommsManager.Instance.StopController(controller);
        SendSelectionEvent();
    }

    public override void Revert()
    {
        if (GetMetaData().communicationTypeMetaData.portConnectionMetaData != null)
        {
            GetMetaData().communicationTypeMetaData.portConnectionMetaData.BaudRate = oldRate;
        }
        else
        if (GetMetaData().communicationTypeMetaData is SerialCommunicationType_Dynamixel_MetaData)
        {
            (GetMetaData().communicationTypeMetaData as SerialCommunicationType_Dynamixel_MetaData).baudRate = oldRate;
        }
        SerialCommsManager.Instance.StopController(controller);
        SendSelectionEvent();
    }

    public override bool IsEquivilent()
    {
        return newRate == oldRate;
    }

    public ControllerBaudRateChangedComandState(CalveVan.SerialController controller)
    {
        this.controller = controller;
        // This uses the same priority as Apply. When neither branch matches, oldRate keeps its
        // default of 0.
        if (GetMetaData().communicationTypeMetaData.portConnectionMetaData != null)
        {
            oldRate = GetMetaData().communicationTypeMetaData.portConnectionMetaData.BaudRate;
        }
        else
        if (GetMetaData().communicationTypeMetaData is SerialCommunicationType_Dynamixel_MetaData)
        {
            oldRate = (GetMetaData().communicationTypeMetaData as SerialCommunicationType_Dynamixel_MetaData).baudRate;
        }

    }

    public override string GetName()
    {
        return "Driver Baud Rate";
    }
}

public class ControllerMessageLengthChangedComandState : SerialControllerCommandState
{
    public int oldLength;
    public int newLength;

    public override void Apply()
    {
        // Only USB serial metadata is written here. For any other type the write is skipped, yet
        // the controller is still stopped.
        if (GetMetaData().communicationTypeMetaData is SerialCommunicationType_USBSerial_MetaData)
        {
            (GetMetaData().communicationTypeMetaData as SerialCommunicationType_USBSerial_MetaData).sharedSerialAPIMetadata.maxMessageLength = newLength;
        }
        SerialCommsManager.Instance.StopController(controller);
        SendSelectionEvent();
    }

    public override void Revert()
    {
        if (GetMetaData().communicationTypeMetaData is SerialCommunicationType_USBSerial_MetaData)
        {
            (GetMetaData().communicationTypeMetaData as SerialCommunicationType_USBSerial_MetaData).sharedSerialAPIMetadata.maxMessageLength = oldLength;
        }
        SerialCommsManager.Instance.StopController(controller);
        SendSelectionEvent();
    }

    public override bool IsEquivilent()
    {
        return oldLength == newLength;
    }

    public ControllerMessageLengthChangedComandState(CalveVan.SerialController controller)
    {
        this.controller = controller;
        // For metadata that is not USB serial, oldLength stays 0.
        if (GetMetaData().communicationTypeMetaData is SerialCommunicationType_USBSerial_MetaData)
        {
            oldLength = (GetMetaData().communicationTypeMetaData as SerialCommunicationType_USBSerial_MetaData).sharedSerialAPIMetadata.maxMessageLength;
        }
    }

    public override string GetName()
    {
        return "Driver Max Message Length";
    }
}

public class ControllerInMaxChangedCommandState : SerialControllerCommandState
{
    public int oldMax;
    public int newMax;

    public override void Apply()
    {
        // The shared block is reached without any type test, so the metadata must expose
        // sharedSerialAPIMetadata whatever its type.
        GetMetaData().communicationTypeMetaData.sharedSerialAPIMetadata.compressedIntMax = newMax;
        SerialCommsManager.Instance.StopController(controller);
        SendSelectionEvent();
    }

    public override void Revert()
    {
        GetMetaData().communicationTypeMetaData.sharedSerialAPIMetadata.compressedIntMax = oldMax;
        SerialCommsManager.Instance.StopController(controller);
        SendSelectionEvent();
    }

    public override bool IsEquivilent()
    {
        return oldMax == newMax;
    }

    public ControllerInMaxChangedCommandState(CalveVan.SerialController controller)
    {
        this.controller = controller;
        // The old value is read at construction; the caller fills in newMax before Apply.
        oldMax = GetMetaData().communicationTypeMetaData.sharedSerialAPIMetadata.compressedIntMax;
    }

    public override string GetName()
    {
        return "Driver Compressed Int Max";
    }
}

public class ControllerJITHzChangedCommandState : SerialControllerCommandState
{
    public int oldHz;
    public int newHz;

    public override void Apply()
    {
        // This is the JIT target in the shared block; the Dynamixel record below writes its own
        // JITHz field instead.
        GetMetaData().communicationTypeMetaData.sharedSerialAPIMetadata.targetInstantHz = newHz;
        SerialCommsManager.Instance.StopController(controller);
        SendSelectionEvent();
    }

    public override void Revert()
    {
        GetMetaData().communicationTypeMetaData.sharedSerialAPIMetadata.targetInstantHz = oldHz;
        SerialCommsManager.Instance.StopController(controller);
        SendSelectionEvent();
    }

    public override bool IsEquivilent()
    {
        return oldHz == newHz;
    }

    public ControllerJITHzChangedCommandState(CalveVan.SerialController controller)
    {
        this.controller = controller;
        oldHz = GetMetaData().communicationTypeMetaData.sharedSerialAPIMetadata.targetInstantHz;
    }

    public override string GetName()
    {
        return "Driver JIT Target Hz";
    }
}

public class ControllerDynamixelHzChangedCommandState : SerialControllerCommandState
{
    public int oldHz;
    public int newHz;

    /// <summary>
    /// There is no type test here. The metadata must be the Dynamixel type, because the as cast
    /// gives null otherwise and setting JITHz on null throws NullReferenceException.
    /// </summary>
    public override void Apply()
    {
        (GetMetaData().communicationTypeMetaData as SerialCommunicationType_Dynamixel_MetaData).JITHz = newHz;
        SerialCommsManager.Instance.StopController(controller);
        SendSelectionEvent();
    }

    public override void Revert()
    {
        (GetMetaData().communicationTypeMetaData as SerialCommunicationType_Dynamixel_MetaData).JITHz = oldHz;
        SerialCommsManager.Instance.StopController(controller);
        SendSelectionEvent();
    }

    public override bool IsEquivilent()
    {
        return oldHz == newHz;
    }

    public ControllerDynamixelHzChangedCommandState(CalveVan.SerialController controller)
    {
        this.controller = controller;
        // The constructor reads through the same cast, so that requirement already holds when the
        // record is created.
        oldHz = (GetMetaData().communicationTypeMetaData as SerialCommunicationType_Dynamixel_MetaData).JITHz;
    }

    public override string GetName()
    {
        return "Driver DYNAMIXEL Target Hz";
    }
}

/// <summary>
/// Like the Hz record, both Apply and Revert write through an unchecked as cast to the Dynamixel
/// metadata.
/// </summary>
public class ControllerDynamixeVerboseLogCommandState : SerialControllerCommandState
{
    public bool oldVerbose;
    public bool newVerbose;

    public override void Apply()
    {
        (GetMetaData().communicationTypeMetaData as SerialCommunicationType_Dynamixel_MetaData).verboseLog = newVerbose;
        SerialCommsManager.Instance.StopController(controller);
        SendSelectionEvent();
    }

    public override void Revert()
    {
        (GetMetaData().communicationTypeMetaData as SerialCommunicationType_Dynamixel_MetaData).verboseLog = oldVerbose;
        SerialCommsManager.Instance.StopController(controller);
        SendSelectionEvent();
    }

    public override bool IsEquivilent()
    {
        return oldVerbose == newVerbose;
    }

    /// <summary>
    /// Nothing is read from metadata here; the caller supplies both states.
    /// </summary>
    public ControllerDynamixeVerboseLogCommandState(CalveVan.SerialController controller, bool oldVerbose, bool newVerbose)
    {
        this.controller = controller;
        this.oldVerbose = oldVerbose;
        this.newVerbose = newVerbose;
    }

    public override string GetName()
    {
        return "Driver Dynamixel Verbose Log";
    }
}

public class ControllerCurveBufferSizeChangedCommandState : SerialControllerCommandState
{
    public int oldBufferSize;
    public int newBufferSize;

    public override void Apply()
    {
        // The buffer size is written and the controller stopped in that order, the same as the
        // other shared-block settings.
        GetMetaData().communicationTypeMetaData.sharedSerialAPIMetadata.curvesBufferSize = newBufferSize;
        SerialCommsManager.Instance.StopController(controller);
        SendSelectionEvent();
    }

    public override void Revert()
    {
        GetMetaData().communicationTypeMetaData.sharedSerialAPIMetadata.curvesBufferSize = oldBufferSize;
        SerialCommsManager.Instance.StopController(controller);
        SendSelectionEvent();
    }

    public override bool IsEquivilent()
    {
        return oldBufferSize == newBufferSize;
    }

    public ControllerCurveBufferSizeChangedCommandState(CalveVan.SerialController controller)
    {
        this.controller = controller;
        oldBufferSize = GetMetaData().communicationTypeMetaData.sharedSerialAPIMetadata.curvesBufferSize;
    }

    public override string GetName()
    {
        return "Curve Buffer Size";
    }
}

public class ControllerCurveLeadTimeChangedCommandState : SerialControllerCommandState
{
    public int oldLeadTime;
    public int newLeadTime;

    public override void Apply()
    {
        GetMetaData().communicationTypeMetaData.sharedSerialAPIMetadata.MaxCurveLeadTimeMS = newLeadTime;
        SerialCommsManager.Instance.StopController(controller);
        SendSelectionEvent();
    }

    public override void Revert()
    {
        GetMetaData().communicationTypeMetaData.sharedSerialAPIMetadata.MaxCurveLeadTimeMS = oldLeadTime;
        SerialCommsManager.Instance.StopController(controller);
        SendSelectionEvent();
    }

    public override bool IsEquivilent()
    {
        // Plain int equality: a lead time changed from 50 to 50 is equivalent.
        return oldLeadTime == newLeadTime;
    }

    public ControllerCurveLeadTimeChangedCommandState(CalveVan.SerialController controller)
    {
        this.controller = controller;
        oldLeadTime = GetMetaData().communicationTypeMetaData.sharedSerialAPIMetadata.MaxCurveLeadTimeMS;
    }

    public override string GetName()
    {
        return "Curve Lead Time";
    }
}

public class ControllerAllowInstantChangedCommandState : SerialControllerCommandState
{
    public bool oldAllowInstant;
    public bool newAllowInstant;

    public override void Apply()
    {
        GetMetaData().communicationTypeMetaData.sharedSerialAPIMetadata.allowInstant = newAllowInstant;
        SerialCommsManager.Instance.StopController(controller);
        SendSelectionEvent();
    }

    public override void Revert()
    {
        GetMetaData().communicationTypeMetaData.sharedSerialAPIMetadata.allowInstant = oldAllowInstant;
        SerialCommsManager.Instance.StopController(controller);
        SendSelectionEvent();
    }

    public override bool IsEquivilent()
    {
        return oldAllowInstant == newAllowInstant;
    }

    /// <summary>
    /// Both values come from the caller rather than from current metadata.
    /// </summary>
    public ControllerAllowInstantChangedCommandState(CalveVan.SerialController controller, bool oldAllow, bool newAllow)
    {
        this.controller = controller;
        oldAllowInstant = oldAllow;
        newAllowInstant = newAllow;
    }

    public override string GetName()
    {
        return "Controller Allow Instant";
    }
}

public class ControllerAllowSerialSyncChangedCommandState : SerialControllerCommandState
{
    public bool oldAllowSync;
    public bool newAllowSync;

    public override void Apply()
    {
        // The sync-curves flag lives in the shared block and follows the same write, stop, notify
        // sequence.
        GetMetaData().communicationTypeMetaData.sharedSerialAPIMetadata.allowSyncCurves = newAllowSync;
        SerialCommsManager.Instance.StopController(controller);
        SendSelectionEvent();
    }

    public override void Revert()
    {
        GetMetaData().communicationTypeMetaData.sharedSerialAPIMetadata.allowSyncCurves = oldAllowSync;
        SerialCommsManager.Instance.StopController(controller);
        SendSelectionEvent();
    }

    public override bool IsEquivilent()
    {
        return oldAllowSync == newAllowSync;
    }

    public ControllerAllowSerialSyncChangedCommandState(CalveVan.SerialController controller, bool oldAllow, bool newAllow)
    {
        this.controller = controller;
        oldAllowSync = oldAllow;
        newAllowSync = newAllow;
    }

    public override string GetName()
    {
        return "Controller Allow Serial Sync Curves";
    }
}

public class ControllerOffsetCurveTimeChangedCommandState : SerialControllerCommandState
{
    public bool oldOffset;
    public bool newOffset;

    public override void Apply()
    {
        GetMetaData().communicationTypeMetaData.sharedSerialAPIMetadata.offsetBySyncTime = newOffset;
        SerialCommsManager.Instance.StopController(controller);
        SendSelectionEvent();
    }

    public override void Revert()
    {
        GetMetaData().communicationTypeMetaData.sharedSerialAPIMetadata.offsetBySyncTime = oldOffset;
        SerialCommsManager.Instance.StopController(controller);
        SendSelectionEvent();
    }

    public override bool IsEquivilent()
    {
        return oldOffset == newOffset;
    }

    /// <summary>
    /// Both offset flags are passed in, so the record does not depend on when the metadata was last
    /// changed.
    /// </summary>
    public ControllerOffsetCurveTimeChangedCommandState(CalveVan.SerialController controller, bool oldOffset, bool newOffset)
    {
        this.controller = controller;
        this.oldOffset = oldOffset;
        this.newOffset = newOffset;
    }

    public override string GetName()
    {
        return "Controller Offset Curve by Sync Time";
    }
}

public class ControllerJITTimeStampsChangedCommandState : SerialControllerCommandState
{
    public bool oldTimeStamps;
    public bool newTimeStamps;

    public override void Apply()
    {
        GetMetaData().communicationTypeMetaData.sharedSerialAPIMetadata.includeJITTimeStamps = newTimeStamps;
        SerialCommsManager.Instance.StopController(controller);
        SendSelectionEvent();
    }

    public override void Revert()
    {
        GetMetaData().communicationTypeMetaData.sharedSerialAPIMetadata.includeJITTimeStamps = oldTimeStamps;
        SerialCommsManager.Instance.StopController(controller);
        SendSelectionEvent();
    }

    public override bool IsEquivilent()
    {
        return oldTimeStamps == newTimeStamps;
    }

    /// <summary>
    /// Both time-stamp flags come from the caller, the same as the other boolean records.
    /// </summary>
    public ControllerJITTimeStampsChangedCommandState(CalveVan.SerialController controller, bool oldTimeStamps, bool newTimeStamps)
    {
        this.controller = controller;
        this.oldTimeStamps = oldTimeStamps;
        this.newTimeStamps = newTimeStamps;
    }

    public override string GetName()
    {
        return "Controller JIT Time Stamps";
    }
}


public class ControllerLiveOnLaunchChangedCommandState : SerialControllerCommandState
{
    public bool oldValue;
    public bool newValue;

    public override void Apply()
    {
        // Only the per-controller flag changes; the controller is not stopped.
        GetMetaData().LiveOnLaunch = newValue;

        SendSelectionEvent();
    }

    public override void Revert()
    {
        GetMetaData().LiveOnLaunch = oldValue;

        SendSelectionEvent();
    }

    public override bool IsEquivilent()
    {
        return oldValue == newValue;
    }

    public ControllerLiveOnLaunchChangedCommandState(CalveVan.SerialController controller)
    {
        this.controller = controller;
        oldValue = GetMetaData().LiveOnLaunch;
    }

    public override string GetName()
    {
        return "Driver Live On Launch";
    }
}
/// <summary>
/// This record targets ProjectDefaults, not a controller. Its constructor never assigns controller,
/// so the selection event carries whatever the public controller field holds.
/// </summary>
public class MasterLiveOnLaunchChangedCommandState : SerialControllerCommandState
{
    public bool oldValue;
    public bool newValue;

    public override void Apply()
    {
        ProjectDefaults.Instance.defaults.liveOnLaunch = newValue;

        SendSelectionEvent();
    }

    public override void Revert()
    {
        ProjectDefaults.Instance.defaults.liveOnLaunch = oldValue;

        SendSelectionEvent();
    }

    public override bool IsEquivilent()
    {
        return oldValue == newValue;
    }

    public MasterLiveOnLaunchChangedCommandState()
    {
        // The old value is read from the project defaults at construction; the caller fills in
        // newValue.
        oldValue = ProjectDefaults.Instance.defaults.liveOnLaunch;
    }

    public override string GetName()
    {
        return "Master Live On Launch";
    }
}

public class ControllerSearchQueryChangedCommandState : SerialControllerCommandState
{
    public string oldQuery;
    public string newQuery;

    public override void Apply()
    {
        // portConnectionMetaData must be present, since both the constructor and Apply read
        // through it. The controller is not stopped for a query change.
        GetMetaData().communicationTypeMetaData.portConnectionMetaData.SearchQuery = newQuery;

        SendSelectionEvent();
    }

    public override void Revert()
    {
        GetMetaData().communicationTypeMetaData.portConnectionMetaData.SearchQuery = oldQuery;

        SendSelectionEvent();
    }

    public override bool IsEquivilent()
    {
        return oldQuery == newQuery;
    }

    public ControllerSearchQueryChangedCommandState(CalveVan.SerialController controller)
    {
        this.controller = controller;
        oldQuery = GetMetaData().communicationTypeMetaData.portConnectionMetaData.SearchQuery;
    }

    public override string GetName()
    {
        return "Driver Search Query";
    }
}

public class ControllerSearchTypeChangedCommandState : SerialControllerCommandState
{
    public USBPortConnectionMetaData.PortStrategy oldPortStrategy;
    public USBPortConnectionMetaData.PortStrategy newPortStrategy;

    public override void Apply()
    {
        // Here the controller is stopped before the strategy is written, the reverse of the order
        // in the other stopping records.
        SerialCommsManager.Instance.StopController(controller);
        GetMetaData().communicationTypeMetaData.portConnectionMetaData.portStrategy = newPortStrategy;

        SendSelectionEvent();
    }

    public override void Revert()
    {
        SerialCommsManager.Instance.StopController(controller);
        GetMetaData().communicationTypeMetaData.portConnectionMetaData.portStrategy = oldPortStrategy;

        SendSelectionEvent();
    }

    public override bool IsEquivilent()
    {
        // Enum comparison, so choosing the current strategy again gives an equivalent record.
        return oldPortStrategy == newPortStrategy;
    }

    public ControllerSearchTypeChangedCommandState(CalveVan.SerialController controller)
    {
        this.controller = controller;
        oldPortStrategy = GetMetaData().communicationTypeMetaData.portConnectionMetaData.portStrategy;
    }

    public override string GetName()
    {
        return "Driver USB Port Strategy";
    }
}
