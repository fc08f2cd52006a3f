/// <summary>
/// Base record for changes to a structure's shape (size, pivot, sphere cut); target is the
/// structure.
/// </summary>
public abstract class StructureCommandState : PartCommandState
{
}
