/*
 * Spawns part views into the scene and records each spawn as one undoable step. SpawnNew creates a
 * view for each argument under its parent's view or under the top-level parent, initialises and
 * attaches the part, and announces it. It then reparents any listed children and registers undo
 * state for controller changes, creation, selection and reparenting. If asked, the top-level part
 * then follows the mouse across a horizontal plane in Update until the left button is released.
 * Restore rebuilds views for parts that already exist, recursing through holders. The spawner
 * listens for events from Start until OnDestroy.
 */
using CalveVan;
using HighlightPlus;
using System.Collections.Generic;
using JalveVio.Bottango.ArticulationView;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

namespace JalveVio.Bottango.Articulation {
    public class PartSpawner : MonoBehaviour, IEventResponder {
        private static PartSpawner _instance;
        /// <summary>
        /// Looked up with FindObjectOfType whenever the cached reference is null, so a destroyed
        /// spawner is replaced on the next access.
        /// </summary>
        public static PartSpawner Instance {
            get {
                if (_instance == null) {
                    _instance = FindObjectOfType<PartSpawner>();
                }
                return _instance;
            }
        }

        public GameObject viewPrefab;
        public Camera sceneCamera;
        public CameraControl cameraControl;
        public Transform partTopLevelParent;

        /// <summary>
        /// Part being dragged under the mouse; set by SpawnNew and cleared in Update when the left
        /// button is released.
        /// </summary>
        Part partForDrag = null;
        bool followMouseDrag = true;

        /// <summary>
        /// Height of the horizontal drag plane: the camera target's position, or the position of
        /// the spawned part's original parent view.
        /// </summary>
        Vector3 dragPointOrigin = Vector3.zero;


        void Start () {
            EventsManager.Instance.RegisterResponder(this, true);
        }

        private void OnDestroy () {
            if( EventsManager.Instance != null ) {
                EventsManager.Instance.RegisterResponder(this, false);
            }
        }

