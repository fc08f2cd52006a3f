/*
 * Drag handle for one end of the animation work area; isMax picks which end it drives. Dragging
 * converts the pointer to a frame through the time stamp view and hands that frame to a responder,
 * which sets the start or end. Record area bounds are captured when the drag begins and passed
 * with every update. Each drag step announces both play range and record range changes.
 */
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class WorkAreaEnd : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler, IPointerDownHandler {

    [SerializeField] private bool isMax = false;
    [SerializeField] private JalveVio.Bottango.UI.TimeStampView timeStampView = default;
    [SerializeField] private RectTransform container = default;
    /// <summary>
    /// Assigned in the inspector and cast in Awake. If it does not implement IWorkAreaEndResponder,
    /// an error is logged and the responder stays null.
    /// </summary>
    [SerializeField] private MonoBehaviour workAreaEndResponderBehaviour = null;

    private IWorkAreaEndResponder workAreaEndResponder = null;

    /// <summary>
    /// Record area start and end as they were when the drag began.
    /// </summary>
    private int recordAreaMinStartDragFrame = 0;
    private int recordAreaMaxStartDragFrame = 0;

    void Awake() {
        if (this.workAreaEndResponderBehaviour is IWorkAreaEndResponder) {
            this.workAreaEndResponder = this.workAreaEndResponderBehaviour as IWorkAreaEndResponder;
        }
        else
        {
            Debug.LogError("invalid end responder monobheaviour");
        }
    }
    
    public void OnBeginDrag(PointerEventData eventData) {
        this.recordAreaMinStartDragFrame = JalveVio.Bottango.Articulation.AnimationManager.Instance.animationPlayer.RecordAreaStart;
        this.recordAreaMaxStartDragFrame = JalveVio.Bottango.Articulation.AnimationManager.Instance.animationPlayer.RecordAreaEnd;

        this.workAreaEndResponder.EndResponderStartDrag();
    }
    public void OnDrag(PointerEventData eventData) {

        Vector2 localPoint = new Vector2();
        // The null camera converts the screen point as for a screen space overlay canvas.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(this.container, eventData.position, null, out localPoint);
        
        int newFrame = this.timeStampView.GetFrameFromRectTransformPosition(localPoint.x);
        
        if (this.isMax)
        {
            // The end is kept at least one frame after the start; for example, with start 10, a
            // drag to frame 8 sets the end to 11.
            if(newFrame <= this.workAreaEndResponder.GetStartFrame()) {
                newFrame = this.workAreaEndResponder.GetStartFrame() + 1;
            }
            this.workAreaEndResponder.SetEndFrame(newFrame, this.recordAreaMaxStartDragFrame);
        }
        else
        {
            // The start is kept at least one frame before the end.
            if (newFrame >= this.workAreaEndResponder.GetEndFrame()) {
                newFrame = this.workAreaEndResponder.GetEndFrame() - 1;
            }
            this.workAreaEndResponder.SetStartFrame(newFrame, this.recordAreaMinStartDragFrame);
        }

        JalveVio.Core.Events.EventsManager.Instance.SendEvent(new JalveVio.Bottango.UI.UIEvent_AnimtionViewPlayRangeChanged());
        JalveVio.Core.Events.EventsManager.Instance.SendEvent(new JalveVio.Bottango.UI.UIEvent_AnimtionViewRecordRangeChanged());
    }
    public void OnEndDrag(PointerEventData eventData) {
        this.workAreaEndResponder.EndResponderEndDrag();
    }

    /// <summary>
    /// Click and pointer-down are handled but do nothing.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData) {

    }

    public void OnPointerDown(PointerEventData eventData) {

    }
}
