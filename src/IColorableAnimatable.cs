/*
 * Exposes the animatable behind a colorable object.
 */
using CalveVan;
using UnityEngine;

public interface IColorableAnimatable
{
    IAnimatable Animatable { get; }
}
