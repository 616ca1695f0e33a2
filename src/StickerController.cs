/*
 * Holds a placed sticker and the on-screen controller that resizes and rotates it. Sticker sizes
 * its rect from a height and the sprite's aspect, and derives an inner radius for selecting and an
 * outer radius that bounds the handle ring. StickerController runs a drag through IsPointInHandle,
 * ManipulateController(Vector2) on each move and EndControllerManipulation, and a pinch through
 * StartManipulation and ManipulateController(float, float). Both gestures keep ScaleRect and the
 * sticker the same size.
 */
using System.Collections.Generic;
using Red;
using UnityEngine;
using UnityEngine.UI;


public class Sticker : MonoBehaviour
{
    public RectTransform StickerRect;
    public RectTransform StickerRot;
    public GameObject StickerControls;
    public RectTransform Core; //used to determined if it's selectable
    public RectTransform Border;
    public RectTransform HandleContainer;
    
    public List<RectTransform> Handles;

    public Image StickerImage;
    
    public StickerItem StickerItem;
    
    public string StickerGuid;
    
    private float aspect;
    private float _selectableRad;
    private float _borderRad;
    
    
    void Start()
    {
        UpdateCollider();
    }

    void Update()
    {
    }

    public void UpdateCollider()
    {
        var bounds = RectTransformUtility.CalculateRelativeRectTransformBounds(StickerRect);
        var sw = bounds.extents.x * 2.0f;
    }

    public void InitSticker(StickerItem s, string guid, float startSize)
    {
        StickerItem = s;
        StickerImage.sprite = s.Sticker;
        StickerGuid = guid;
        
        // aspect is the sprite rect's width over its height; for example, 200 by 100 gives 2.
        aspect = s.Sticker.rect.size.x / s.Sticker.rect.size.y;
        // Height is the start size and width follows from the aspect, as in SetScale.
        StickerRect.sizeDelta = new Vector2(startSize * aspect, startSize);
        
        SetScales();
        UpdateCollider();
    }
    
    public void SetScale(Vector2 scale)
    {
        // Only the y component is used and the width is recomputed from the aspect, so the sticker
        // keeps its proportions. For example, (140, 70) with aspect 2 gives 140 by 70.
        var newScale = new Vector2(scale.y * aspect, scale.y);
        StickerRect.sizeDelta = newScale;
        SetScales();
    }

    private void SetScales()
    {
        // Both radii come from the half-diagonal. For example, a 120 by 160 sticker has extents 60
        // and 80, so rad is 100. Core and HandleContainer become 200 square, _borderRad is 275
        // (Border 550 square), and each handle is 100 * 0.3 + 25 = 55.
        var extents = StickerRect.sizeDelta * .5f;
        var rad = Mathf.Sqrt(extents.x * extents.x + extents.y * extents.y);
        
        _selectableRad = rad;

        _borderRad = rad * 2 + 75;
        
        Core.sizeDelta = new Vector2(_selectableRad * 2, _selectableRad * 2);
        HandleContainer.sizeDelta = new Vector2(_selectableRad * 2, _selectableRad * 2);
        
        Border.sizeDelta = new Vector2(_borderRad * 2, _borderRad * 2);
        
        

         var handleScale = rad * .3f + 25;
        for (var i = 0; i < Handles.Count; ++i)
        {
            Handles[i].sizeDelta = new Vector2(handleScale,handleScale);
        }
    }

    /// <summary>
    /// Distance is measured from the origin, so the point must already be relative to the sticker's
    /// centre.
    /// </summary>
    public bool IsPointInCore(Vector3 relativePoint)
    {
        float dist = Vector3.Distance(Vector3.zero, relativePoint);
        
        return dist <= _selectableRad;
    }
    
    /// <summary>
    /// True only in the ring between the core radius (exclusive) and the border radius (inclusive),
    /// so no point is in both the core and a handle.
    /// </summary>
    public bool IsPointInHandle(Vector2 relativePoint)
    {
        float dist = Vector2.Distance(Vector2.zero, relativePoint);
        
        return (dist > _selectableRad && dist <= _borderRad);
    }
}

public class StickerController : MonoBehaviour
{
    [HideInInspector] 
    public Vector2 StartScale;

    public RectTransform ScaleRect; //The parent rect transform
    public RectTransform RotationRect; //Ratation starts
    
    public Sticker CurrentSticker; //Can be null

    public List<RectTransform> Handles;
    public RectTransform BottomButtons;

    private bool _active;

