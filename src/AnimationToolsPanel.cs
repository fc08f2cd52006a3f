/*
 * Drives the animation editor toolbar. It mirrors playback, view mode, simulation, curve precache,
 * control scheme and fullscreen video state onto UI widgets, and turns button clicks and keyboard
 * shortcuts into calls on AnimationManager, SimulationManager and the selection sets, or into
 * events sent through EventsManager. Awake subscribes to selection-set callbacks and registers the
 * panel as an event responder, and OnDestroy undoes both. Configure then has to run to put the
 * widgets in their dope-view default state, after which HandleEvent and the selection callbacks
 * keep them in sync. Update polls the keyboard every frame and reveals a precache progress fill
 * when caching runs long. Changes to animation data, such as deleting, adding markers or
 * retargeting, each register an undo command state with StudioUndo.
 */
using DG.Tweening;
using System.Collections.Generic;
using TMPro;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.UI;


    /// <summary>
    /// Implementing IEventResponder lets EventsManager route broadcast events to HandleEvent once
    /// Awake has registered the panel. Most widget refreshes happen there rather than being called
    /// directly by other code.
    /// </summary>
    public class AnimationToolsPanel : MonoBehaviour, IEventResponder
    {
        //play controls
        [SerializeField] private GameObject playIcon;
        /// <summary>
        /// Exactly one of playIcon and pauseIcon is active at a time. Configure starts on play, and
        /// HandleEvent swaps them as playback or pre-play jogging starts and stops.
        /// </summary>
        [SerializeField] private GameObject pauseIcon;


        //animation mode view
        [SerializeField] private Color simCleared = Color.black;
        /// <summary>
        /// Badge tints picked by UpdateSimStatus: simCouldnt when the project cannot simulate at
        /// all, and simCleared when it can but no simulation result is ready.
        /// </summary>
        [SerializeField] private Color simCouldnt = Color.black;
        [SerializeField] private JalveVioToggle graphToggle;
        [SerializeField] private JalveVioToggle dopeToggle;
        [SerializeField] private JalveVioToggle simToggle;
        /// <summary>
        /// Highlight that sits under the active view toggle. Configure snaps it to the dope toggle,
        /// and SetGraph, SetDope and SetSim tween its anchored position to their toggle over 0.25
        /// seconds.
        /// </summary>
        [SerializeField] private RectTransform viewSelection;

        //time code
        [SerializeField] private StudioStringInputField timeCodeInput;

        /// <summary>
        /// Visible only in graph view: Configure hides it, the graph view event shows it, and the
        /// dope and simulate view events hide it again.
        /// </summary>
        [SerializeField] private AnimationKeyframeHandleSelector handleSelector;

        /// <summary>
        /// Graph-view-only control, hidden by Configure and by the dope and simulate view events.
        /// </summary>
        [SerializeField] private GameObject graphYSlider;

        /// <summary>
        /// Copy is enabled while any keyframe is selected, and paste while the copy buffer holds
        /// keyframes. The paste state is refreshed only by Configure and Copy.
        /// </summary>
        [SerializeField] private JalveVioButton copyButton;
        [SerializeField] private JalveVioButton pasteButton;

        [SerializeField] private GameObject scaleGraphYButton;

        //Sim
        [SerializeField] private Image simStatusBadge;
        /// <summary>
        /// Shown together with the simulation type dropdown only when a simulation is ready.
        /// Otherwise the status badge takes its place.
        /// </summary>
        [SerializeField] private GameObject clearSimBadge;
        [SerializeField] private GameObject simTypeDropdownParent;
        [SerializeField] private TMP_Dropdown simTypeDropdown;
        [SerializeField] private AnimationPanel animationPanel;
        /// <summary>
        /// Fill driven by UIEvent_SimulationUpdated progress. Every UpdateSimStatus call hides it,
        /// so it disappears when a simulation begins, completes or is cleared.
        /// </summary>
        [SerializeField] private Image simProgressImage;

        //Animation Markers
        [SerializeField] private JalveVioButton deleteMarkersButton;

        /// <summary>
        /// Queried for which tracks are expanded: a track's own markers count for navigation,
        /// deletion and the delete-markers button only while that track is expanded.
        /// </summary>
        [SerializeField] private AnimationTracksView animationTracksView;

        /// <summary>
        /// Axis drag lock control. Configure hides it, and it is shown on entering graph view and
        /// hidden on entering dope view.
        /// </summary>
        [SerializeField] private AnimationKeyframeAxisDragLockSelector axisDragLockSelector;

        //IK
        [SerializeField] private GameObject ikLockParent;
        [SerializeField] private JalveVioToggle ikLockToggle;
        /// <summary>
        /// Its alpha mirrors the selected IK chain's animLocked flag: 1 when locked, 0 when
        /// unlocked. It is set instantly by UpdateIKStatus and faded by HandleIKLockToggle.
        /// </summary>
        [SerializeField] private CanvasGroup ikSelectorImage;
         
        //Retarget
        [SerializeField] private GameObject retargetParent;

        //Live Mode
        [SerializeField] private JalveVioButton recordButton;
        /// <summary>
        /// Only one of these icons is active, matching whether the active control scheme is
        /// LiveAnimation or Snapshot. If the type is neither, each icon keeps whatever state it
        /// had.
        /// </summary>
        [SerializeField] private GameObject recordButton_LiveIcon;
        [SerializeField] private GameObject recordButton_SnapshotIcon;

        //handle edit
        [SerializeField] private CanvasGroup handleEditCanvasGroup;

        //Fulllscreen
        [SerializeField] private GameObject videoFullscreenParent;
        /// <summary>
        /// Alpha mirrors AnimationManager.enableFullscreenVideo, at 1 or 0, whenever
        /// UpdateFullscreenStatus runs.
        /// </summary>
        [SerializeField] private CanvasGroup videoEnableFullscreenSelectorImage;
        [SerializeField] private JalveVioToggle videoEnableFullscreenToggle;

        //Precache progress
        [SerializeField] private Image cacheProgressImage;
        /// <summary>
        /// Real time at which curve precaching began, or null when none is running. Update shows
        /// the progress fill only after precaching has lasted longer than 0.75 seconds.
        /// </summary>
        private float? precacheTimeBegan = null;
        /// <summary>
        /// Keeps Update from starting the fade-in tween again on every frame while the progress
        /// fill is already showing.
        /// </summary>
        private bool precacheShown = false;

        /// <summary>
        /// True while a modal stack is open. HandleInputMonitoring then ignores every keyboard
        /// shortcut.
        /// </summary>
        private bool supressKeyboard = false;


        /// <summary>
        /// Subscribes at creation, before Configure, so selection changes are tracked from the
        /// start. Each subscription made here is removed in OnDestroy with the same handler.
        /// </summary>
        public void Awake()
        {
            StudioSelectionManager.Instance.KeyframeSelectionSet.onSelectionChanged += OnKeyframeSelectionChanged;

            StudioSelectionManager.Instance.AnimationTrackSelectionSet.onSelectionChanged += OnTrackSelectionChanged;
            StudioSelectionManager.Instance.AnimationMakerSelectionSet.onSelectionChanged += OnMarkerSelectionChanged;

            // Only single-item part selection matters here, because it is used to show or hide the
            // IK lock control for a lone IK chain.
            StudioSelectionManager.Instance.PartSelectionSet.onSingleItemSelectionChanged += onSingleItemSelectionChanged;

            EventsManager.Instance.RegisterResponder(this);
        }

        /// <summary>
        /// The null checks cover the managers already being gone when this object is destroyed. In
        /// that case their unsubscription is skipped rather than dereferencing a missing instance.
        /// </summary>
        public void OnDestroy()
        {
            if (EventsManager.Instance != null)
            {
                EventsManager.Instance.RegisterResponder(this, false);
            }

            //unsub from events
            if (StudioSelectionManager.Instance != null)
            {
            StudioSelectionManager.Instance.KeyframeSelectionSet.onSelectionChanged -= OnKeyframeSelectionChanged;

            StudioSelectionManager.Instance.AnimationTrackSelectionSet.onSelectionChanged -= OnTrackSelectionChanged;
            StudioSelectionManager.Instance.AnimationMakerSelectionSet.onSelectionChanged -= OnMarkerSelectionChanged;

            StudioSelectionManager.Instance.PartSelectionSet.onSingleItemSelectionChanged -= onSingleItemSelectionChanged;
            }

            // Resets both drag axis locks to false when the panel goes away, so later keyframe
            // drags are not left constrained to one axis.
            if (KeyframeDragHandler.Instance != null)
            {
            KeyframeDragHandler.Instance.LockX = false;
            KeyframeDragHandler.Instance.LockY = false;
            }
        }

        /// <summary>
        /// Listen for events from the EventsManager
        /// </summary>
        /// <param name="baseEvent"></param>
        public void HandleEvent(BaseEvent baseEvent)
        {
            // Pre-play jogging counts as playing for the icons, and the record button is made
            // non-interactive while either is running.
            if (baseEvent is UIEvent_AnimationBeganPlaying
                || baseEvent is UIEvent_AnimationPrePlayJogBegan)
            {
                pauseIcon.SetActive(true);
                playIcon.SetActive(false);

            recordButton.desiredInteractableState = false;
        }
            else if (baseEvent is UIEvent_AnimationStoppedPlaying)
            {
                pauseIcon.SetActive(false);
                playIcon.SetActive(true);

            recordButton.desiredInteractableState = true;
        }
            else if (baseEvent is UIEvent_AnimationPrePlayJogEnded)
            {
                // A jog ending can lead straight into real playback. The play icon and record
                // button come back only if the player is not already playing by then.
                if (!AnimationManager.Instance.animationPlayer.Playing)
                {
                    pauseIcon.SetActive(false);
                    playIcon.SetActive(true);

                recordButton.desiredInteractableState = true;
            }
            }
            else if (baseEvent is UIEvent_AnimationViewEnteredGraph)
            {
                // Graph view shows the handle selector, the Y slider, the Y scale button and the
                // axis lock, and turns on only the graph toggle. This is the handler that sets all
                // three view toggles for any view change.
                handleSelector.gameObject.SetActive(true);
                dopeToggle.SetState(false);
                graphToggle.SetState(true);
                simToggle.SetState(false);

                graphYSlider.SetActive(true);
                scaleGraphYButton.SetActive(true); //graph view only

            axisDragLockSelector.gameObject.SetActive(true);
        }
            else if (baseEvent is UIEvent_AnimationViewEnteredDope)
            {
                // Dope view hides the graph-only widgets and the axis lock selector, and leaves
                // only the dope toggle on.
                handleSelector.gameObject.SetActive(false);
                graphToggle.SetState(false);
                dopeToggle.SetState(true);
                simToggle.SetState(false);

                graphYSlider.SetActive(false);
                scaleGraphYButton.SetActive(false); //graph view only

            axisDragLockSelector.gameObject.SetActive(false);
        }
            else if (baseEvent is UIEvent_AnimationViewEnteredSimulate)
            {
                // Simulate view hides the handle selector, Y slider and Y scale button and turns
                // on only the sim toggle. The axis lock selector's active state is not changed in
                // this branch.
                handleSelector.gameObject.SetActive(false);
                dopeToggle.SetState(false);
                graphToggle.SetState(false);
                simToggle.SetState(true);

                graphYSlider.SetActive(false);
                scaleGraphYButton.SetActive(false); //graph view only
        }
            else if (baseEvent is UIEvent_SimulationBegan
                    || baseEvent is UIEvent_SimulationComplete
                    || baseEvent is UIEvent_SimulationCleared)
            {
                // Beginning, completing and clearing a simulation all rebuild the badge, dropdown
                // and progress fill from SimulationManager's current flags.
                UpdateSimStatus();
            }
            else if (baseEvent is UIEvent_SimulationUpdated sim)
            {
                // normalizedProgress feeds Image.fillAmount directly, so a value of 0.5 shows the
                // fill half complete.
                simProgressImage.gameObject.SetActive(true);
                simProgressImage.fillAmount = sim.normalizedProgress;
            }
            else if (baseEvent is UIEvent_ModalStackStarted)
            {
                // Opening a modal stack suppresses shortcuts until the matching end event clears
                // the flag.
                supressKeyboard = true;
            }
            else if (baseEvent is UIEvent_ModalStackEnded)
            {
                supressKeyboard = false;
            }
            else if (baseEvent is UIEvent_AnimationMarkersAdded
                || baseEvent is UIEvent_AnimationMarkersRemoved)
            {
                // Adding or removing markers can change whether any deletable marker exists, so
                // the delete-markers button is re-evaluated.
                UpdateDeleteMarkersButtonState();
            }
            else if (baseEvent is UIEvent_AnimationTracksRemoved
                || baseEvent is UIEvent_AnimationTrackCreated
                || baseEvent is UIEvent_BotAnimationClipSelected) //might have replaced part
            {
                //handle fullscreen
                UpdateFullscreenStatus();
            }
            else if (baseEvent is UIEvent_AnimationTrackExpansionChanged)
            {
                // Expanding or collapsing a track changes which track markers count as deletable,
                // so the button state is recomputed.
                UpdateDeleteMarkersButtonState();
            }
            else if (baseEvent is UIEvent_ActiveControlSchemeChanged)
            {
                // The record button exists only while a control scheme is active. Its icon then
                // reflects whether that scheme records live or as snapshots.
                recordButton.gameObject.SetActive(ControlSchemeManager.Instance.activeControlScheme != null);

            if (ControlSchemeManager.Instance.activeControlScheme != null)
            {
                recordButton_LiveIcon.SetActive(ControlSchemeManager.Instance.activeControlScheme.controlSchemeType == ControlScheme.ControlSchemeType.LiveAnimation);
                recordButton_SnapshotIcon.SetActive(ControlSchemeManager.Instance.activeControlScheme.controlSchemeType == ControlScheme.ControlSchemeType.Snapshot);
            }
            }
            else if (baseEvent is UIEvent_ActiveControlSchemeViewDetailsChanged)
            {
                // View detail changes only re-sync the icons and never change whether the record
                // button itself is shown.
                if (ControlSchemeManager.Instance.activeControlScheme != null)
                {
                    recordButton_LiveIcon.SetActive(ControlSchemeManager.Instance.activeControlScheme.controlSchemeType == ControlScheme.ControlSchemeType.LiveAnimation);
                    recordButton_SnapshotIcon.SetActive(ControlSchemeManager.Instance.activeControlScheme.controlSchemeType == ControlScheme.ControlSchemeType.Snapshot);
                }
            }
            else if (baseEvent is UIEvent_PrecacheCurvesBegan)
            {
                // Starts timing the precache while keeping the fill faded out. Update fades it in
                // only if caching is still running after 0.75 seconds, so short precaches never
                // show the indicator.
                precacheTimeBegan = Time.realtimeSinceStartup;
                cacheProgressImage.DOFade(0, 0.2f);
                precacheShown = false;
            }
            else if (baseEvent is UIEvent_PrecacheCurvesCompleted)
            {
                // Completion fades the fill out and clears the start time, which stops Update from
                // driving the fill.
                cacheProgressImage.DOFade(0, 0.2f);
                precacheTimeBegan = null;
                precacheShown = false;
            }
        }

        /// <summary>
        /// Has to be called before the panel is used. It wires the time code field and puts every
        /// widget into the state that matches dope view, the starting view here, then syncs
        /// simulation, IK, retarget, fullscreen and record status from the managers.
        /// </summary>
        public void Configure()
        {
            //ensure default state
            playIcon.SetActive(true);
            pauseIcon.SetActive(false);

            // The first callback supplies display text: the short frame form while the field has
            // focus and the long form otherwise. The second parses submitted text and asks for the
            // playhead to move there, and text that fails TryParseStringToFrames is ignored. The
            // remaining callbacks do nothing.
            timeCodeInput.Configure(
                () =>
                {
                    return timeCodeInput.Focused ? TimecodeTextHelper.FramesToString(AnimationManager.Instance.SelectedFrame)
                                                 : TimecodeTextHelper.FramesToLongString(AnimationManager.Instance.SelectedFrame);
                },
                (s) =>
                {
                    if (TimecodeTextHelper.TryParseStringToFrames(s, true, out int frame))
                    {
                        EventsManager.Instance.SendEvent(new UIEvent_AttemptSetPlaytime(frame, true, false));
                    }
                },
                () => { return null; },
                (cs, s) => { },
                null
            );
            timeCodeInput.onlySetOnFocusEnd = true;
            // On gaining focus, the field is refilled with the short frame text that the parser
            // reads, and the caret is moved to the start of the text.
            timeCodeInput.OnFocusStart += () =>
            {
                timeCodeInput.inputField.text = TimecodeTextHelper.FramesToString(AnimationManager.Instance.SelectedFrame);
                timeCodeInput.inputField.MoveTextStart(true);
            };

            handleSelector.Configure();
            handleSelector.gameObject.SetActive(false);
            // Dope view is the starting view: only its toggle is on, and the highlight is placed
            // under it directly, without a tween.
            dopeToggle.SetState(true, false);
            graphToggle.SetState(false, false);
            simToggle.SetState(false, true);

            viewSelection.anchoredPosition = (dopeToggle.transform as RectTransform).anchoredPosition;

            // Copy, paste and handle editing start in states that match the current keyframe
            // selection and copy buffer. Later changes arrive through OnKeyframeSelectionChanged
            // and Copy.
            copyButton.desiredInteractableState = StudioSelectionManager.Instance.KeyframeSelectionSet.CurrentSelection.Count > 0;

            pasteButton.desiredInteractableState = AnimationManager.Instance.copyPaste.copiedKeyframes.Count > 0;

            handleEditCanvasGroup.interactable = StudioSelectionManager.Instance.KeyframeSelectionSet.CurrentSelection.Count > 0;

            graphYSlider.SetActive(false);
            scaleGraphYButton.SetActive(false); //graph view only

        // The axis lock selector is configured while hidden and only appears once graph view is
        // entered.
        axisDragLockSelector.gameObject.SetActive(false);
        axisDragLockSelector.Configure();

        UpdateDeleteMarkersButtonState();

            UpdateSimStatus();
            UpdateIKStatus();

            UpdateRetargetStatus();

            UpdateFullscreenStatus();

            // Same record button sync as the control scheme event handler, run here so the initial
            // state is correct before any such event arrives.
            recordButton.gameObject.SetActive(ControlSchemeManager.Instance.activeControlScheme != null);
            if (ControlSchemeManager.Instance.activeControlScheme != null)
            {
                recordButton_LiveIcon.SetActive(ControlSchemeManager.Instance.activeControlScheme.controlSchemeType == ControlScheme.ControlSchemeType.LiveAnimation);
                recordButton_SnapshotIcon.SetActive(ControlSchemeManager.Instance.activeControlScheme.controlSchemeType == ControlScheme.ControlSchemeType.Snapshot);
            }
    }

        /// <summary>
        /// Shows the fullscreen video control only when some valid track in the selected clip
        /// animates a BotVideoEffector, and then syncs the toggle and highlight to
        /// AnimationManager.enableFullscreenVideo. The search stops at the first matching track.
        /// </summary>
        private void UpdateFullscreenStatus()
        {
            bool hasVideoEffectorTrack = false;
        foreach (BotAnimationTrack track in AnimationManager.Instance.selectedAnimationClip.GetValidTracks())
            {
                if (track.animatable != null && track.animatable is BotVideoEffector)
                {
                hasVideoEffectorTrack = true;
                    break;
                }
            }

            if (hasVideoEffectorTrack)
            {
                videoFullscreenParent.SetActive(true);
                videoEnableFullscreenSelectorImage.alpha = AnimationManager.Instance.enableFullscreenVideo ? 1.0f : 0.0f;
                videoEnableFullscreenToggle.SetState(AnimationManager.Instance.enableFullscreenVideo, false);
            }
            else
            {
                videoFullscreenParent.SetActive(false);
            }
        }

        /// <summary>
        /// Writes the flag only. The highlight alpha is refreshed the next time
        /// UpdateFullscreenStatus runs.
        /// </summary>
        public void HandleToggleLockFullscreen(bool on)
        {
            AnimationManager.Instance.enableFullscreenVideo = on;
        }

        /// <summary>
        /// Uses selectedItems, the whole current selection, rather than the newly selected or
        /// unselected lists. Copy and handle editing are therefore enabled exactly while at least
        /// one keyframe remains selected.
        /// </summary>
        private void OnKeyframeSelectionChanged(List<ISelectable> selectedItems, List<ISelectable> newlySelected, List<ISelectable> unselected)
        {
            //update if copy button is enabled
            copyButton.desiredInteractableState = selectedItems.Count > 0;
        handleEditCanvasGroup.interactable = selectedItems.Count > 0;
        UpdateDeleteMarkersButtonState();
    }

    /// <summary>
    /// Same parse-and-seek as the time code field's submit callback. Text that does not parse as
    /// frames is ignored and sends no event.
    /// </summary>
    public void TrySetSelectedFrame(string inputString)
        {
            if(TimecodeTextHelper.TryParseStringToFrames(inputString, true, out int frame))
            {
                EventsManager.Instance.SendEvent(new UIEvent_AttemptSetPlaytime(frame, true, false));
            }
        }

        /// <summary>
        /// Pre-play jogging is treated as playing, so a click during the jog requests a pause
        /// instead of starting playback again.
        /// </summary>
        public void HandlePlayClicked()
        {
            if (AnimationManager.Instance.animationPlayer.Playing || AnimationManager.Instance.animationPlayer.PrePlayJogging)
            {
                AnimationManager.Instance.animationPlayer.RequestPause();
            }
            else
            {
                AnimationManager.Instance.animationPlayer.StartPlay();
            }
        }

        /// <summary>
        /// The toggle argument is not used. If graph view is already active, the toggle is forced
        /// back on, so clicking the active toggle cannot leave no view selected. Otherwise the view
        /// event is sent, and its handler sets all three toggles while the highlight tweens across.
        /// </summary>
        public void SetGraph(bool on)
        {
            if (!animationPanel.InGraph)
            {
                EventsManager.Instance.SendEvent(new UIEvent_AnimationViewEnteredGraph());
                viewSelection.DOAnchorPos((graphToggle.transform as RectTransform).anchoredPosition, 0.25f).SetEase(Ease.OutQuad);
            }
            else
            {
                graphToggle.SetState(true, false);
            }
        }

        /// <summary>
        /// Same pattern as SetGraph: it only sends the view event and moves the highlight when dope
        /// view is not already active.
        /// </summary>
        public void SetDope(bool on)
        {
            if (!animationPanel.InDope)
            {
                EventsManager.Instance.SendEvent(new UIEvent_AnimationViewEnteredDope());
                viewSelection.DOAnchorPos((dopeToggle.transform as RectTransform).anchoredPosition, 0.25f).SetEase(Ease.OutQuad);
            }
            else
            {
                dopeToggle.SetState(true, false);
            }
        }

        /// <summary>
        /// Same pattern as SetGraph for simulate view, keyed on animationPanel.InSimulate.
        /// </summary>
        public void SetSim(bool on)
        {
            if (!animationPanel.InSimulate)
            {
                EventsManager.Instance.SendEvent(new UIEvent_AnimationViewEnteredSimulate());
                viewSelection.DOAnchorPos((simToggle.transform as RectTransform).anchoredPosition, 0.25f).SetEase(Ease.OutQuad);
            }
            else
            {
                simToggle.SetState(true, false);
            }
        }

        /// <summary>
        /// Moves the playhead to the nearest candidate frame strictly after the current one.
        /// Candidates are 0, the clip length, the work area start and end, each track's next
        /// keyframe (dimensional tracks contribute their internal tracks), later markers on
        /// expanded tracks, and later clip markers. Example: at frame 30, with length 120, work
        /// area 0 to 120, keys at 10, 30 and 50, and a clip marker at 45, the candidates above 30
        /// are 45, 50 and 120, so 45 is chosen. If nothing lies ahead, the current frame is sent
        /// again.
        /// </summary>
        public void GoToNextKeyframe()
        {
            if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
            {
                GoToNextFrame();
                return;
            }

            int curFrame = AnimationManager.Instance.SelectedFrame;
            int? minCandidate = null;

            // Duplicates are skipped on insert. Frames at or before the current one can be added
            // here, but the scan below ignores them.
            List<int> framesSet = new List<int>();
            framesSet.Add(0);
            framesSet.Add(AnimationManager.Instance.selectedAnimationClip.durationInFrames);
            if (!framesSet.Contains(AnimationManager.Instance.animationPlayer.WorkAreaStart))
            {
                framesSet.Add(AnimationManager.Instance.animationPlayer.WorkAreaStart);
            }
            if (!framesSet.Contains(AnimationManager.Instance.animationPlayer.WorkAreaEnd))
            {
                framesSet.Add(AnimationManager.Instance.animationPlayer.WorkAreaEnd);
            }

            List<BotAnimationTrack> allTracks = new List<BotAnimationTrack>();
            // Dimensional tracks are flattened into their internal tracks, because keyframes are
            // looked up per internal track.
            foreach (BotAnimationTrack track in AnimationManager.Instance.selectedAnimationClip.animationTracks)
            {
                if (track is DimensionalAnimationTrack)
                {
                    allTracks.AddRange((track as DimensionalAnimationTrack).internalTracks);
                }
                else
                {
                    allTracks.Add(track);
                }
            }

            foreach (BotAnimationTrack track in allTracks)
            {
                // The lookup takes milliseconds converted from the selected frame at the clip's
                // FPS. A key sitting exactly on the current frame is replaced by the key after it,
                // so in the example the key at 30 yields 50.
                BotKeyframe keyframe = track.GetKeyframeOrLater(AnimationTimeUtils.FrameToMS(AnimationManager.Instance.SelectedFrame, AnimationManager.Instance.selectedAnimationClip.FPS));
                if (keyframe != null && keyframe.Frame == curFrame)
                {
                    keyframe = track.GetKeyframeAfterKeyframe(keyframe);
                }

                if (keyframe != null && !framesSet.Contains(keyframe.Frame))
                {
                    framesSet.Add(keyframe.Frame);
                }

                // A track's own markers are considered only while that track is expanded in the
                // tracks view.
                if (animationTracksView.GetExpandedTracks().Contains(track))
                {
                    foreach (AnimationMarker marker in track.markers)
                    {
                        if (marker.frame > curFrame && !framesSet.Contains(marker.frame))
                        {
                            framesSet.Add(marker.frame);
                        }
                    }
                }
            }

            foreach (AnimationMarker marker in AnimationManager.Instance.selectedAnimationClip.markers)
            {
                if (marker.frame > curFrame && !framesSet.Contains(marker.frame))
                {
                    framesSet.Add(marker.frame);
                }
            }

            // Linear scan for the smallest frame above the current one. minCandidate stays null if
            // every candidate is at or before it.
            for (int i = 0; i < framesSet.Count; i++)
            {
                if (framesSet[i] > curFrame)
                {
                    if (!minCandidate.HasValue || framesSet[i] < minCandidate)
                    {
                        minCandidate = framesSet[i];
                    }
                }
            }

            // When nothing lies ahead, the request falls back to the current frame, so the
            // playhead stays put.
            EventsManager.Instance.SendEvent(new UIEvent_AttemptSetPlaytime(minCandidate ?? curFrame, true, false));
        }


        /// <summary>
        /// Steps one frame by sending the selected frame plus one. No clamping happens here; the
        /// requested frame is passed as is to whatever handles UIEvent_AttemptSetPlaytime.
        /// </summary>
        public void GoToNextFrame()
        {
            EventsManager.Instance.SendEvent(new UIEvent_AttemptSetPlaytime(AnimationManager.Instance.SelectedFrame + 1, true, false));
        }

        /// <summary>
        /// Steps back one frame the same way, sending the selected frame minus one without
        /// clamping.
        /// </summary>
        public void GoToPreviousFrame()
        {
            EventsManager.Instance.SendEvent(new UIEvent_AttemptSetPlaytime(AnimationManager.Instance.SelectedFrame - 1, true, false));
        }

        /// <summary>
        /// Mirror of GoToNextKeyframe that picks the largest candidate strictly before the current
        /// frame. Candidates are the work area start and end, 0, each track's previous keyframe,
        /// earlier markers on expanded tracks, and earlier clip markers. Example: at frame 30, with
        /// keys at 10, 30 and 50 and a work area of 20 to 100, the key at 30 gives way to 10, the
        /// candidates below 30 are 20, 10 and 0, and the playhead goes to 20.
        /// </summary>
        public void GoToPrevKeyframe()
        {
            if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
            {
                GoToPreviousFrame();
                return;
            }

            int curFrame = AnimationManager.Instance.SelectedFrame;
            int? maxCandidate = null;

            List<int> framesSet = new List<int>();

            // The work area bounds go in unchecked. Any duplicate among them is harmless, because
            // the scan below only looks for a maximum.
            framesSet.Add(AnimationManager.Instance.animationPlayer.WorkAreaStart);
            framesSet.Add(AnimationManager.Instance.animationPlayer.WorkAreaEnd);
            if (!framesSet.Contains(0))
            {
                framesSet.Add(0);
            }

            List<BotAnimationTrack> allTracks = new List<BotAnimationTrack>();
            foreach (BotAnimationTrack track in AnimationManager.Instance.selectedAnimationClip.animationTracks)
            {
                if (track is DimensionalAnimationTrack)
                {
                    allTracks.AddRange((track as DimensionalAnimationTrack).internalTracks);
                }
                else
                {
                    allTracks.Add(track);
                }
            }

            foreach (BotAnimationTrack track in allTracks)
            {
                // A key exactly on the current frame is replaced by the one before it, so repeated
                // presses keep stepping back instead of sticking.
                BotKeyframe keyframe = track.GetKeyframeOrEarlier(AnimationTimeUtils.FrameToMS(AnimationManager.Instance.SelectedFrame, AnimationManager.Instance.selectedAnimationClip.FPS));
                if (keyframe != null && keyframe.Frame == curFrame)
                {
                    keyframe = track.GetKeyframeBeforeKeyframe(keyframe);
                }

                if (keyframe != null && !framesSet.Contains(keyframe.Frame))
                {
                    framesSet.Add(keyframe.Frame);
                }

                if (animationTracksView.GetExpandedTracks().Contains(track))
                {
                    foreach (AnimationMarker marker in track.markers)
                    {
                        if (marker.frame < curFrame && !framesSet.Contains(marker.frame))
                        {
                            framesSet.Add(marker.frame);
                        }
                    }
                }
            }

            foreach (AnimationMarker marker in AnimationManager.Instance.selectedAnimationClip.markers)
            {
                if (marker.frame < curFrame && !framesSet.Contains(marker.frame))
                {
                    framesSet.Add(marker.frame);
                }
            }

            // Linear scan for the largest frame below the current one. maxCandidate stays null if
            // every candidate is at or after it.
            for (int i = 0; i < framesSet.Count; i++)
            {
                if (framesSet[i] < curFrame)
                {
                    if (!maxCandidate.HasValue || framesSet[i] > maxCandidate)
                    {
                        maxCandidate = framesSet[i];
                    }
                }
            }

            // With nothing earlier, the current frame is sent again and the playhead does not
            // move.
            EventsManager.Instance.SendEvent(new UIEvent_AttemptSetPlaytime(maxCandidate ?? curFrame, true, false));
        }

        /// <summary>
        /// Polls shortcuts once per frame from Update. K and J go to the next and previous keyframe
        /// (a single frame with Alt), the arrows step one frame, Ctrl or Cmd with C or V copies or
        /// pastes, the bracket keys set the work area bounds, M adds a marker, Space plays or
        /// pauses, and Backspace or Delete deletes. Nothing runs while a modal is open. When an
        /// input field has focus, the first pressed key found returns from the whole method, so
        /// keys tested after it that frame are skipped too.
        /// </summary>
        private void HandleInputMonitoring()
        {
            if (supressKeyboard)
            {
                return;
            }

            if (Input.GetKeyDown(KeyCode.K))
            {
                if(InputFieldSelectionHelper.AnyInputFieldSelected())
                {
                    return;
                }
                // The Alt check here and the one inside GoToNextKeyframe both lead to the same
                // single-frame step.
                if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
                {
                    GoToNextFrame();
                }
                else
                {
                    GoToNextKeyframe();
                }
            }
            if (Input.GetKeyDown(KeyCode.J))
            {
                if(InputFieldSelectionHelper.AnyInputFieldSelected())
                {
                    return;
                }
                if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
                {
                    GoToPreviousFrame();
                }
                else
                {
                    GoToPrevKeyframe();
                }
            }
            if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                if(InputFieldSelectionHelper.AnyInputFieldSelected())
                {
                    return;
                }
                GoToPreviousFrame();
            }
            if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                if(InputFieldSelectionHelper.AnyInputFieldSelected())
                {
                    return;
                }
                GoToNextFrame();
            }
            if (Input.GetKeyDown(KeyCode.C))
            {
                // Command keys are accepted alongside Control. A plain C press without a modifier
                // does nothing at all in this method.
                if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand))
                {
                    if(InputFieldSelectionHelper.AnyInputFieldSelected())
                    {
                        return;
                    }
                    Copy();
                }
            }
            if (Input.GetKeyDown(KeyCode.V))
            {
                if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand))
                {
                    if(InputFieldSelectionHelper.AnyInputFieldSelected())
                    {
                        return;
                    }
                    Paste();
                }
            }
            if (Input.GetKeyDown(KeyCode.LeftBracket))
            {
                if(InputFieldSelectionHelper.AnyInputFieldSelected())
                {
                    return;
                }
                SetWorkAreaStart();
            }
            if (Input.GetKeyDown(KeyCode.RightBracket))
            {
                if(InputFieldSelectionHelper.AnyInputFieldSelected())
                {
                    return;
                }
                SetWorkAreaEnd();
            }
            if (Input.GetKeyDown(KeyCode.M))
            {
                if(InputFieldSelectionHelper.AnyInputFieldSelected())
                {
                    return;
                }
                AddMarker();
            }

            //handle space bar
            if (Input.GetKeyDown(KeyCode.Space))
            {
                if(InputFieldSelectionHelper.AnyInputFieldSelected())
                {
                    return;
                }
                // Same play and pause logic as HandlePlayClicked, with pre-play jogging treated as
                // playing.
                if (AnimationManager.Instance.animationPlayer.Playing || AnimationManager.Instance.animationPlayer.PrePlayJogging)
                {
                    AnimationManager.Instance.animationPlayer.RequestPause();
                }
                else
                {
                    AnimationManager.Instance.animationPlayer.StartPlay();
                }
            }

            // Both Backspace and Delete route to HandleDelete, which decides from the current
            // selections what to remove.
            if (Input.GetKeyDown(KeyCode.Backspace) || Input.GetKeyDown(KeyCode.Delete))
            {
                if(InputFieldSelectionHelper.AnyInputFieldSelected())
                {
                    return;
                }
                HandleDelete();
            }
        }

        /// <summary>
        /// The precache delay uses realtimeSinceStartup, so it is measured in real seconds
        /// regardless of Time.timeScale.
        /// </summary>
        public void Update()
        {
            HandleInputMonitoring();

            // Once 0.75 seconds have passed, the fade-in starts only once, and the fill then
            // follows the clip's precache progress every frame until the completion event sets the
            // start time back to null.
            if (precacheTimeBegan != null && Time.realtimeSinceStartup - precacheTimeBegan > 0.75f)
            {
                if (!precacheShown)
                {
                    cacheProgressImage.DOFade(1, 0.2f);
                    precacheShown = true;
                }
                cacheProgressImage.fillAmount = AnimationManager.Instance.selectedAnimationClip.GetPrecacheProgress();
            }
        }

        /// <summary>
        /// Deletes by priority. If any keyframes or markers are selected, both kinds are deleted
        /// and selected tracks are left alone. Only when neither is selected are the selected
        /// tracks removed. Each kind of deletion registers its own undo state.
        /// </summary>
        private void HandleDelete()
        {
            if (StudioSelectionManager.Instance.KeyframeSelectionSet.CurrentSelection.Count > 0
                    || StudioSelectionManager.Instance.AnimationMakerSelectionSet.CurrentSelection.Count > 0)
            {
                if (StudioSelectionManager.Instance.KeyframeSelectionSet.CurrentSelection.Count > 0)
                {
                    List<BotKeyframe> frames = new List<BotKeyframe>();
                    foreach (ISelectable selectable in StudioSelectionManager.Instance.KeyframeSelectionSet.CurrentSelection)
                    {
                        frames.Add(selectable as BotKeyframe);
                    }

                    if (frames.Count > 0)
                    {
                        // Groups the selected keyframes by owning track, so each track removes its
                        // own batch and the undo state can restore them per track.
                        Dictionary<BotAnimationTrack, List<BotKeyframe>> tracksToKfs = AnimationManager.Instance.selectedAnimationClip.GetTracksForKeyframes(frames);

                        // Gathers each movement keyframe adjacent to a deleted key that is not
                        // itself deleted, once only, because its auto bezier needs rebalancing
                        // after its neighbour is gone. For example, with keys A, B, C and D where
                        // B and C are deleted, B contributes A and C contributes D, while B and C
                        // are skipped as neighbours of each other.
                        List<KeyframeInsertionNeighbor> neighborsToRebalance = new List<KeyframeInsertionNeighbor>();
                        List<BotKeyframe> contains = new List<BotKeyframe>();
                        foreach (var keyValuePair in tracksToKfs)
                        {
                            foreach (var keyframe in keyValuePair.Value)
                            {
                                var neighbors = keyValuePair.Key.GetKeyframeNeighbors(keyframe);

                                if (neighbors.Item1 != null && neighbors.Item1 is MovementKeyframe && !contains.Contains(neighbors.Item1) && !keyValuePair.Value.Contains(neighbors.Item1))
                                {
                                    neighborsToRebalance.Add(new KeyframeInsertionNeighbor(neighbors.Item1 as MovementKeyframe));
                                    contains.Add(neighbors.Item1);
                                }
                                if (neighbors.Item2 != null && neighbors.Item2 is MovementKeyframe && !contains.Contains(neighbors.Item2) && !keyValuePair.Value.Contains(neighbors.Item2))
                                {
                                    neighborsToRebalance.Add(new KeyframeInsertionNeighbor(neighbors.Item2 as MovementKeyframe));
                                    contains.Add(neighbors.Item2);
                                }

                            }
                        }

                        // Removal happens only after every neighbour has been found, because the
                        // neighbours are looked up in the unmodified tracks.
                        foreach (BotAnimationTrack track in tracksToKfs.Keys)
                        {
                            track.RemoveKeyframes(tracksToKfs[track], false);
                        }

                        if (neighborsToRebalance.Count > 0)
                        {
                            List<BotKeyframe> frameNeighbors = new List<BotKeyframe>();
                            foreach (KeyframeInsertionNeighbor neighbor in neighborsToRebalance)
                            {
                                // Rebalancing runs after removal, so each neighbour's curve is
                                // rebuilt against its new adjacent keys. Capture is then called on
                                // it before the undo state is built from the same list.
                                neighbor.keyframe.ReballanceAutoBezier(false);

                                neighbor.Capture();

                                frameNeighbors.Add(neighbor.keyframe);
                            }
                            // Changed events are sent per track for the rebalanced neighbours
                            // only. Tracks with no surviving neighbour get no event here.
                            Dictionary<BotAnimationTrack, List<BotKeyframe>> tracksToKfsNeighbors = AnimationManager.Instance.selectedAnimationClip.GetTracksForKeyframes(frameNeighbors);
                            foreach (BotAnimationTrack track in tracksToKfsNeighbors.Keys)
                            {
                                EventsManager.Instance.SendEvent(new UIEvent_AnimationKeyframesChanged(track, tracksToKfsNeighbors[track], false));
                            }
                        }

                        // One undo state covers both the removed keyframes per track and the
                        // neighbours whose curves were rebalanced.
                        StudioUndo.Instance.RegisterCommandState(new KeyframesRemovedCommandState(tracksToKfs, neighborsToRebalance, true));
                    }
                }

                if (StudioSelectionManager.Instance.AnimationMakerSelectionSet.CurrentSelection.Count > 0)
                {
                    // Markers with no parentTrack belong to the clip, and the rest are grouped by
                    // their owning track. Each owner then deletes its own batch, and a single undo
                    // state records both groups.
                    List<AnimationMarker> markers = new List<AnimationMarker>();

                    foreach (ISelectable selectable in StudioSelectionManager.Instance.AnimationMakerSelectionSet.CurrentSelection)
                    {
                        markers.Add(selectable as AnimationMarker);
                    }

                    {
                        Dictionary<BotAnimationTrack, List<AnimationMarker>> tracksToMarkers = new Dictionary<BotAnimationTrack, List<AnimationMarker>>();

                        List<AnimationMarker> clipMarkers = new List<AnimationMarker>();
                        foreach (AnimationMarker marker in markers)
                        {
                            if (marker.parentTrack == null)
                            {
                                clipMarkers.Add(marker);
                            }
                            else
                            {
                                if (!tracksToMarkers.ContainsKey(marker.parentTrack))
                                {
                                    tracksToMarkers.Add(marker.parentTrack, new List<AnimationMarker>());
                                }
                                tracksToMarkers[marker.parentTrack].Add(marker);
                            }
                        }

                        if (clipMarkers.Count > 0)
                        {
                            AnimationManager.Instance.selectedAnimationClip.DeleteMarkers(clipMarkers);
                        }

                        foreach (BotAnimationTrack track in tracksToMarkers.Keys)
                        {
                            track.DeleteMarkers(tracksToMarkers[track]);
                        }

                        StudioUndo.Instance.RegisterCommandState(new AnimationMarkersDeletedCommandState(tracksToMarkers, clipMarkers, AnimationManager.Instance.selectedAnimationClip));
                    }
                }
            }
            else if (StudioSelectionManager.Instance.AnimationTrackSelectionSet.CurrentSelection.Count > 0)
            {
                // Records each track's index in its clip before RemoveTracks runs, and passes the
                // map to the undo state along with the tracks.
                Dictionary<BotAnimationTrack, int> tracksAndIndexes = new Dictionary<BotAnimationTrack, int>();

                foreach (ISelectable selectable in StudioSelectionManager.Instance.AnimationTrackSelectionSet.CurrentSelection)
                {
                    BotAnimationTrack track = selectable as BotAnimationTrack;
                    tracksAndIndexes.Add(track, track.parentClip.animationTracks.IndexOf(track));
                }

                {
                    List<BotAnimationTrack> tracks = new List<BotAnimationTrack>();
                    foreach (BotAnimationTrack track in tracksAndIndexes.Keys)
                    {
                        tracks.Add(track);
                    }

                    AnimationManager.Instance.RemoveTracks(tracks);

                    StudioUndo.Instance.RegisterCommandState(new AnimationTracksRemovedCommandState(tracksAndIndexes));
                }
            }
        }

        /// <summary>
        /// The paste button is refreshed after copying, because the copy can fill or empty the
        /// buffer.
        /// </summary>
        public void Copy()
        {
            AnimationManager.Instance.copyPaste.CopySelectedFrames();
            pasteButton.desiredInteractableState = AnimationManager.Instance.copyPaste.copiedKeyframes.Count > 0;
        }

        /// <summary>
        /// Paste leaves the paste button as it is, since pasting is not shown here to change the
        /// buffer.
        /// </summary>
        public void Paste()
        {
            AnimationManager.Instance.copyPaste.PasteCopiedFrames();
        }

        /// <summary>
        /// Moves the work area start to the playhead and keeps the range length if the start passes
        /// the end. Example: with a range of 20 to 50 (distance 30), a clip length of 100 and the
        /// playhead at 60, the start becomes 60 and the end 90. With the playhead at 80, 80 plus 30
        /// exceeds 100, so the end is clamped to 100. The call is ignored at the clip's last frame.
        /// </summary>
        public void SetWorkAreaStart()
        {
            if (AnimationManager.Instance.SelectedFrame == AnimationManager.Instance.selectedAnimationClip.durationInFrames)
            {
                return;
            }

            int distance = AnimationManager.Instance.animationPlayer.WorkAreaEnd - AnimationManager.Instance.animationPlayer.WorkAreaStart;
            AnimationManager.Instance.animationPlayer.WorkAreaStart = AnimationManager.Instance.SelectedFrame;
            if (AnimationManager.Instance.SelectedFrame >= AnimationManager.Instance.animationPlayer.WorkAreaEnd)
            {
                if (AnimationManager.Instance.SelectedFrame + distance > AnimationManager.Instance.selectedAnimationClip.durationInFrames)
                {
                    AnimationManager.Instance.animationPlayer.WorkAreaEnd = AnimationManager.Instance.selectedAnimationClip.durationInFrames;
                }
                else
                {
                    AnimationManager.Instance.animationPlayer.WorkAreaEnd = AnimationManager.Instance.animationPlayer.WorkAreaStart + distance;
                }
            }

            EventsManager.Instance.SendEvent(new UIEvent_AnimtionViewPlayRangeChanged());
        }

        /// <summary>
        /// Mirror of SetWorkAreaStart for the end. Example: with a range of 40 to 70 (distance 30)
        /// and the playhead at 35, the end becomes 35 and the start 5. With the playhead at 20, 20
        /// minus 30 is below 0, so the start is clamped to 0. The call is ignored at frame 0.
        /// </summary>
        public void SetWorkAreaEnd()
        {
            if (AnimationManager.Instance.SelectedFrame == 0)
            {
                return;
            }

            int distance = AnimationManager.Instance.animationPlayer.WorkAreaEnd - AnimationManager.Instance.animationPlayer.WorkAreaStart;
            AnimationManager.Instance.animationPlayer.WorkAreaEnd = AnimationManager.Instance.SelectedFrame;
            if (AnimationManager.Instance.SelectedFrame <= AnimationManager.Instance.animationPlayer.WorkAreaStart)
            {
                if (AnimationManager.Instance.SelectedFrame - distance < 0)
                {
                    AnimationManager.Instance.animationPlayer.WorkAreaStart = 0;
                }
                else
                {
                    AnimationManager.Instance.animationPlayer.WorkAreaStart = AnimationManager.Instance.animationPlayer.WorkAreaEnd - distance;
                }
            }

            EventsManager.Instance.SendEvent(new UIEvent_AnimtionViewPlayRangeChanged());
        }

        //SIM

        private void UpdateSimStatus()
        {
            // Three states are possible. If the project cannot simulate, the badge is tinted
            // simCouldnt. If it can but nothing is ready, the badge is tinted simCleared. If a
            // simulation is ready, the badge is hidden and the view dropdown and clear badge are
            // shown. The progress fill is hidden in every case.
            if (!SimulationManager.Instance.CouldSimulate)
            {
                simStatusBadge.gameObject.SetActive(true);
                simStatusBadge.color = simCouldnt;

                simTypeDropdownParent.SetActive(false);
                clearSimBadge.SetActive(false);
            }
            else
            {
                if (!SimulationManager.Instance.SimulationReady)
                {
                    simStatusBadge.gameObject.SetActive(true);
                    simStatusBadge.color = simCleared;

                    simTypeDropdownParent.SetActive(false);
                    clearSimBadge.SetActive(false);
                }
                else
                {
                    simStatusBadge.gameObject.SetActive(false);

                    simTypeDropdownParent.SetActive(true);
                    clearSimBadge.SetActive(true);

                    // Resets the dropdown to option 0, which SetSimViewType treats as the
                    // divergence view, without raising its change callback or sending that view
                    // event.
                    simTypeDropdown.SetValueWithoutNotify(0);
                }
            }

            simProgressImage.gameObject.SetActive(false);
        }

        /// <summary>
        /// One button serves three cases: it begins a simulation when one is possible but none is
        /// ready, clears a ready simulation, and otherwise explains why simulating is impossible.
        /// </summary>
        public void Simulate()
        {
            if (SimulationManager.Instance.CouldSimulate && !SimulationManager.Instance.SimulationReady)
            {
                SimulationManager.Instance.BeginSimulation();
            }
            else if (SimulationManager.Instance.SimulationReady)
            {
                SimulationManager.Instance.ClearSim();
            }
            else
            {
                GenericModalData modalData = new GenericModalData("Can't Simulate", $"Simulation requires at least one Physics Chain with joints in the project.");
                EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(modalData));
            }
        }

        /// <summary>
        /// Dropdown index 0 selects the divergence view and 1 the simulation-only view. Any other
        /// index does nothing.
        /// </summary>
        public void SetSimViewType(int viewType)
        {
            switch (viewType)
            {
                case 0:
                    EventsManager.Instance.SendEvent(new UIEvent_SimulationViewChanged_Divergence());
                    break;
                case 1:
                    EventsManager.Instance.SendEvent(new UIEvent_SimulationViewChanged_SimOnly());
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// With tracks selected, adds a marker at the playhead to each one. Tracks whose AddMarker
        /// returns null are left out, and no undo state is registered if none of them got a marker.
        /// With no track selected, a single clip-level marker is added instead.
        /// </summary>
        public void AddMarker()
        {
            List<ISelectable> selected = StudioSelectionManager.Instance.AnimationTrackSelectionSet.CurrentSelection;
            if (selected.Count > 0)
            {
                Dictionary<BotAnimationTrack, List<AnimationMarker>> tracksAndMarkers = new Dictionary<BotAnimationTrack, List<AnimationMarker>>();
                foreach (ISelectable track in selected)
                {
                    AnimationMarker newMarker = (track as BotAnimationTrack).AddMarker(AnimationManager.Instance.SelectedFrame);
                    if (newMarker != null)
                    {
                        tracksAndMarkers.Add(track as BotAnimationTrack, new List<AnimationMarker>() { newMarker });
                    }
                }
                if (tracksAndMarkers.Count > 0)
                {
                    StudioUndo.Instance.RegisterCommandState(new AnimationMarkersCreatedCommandState(tracksAndMarkers, AnimationManager.Instance.selectedAnimationClip, new List<AnimationMarker>()));
                }
            }
            else
            {
                AnimationMarker marker = AnimationManager.Instance.selectedAnimationClip.AddMarker(AnimationManager.Instance.SelectedFrame);
                if (marker != null)
                {
                    StudioUndo.Instance.RegisterCommandState(new AnimationMarkersCreatedCommandState(new Dictionary<BotAnimationTrack, List<AnimationMarker>>(), AnimationManager.Instance.selectedAnimationClip, new List<AnimationMarker>() { marker }));
                }
            }
        }


        /// <summary>
        /// Backs the delete-markers button. With markers selected, it deletes them grouped by owner
        /// like HandleDelete. With no markers selected, it deletes every marker on the selected
        /// expanded tracks, or, if no track is selected, every clip marker.
        /// </summary>
        public void DeleteMarkers()
        {
            List<AnimationMarker> markers = new List<AnimationMarker>();

            foreach (ISelectable selectable in StudioSelectionManager.Instance.AnimationMakerSelectionSet.CurrentSelection)
            {
                markers.Add(selectable as AnimationMarker);
            }

            Dictionary<BotAnimationTrack, List<AnimationMarker>> tracksToMarkers = new Dictionary<BotAnimationTrack, List<AnimationMarker>>();

            List<AnimationMarker> clipMarkers = new List<AnimationMarker>();

            if (markers.Count == 0)
            {
                if (StudioSelectionManager.Instance.AnimationTrackSelectionSet.CurrentSelection.Count > 0)
                {
                    foreach (ISelectable selectable in StudioSelectionManager.Instance.AnimationTrackSelectionSet.CurrentSelection)
                    {
                        if (animationTracksView.GetExpandedTracks().Contains(selectable as BotAnimationTrack) && (selectable as BotAnimationTrack).markers.Count > 0)
                        {
                            List<AnimationMarker> trackMarkers = new List<AnimationMarker>();
                            // The markers are copied into a new list rather than passing
                            // track.markers itself, so the list given to DeleteMarkers and the
                            // undo state is separate from the track's own collection.
                            trackMarkers.AddRange((selectable as BotAnimationTrack).markers);

                            tracksToMarkers.Add(selectable as BotAnimationTrack, trackMarkers);
                        }
                    }
                }
                else
                {
                    // All clip markers are copied the same way before deletion, so the undo state
                    // keeps its own list.
                    clipMarkers.AddRange(AnimationManager.Instance.selectedAnimationClip.markers);
                }
            }
            else
            {
                foreach (AnimationMarker marker in markers)
                {
                    if (marker.parentTrack == null)
                    {
                        clipMarkers.Add(marker);
                    }
                    else
                    {
                        if (!tracksToMarkers.ContainsKey(marker.parentTrack))
                        {
                            tracksToMarkers.Add(marker.parentTrack, new List<AnimationMarker>());
                        }
                        tracksToMarkers[marker.parentTrack].Add(marker);
                    }
                }
            }


            if (clipMarkers.Count > 0)
            {
                AnimationManager.Instance.selectedAnimationClip.DeleteMarkers(clipMarkers);
            }

            foreach (BotAnimationTrack track in tracksToMarkers.Keys)
            {
                track.DeleteMarkers(tracksToMarkers[track]);
            }

            StudioUndo.Instance.RegisterCommandState(new AnimationMarkersDeletedCommandState(tracksToMarkers, clipMarkers, AnimationManager.Instance.selectedAnimationClip));
        }

        /// <summary>
        /// Uses the same fallback order as DeleteMarkers, so the button is enabled exactly when
        /// that method would find markers to delete. Selected markers come first, then markers on
        /// selected expanded tracks, then the clip's markers.
        /// </summary>
        private void UpdateDeleteMarkersButtonState()
        {
            if (StudioSelectionManager.Instance.AnimationMakerSelectionSet.CurrentSelection.Count > 0)
            {
                deleteMarkersButton.desiredInteractableState = true;
            }
            else if (StudioSelectionManager.Instance.AnimationTrackSelectionSet.CurrentSelection.Count > 0)
            {
                foreach (ISelectable selectable in StudioSelectionManager.Instance.AnimationTrackSelectionSet.CurrentSelection)
                {
                    if (animationTracksView.GetExpandedTracks().Contains(selectable as BotAnimationTrack) && (selectable as BotAnimationTrack).markers.Count > 0)
                    {
                        deleteMarkersButton.desiredInteractableState = true;
                        return;
                    }
                }

                deleteMarkersButton.desiredInteractableState = false;
            }
            else
            {
                if (AnimationManager.Instance.selectedAnimationClip.markers.Count > 0)
                {
                    deleteMarkersButton.desiredInteractableState = true;
                }
                else
                {
                    deleteMarkersButton.desiredInteractableState = false;
                }
            }
        }

        /// <summary>
        /// Lets the user pick a new part for the single selected track. A part qualifies if it is
        /// IAnimatable, would create a track of the same type, has no track in the clip, and is not
        /// obscured by another animatable. For dimensional tracks, its internal track count must
        /// also match. The qualifying parts are offered through part indication together with a
        /// hint.
        /// </summary>
        public void RetargetSelectedTrack()
        {
            BotAnimationTrack selectedTrack = StudioSelectionManager.Instance.AnimationTrackSelectionSet.GetSingleSelectedItemIfOnlySelected() as BotAnimationTrack;
            if (selectedTrack == null)
            {
                return;
            }

            List<Part> validPartsForAnimation = new List<Part>();
            foreach (Part part in PartDepot.Instance.GetAllParts())
            {
                // A new track is created for each part purely so its runtime type can be compared
                // with the selected track's type.
                if (part is IAnimatable && (part as IAnimatable).CreateNewTrack(AnimationManager.Instance.selectedAnimationClip).GetType() == selectedTrack.GetType())
                {
                    validPartsForAnimation.Add(part);
                }
            }

            List<ISelectable> cleanedValidParts = new List<ISelectable>();
            foreach (Part part in validPartsForAnimation)
            {
                if (AnimationManager.Instance.selectedAnimationClip.GetAnimationTrackForAnimatable(part as IAnimatable) == null
                    && AnimationManager.Instance.selectedAnimationClip.GetAnimatableThatObscuresAnimatable(part as IAnimatable) == null)
                {
                    if (selectedTrack is DimensionalAnimationTrack)
                    {
                        int expectedCount = (selectedTrack as DimensionalAnimationTrack).internalTracks.Count;
                        BotAnimationTrack testTrack = (part as IAnimatable).CreateNewTrack(AnimationManager.Instance.selectedAnimationClip);
                        // For example, a dimensional track with three internal tracks accepts only
                        // parts whose new track also has three.
                        if (expectedCount != (testTrack as DimensionalAnimationTrack).internalTracks.Count)
                        {
                            continue;
                        }
                    }

                    cleanedValidParts.Add(part);
                }
            }

            System.Action<ISelectable> onIndicatePartSelected = (ISelectable selected) =>
            {
                // A null pick or a part outside the offered list changes nothing. The hint is
                // ended either way.
                if (selected != null && cleanedValidParts.Contains(selected))
                {
                    // The track's animatable is captured before and after the assignment, and both
                    // maps go into the undo state.
                    Dictionary<BotAnimationTrack, IAnimatable> orginalAnimatable = new Dictionary<BotAnimationTrack, IAnimatable> { { selectedTrack, selectedTrack.animatable } };
                    selectedTrack.animatable = selected as IAnimatable;
                    Dictionary<BotAnimationTrack, IAnimatable> newAnimatable = new Dictionary<BotAnimationTrack, IAnimatable> { { selectedTrack, selectedTrack.animatable } };

                    StudioUndo.Instance.RegisterCommandState(new AnimationTracksRetargetedCommandState(orginalAnimatable, newAnimatable));
                }
                EventsManager.Instance.SendEvent(new UIEvent_EndHint());
            };

            StudioSelectionManager.Instance.PartSelectionSet.BeginIndication(cleanedValidParts, onIndicatePartSelected, false);

            // Cancelling the hint cancels the part indication, passing true.
            System.Action onCancelIndication = () =>
            {
                StudioSelectionManager.Instance.PartSelectionSet.CancelIndication(true);
            };

            HintData hintData = new HintData("Retarget this animation track", "Select a Part to set as the new target of this animation track.", "Cancel", onCancelIndication);
            EventsManager.Instance.SendEvent(new UIEvent_ShowHint(hintData));
        }

        /// <summary>
        /// A track selection change can change both the delete-markers fallback and whether
        /// retargeting is offered.
        /// </summary>
        private void OnTrackSelectionChanged(List<ISelectable> selectedItems, List<ISelectable> newlySelected, List<ISelectable> unselected)
        {
            UpdateDeleteMarkersButtonState();
            UpdateRetargetStatus();
        }

        private void OnMarkerSelectionChanged(List<ISelectable> selectedItems, List<ISelectable> newlySelected, List<ISelectable> unselected)
        {
            UpdateDeleteMarkersButtonState();
        }

        //IK

        private void UpdateIKStatus()
        {
            // The IK lock control is shown only while the part selection set returns a single
            // IKChain. The toggle and highlight are set from its animLocked flag without
            // animation.
            var selectedPart = StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected();
            if (selectedPart != null && selectedPart is IKChain)
            {
                IKChain ik = selectedPart as IKChain;
                ikLockParent.SetActive(true);
                ikLockToggle.SetState(ik.animLocked, false);
                ikSelectorImage.alpha = ik.animLocked ? 1.0f : 0.0f;
            }
            else
            {
                ikLockParent.SetActive(false);
            }
        }

        /// <summary>
        /// Retargeting is offered only when GetSingleSelectedItemIfOnlySelected returns a track
        /// that is not a MediaAnimationTrack.
        /// </summary>
        public void UpdateRetargetStatus()
        {
            ISelectable singleTrack = StudioSelectionManager.Instance.AnimationTrackSelectionSet.GetSingleSelectedItemIfOnlySelected();
            if (singleTrack != null && !((singleTrack as BotAnimationTrack) is MediaAnimationTrack))
            {
                retargetParent.SetActive(true);
            }
            else
            {
                retargetParent.SetActive(false);
            }
        }

        /// <summary>
        /// Updates the lock flag on the single selected IK chain, fades the highlight to match over
        /// 0.25 seconds, and broadcasts the change. With no lone IK chain selected, it does
        /// nothing.
        /// </summary>
        public void HandleIKLockToggle(bool on)
        {
            var selectedPart = StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected();
            if (selectedPart != null && selectedPart is IKChain)
            {
                IKChain ik = selectedPart as IKChain;
                ik.animLocked = on;
                ikSelectorImage.DOFade(ik.animLocked ? 1.0f : 0.0f, 0.25f).SetEase(Ease.OutQuad);
                EventsManager.Instance.SendEvent(new UIEvent_IKLockChanged(ik, on));
            }
        }

        /// <summary>
        /// Any change to the single selected part re-evaluates whether the IK lock control applies.
        /// </summary>
        private void onSingleItemSelectionChanged(ISelectable selectedItem)
        {
            UpdateIKStatus();
        }

        //Recording
        public void HandleRecord()
        {
            // Starts recording through the player. The button that calls this is made
            // non-interactive by HandleEvent while playback or jogging runs.
            AnimationManager.Instance.animationPlayer.StartRecord();
        }
    }
