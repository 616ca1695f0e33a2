///<summary>
/// How the undo manager handles the current state and how to undo, redo.
///</summary>
public abstract class UndoItem
{
    /// <summary>
    /// Each item must be able to apply its change again after Undo has reverted it.
    /// </summary>
    public abstract void  Undo();
    public abstract void  Redo();
}
