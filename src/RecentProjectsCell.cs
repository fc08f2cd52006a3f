/*
 * Fills the home menu's recent-projects list from StudioSaveLoad, switching between the has-recent
 * and no-recent sections and cloning a template cell for each stored path.
 */
using System.IO;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.UI;
using File = System.IO.File;

public class RecentProjectsCell : MonoBehaviour
{
	public GameObject recentCellTemplate;
	StudioSaveLoad.RecentProjects recentProjects;

	public GameObject hasRecentParent;
	public GameObject noRecentParent;

	public void Configure()
	{
		recentProjects = StudioSaveLoad.GetRecentProjects();

		// An empty list shows the no-recent section, and the loop below then spawns nothing.
		if(recentProjects.recentItems.Count == 0)
        {
			noRecentParent.SetActive(true);
			hasRecentParent.SetActive(false);
		}
		else
        {
			noRecentParent.SetActive(false);
			hasRecentParent.SetActive(true);
		}

		// The template is active only while cloning, so each clone is created active and the
		// template itself stays hidden.
		recentCellTemplate.SetActive(true);
		foreach (string projectPath in recentProjects.recentItems)
		{
			GameObject spawnedCell = GameObject.Instantiate(recentCellTemplate, recentCellTemplate.transform.parent);
			HomeMenuRecentCell recentCell = spawnedCell.GetComponent<HomeMenuRecentCell>();
			recentCell.Configure(projectPath);
		}
		recentCellTemplate.SetActive(false);
	}

	public void ClearRecents()
    {
		StudioSaveLoad.ClearRecentProjects();

		noRecentParent.SetActive(true);
		hasRecentParent.SetActive(false);
	}
}
