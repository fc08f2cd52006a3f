/// <summary>
/// A selectable's view that can mark itself while its SelectionSet runs an indication: valid
/// targets and invalid ones look different until the indication is cleared.
/// </summary>
public interface IIndicatableView
{
    void SetValidIndicatable();
    void SetInvalidIndicatable();
    void ClearIndicatable(bool isIndicated);
}
