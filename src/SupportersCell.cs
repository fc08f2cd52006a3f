/*
 * Shows supporter names in three tiers, t0, t1 and t2, read as JSON arrays from AppVersionState's
 * supportersText. Draw runs once on Start and again on each UIEvent_SupportersUpdated; it destroys
 * the labels from the previous run, then for each tier shows or hides that tier's parent and
 * clones its template label per name. spawnedNames tracks the clones so the next Draw can remove
 * them.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using TMPro;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.UI;

public class SupportersCell : MonoBehaviour, IEventResponder
{
	[SerializeField] GameObject t0Parent;
	[SerializeField] TextMeshProUGUI t0template;
	[SerializeField] GameObject t1Parent;
	[SerializeField] TextMeshProUGUI t1template;
	[SerializeField] GameObject t2Parent;
	[SerializeField] TextMeshProUGUI t2template;

    public void Start()
    {
		EventsManager.Instance.RegisterResponder(this);
		Draw();
	}

	private void OnDestroy()
	{
		// Unregisters only when the manager instance is still there, avoiding a null reference on
		// teardown.
		if (EventsManager.Instance != null)
		{
			EventsManager.Instance.RegisterResponder(this, false);
		}
	}

	public void HandleEvent(BaseEvent baseEvent)
	{
		if(baseEvent is UIEvent_SupportersUpdated)
        {
			Draw();
        }
	}


	List<GameObject> spawnedNames = new List<GameObject>();

	private void Draw()
    {
		foreach(GameObject spawned in spawnedNames)
        {
			Destroy(spawned);
        }
		spawnedNames = new List<GameObject>();

		// With no supporter text all three tiers are hidden and no labels are spawned.
		if (AppVersionState.Instance.supportersText == string.Empty)
        {
			t0Parent.SetActive(false);
			t1Parent.SetActive(false);
			t2Parent.SetActive(false);
		}
        else
        {
			try
			{
			
				JObject json = JObject.Parse(AppVersionState.Instance.supportersText);
				// A missing key yields null and a non-array value fails the cast; either throws,
				// and the catch below hides all tiers.
				JArray t0 = (JArray)json["t0"];
				if (t0.Count > 0)
				{
					t0Parent.SetActive(true);
					// The template is shown only while cloning so clones start active; for example
					// t0 of ["A", "", "B"] yields two labels, the empty entry being skipped.
					t0template.gameObject.SetActive(true);
					foreach (JToken item in t0)
					{
						string text = item.ToString();
						if (text != null && text != string.Empty)
						{
							GameObject spawed = GameObject.Instantiate(t0template.gameObject, t0template.transform.parent);
							spawed.GetComponent<TextMeshProUGUI>().text = text;
							spawnedNames.Add(spawed);
						}
					}
					t0template.gameObject.SetActive(false);
				}
				else
				{
					t0Parent.SetActive(false);
				}

				JArray t1 = (JArray)json["t1"];
				if (t1.Count > 0)
				{
					t1Parent.SetActive(true);
					t1template.gameObject.SetActive(true);
					foreach (JToken item in t1)
					{
						string text = item.ToString();
						if (text != null && text != string.Empty)
						{
							GameObject spawed = GameObject.Instantiate(t1template.gameObject, t1template.transform.parent);
							spawed.GetComponent<TextMeshProUGUI>().text = text;
							spawnedNames.Add(spawed);
						}
					}
					t1template.gameObject.SetActive(false);
				}
				else
				{
					t1Parent.SetActive(false);
				}

				JArray t2 = (JArray)json["t2"];
				if (t2.Count > 0)
				{
					t2Parent.SetActive(true);
					t2template.gameObject.SetActive(true);
					foreach (JToken item in t2)
					{
						string text = item.ToString();
						if (text != null && text != string.Empty)
						{
							GameObject spawed = GameObject.Instantiate(t2template.gameObject, t2template.transform.parent);
							spawed.GetComponent<TextMeshProUGUI>().text = text;
							spawnedNames.Add(spawed);
						}
					}
					t2template.gameObject.SetActive(false);
				}
				else
				{
					t2Parent.SetActive(false);
				}
			}
			catch (System.Exception ex)
			{
				// Any parse or shape error hides every tier and logs a warning instead of letting
				// the exception escape Start or HandleEvent.
				t0Parent.SetActive(false);
				t1Parent.SetActive(false);
				t2Parent.SetActive(false);
				Debug.LogWarning(ex.ToString());
			}
        }
		
	}
}
