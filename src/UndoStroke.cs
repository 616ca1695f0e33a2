/*
 * Undo record for one paint stroke, identified by index. Undo restores the coloring surface to the
 * previous stroke and Redo to this one; for example, index 5 undoes to 4 and redoes to 5. Nothing
 * happens when no surface is present.
 */
using UnityEngine;

public class UndoStroke : UndoItem
{
    private int _strokeIndex;

    public UndoStroke(int strokeIndex)
    {
        _strokeIndex = strokeIndex;
    }

    public override void Undo()
    {
        RestoreToStroke(_strokeIndex - 1);
    }

    public override void Redo()
    {
        RestoreToStroke(_strokeIndex);
    }

    private void RestoreToStroke(int index)
    {
        ColoringSurface coloring = null;

        SurfaceManager surfaceMngr = Managers.LocationManager.FindSurfaceManager();
        if (surfaceMngr != null)
        {
            coloring = surfaceMngr.Coloring;
        }

        if (coloring == null)
            return;

        coloring.RestoreToStroke(index, false);
    }
}
