// Stand-in for Newtonsoft's Unity converters: as the package does on load, gives JsonConvert default settings that hold the converters for the Unity value types.
using System.Runtime.CompilerServices;

namespace Newtonsoft.Json.Converters
{
    internal static class UnityConvertersDefaults
    {
        [ModuleInitializer]
        internal static void Register()
        {
            if (JsonConvert.DefaultSettings == null)
            {
                JsonConvert.DefaultSettings = () => new JsonSerializerSettings
                {
                    Converters = { new VectorConverter(), new QuaternionConverter(), new ColorConverter() }
                };
            }
        }
    }
}
