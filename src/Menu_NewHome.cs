/*
 * Drives the home menu: it locks the camera while shown, unlocks it on Hide, configures its
 * recent-projects and app-update cells, and turns button presses into mode changes, project loads
 * or UI events. Each frame it also watches one layout's size and requests a rebuild of another
 * when that size changes.
 */
using System;
using JalveVio.Bottango.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using DG.Tweening;
using UnityEngine.Networking;

public class Menu_NewHome : BaseMenu
{
	public RecentProjectsCell recentProjectsCell;
	public AppUpdateCell appUpdateCell;

	public RectTransform layoutToMonitorForUnityWonkyness;
	public RectTransform layoutToRebuildForUnityWonkyness;

	private Vector2 lastSize = Vector2.zero;
	
	public override void Configure()
	{
		base.Configure();
		CameraControl.Instance.SetLock(true);

		recentProjectsCell.Configure();
		appUpdateCell.Configure();
	}

	public void NewProject()
	{
		// A new project starts in Configure mode, as a cleared one is left.
		EventsDispatcherManager.Instance.SetMode(EventsDispatcherManager.Mode.Configure);
		EventsManager.Instance.SendEvent(new UIEvent_NewProjectLoaded());
	}

	public void OpenProject()
	{
		// Clearing the UI selection first leaves no button selected while the project is opened.
		EventSystem.current.SetSelectedGameObject(null);
		StudioSaveLoad.OpenAProject();
	}

	public void ShowAbout()
	{
		EventsManager.Instance.SendEvent(new UIEvent_ShowAbout());
	}

	public void ShowSettings()
	{
		EventsManager.Instance.SendEvent(new UIEvent_ShowSettings());
	}

	public void ShowWhatsNew()
	{
		EventsManager.Instance.SendEvent(new UIEvent_ShowWhatsNew());
	}

	public override void Hide(bool animated, Action onComplete)
	{
		base.Hide(animated, onComplete);
		CameraControl.Instance.SetLock(false);
	}

	public void Update()
	{
		// lastSize starts at zero, so the first frame with a non-zero size also triggers a
		// rebuild; after that only real size changes do.
		Vector2 newSize = layoutToMonitorForUnityWonkyness.GetSize();
		if(newSize != lastSize)
        {
			LayoutRebuilder.MarkLayoutForRebuild(layoutToRebuildForUnityWonkyness);
			lastSize = newSize;
		}
	}
}
