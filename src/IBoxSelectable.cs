using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Area that can report which selectables lie inside a dragged selection box.
/// </summary>
public interface IBoxSelectable
{
    HashSet<ISelectable> GetSelectables(Vector2 startPos, Vector2 endPos);
}
