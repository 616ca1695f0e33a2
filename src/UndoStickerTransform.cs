/*
 * Undo record for one sticker's position, rotation, scale and stacking order. The caller captures
 * SetStartState before an edit and SetEndState after it, and can use Changed to skip edits that
 * changed nothing. Undo and Redo look the sticker up by guid on the current sticker surface and
 * reapply the start or end values.
 */
using UnityEngine;

public class UndoStickerTransform : UndoItem
{
    private string _stickerGuid;

    private Vector2 _startPos;
    private Vector3 _startEulerAngles;
    private Vector2 _startScale;
    private int _startOrderIndex;

    private Vector2 _endPos;
    private Vector3 _endEulerAngles;
    private Vector2 _endScale;
    private int _endOrderIndex;

    private StickerSurface _stickerSurface;

    public UndoStickerTransform()
    {
        // This cached surface is used only for capturing; if it is absent, nothing is captured and
        // both ends keep their default values, so Changed returns false.
        _stickerSurface = GetStickerSurface();
        if (_stickerSurface == null)
            return;
    }

    public void SetStartState(Sticker sticker)
    {
        _stickerGuid = sticker.StickerGuid;

        if (_stickerSurface != null)
        {
            _stickerSurface.GetStickerTransform(sticker, out _startPos,
              out _startEulerAngles, out _startScale);
            
            _startOrderIndex = _stickerSurface.GetStickerOrderIndex(sticker);
        }
    }


    public void SetEndState(Sticker sticker)
    {
        if (_stickerSurface != null)
        {
            _stickerSurface.GetStickerTransform(sticker, out _endPos,
               out _endEulerAngles, out _endScale);
            
            _endOrderIndex = _stickerSurface.GetStickerOrderIndex(sticker);
        }
    }


    public bool Changed()
    {
        // A part counts as changed when its difference vector is longer than 0.001; for example, a
        // move of (0.0006, 0.0008) has length 0.001 and does not count. The order index must match
        // exactly.
        float epsilon = 0.001f;

        if ((_startPos - _endPos).magnitude > epsilon)
        {
            return true;
        }

        if ((_startEulerAngles - _endEulerAngles).magnitude > epsilon)
        {
            return true;
        }

        if ((_startScale - _endScale).magnitude > epsilon)
        {
            return true;
        }

        if (_startOrderIndex != _endOrderIndex)
        {
            return true;
        }

        return false;
    }


    public override void Undo()
    {
        SetTransform(_startPos, _startEulerAngles, _startScale, _startOrderIndex);
    }


    public override void Redo()
    {
        SetTransform(_endPos, _endEulerAngles, _endScale, _endOrderIndex);
    }


    private void SetTransform(Vector2 pos, Vector3 eulerAngles, Vector2 scale, int orderIndex)
    {
        // The surface is fetched again here and the sticker is found by guid, so if either is
        // absent, nothing is applied.
        StickerSurface stickerSurface = GetStickerSurface();
        if (stickerSurface == null)
            return;

        Sticker sticker = stickerSurface.FindStickerByGuid(_stickerGuid);
        if (sticker == null)
            return;

        stickerSurface.DeselectSticker(sticker);
        // The transform is applied first and the stacking order after it.
        stickerSurface.SetStickerTransform(sticker, pos, eulerAngles, scale);
        stickerSurface.SetStickerOrderIndex(sticker, orderIndex);
    }


    private StickerSurface GetStickerSurface()
    {
        StickerSurface stickers = null;

        SurfaceManager surfaceMngr = Managers.LocationManager.FindSurfaceManager();
        if (surfaceMngr != null)
        {
            stickers = surfaceMngr.Stickers;
        }

        return stickers;
    }
}
