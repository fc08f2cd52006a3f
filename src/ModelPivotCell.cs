/*
 * Binds six numeric inputs to the pivot offset stored for one part's point inside a custom model's
 * media. Configure looks up the part's root model and its media once. It then gives each input a
 * getter that reads the stored offset, and a setter that rewrites the offset through
 * SetPivotOffsetForPoint and then sends UIEvent_ModelPivotChanged. The three position inputs work
 * on Vector3 components directly, while the three rotation inputs go through Euler angles in
 * degrees. Reads show 0 and writes are ignored whenever the part is not Locked or no media was
 * found.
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

public class ModelPivotCell : BaseMenu
{
	public StudioFloatInputField posX;
	public StudioFloatInputField posY;
	public StudioFloatInputField posZ;

	public StudioFloatInputField rotX;
	public StudioFloatInputField rotY;
	public StudioFloatInputField rotZ;

	/// <summary>
	/// Part whose pivot is being edited; the input lambdas capture the Configure parameter of the
	/// same name rather than this field.
	/// </summary>
	Part target;

	public void Configure(Part target)
	{
		base.Configure();

		this.target = target;

		// Media stays null when the part has no custom root model, and then every input below
		// reads 0 and ignores what is entered.
		CustomModel root =CustomModelManager.Instance.GetRootForPart(target);

		CustomModelMedia media= null;
		if (root != null)
		{
			media = CustomModelManager.Instance.GetCustomModelMediaForPath(root.mediaPath);
		}

		// Getter: a point with no stored offset for its ModelInternalPath falls back to 0 through
		// the null-conditional and ?? chain.
		posX.Configure(() =>
		{
			if(target.Locked)
			{
				if (media != null) 
				{
					return media.GetPivotOffsetForPoint(target.ModelInternalPath)?.positionOffset.x ?? 0;
				} 
				else 
				{
					return 0;
				}
			}
			else
			{
				return 0;
			}
		},
		(f) => {
			// Setter: the offset is read fresh on each edit, so the other two position components
			// and the rotation are kept as stored; for a point with no offset yet, entering 2
			// stores position (2, 0, 0) with identity rotation.
			if (target.Locked)
			{
				if (media != null)
				{
					CustomModelPivotOffset offsetInfo = media.GetPivotOffsetForPoint(target.ModelInternalPath);
					Vector3 position = Vector3.zero;
					Quaternion rotation = Quaternion.identity;
					if (offsetInfo != null)
					{
						position = offsetInfo.positionOffset;
						rotation = offsetInfo.rotationOffset;
					}

					position.x = f;

					media.SetPivotOffsetForPoint(target.ModelInternalPath, position, rotation);

					// Sent after the media already holds the new offset, so a listener that reads
					// it gets the edited value.
					EventsManager.Instance.SendEvent(new UIEvent_ModelPivotChanged(target));
				}
			}
		}, () => 
		{
			return null;
		},
		(ICommandState command, float f) => { },
		null);

		posY.Configure(() =>
		{
			if (target.Locked)
			{
				if (media != null)
				{
					return media.GetPivotOffsetForPoint(target.ModelInternalPath)?.positionOffset.y ?? 0;
				}
				else
				{
					return 0;
				}
			}
			else
			{
				return 0;
			}
		},
		(f) => {
			if (target.Locked)
			{
				if (media != null)
				{
					CustomModelPivotOffset offsetInfo = media.GetPivotOffsetForPoint(target.ModelInternalPath);
					Vector3 position = Vector3.zero;
					Quaternion rotation = Quaternion.identity;
					if (offsetInfo != null)
					{
						position = offsetInfo.positionOffset;
						rotation = offsetInfo.rotationOffset;
					}

					position.y = f;

					media.SetPivotOffsetForPoint(target.ModelInternalPath, position, rotation);

					EventsManager.Instance.SendEvent(new UIEvent_ModelPivotChanged(target));
				}
			}
		}, () => 
		{
			return null;
		},
		(ICommandState command, float f) => { },
		null);

		posZ.Configure(() =>
		{
			if (target.Locked)
			{
				if (media != null)
				{
					return media.GetPivotOffsetForPoint(target.ModelInternalPath)?.positionOffset.z ?? 0;
				}
				else
				{
					return 0;
				}
			}
			else
			{
				return 0;
			}
		},
		(f) => {
			if (target.Locked)
			{
				if (media != null)
				{
					CustomModelPivotOffset offsetInfo = media.GetPivotOffsetForPoint(target.ModelInternalPath);
					Vector3 position = Vector3.zero;
					Quaternion rotation = Quaternion.identity;
					if (offsetInfo != null)
					{
						position = offsetInfo.positionOffset;
						rotation = offsetInfo.rotationOffset;
					}

					position.z = f;

					media.SetPivotOffsetForPoint(target.ModelInternalPath, position, rotation);


					EventsManager.Instance.SendEvent(new UIEvent_ModelPivotChanged(target));
				}
			}
		}, () => 
		{
			return null;
		},
		(ICommandState command, float f) => { },
		null);


		// Rotation inputs show Euler angles in degrees as Unity returns them from eulerAngles,
		// each between 0 and 360, so a rotation set as -30 degrees about X reads back as 330.
		rotX.Configure(() =>
		{
			if (target.Locked)
			{
				if (media != null)
				{
					return media.GetPivotOffsetForPoint(target.ModelInternalPath)?.rotationOffset.eulerAngles.x ?? 0;
				}
				else
				{
					return 0;
				}
			}
			else
			{
				return 0;
			}
		},
		(f) => {
			if (target.Locked)
			{
				if (media != null)
				{
					// The stored quaternion is turned into Euler angles, one component is
					// replaced, and the quaternion is rebuilt with Quaternion.Euler; the other two
					// angles go through that round trip and can come back as an equivalent but
					// different triple.
					CustomModelPivotOffset offsetInfo = media.GetPivotOffsetForPoint(target.ModelInternalPath);
					Vector3 position = Vector3.zero;
					Vector3 rotation = Vector3.zero;
					if (offsetInfo != null)
					{
						position = offsetInfo.positionOffset;
						rotation = offsetInfo.rotationOffset.eulerAngles;
					}

					rotation.x = f;

					media.SetPivotOffsetForPoint(target.ModelInternalPath, position, Quaternion.Euler(rotation));

					EventsManager.Instance.SendEvent(new UIEvent_ModelPivotChanged(target));
				}
			}
		}, () => 
		{
			return null;
		},
		(ICommandState command, float f) => { },
		null);

		rotY.Configure(() =>
		{
			if (target.Locked)
			{
				if (media != null)
				{
					return media.GetPivotOffsetForPoint(target.ModelInternalPath)?.rotationOffset.eulerAngles.y ?? 0;
				}
				else
				{
					return 0;
				}
			}
			else
			{
				return 0;
			}
		},
		(f) => {
			if (target.Locked)
			{
				if (media != null)
				{
					CustomModelPivotOffset offsetInfo = media.GetPivotOffsetForPoint(target.ModelInternalPath);
					Vector3 position = Vector3.zero;
					Vector3 rotation = Vector3.zero;
					if (offsetInfo != null)
					{
						position = offsetInfo.positionOffset;
						rotation = offsetInfo.rotationOffset.eulerAngles;
					}

					rotation.y = f;

					media.SetPivotOffsetForPoint(target.ModelInternalPath, position, Quaternion.Euler(rotation));

					EventsManager.Instance.SendEvent(new UIEvent_ModelPivotChanged(target));
				}
			}
		}, () => 
		{
			return null;
		},
		(ICommandState command, float f) => { },
		null);

		// Z follows the same read-and-rebuild path as X and Y; a point without an offset starts
		// from zero angles and zero position.
		rotZ.Configure(() =>
		{
			if (target.Locked)
			{
				if (media != null)
				{
					return media.GetPivotOffsetForPoint(target.ModelInternalPath)?.rotationOffset.eulerAngles.z ?? 0;
				}
				else
				{
					return 0;
				}
			}
			else
			{
				return 0;
			}
		},
		(f) => {
			if (target.Locked)
			{
				if (media != null)
				{
					CustomModelPivotOffset offsetInfo = media.GetPivotOffsetForPoint(target.ModelInternalPath);
					Vector3 position = Vector3.zero;
					Vector3 rotation = Vector3.zero;
					if (offsetInfo != null)
					{
						position = offsetInfo.positionOffset;
						rotation = offsetInfo.rotationOffset.eulerAngles;
					}

					rotation.z = f;

					media.SetPivotOffsetForPoint(target.ModelInternalPath, position, Quaternion.Euler(rotation));

					EventsManager.Instance.SendEvent(new UIEvent_ModelPivotChanged(target));
				}
			}
		}, () => 
		{
			return null;
		},
		(ICommandState command, float f) => { },
		null);
	}
}
