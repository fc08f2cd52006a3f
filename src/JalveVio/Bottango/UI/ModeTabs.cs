/*
 * Runs the row of mode tabs and the help, settings, log and close buttons beside them. A tab click
 * goes through HandleClick to EventsDispatcherManager.SetMode, but the tab's highlight changes
 * only in HandleEvent, when a UIEvent_SetMode* event arrives. HandleEvent also reorders the
 * configure tab and shows or hides the learn button whenever a project is loaded, opened or
 * converted. HandleClose routes leaving the project through an unsaved-changes modal before
 * clearing it and showing home.
 */
using UnityEngine;
using JalveVio.Core.UI;
using JalveVio.Core.Events;
using DG.Tweening;
using UnityEngine.EventSystems;

namespace JalveVio.Bottango.UI
{
    public class ModeTabs : BaseMenu
    {
        [SerializeField]
        ModeTab configureTab;
        
        [SerializeField]
        ModeTab animateTab;

        [SerializeField]
        ModeTab mediaTab;

        [SerializeField]
        ModeTab hardwareTab;

		[SerializeField]
        GameObject learnButton;

        [SerializeField]
        GameObject learnButtonBadge;


        public enum ModeType
		{
			Configure,
            Animate,
			Media,
            Driver
		}

        ModeTab activeTab;

		/// <summary>
		/// All four tabs start deselected and activeTab is still null, so the first mode event
		/// selects a tab without having one to deselect.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			animateTab.SetActive(false);
			mediaTab.SetActive(false);
			hardwareTab.SetActive(false);
			configureTab.SetActive(false);
		}

        /// <summary>
        /// A click on the tab that is already active does nothing. ModeType.Driver maps to the
        /// dispatcher's Hardware mode because the two enums name that mode differently.
        /// </summary>
        public void HandleClick(ModeTab modeTab)
        {
			if(activeTab != modeTab)
            {
				switch (modeTab.modeType)
				{
					case ModeTabs.ModeType.Configure:
						EventsDispatcherManager.Instance.SetMode(EventsDispatcherManager.Mode.Configure);
						break;

					case ModeTabs.ModeType.Animate:
						EventsDispatcherManager.Instance.SetMode(EventsDispatcherManager.Mode.Animate);
						break;

					case ModeTabs.ModeType.Media:
						EventsDispatcherManager.Instance.SetMode(EventsDispatcherManager.Mode.Media);
						break;

                    case ModeTabs.ModeType.Driver:
				        EventsDispatcherManager.Instance.SetMode(EventsDispatcherManager.Mode.Hardware);
				        break;
                }
            }
        }

        public override void HandleEvent(BaseEvent baseEvent)
		{
			// Stays null for any event that is not a mode change, which leaves the tab selection
			// below untouched.
			ModeTab newActiveTab = null;

			switch(baseEvent)
			{
				case UIEvent_SetModeConfigure e:
					newActiveTab = configureTab;
					break;

				case UIEvent_SetModeAnimate e:
					newActiveTab = animateTab;
					break;

                case UIEvent_SetModeHardware e:
					newActiveTab = hardwareTab;
					break;

				case UIEvent_SetModeMedia e:
					newActiveTab = mediaTab;
					break;

				case UIEvent_NewProjectLoaded _:
				case UIEvent_FileOpened _:
					// Studio projects put the configure tab at sibling index 1 and get no learn
					// button. Other projects move the configure tab to the end, and they show the
					// learn button after it, with its badge taken from TutorialManager, only for
					// the two listed BoltKey values.
					if(ProjectDefaults.Instance.StudioProject)
					{
						configureTab.transform.SetSiblingIndex(1);
						learnButton.gameObject.SetActive(false);
					}
					else
					{
						configureTab.transform.SetAsLastSibling();
						if(ProjectDefaults.Instance.defaults.BoltKey == "Maxwell" || ProjectDefaults.Instance.defaults.BoltKey == "Cogbrow")
						{
							learnButton.transform.SetAsLastSibling();
							learnButton.gameObject.SetActive(true);
							learnButtonBadge.SetActive(TutorialManager.Instance.ShouldBadgeTab());
						}
						else
						{
							learnButton.gameObject.SetActive(false);
						}
					}
					break;

				// Matches the studio branch above, so a converted project ends up laid out as if
				// it had been opened as a studio project.
				case UIEvent_BoltToStudioConversion e:
					configureTab.transform.SetSiblingIndex(1);
					learnButton.gameObject.SetActive(false);
					break;

				// Refreshes only the badge; the learn button's visibility stays as the last load
				// or open left it.
				case UIEvent_TutorialSequenceCompleted e:
					if(ProjectDefaults.Instance.BoltProject)
					{
						if(ProjectDefaults.Instance.defaults.BoltKey == "Maxwell" || ProjectDefaults.Instance.defaults.BoltKey == "Cogbrow")
						{
							learnButtonBadge.SetActive(TutorialManager.Instance.ShouldBadgeTab());
						}
					}
					break;
			}

            // Deselects the previous tab, if there is one, before selecting the new one, so only
            // one tab shows as active.
            if(newActiveTab != null && (activeTab == null || activeTab != newActiveTab))
			{
				if (activeTab != null)
				{
					activeTab.SetActive(false);
				}

                newActiveTab.SetActive(true);
                activeTab = newActiveTab;          
            }
                        

            // The base handler runs after the local handling for every event, whichever case
            // matched.
            base.HandleEvent(baseEvent);
		}

        public void ShowHelp()
        {
            EventsManager.Instance.SendEvent(new UIEvent_ShowHelpModal());
        }

        public void Settings()
        {
            EventsManager.Instance.SendEvent(new UIEvent_ShowSettings());
        }
        
        public void Log()
        {
            EventsManager.Instance.SendEvent(new UIEvent_ShowLogOverlay());
        }

        /// <summary>
        /// With no unsaved changes the project is cleared and home is shown straight away.
        /// Otherwise a modal offers Save as the main action and Don't Save, which clears without
        /// saving and then goes home.
        /// </summary>
        public void HandleClose()
		{
			if(StudioSaveLoad.UnsavedChanged)
			{
				// Declared before it is built so the save callback can capture it and show this
				// same modal again.
				GenericModalData data = null;
				data = new GenericModalData(
					"Unsaved Changes", 
					"You have unsaved changes in this project. Would you like to save the project?", 
					() => 
						{
							EventSystem.current.SetSelectedGameObject(null);
							// The project is cleared and home is shown only when SerializeProject
							// reports didSave as true; a false result brings the unsaved-changes
							// modal back.
							System.Action<bool> onResult = (didSave) => 
							{
								if(didSave)
								{
									StudioSaveLoad.ClearProject();

									EventsManager.Instance.SendEvent(
										new UIEvent_ShowHome()
									);
								}
								else
								{
									EventsManager.Instance.SendEvent(
										new UIEvent_ShowGenericModal(data)
									);
								}
							};
							StudioSaveLoad.SerializeProject(false, onResult);
						}
				);

				data.buttonRightText = "Save";
				data.buttonLeftText = "Don't Save";
				data.onButtonLeftAction = () => 
						{
							EventSystem.current.SetSelectedGameObject(null);
							StudioSaveLoad.ClearProject();

							EventsManager.Instance.SendEvent
							(
								new UIEvent_ShowHome()
							);
						};
				data.showClose = true;
				data.showEvenIfShown = true;


				EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(data));
			}
			else
			{
				StudioSaveLoad.ClearProject();

				EventsManager.Instance.SendEvent(
					new UIEvent_ShowHome()
				);
			}
		}
    }

}