        /// <summary>
        /// Arguments are processed in list order, and each view is instantiated under
        /// argument.parent.partView. A parent that is itself being spawned must therefore come
        /// earlier in the list than its children.
        /// </summary>
        public void SpawnNew (List<PartSpawnArguments> arguments, bool followDrag, Part topLevelPart, bool selectNew = true) {

            EventsManager.Instance.SendEvent(new UIEvent_BeginSpawnPart());

            Part originalParent = null;
            // Captured before anything changes, so the selection undo state can return to it.
            List<Part> prevSelection = SelectionUtil.CurrentSelectionToParts();

            List<ICommandState> commandStates = new List<ICommandState>();
            List<PartHierarchyChangedCommandState> reparentStates = new List<PartHierarchyChangedCommandState>();
            PartCreatedCommandState partCreatedState = null;

            foreach ( var argument in arguments ) {
                GameObject newViewObj = null;
                if ( argument.parent == null ) {
                    newViewObj = Instantiate(viewPrefab, partTopLevelParent);
                }
                else {
                    newViewObj = Instantiate(viewPrefab, argument.parent.partView.transform);
                }
                // The view starts at the parent's origin with identity rotation and unit scale;
                // the home pose is applied separately by InitAsNew.
                newViewObj.transform.localPosition = Vector3.zero;
                newViewObj.transform.localRotation = Quaternion.identity;
                newViewObj.transform.localScale = Vector3.one;

                // A null desiredIndex leaves the view where Instantiate placed it, as the last
                // child.
                if ( argument.desiredIndex != null ) {
                    newViewObj.transform.SetSiblingIndex(argument.desiredIndex.Value);
                }


                // The default controller's communication type, its metadata and the controller
                // count are captured before InitAsNew, because initialising a part can change
                // them. The comparisons afterwards turn those side effects into undo states.
                SerialCommunicationType prevCommsTypeController = SerialCommsManager.Instance.GetMetaDataForController(SerialCommsManager.Instance.GetDefaultController()).communicationType;
                ICommunicationTypeMetaData prevCommsMetadataController = SerialCommsManager.Instance.GetMetaDataForController(SerialCommsManager.Instance.GetDefaultController()).communicationTypeMetaData;

                int prevControllerCount = SerialCommsManager.Instance.GetAllControllers().Count;


                argument.part.InitAsNew(argument.localPos, argument.localRot);


                // A change of communication type takes precedence. A new controller is only
                // recorded when the type stayed the same. For example, a count that goes from 1 to
                // 2 with an unchanged type records a created state for index 1.
                if ( SerialCommsManager.Instance.GetMetaDataForController(SerialCommsManager.Instance.GetDefaultController()).communicationType != prevCommsTypeController ) {
                    ControllerCommunicationTypeChangedCommandState controllerState = new ControllerCommunicationTypeChangedCommandState(SerialCommsManager.Instance.GetDefaultController(), prevCommsTypeController, prevCommsMetadataController, new List<IHardwareEffector>());

                    controllerState.newCommunicationType = SerialCommsManager.Instance.GetMetaDataForController(SerialCommsManager.Instance.GetDefaultController()).communicationType;
                    controllerState.newCommsMetadata = SerialCommsManager.Instance.GetMetaDataForController(SerialCommsManager.Instance.GetDefaultController()).communicationTypeMetaData;
                    commandStates.Add(controllerState);
                }
                else 
                    if (SerialCommsManager.Instance.GetAllControllers().Count != prevControllerCount ) {
                    // The newly created controller is taken to be the last one in the list.
                    int index = SerialCommsManager.Instance.GetAllControllers().Count - 1;
                    SerialController newController = SerialCommsManager.Instance.GetAllControllers()[index];
                    ControllerCreatedCommandState controllerCreatedState = new ControllerCreatedCommandState(newController, index, true);
                    commandStates.Add(controllerCreatedState);
                }
                


                argument.part.AttachView(newViewObj, argument);

                // Only the top-level part gets a creation state, and its parent sets the drag
                // origin; other spawned parts add no creation state of their own.
                if(argument.part == topLevelPart ) {
                    originalParent = argument.parent;
                    partCreatedState = new PartCreatedCommandState(topLevelPart);
                    commandStates.Add(partCreatedState);
                }


                // The sibling index is read after instantiation and SetSiblingIndex, so listeners
                // receive the view's actual position.
                EventsManager.Instance.SendEvent(new UIEvent_PartCreated(argument.part, argument.parent, newViewObj.transform.GetSiblingIndex()));

                foreach( var child in argument.childrenToReparent ) {
                    // The old parent and index are read before ReparentPart so that undo can move
                    // the child back; the new index is read afterwards.
                    int prevIndex = PartDepot.Instance.GetPartSiblingIndex(child);
                    Part prevParent = PartDepot.Instance.GetPartParent(child);
                    PartDepot.Instance.ReparentPart(child, argument.part);
                    reparentStates.Add(new PartHierarchyChangedCommandState(child, argument.part, PartDepot.Instance.GetPartSiblingIndex(child), prevParent, prevIndex));
                }
            }


            // When several parts were spawned, the creation state's part holder is rebuilt once
            // all of them exist.
            if(arguments.Count > 1 ) {
                partCreatedState.RebuildPartholder();
            }

            if( selectNew ){
                StudioSelectionManager.Instance.PartSelectionSet.SetSelection(topLevelPart);
                CameraControl.Instance.SetZoom();
            }

            // Built after any selection change, so its second list is the new selection, or the
            // unchanged one when selectNew is false.
            PartSelectionCommandState newSelectionState = new PartSelectionCommandState(prevSelection, SelectionUtil.CurrentSelectionToParts());
            commandStates.Add(newSelectionState);

            // With reparented children, everything goes into a PartInsertedCommandState. Otherwise
            // all states are wrapped as a single "Part Created" step, so one undo reverts them
            // together.
            if(reparentStates.Count > 0 ) {
                commandStates.AddRange(reparentStates);
                StudioUndo.Instance.RegisterCommandState(new PartInsertedCommandState(partCreatedState, newSelectionState, reparentStates, commandStates));
            }
            else {
                StudioUndo.Instance.RegisterCommandState(new MultipleCommandWrapper(commandStates, "Part Created"));
            }
            

            
            followMouseDrag = followDrag;
            if ( followMouseDrag ) {
                partForDrag = topLevelPart;
                if( originalParent == null ) {
                    dragPointOrigin = CameraControl.Instance.GetTarget().position;
                }
                else {
                    dragPointOrigin = originalParent.partView.transform.position;
                }
            }

        }

