/// <summary>
/// Four indicator colors: red, yellow, green and purple.
/// </summary>
public enum StatusIndicatiorColor
{
    Red,
    Yellow,
    Green,
    Purple,
}
