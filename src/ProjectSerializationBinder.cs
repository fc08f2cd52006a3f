using System;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Serialization;

/// <summary>
/// Names the core library "mscorlib" in a project file, as the save-version steps read and write it
/// (the program's own types carry its assembly name, Assembly-CSharp). Engine types named after the
/// engine's assemblies ("UnityEngine", "UnityEngine.CoreModule" ...) are read from the assembly that
/// holds them here.
/// </summary>
public class ProjectSerializationBinder : DefaultSerializationBinder
{
    private const string SAVED_CORE_LIBRARY = "mscorlib";

    private static readonly string runtimeCoreLibrary = typeof(object).Assembly.GetName().Name;
    private static readonly string engineLibrary = typeof(UnityEngine.Color).Assembly.GetName().Name;

    public override void BindToName(Type serializedType, out string assemblyName, out string typeName)
    {
        base.BindToName(serializedType, out assemblyName, out typeName);
        assemblyName = assemblyName?.Replace(runtimeCoreLibrary + ",", SAVED_CORE_LIBRARY + ",");
        typeName = typeName?.Replace(runtimeCoreLibrary + ",", SAVED_CORE_LIBRARY + ",");
    }

    public override Type BindToType(string assemblyName, string typeName)
    {
        if (assemblyName != null && Regex.IsMatch(assemblyName, @"^UnityEngine[\w.]*$"))
        {
            assemblyName = engineLibrary;
        }
        return base.BindToType(assemblyName, Regex.Replace(typeName, @", UnityEngine[\w.]*(?=\])", ", " + engineLibrary));
    }
}
