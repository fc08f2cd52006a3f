/*
 * Shows and edits whether one part is visible while its model is soloed, keeping the part's flag,
 * a cross indicator and the soloed media's hidden-point list in step.
 */
using UnityEngine;
using UnityEngine.UI;
using JalveVio.Core;
using JalveVio.Bottango;
using JalveVio.Bottango.UI;
using JalveVio.Core.UI;
using JalveVio.Core.Events;
using JalveVio.Core.Transitionable;
using JalveVio.Bottango.Articulation;

public class ModelSoloVisibilityCell : BaseMenu
{
	public JalveVioToggle visibiltyToggle;
	public TransitionableObject visibilityCross;

	Part target;
    public void Configure(Part target)
	{
		this.target = target;

		if (!target.Visible)
		{
			visibiltyToggle.SetState(false, false);
			visibilityCross.Show(false);
		}
		else
		{
			visibiltyToggle.SetState(true, false);
			visibilityCross.Hide(false);
		}
	}

	/// <summary>
	/// The cross is shown exactly when the part is hidden; the soloed model's media then adds the
	/// part's ModelInternalPath to its hidden points, or drops it when the part is shown again.
	/// </summary>
	public void ChangeVisibility(bool visibile)
	{
		target.Visible = visibile;
		EventsManager.Instance.SendEvent(new UIEvent_PartVisibilityChanged(target));

		if(visibile)
		{
			visibilityCross.Hide();
		}
		else
		{
			visibilityCross.Show();
		}

		CustomModelMedia media = CustomModelManager.Instance.soloedModel;
		if (visibile)
		{
			media.RemoveHiddenPoint(target.ModelInternalPath);
		}
		else
		{
			media.AddHiddenPoint(target.ModelInternalPath);
		}
	}
}
