/*
 * Color swatch drawer. On activation it fetches the color inventory, sets item spacing for the
 * current tool, picks the swatch to preselect and fills the infinite scroll. Opening slides the
 * frame up into view and tracks SelectColor signals. The chosen swatch is then preselected the
 * next time, because Reset clears only the scroll and the position.
 */
using UnityEngine;
using System.Collections.Generic;
using Red;

public class ColorsDrawer : ColoringDrawer
{
	public RectTransform SwatchContainer;
	public InfiniteScroll Scroll;

    public List<SwatchData> Swatches = new List<SwatchData>();
    private SwatchData _selectedColor;
    private BaseData[] _itemsData;

    private void Start()
    {
    }
    
    protected override void Reset(DialogController ctrl)
    {
        Frame.anchoredPosition = new Vector2(0, -240);
        Scroll.Clear();
    }
    
    public override void Activate()
    {
        _itemsData = Managers.Inventory.GetItemList<SwatchData>(InvType.Color);
        
        ColoringTools_Ctrl ctrl = Managers.DialogManager.GetDialog<ColoringTools_Ctrl>("ColoringToolsDialog");
        // The enum name plus a suffix, for example ToolType.Marker gives "Marker_Swatch"; it is
        // handed to the scroll along with the items.
        string swatch = ctrl.SelectedTool + "_Swatch";
        
        // Spacing depends on the tool: 110 for Marker, 85 for Pencil and 92 for any other tool.
        if (ctrl.SelectedTool == ToolType.Marker)
        {
            Scroll.SetSpacing(110);
        }
        else if (ctrl.SelectedTool == ToolType.Pencil)
        {
            Scroll.SetSpacing(85);
        }
        else
        {
            Scroll.SetSpacing(92);
        }
        
        // Only the first activation falls back to the HUD's color; later activations keep the last
        // swatch received through the signal.
        if (_selectedColor == null)
            LoadDefaultColor();

        Scroll.SetItems(_itemsData, _myController, swatch, _selectedColor);
        
        base.Activate();
    }

    protected override void HandleOpen()
    {
        // The frame starts 240 below, so the 240 upward tween ends at y 0 and then calls Opened.
        Frame.anchoredPosition = new Vector2(0, -240);
        RedTween.UIMoveBy(Frame, new Vector3(0, 240, 0), 0.5f, EaseType.EaseOutQuart, Opened);

        Signal.AddListener<SwatchData>(SignalType.SelectColor, HandleColorSelect);
		Scroll.SlideIn();
    }
    
    protected override void HandleClose()
    {
        RedTween.UIMoveBy(Frame, new Vector3(0, -240, 0), 0.3f, EaseType.EaseInQuart, Closed);

        Signal.RemoveListener<SwatchData>(SignalType.SelectColor, HandleColorSelect);
    }

	private void HandleColorSelect(SwatchData data)
	{
        _selectedColor = data;
	}

    private void LoadDefaultColor()
    {
        ColoringHud_Ctrl ctrl = Managers.DialogManager.GetDialog<ColoringHud_Ctrl>("ColoringHud");
        // If the HUD dialog is absent, the selection stays null and the scroll gets no preselected
        // swatch.
        if (ctrl != null)
            _selectedColor = ctrl.SelectedColorData;
    }
}
