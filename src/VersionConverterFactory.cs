/// <summary>
/// The converter that starts the old save-version chain at a file's version ("pre0", "0" .. "11").
/// </summary>
public static class VersionConverterFactory
{
    public static IVersonConverter GetVersonConverter(string saveVersion)
    {
        // The version string must match a converter's VERSION constant exactly, and each call
        // builds a new converter, so no converter state is shared between loads.
        switch (saveVersion)
        {
            case VersionConverter_Pre0.VERSION: return new VersionConverter_Pre0();
            case VersionConverter_0.VERSION: return new VersionConverter_0();
            case VersionConverter_1.VERSION: return new VersionConverter_1();
            case VersionConverter_2.VERSION: return new VersionConverter_2();
            case VersionConverter_3.VERSION: return new VersionConverter_3();
            case VersionConverter_4.VERSION: return new VersionConverter_4();
            case VersionConverter_5.VERSION: return new VersionConverter_5();
            case VersionConverter_6.VERSION: return new VersionConverter_6();
            case VersionConverter_7.VERSION: return new VersionConverter_7();
            case VersionConverter_8.VERSION: return new VersionConverter_8();
            case VersionConverter_9.VERSION: return new VersionConverter_9();
            case VersionConverter_10.VERSION: return new VersionConverter_10();
            case VersionConverter_11.VERSION: return new VersionConverter_11();
            default:
                // A null, empty or unknown version is logged as a warning and read with the oldest
                // converter, so loading goes on instead of stopping.
                CalveVan.Utils.Log("Unknown save version " + saveVersion + ", reading it as pre0", CalveVan.LogLevel.Warning);
                return new VersionConverter_Pre0();
        }
    }
}
