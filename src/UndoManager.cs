/*
 * Keeps the undo and redo history as two stacks of UndoItem, and moves an item from one stack to
 * the other each time it is undone or redone.
 */
using System.Collections.Generic;

public class UndoManager
{
    private Stack<UndoItem> _undoStack;
    private Stack<UndoItem> _redoStack;

    public UndoManager()
    {
        _undoStack = new Stack<UndoItem>();
        _redoStack = new Stack<UndoItem>();
    }

    public void AddUndoItem(UndoItem item)
    {
        _undoStack.Push(item);
        // A new action makes the redo history invalid, so it is discarded.
        _redoStack.Clear();
        Signal.Send(SignalType.UndoItemAdded);
    }

    public bool UndoAvailable()
    {
        return _undoStack.Count > 0;
    }

    public bool RedoAvailable()
    {
        return _redoStack.Count > 0;
    }

    public void Clear()
    {
        _undoStack.Clear();
        _redoStack.Clear();
    }

    public void Undo()
    {
        if(UndoAvailable() == false)
        {
            return;
        }

        UndoItem item = _undoStack.Pop();

        // The item goes onto the redo stack only after its Undo runs; Redo does the same in the
        // other direction.
        item.Undo();
        _redoStack.Push(item);
    }

    public void Redo()
    {
        if(RedoAvailable()==false)
        {
            return;
        }

        UndoItem item = _redoStack.Pop();
        item.Redo();
        _undoStack.Push(item);
    }

    public void CancelLastUndo()
    {
        if(UndoAvailable() == false)
        {
            return;
        }

        // The top item is dropped without calling its Undo and without touching the redo stack.
        UndoItem item = _undoStack.Pop();
    }

    public UndoItem PeekLastUndo()
    {
        if(UndoAvailable() == false)
        {
            return null;
        }

        UndoItem item = _undoStack.Peek();
        return item;
    }
}
