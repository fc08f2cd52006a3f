/// <summary>
/// Lists three animation view modes: Dope, Graph and Simulate.
/// </summary>
public enum ActiveAnimationView
{
    Dope,
    Graph,
    Simulate
}
