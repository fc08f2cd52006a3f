using System.Collections.Generic;
using Newtonsoft.Json.Linq;

/// <summary>
/// One step of the old save-version chain (pre0 up to 11), with the JSON helpers the steps share.
/// UpconvertRecursive runs this step and then every later one.
/// </summary>
public abstract class BaseVersionConverter : IVersonConverter
{
    protected abstract string MyVersion { get; }

    public abstract void ConvertToNext(JObject jObject);

    public abstract IVersonConverter GetNextConverter();

    public void UpconvertRecursive(JObject jObject)
    {
        CalveVan.Utils.Log("Upconverting project from save version " + MyVersion, CalveVan.LogLevel.Info);
        ConvertToNext(jObject);
        IVersonConverter next = GetNextConverter();
        if (next != null)
        {
            next.UpconvertRecursive(jObject);
        }
    }

    /// <summary>
    /// Every object in the tree (the root included) whose "$type" is exactly typeName.
    /// </summary>
    protected List<JObject> GetAllJObjectsOfType(JObject root, string typeName)
    {
        List<JObject> found = new List<JObject>();
        if ((string)root.Property("$type") == typeName)
        {
            found.Add(root);
        }
        foreach (JToken token in root.Descendants())
        {
            if (token is JObject jObject && jObject.Property("$type") != null && (string)jObject.Property("$type") == typeName)
            {
                found.Add(jObject);
            }
        }
        return found;
    }

    /// <summary>
    /// One past the highest "$id" in the tree, so an object added with it does not clash.
    /// </summary>
    protected int GetNextRefId(JObject root)
    {
        int highest = 0;
        foreach (JToken token in root.DescendantsAndSelf())
        {
            if (token is JProperty property && property.Name == "$id" && int.TryParse(property.Value.ToString(), out int id) && id > highest)
            {
                highest = id;
            }
        }
        return highest + 1;
    }

    protected string GetAndRemoveString(JObject jObject, string name)
    {
        JToken value = jObject.GetValue(name);
        jObject.Remove(name);
        return value == null || value.Type == JTokenType.Null ? null : value.ToString();
    }

    protected int? GetAndRemoveInt(JObject jObject, string name)
    {
        JToken value = jObject.GetValue(name);
        jObject.Remove(name);
        return value == null || value.Type == JTokenType.Null ? (int?)null : (int)value;
    }

    protected bool? GetAndRemoveBool(JObject jObject, string name)
    {
        JToken value = jObject.GetValue(name);
        jObject.Remove(name);
        return value == null || value.Type == JTokenType.Null ? (bool?)null : (bool)value;
    }

    /// <summary>
    /// Gives a property a new name in place, keeping its value and position.
    /// </summary>
    protected void Rename(JObject jObject, string oldName, string newName)
    {
        JProperty property = jObject.Property(oldName);
        if (property != null)
        {
            property.Replace(new JProperty(newName, property.Value));
        }
    }

    /// <summary>
    /// Every "$type" equal to oldType in the tree becomes newType.
    /// </summary>
    protected void ChangeAllChildTypes(JObject root, string oldType, string newType)
    {
        foreach (JObject jObject in GetAllJObjectsOfType(root, oldType))
        {
            jObject["$type"] = newType;
        }
    }
}