        /// <summary>
        /// Recreates the view of an existing part at a given sibling index. It initialises the part
        /// as restored, with isNew false, so views size themselves from stored data. It then
        /// registers the part with PartDepot and announces it.
        /// </summary>
        public void Restore (Part part, Part parent, int siblingIndex) {

            Transform newParent = parent == null ? partTopLevelParent : parent.partView.transform;

            GameObject newViewObj = Instantiate(viewPrefab, newParent);
            newViewObj.transform.SetSiblingIndex(siblingIndex);

            PartSpawnArguments partSpawnArguments = new PartSpawnArguments();
            partSpawnArguments.isNew = false;
            partSpawnArguments.part = part;
            part.InitAsRestored();

            part.AttachView(newViewObj, partSpawnArguments);

            PartDepot.Instance.Register(part);
            EventsManager.Instance.SendEvent(new UIEvent_PartCreated(part, parent, siblingIndex));
        }

        /// <summary>
        /// Depth-first: each part is restored before its children, so their parent view already
        /// exists when they are instantiated.
        /// </summary>
        public void Restore (List<PartHolder> parts) {

            foreach(var holder in parts ) {
                Restore(holder.part, holder.parent, holder.siblingIndex);
                Restore(holder.children);
            }
        }

        /// <summary>
        /// Each frame during a drag, the view moves to the mouse point on the plane, and its
        /// resulting local position is stored as the part's home. The drag ends on the frame the
        /// left button goes up.
        /// </summary>
        void Update () {
            if( partForDrag != null && followMouseDrag ) {
                Vector3 point = Vector3.zero;
                GetPointOnDragPlane(out point);
                partForDrag.partView.transform.position = point;
                partForDrag.SetHomeLocalPosition(partForDrag.partView.transform.localPosition, true);
                if (Input.GetMouseButtonUp(0)) {
                    partForDrag = null;
                }
            }
        }

        /// <summary>
        /// The plane has an upward normal through dragPointOrigin, so it is horizontal at that
        /// height. If the ray runs parallel to it or hits behind the camera, the result is false
        /// and the point is zero.
        /// </summary>
        bool GetPointOnDragPlane (out Vector3 point) {
            Ray ray = sceneCamera.ScreenPointToRay(Input.mousePosition);
            float rayDistance;
            Plane plane = new Plane(Vector3.up, dragPointOrigin); 
            if (plane.Raycast(ray, out rayDistance)) {
                point = ray.GetPoint(rayDistance);
                return true;
            }

            point = Vector3.zero;
            return false;
        }



        /// <summary>
        /// Ending the inspector tab also ends spawning. Opening a file calls OnProjectLoaded on
        /// every part in PartDepot.
        /// </summary>
        public void HandleEvent (BaseEvent baseEvent) {
            if ( baseEvent is UIEvent_EndTabInspector ) {
                EventsManager.Instance.SendEvent(new UIEvent_EndSpawnPart());
            }
            else if ( baseEvent is UIEvent_FileOpened ) {
                foreach( var part in PartDepot.Instance.GetAllParts() ) {
                    part.OnProjectLoaded();
                }
            }
        }



    }
}
