/*
 * Keeps a row of color preset buttons in step with the project-wide preset list, newest first. The
 * list in ProjectDefaults and instantiatedPresetButtons are kept in the same order, and
 * buttonsToColors maps each button back to its color so a click can set the picker. The picker's
 * value-changed listener only updates the create-preset swatch.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.UI.Extensions.ColorPicker;

public class NewColorPresets : MonoBehaviour {

	[SerializeField]
	int maxPresets = 16;
	[SerializeField]
	ColorPickerControl picker;
	[SerializeField]
	GameObject presetPrefab;
	[SerializeField]
	Image createPresetImage;
	[SerializeField]
	RectTransform layout;
	[SerializeField]
	GameObject clearAllButton;

	List<GameObject> instantiatedPresetButtons = new List<GameObject>();
	Dictionary<GameObject, Color> buttonsToColors = new Dictionary<GameObject, Color>();

	public void Configure()
	{
		picker.onValueChanged.AddListener(ColorChanged);

		createPresetImage.color = picker.CurrentColor;

		// The prefab is a hidden template inside the layout; only its clones are activated.
		presetPrefab.gameObject.SetActive(false);

		//load all the preset colors
		for (int i = 0; i < ProjectDefaults.Instance.defaults.colorPresets.Count; i++)
		{
			SpawnButton(i, ProjectDefaults.Instance.defaults.colorPresets[i]);
		}

		clearAllButton.SetActive(ProjectDefaults.Instance.defaults.colorPresets.Count > 0);
	}


	public void OnDestroy()
	{
		if(picker != null)
		{
			picker.onValueChanged.RemoveListener(ColorChanged);
		}
	}

	public void HandleCreatePresetClicked()
	{
		List<Color> colors = ProjectDefaults.Instance.defaults.colorPresets;

		// At the cap, the oldest preset at the end is dropped before the new one goes in front:
		// with 16 of 16 presets, adding another leaves the count at 16.
		if (colors.Count >= maxPresets)
		{
			colors.RemoveAt(colors.Count-1);
			GameObject gameObject = instantiatedPresetButtons[instantiatedPresetButtons.Count-1];
			Destroy(gameObject);
			instantiatedPresetButtons.Remove(gameObject);
			buttonsToColors.Remove(gameObject);
		}

		clearAllButton.SetActive(true);

		SpawnButton(0, picker.CurrentColor);
		colors.Insert(0, picker.CurrentColor);
	}

    void SpawnButton(int index, Color color)
    {
		GameObject gameObject = Instantiate(presetPrefab, presetPrefab.transform.parent);
		// Offset by one so the parent's first child keeps position 0, ahead of every preset.
		gameObject.transform.SetSiblingIndex(index + 1);
		gameObject.gameObject.SetActive(true);

		gameObject.GetComponent<Image>().color = color;

		instantiatedPresetButtons.Insert(index, gameObject);
		buttonsToColors.Add(gameObject, color);

		LayoutRebuilder.ForceRebuildLayoutImmediate(layout);
	}

	public void ClearAll()
    {
		ProjectDefaults.Instance.defaults.colorPresets = new List<Color>();

		foreach (GameObject button in instantiatedPresetButtons)
        {
			Destroy(button);
        }
		instantiatedPresetButtons = new List<GameObject>();
		buttonsToColors = new Dictionary<GameObject, Color>();

		clearAllButton.SetActive(false);

		LayoutRebuilder.ForceRebuildLayoutImmediate(layout);
	}

	public void HandleColorPresetClicked(GameObject gameObject)
	{
		// The button must be one spawned by SpawnButton; any other object makes the dictionary
		// lookup throw.
		picker.CurrentColor = buttonsToColors[gameObject];
	}

	protected virtual void ColorChanged(Color color)
	{
		createPresetImage.color = color;
	}
}
