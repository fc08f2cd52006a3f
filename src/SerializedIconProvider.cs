using System;
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Icons by key, set up in the inspector. A part's icon is found by the name of its type, then of
/// each base type in turn, so a kind of part without its own icon shows its base kind's icon.
/// </summary>
public class SerializedIconProvider : MonoBehaviour
{
    [Serializable]
    public class IconEntry
    {
        public string key;
        public Sprite icon;
    }

    public List<IconEntry> icons = new List<IconEntry>();
    public Sprite defaultIcon;

    public Sprite GetIcon(string key)
    {
        foreach (IconEntry entry in icons)
        {
            if (entry.key == key)
            {
                return entry.icon;
            }
        }
        return null;
    }

    public Sprite GetIcon(Part part)
    {
        for (Type type = part?.GetType(); type != null && type != typeof(object); type = type.BaseType)
        {
            Sprite icon = GetIcon(type.Name);
            if (icon != null)
            {
                return icon;
            }
        }
        return defaultIcon;
    }

    /// <summary>
    /// Shows the part's icon on the image; the image is hidden when there is no icon for it.
    /// </summary>
    public void SetIcon(Image image, Part part)
    {
        if (image == null)
        {
            return;
        }
        Sprite icon = GetIcon(part);
        image.sprite = icon;
        image.enabled = icon != null;
    }
}
