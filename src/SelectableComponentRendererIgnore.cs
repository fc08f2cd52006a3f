using UnityEngine;

/// <summary>
/// Marks a renderer of a build component model that is not part of the component's look, so it is
/// left out of colouring and outlines when the model is used as a custom model.
/// </summary>
public class SelectableComponentRendererIgnore : MonoBehaviour
{
}
