/// <summary>
/// These overloads are inclusive at both ends. They assume min &lt;= max; if not, any value below
/// min returns min.
/// </summary>
public static class MathExtensionClamp
{
    /// <summary>
    /// Restricts a value to be within a specified range.
    /// </summary>
    public static int Clamp(int value, int min, int max)
    {
        if (value < min)
        {
            return min;
        }
        else if (value > max)
        {
            return max;
        }
        return value;
    }

    public static long Clamp(long value, long min, long max)
    {
        if(value < min)
        {
            return min;
        }
        else if (value > max)
        {
            return max;
        }
        return value;
    }
}
