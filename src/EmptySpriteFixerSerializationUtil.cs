/*
 * Asset type, created from the UiUtil/FixSprite menu, that holds a single Sprite reference.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "FixSpriteSerialization", menuName = "UiUtil/FixSprite", order = 1)]
public class EmptySpriteFixerSerializationUtil : ScriptableObject
{
    public Sprite sprite;
}
