using JalveVio.Bottango.UI;
using JalveVio.Core.UI;
using UnityEngine;

/// <summary>
/// A subcell for the media menu to display a custom model and allow the user to edit it
/// </summary>
public class MediaSubcellEditableModel : MediaSubcell {

    public JalveVioButton editButton;
    /// <summary>
    /// The edit button is usable only while the custom model manager reports the model as valid.
    /// </summary>
    public override void UpdateView() {
        base.UpdateView();
        editButton.desiredInteractableState = CustomModelManager.Instance.MediaIsValid(mediaPath).isValid;
    }

    public void HandleEditClicked() {
        CustomModelManager.Instance.SoloModel(mediaPath);
    }
}
