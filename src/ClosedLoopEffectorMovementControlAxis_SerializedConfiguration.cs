/// <summary>
/// Settings of following a closed-loop effector's reported position.
/// </summary>
public class ClosedLoopEffectorMovementControlAxis_SerializedConfiguration : ILiveControlAxisSerializedConfiguration
{
    /// <summary>
    /// Defaults to 0. It is passed to the smoother on every GetTarget call.
    /// </summary>
    public float smoothingMaster = 0;

    public ILiveControlAxisSerializedConfiguration Clone()
    {
        // A shallow copy is complete, since the only field is a float.
        var clone = (ClosedLoopEffectorMovementControlAxis_SerializedConfiguration)MemberwiseClone();
        return clone;
    }

    public int GetNumberOfDisconnectedBindings()
    {
        // Always reports one binding still to connect.
        return 1;
    }

    public string GetBindingDescription(int binding)
    {
        return "";
    }
}
