///<summary>
/// Undo state for Sticker placement, used by the UndoManager.
/// This class both "Undoes" and "Redoes" sticker item events.
///</summary>
public class UndoSticker : UndoItem
{
    //sticker info:
    private string                  _stickerGuid;               // sticker GUID, created when sticker is first created.
    private string                  _stickerItemId;             // sticker Item ID
    private UnityEngine.Vector2     _pos;                       // the rect anchored position.
    private UnityEngine.Vector3     _eulerAngles;               // the rotation of the sticker.
    private UnityEngine.Vector2     _scale;                     // the size of the sticker.
    private int                     _orderIndex;                // the order index of the sticker being undone.
    private bool                    _isRemove;                  // Is this undo a sticker being removed? 

    public UndoSticker(Sticker sticker, bool isRemove)
    {
        _stickerGuid = sticker.StickerGuid;
        _isRemove    = isRemove;

        // Save information about the sticker being placed.
        _stickerItemId = sticker.StickerItem.Id;
        // If no surface is found, the transform and the order index keep their default values.
        StickerSurface stickerSurface = GetStickerSurface();
        if(stickerSurface == null)
        {
            return;
        }

        stickerSurface.GetStickerTransform(sticker, out _pos, out _eulerAngles, out _scale);
        _orderIndex = stickerSurface.GetStickerOrderIndex(sticker);
    }

    public void UpdateStickerInfo(Sticker sticker)
    {

        // The update applies only to the sticker this undo item was created for.
        if (_stickerGuid != sticker.StickerGuid)
        {
            return;
        }

        StickerSurface stickerSurface = GetStickerSurface();
        if (stickerSurface == null)
        {
            return;
        }

        stickerSurface.GetStickerTransform(sticker, out _pos, out _eulerAngles, out _scale);
        _orderIndex = stickerSurface.GetStickerOrderIndex(sticker);
    }

    public UnityEngine.Vector3 GetPosition()
    {
        return _pos;
    }


    // ignores the delete "button down" event and doesn't act upon it because we create a new sticker with the placement values.
    public override void Undo()
    {
        // A removal entry is undone by recreating the sticker, and a placement entry is undone by
        // removing it.
        if (_isRemove)
        {
            CreateSticker();
        }
        else
        {
            RemoveSticker();
        }
    }

    public override void Redo()
    {
        if(_isRemove)
        {
            RemoveSticker();
        }
        else
        {
            CreateSticker();
        }
    }

    private void CreateSticker()
    {
        StickerSurface stickerSurface = GetStickerSurface();
        if (stickerSurface == null)
        {
            return;
        }

        // Double check the sticker GUID is not already in use.
        Sticker found = stickerSurface.FindStickerByGuid(_stickerGuid);
        // Recreation is skipped when a sticker with this GUID already exists, because creating it
        // again would produce a duplicate.
        if (found != null)
        {
            UnityEngine.Debug.LogWarning("UndoSticker.CreateSticker - Found existing sticker with same GUID!");
            return;
        }

        // The sticker is recreated with its original GUID, so later undo items that refer to it
        // can still find it.
        stickerSurface.CreateStickerInPlace( _stickerItemId, _stickerGuid, _pos, _eulerAngles, _scale, _orderIndex );
    }

    private void RemoveSticker()
    {
        StickerSurface stickerSurface = GetStickerSurface();
        if (stickerSurface == null)
        {
            return;
        }

        Sticker sticker = stickerSurface.FindStickerByGuid(_stickerGuid);
        if ( sticker == null )
        {
            return;
        }

        stickerSurface.RemoveSticker( sticker );
    }

    private StickerSurface GetStickerSurface()
    {
        StickerSurface stickerSurface = null;
        SurfaceManager surfaceManager = Managers.LocationManager.FindSurfaceManager();
        if(surfaceManager != null)
        {
             stickerSurface = surfaceManager.Stickers;
        }

        return stickerSurface; 
    }
}