    private Vector2 _startDrag;
    private Vector2 _startSize;
    private float _startAngle;
    private Vector3 _startStickerAngles;
    
    //Hold on to tweenset so that you don't tween two things twice, Kill Exsiting
    private RedTween.Set _buttonHideTweenSet;

    /// <summary>
    /// Outside the ring this clears _active, so move events are ignored. Inside it, the method
    /// records the touch point, the sticker's size and both rotations as the drag baseline, then
    /// fades the bottom buttons out over 0.2 s.
    /// </summary>
    public bool IsPointInHandle(Vector2 pos)
    {
        if (!CurrentSticker.IsPointInHandle(pos))
        {
            _active = false;
            return false;
        }
        
        _active = true;
        
        var localPos = pos;
        
        //Init Sizing/Rotation Stuff
        _startDrag = localPos;
        _startSize = CurrentSticker.StickerRect.sizeDelta;
        _startAngle = RotationRect.localEulerAngles.z;
        _startStickerAngles = Vector3.zero;
        if (CurrentSticker != null)
        {
            _startStickerAngles = CurrentSticker.StickerRect.localEulerAngles;    
        }

        ShowHideButtons(false, false, .2f);
        
        return true;
    }

    public void MoveController(Vector2 position)
    {
        ScaleRect.anchoredPosition = position;
        CurrentSticker.StickerRect.anchoredPosition = position;
    }
    
    public void StartManipulation(float pinchAngle)
    {
        _startSize = ScaleRect.sizeDelta;
        _startAngle = RotationRect.localEulerAngles.z;
        _startStickerAngles = Vector3.zero;
        if (CurrentSticker != null)
        {
            _startStickerAngles = CurrentSticker.StickerRect.localEulerAngles;    
        }
    }

    public void ManipulateController(Vector2 position)
    {
        if (!_active)
        {
            return;
        }
        
        var cam = Managers.Game.Surface.Stickers.MainCamera;
        
        
        var localPos = position;
        // Converts the screen point into ScaleRect's local space using the sticker camera, to
        // match the space of _startDrag.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(ScaleRect, position, cam, out localPos);
        
        var newScale = SetStickerScale(position, localPos);
      
        CurrentSticker.SetScale(newScale);
        
        SetHandleScale();

        
        // Vector2.Angle is unsigned (0 to 180), so the cross product's z picks the side, and a z
        // of zero or less maps to 360 minus the angle. For example, a start of (1, 0) and a
        // current point of (0, -1) give an angle of 90 and a z of -1, so theta is 270.
        var theta = Vector2.Angle(_startDrag, localPos);
        var cross = Vector3.Cross(_startDrag, localPos);
        if (cross.z <= 0)
        {
            theta = 360.0f - theta;
        }
        RotationRect.localEulerAngles = new Vector3(0,0,_startAngle + theta);
        
        var newRot = _startStickerAngles + RotationRect.localEulerAngles;
        CurrentSticker.StickerRect.localEulerAngles = newRot;
    }
    
    public void ManipulateController(float zoom, float rotation)
    {
        // Zoom multiplies the baseline size, and the shorter side is clamped to 70 while keeping
        // the ratio. For example, 100 by 50 at zoom 0.5 gives 50 by 25, and the height is below
        // 70, so the size becomes 140 by 70.
        var newWidth = _startSize.x * zoom;
        var newHeight = _startSize.y * zoom;
        
        var minScale = 70;
        var newScale = new Vector2(newWidth, newHeight);
        if (newWidth >= newHeight && newHeight < minScale)
        {
            newScale = new Vector2(minScale / newHeight * newWidth, minScale);
        }
        else if (newWidth < newHeight && newWidth < minScale)
        {
            newScale = new Vector2(minScale, minScale / newWidth * newHeight);
        }

        ScaleRect.sizeDelta = newScale;
        
        CurrentSticker.SetScale(newScale);
        
        RotationRect.localEulerAngles = new Vector3(0,0,_startAngle + rotation);
        CurrentSticker.StickerRect.localEulerAngles = _startStickerAngles + RotationRect.localEulerAngles;
        
        Debug.Log("Zoom: " + zoom + " NewSize: " + newScale);
    }
    
