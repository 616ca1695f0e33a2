/*
 * Shows egg colors as swatches in a scrolling strip and applies a picked swatch as the base color
 * of the current hatchery location. On initialize it finds the hatchery location, subscribes
 * PickColor to the SelectStampColor signal, builds the swatch list from the egg color ids and
 * fills the scroll with the first swatch preselected. The container starts 300 units low so that
 * OnEnter's 300-unit slide up brings it into view; OnExit slides it back down. OnTerminate removes
 * the signal listener.
 */
using Red;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class ColorPickerDialog : DialogController
{
    public RectTransform Container;
    public InfiniteScroll ColorsScroll;

    HatcheryLocation _location;

    SwatchData[] _colorsData;
    SwatchData _selected;

	protected override bool OnInitialize()
	{
        _location = Managers.LocationManager.GetCurrentLocation<HatcheryLocation>();

        Signal.AddListener<SwatchData>(SignalType.SelectStampColor, PickColor, true);

        LoadData();

        // The first egg color is preselected, so at least one egg color must be configured.
        _selected = _colorsData[0];
        ColorsScroll.SetSpacing(108);
        ColorsScroll.SetItems(_colorsData, this, "EggColor_Swatch", _selected);

        // This offset has to match the 300 used by SlideUp and SlideDown, or the panel would
        // settle out of place.
        MoveBy(Container.gameObject, new Vector3(0, -300, 0));
        return true;
	}

    protected override void OnTerminate()
    {
        Signal.RemoveListener<SwatchData>(SignalType.SelectStampColor, PickColor);
    }

    protected override void OnEnter()
    {
        SlideUp(Container.gameObject, 300, 0.5f, Entered, 0, EaseType.EaseOutQuart);
    }
    
    protected override void OnExit()
    {
		SlideDown(Container.gameObject, 300, 0.25f, Exited, 0, EaseType.EaseOutQuad);
    }

    private void Start()
    {
	}
	
    private void Update()
    {
		
	}

    /// <summary>
    /// Picks the color.
    /// </summary>
    /// <param name="data">Swatch data.</param>
    public void PickColor(SwatchData data)
    {
        Color c;
        // The swatch stores its hex color without a leading '#', so one is added before parsing it
        // as an HTML color.
        ColorUtility.TryParseHtmlString("#" + data.Color, out c);
        _location.SetBaseColor(c);
    }

    /// <summary>
    /// Loads the data.
    /// </summary>
    private void LoadData()
    {
        ColorsData colorData = Managers.DataHub.GetData<ColorsData>();

        _colorsData = new SwatchData[colorData.EggColors.Count];

        for (int i = 0; i < colorData.EggColors.Count; ++i)
        {
            // Each egg color id is looked up in the inventory under InvType.Color, which keeps the
            // data file's order, so index 0 is the first listed color.
            _colorsData[i] = Managers.Inventory.GetItem<SwatchData>(InvType.Color, colorData.EggColors[i], false);
        }
    }
}
