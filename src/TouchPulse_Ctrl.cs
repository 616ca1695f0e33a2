/*
 * Runs a dialog that spawns a touch pulse module wherever Pulse is called, after looking up the
 * Standard canvas at initialization. Pulse turns a screen point into a point local to the canvas
 * rectangle and places the module there.
 */
using UnityEngine;

using Red;

public class TouchPulse_Ctrl : DialogController
{
    #region Dialog Controls

    protected override void OnEnter()
    {
        Entered();
    }

    protected override void OnExit()
    {
        Exited();
    }

    private Vector2 _canvasSize;

    private Canvas _canvas;
    private RectTransform _canvasRect;
    
    protected override bool OnInitialize()
    {
        _canvas = Managers.DialogManager.GetCanvasType("Standard");
        _canvasRect = _canvas.GetComponent<RectTransform>();

        // Pixel size divided by the scale factor gives the size in canvas units; for example, 2048
        // pixels at scale 2 is 1024.
        _canvasSize = _canvas.pixelRect.size/_canvas.scaleFactor;

        Debug.LogWarning("Canvas Size is: " + _canvasSize);
        return true;
    }

    protected override void OnTerminate()
    {
    }

    #endregion

    void Start()
    {
    }

    void Update()
    {
    }

    public void Pulse(Vector2 pos)
    {
        if (_canvas == null || _canvasRect == null)
            return;
        
        // pos is in screen pixels; it is made a 0..1 viewport point, then mapped through the
        // canvas camera when there is one.
        Vector2 vp = new Vector2(pos.x / Screen.width, pos.y / Screen.height);
        Vector2 pixel = _canvas.worldCamera != null ? (Vector2)_canvas.worldCamera.ViewportToScreenPoint(vp) : pos;

        Vector2 local = Vector2.zero;
        // Overlay canvases take a null camera here, while other render modes use the canvas
        // camera.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(_canvasRect, pixel, _canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : _canvas.worldCamera, out local);
        
        AddModule<TouchPulseModule>("TouchPulseModule", gameObject, local);
    }
}
