/*
 * Pushes brush, size, spacing and colour choices from sliders and dropdowns onto the coloring
 * surface found when the panel initializes. Initialization fills the brush dropdown from brush
 * data, then replays each widget's current value through its handler so the surface starts in step
 * with the UI. Every handler does nothing when no surface was found.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Red;

public class ColoringControls_Ctrl : DialogController 
{
    private ColoringSurface _coloringSurface;

    [SerializeField] List<Color> _brushColors;
    [SerializeField] Slider     _sizeSlider;
    [SerializeField] Slider     _spacingSlider;
    [SerializeField] Dropdown   _brushDropdown;
    [SerializeField] Dropdown   _colorDropdown;

    private BrushesData         _brushesData;
    private List<BrushItem>     _brushItems;


    #region DialogController implementation
    protected override bool OnInitialize() 
    {
        SurfaceManager surfManager = Managers.LocationManager.FindSurfaceManager();
        if (surfManager != null) 
        {
            _coloringSurface = surfManager.Coloring;
        }

        _brushesData    = Managers.DataHub.GetData<BrushesData>();
        _brushItems     = new List<BrushItem>();

        FillBrushDropDown();
        // Size and spacing go first because the brush handler then overwrites both sliders with
        // the chosen brush's own values.
        OnBrushSizeChanged(_sizeSlider.value);
        OnBrushSpacingChanged(_spacingSlider.value);
        OnBrushDropdownChanged(_brushDropdown.value);
        OnColorDropdownChanged(_colorDropdown.value);

        // Parks the panel 2000 units below so that the slide up in OnEnter brings it into view.
        MoveBy(gameObject, new Vector3(0f, -2000f, 0f));
        return true;
    }

    protected override void OnEnter() 
    { 
        SlideUp(gameObject, 2000f, 0.5f, Entered, 0f, Red.EaseType.EaseOutQuart);
    }
    protected override void OnExit() 
    {
        SlideDown(gameObject, 2000f, 0.5f, Exited, 0f, Red.EaseType.EaseOutQuad);
    }
    protected override void OnTerminate() 
    {
    }
    #endregion

    #region General
    void Start () 
    {
		
	}

    private void FillBrushDropDown()
    {
        // Each option's brush stands at the same index of _brushItems; a brush that the inventory
        // has not loaded is null there, and OnBrushDropdownChanged skips it.
        _brushItems.Clear();
        _brushDropdown.ClearOptions();
        List<string> options = new List<string>();
        foreach(BrushData brush in _brushesData.Brushes)
        {
            options.Add(brush.Name);
            _brushItems.Add(Managers.Inventory.GetItem<BrushItem>(InvType.Brush, brush.Id));
        }
        _brushDropdown.AddOptions(options);
    }

    public void OnBrushSizeChanged(float size)
    {
        if (_coloringSurface == null) return;

        _coloringSurface.SetBrushSize(size);
    }

    public void OnBrushSpacingChanged(float spacing)
    {
        if (_coloringSurface == null) return;

        _coloringSurface.SetBrushSpacing(spacing);
    }

    public void OnClearButtonClicked()
    {
        if (_coloringSurface == null) return;

        // Clearing is sent as a refresh signal rather than called on the surface, but it still
        // requires a surface.
        Signal.Send(SignalType.RefreshColoringPage);
    }

    public void OnBrushDropdownChanged(int value)
    {
        if (_coloringSurface == null) return;

        BrushItem item = null;
        // An out-of-range index, or a brush the inventory did not return, leaves the current brush
        // unchanged.
        if (value >= 0 && value < _brushItems.Count)
        {
            item = _brushItems[value];
        }

        if (item == null) return;

        _coloringSurface.SetBrush(item);
        _sizeSlider.value = item.Size;
        _spacingSlider.value = item.Spacing;
    }

    public void OnColorDropdownChanged(int value)
    {
        if (_coloringSurface == null) return;

        // Out-of-range indices are ignored, leaving the colour unchanged.
        if (value >= 0 && value < _brushColors.Count)
        {
            Color colorToSet = _brushColors[value];
            _coloringSurface.SetBrushColor(colorToSet);
        }
    }
    #endregion
}
