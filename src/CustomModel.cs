using Newtonsoft.Json;
using JalveVio.Bottango.Articulation;
using UnityEngine;

/// <summary>
/// A structure made from one node of an imported 3D model. mediaPath names the model file and
/// ModelInternalPath the node inside it; the node's mesh is drawn by CustomModelView.
/// </summary>
public class CustomModel : Structure
{
    public MediaPath mediaPath;

    /// <summary>
    /// True to draw the model's own materials, false to colour it like other parts.
    /// </summary>
    public bool useImportedMaterial = true;

    /// <summary>
    /// The top node of its model.
    /// </summary>
    [JsonIgnore]
    public bool isRoot
    {
        get { return ModelInternalPath != null && ModelInternalPath.GetParentPath() == null; }
    }

    /// <summary>
    /// A node whose subtree has been collapsed into it, so it draws its children's meshes too.
    /// </summary>
    [JsonIgnore]
    public bool isCollapsePoint
    {
        get
        {
            CustomModelMedia media = mediaPath == null ? null : CustomModelManager.Instance.GetCustomModelMediaForPath(mediaPath);
            return media != null && ModelInternalPath != null && media.PointIsCollapsePoint(ModelInternalPath);
        }
    }

    public override void AttachView(GameObject instantiatedView, PartSpawnArguments arguments)
    {
        partView = instantiatedView.AddComponent<CustomModelView>();

        if (Name == string.Empty)
        {
            Name = ModelInternalPath != null ? ModelInternalPath.GetName() : "Model";
        }

        base.AttachView(instantiatedView, arguments);
    }

    public override Part CreateDuplicate()
    {
        return new CustomModel();
    }

    public override void DeepCopyFieldsOntoPart(Part clone, bool rename)
    {
        base.DeepCopyFieldsOntoPart(clone, rename);
        (clone as CustomModel).mediaPath = mediaPath;
        (clone as CustomModel).useImportedMaterial = useImportedMaterial;
    }
}
