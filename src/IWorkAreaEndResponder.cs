/// <summary>
/// Reads and sets a work area's start and end frames and receives drag start and end notifications.
/// </summary>
public interface IWorkAreaEndResponder  
{
    int GetStartFrame();
    void SetStartFrame(int frame, int recordStartInitialDraggedFrame);
    int GetEndFrame();
    void SetEndFrame(int frame, int recordEndInitialDraggedFrame);

    void EndResponderStartDrag();
    void EndResponderEndDrag();
}
