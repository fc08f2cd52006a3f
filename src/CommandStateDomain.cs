/// <summary>
/// Domains a command state reports through ICommandState.GetDomain, including Any.
/// </summary>
public enum CommandStateDomain
{
    Configure,
    Animate,
    Driver,
    Media,
    Any
}
