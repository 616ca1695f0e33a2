/*
 * Base for the cells shown in an infinite scroll. Each subclass binds a BaseData record in
 * SetData, keeps its id in _id, and keeps _selected in step with its highlight through Select,
 * Unselect and MarkSelected. The drag and touch hooks are empty defaults, except DragOut, which
 * selects the item.
 */
using UnityEngine;

using Red;

public abstract class InfiniteScrollModule : DialogModule
{
    [HideInInspector]
    public BaseData BaseData;
    
    protected bool _returnOnRelease = true;
    protected bool _selected;
    protected string _id;
    
    private bool _soloDragging = false;
    
    protected Camera _cam;
    
    public string Id { get { return _id; } }
    public bool InstantReturnOnRelease { 
        get { return _returnOnRelease; }
        set { _returnOnRelease = value; }
    }
    public bool IsSelected { get { return _selected; } }

    /// <summary>
    /// This only clears the flag. The subclasses shown here override it with an empty body, so
    /// calling Reset on them leaves _selected unchanged.
    /// </summary>
    public virtual void Reset()
    {
        _selected = false;
    }
    
    public virtual void Focus() {}
    
    public virtual void Unfocus() {}
    
    public virtual void Touch() {}
    
    public virtual void DragOut()
    {
        Select();
    }
    
    public virtual void OnDrag(Vector3 pos, Vector3 delta) {}
    
    public virtual void ReleaseDragOut(Vector2 pos){}
    
    public virtual void ReturnToDrawer() {}

    /// <summary>
    /// Scales the cell down to 0.8 over 0.1 s, then back to 1 over 0.4 s with a bounce ease, sets
    /// _selected and plays the press sound.
    /// </summary>
    protected void DefaultSelectAnim()
    {
        Debug.Log("DefaultSelect");
        
        RedTween.Set s = RedTween.CreateSet("bounce");
        RedTween.Track c0 = s.Track();
        c0.AddScaleTo(Rect.gameObject, Vector3.one * 0.8f, 0.1f, EaseType.EaseOutQuad);
        c0.AddScaleTo(Rect.gameObject, Vector3.one, 0.4f, EaseType.EaseOutBounce);
        s.Play();
        _selected = true;
        
        Managers.SoundManager.PlaySound(SoundId.General_Button_Press);
    }
    
    protected void DefaultUnselectAnim()
    {
        Managers.SoundManager.PlaySound(SoundId.General_Button_Release);
    }
    
    public abstract void SetData(BaseData data);
    public abstract void Select();
    public abstract void Unselect();
    public abstract void MarkSelected();
}
