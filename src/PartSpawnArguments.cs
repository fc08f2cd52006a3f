using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using UnityEngine;

/// <summary>
/// What the PartSpawner needs to create or restore one part and configure its view.
/// </summary>
public class PartSpawnArguments
{
    public Part part;
    public Part parent;
    /// <summary>
    /// False when an existing part is restored (undo, file load): views then keep its values.
    /// </summary>
    public bool isNew = true;
    public Vector3 localPos = Vector3.zero;
    public Quaternion localRot = Quaternion.identity;
    public int? desiredIndex = null;
    /// <summary>
    /// Parts moved under the new part once it exists (inserting a joint above them).
    /// </summary>
    public List<Part> childrenToReparent = new List<Part>();
}