    public void EndControllerManipulation(Vector2 position)
    {
        _active = false;
        
        // Snaps to the nearest multiple of 90 degrees: a z of 130 leaves 40, below 45, so it
        // tweens to 90. When the tween ends, EndRotation zeroes RotationRect, while the sticker
        // keeps the angle set during the drag.
        var currRot = RotationRect.localEulerAngles.z % 90;
        float closestRot = 0;
        if (currRot < 45)
        {
            closestRot = RotationRect.localEulerAngles.z - currRot;
        }
        else
        {
            closestRot = RotationRect.localEulerAngles.z + (90 - currRot);
        }
        
        RedTween.Set s = RedTween.CreateSet("Anim");
        s.Track().AddLocalRotateTo(RotationRect.gameObject, new Vector3(0,0,closestRot), .12f, EaseType.EaseOutCubic);
        s.SetEndAction(EndRotation);
        s.Play();

        ShowHideButtons(true, false, .2f, .1f);
    }
    
    private Vector2 SetStickerScale(Vector2 touchPoint, Vector2 currentPoint)
    {
        // Adds the change in distance from the centre, times √2 and signed by direction, to both
        // sides. For example, going from 100 to 130 gives about 42.4, so 100 by 50 becomes 142.4
        // by 92.4. When a side is zero or negative, the clamp uses the baseline ratio.
        float startDist = Vector2.Distance(Vector2.zero, _startDrag);
        float currDist = Vector2.Distance(Vector2.zero, currentPoint);

        var d = currDist - startDist;
        float distance = Mathf.Sqrt((d) * (d) * 2);
        var newScale = distance * (currDist - startDist > 0 ? 1 : -1);
        
        var newWidth = _startSize.x + newScale;
        var newHeight = _startSize.y + newScale;
        
        var newScaled = new Vector2(newWidth, newHeight);
        var minScale = 70;
        if (newWidth >= newHeight && newHeight < minScale)
        {
            var ratio = newHeight > 0 ? newWidth / newHeight : _startSize.x / _startSize.y;
            newScaled = new Vector2(minScale * ratio, minScale);
        }
        else if (newWidth < newHeight && newWidth < minScale)
        {
            var ratio = newWidth > 0 ? newHeight / newWidth : _startSize.y / _startSize.x;
            newScaled = new Vector2(minScale, minScale * ratio);
        }
        
        ScaleRect.sizeDelta = newScaled;
        
        return newScaled;
    }
    
    /// <summary>
    /// instant sets the alpha on every Graphic under BottomButtons at once. Otherwise a fade tween
    /// is started and stored in _buttonHideTweenSet.
    /// </summary>
    public void ShowHideButtons(bool show, bool instant, float time, float delay = 0)
    {
        if (_buttonHideTweenSet != null && _buttonHideTweenSet.Active) 
        {
            _buttonHideTweenSet.Kill();
            _buttonHideTweenSet = null;
        }
        
        var buttons = BottomButtons.gameObject.GetComponentsInChildren<UnityEngine.UI.Graphic>();
        float alpha = show ? 1 : 0;
        
        if(instant)
        {
            for(int i = 0; i < buttons.Length; ++i)
            {
                var clr = buttons[i].color;
                buttons[i].color = new Color(clr.r, clr.g, clr.b, alpha);
            }
        }
        else
        {
            _buttonHideTweenSet =  RedTween.UIFadeTo(buttons, alpha, time, EaseType.EaseInOutQuad, null, delay);
        }
    }

    public void SetDefaultScale()
    {
        ScaleRect.sizeDelta = StartScale;

        if (CurrentSticker != null)
        {
            CurrentSticker.SetScale(StartScale);
        }
        
        SetHandleScale();
    }
    
    public void SetHandleScale()
    {
        // Handles are sized to the controller width times 0.33, plus 25, with a minimum of 70: a
        // width of 100 gives 58, raised to 70. The first child of BottomButtons is sized to 75% of
        // that value.
        var height = ScaleRect.sizeDelta.x * .33f + 25;
        var minHeight = 70;
        var scale = Mathf.Max(minHeight, height);
        for (var i = 0; i < Handles.Count; ++i)
        {
            Handles[i].sizeDelta = new Vector2( scale, scale);
        }
        
        var deletedButton = BottomButtons.GetChild(0);
        
        deletedButton.GetComponent<RectTransform>().sizeDelta = new Vector2(scale * .75f, scale * .75f);
    }

    private void EndRotation()
    {
        RotationRect.localEulerAngles = Vector3.zero;
    }

    /// <summary>
    /// CurrentSticker is cleared after signalling, so it must be set again before any further
    /// manipulation call.
    /// </summary>
    public void DeleteSticker()
    {
        Signal.Send(SignalType.RemoveActiveSticker);
        CurrentSticker = null;
    }
}
