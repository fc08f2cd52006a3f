/*
 * Per-object tooltip content: image, title, modifier keys with a hot key, and a description,
 * handed to TooltipManager's template when shown.
 */
using System.Collections.Generic;
using UnityEngine;

public class TooltipSerializedData : MonoBehaviour
{
    public Sprite sprite;
    public string titleText;

    public enum ModKey
    {
        CommandCntrl,
        Shift,
        Alt,
    }

    public List<ModKey> modKeys;
    public string hotKey;

    [TextArea(2, 20)]
    public string descriptionText;
}
