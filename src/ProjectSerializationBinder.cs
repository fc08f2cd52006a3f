using System;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Serialization;

/// <summary>
/// Names the types in a project file as the save-version steps read and write them: the program
/// under its own assembly name and the core library as "mscorlib". Engine types named after the
/// engine's assemblies ("UnityEngine", "UnityEngine.CoreModule" ...) are read from the assembly that
/// holds them here.
/// </summary>
public class ProjectSerializationBinder : DefaultSerializationBinder
{
    private const string CORE_LIBRARY = "mscorlib";

    private static readonly string coreLibrary = typeof(object).Assembly.GetName().Name;
    private static readonly string engineLibrary = typeof(UnityEngine.Color).Assembly.GetName().Name;

    public override void BindToName(Type serializedType, out string assemblyName, out string typeName)
    {
        base.BindToName(serializedType, out assemblyName, out typeName);
        assemblyName = assemblyName?.Replace(coreLibrary + ",", CORE_LIBRARY + ",");
        typeName = typeName?.Replace(coreLibrary + ",", CORE_LIBRARY + ",");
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
