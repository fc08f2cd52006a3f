/// <summary>
/// Values returned by IHardwareEffector.GetEffectorStatus, from MasterNotLive through
/// LiveAndSynced.
/// </summary>
public enum EffectorStatus
{
    MasterNotLive,
    DriverNotLive,
    EffectorNotLive,
    LiveAndDesynced,
    LiveAndSynced
}
