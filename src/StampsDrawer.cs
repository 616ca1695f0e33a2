/*
 * Drawer with two scrolls, one of unlocked stamps and one of stamp colours. Activate loads both
 * lists, resolves the stamp to select and fills the scrolls. HandleOpen applies that stamp to the
 * surface, slides the frame up and subscribes to the stamp and colour signals sent by the cells,
 * and HandleClose slides the frame down and unsubscribes. A colour pick stores the swatch and
 * resets the stamp cells, keeping the current stamp selected.
 */
using Red;
using UnityEngine;

public class StampsDrawer : ColoringDrawer
{
    #region Fields
    
    public InfiniteScroll StampsScroll;
    public InfiniteScroll ColorsScroll;
    
    private StampItem[] _itemsData;
    private SwatchData[] _colorsData;
    
    private StampItem _selectedStamp;
    private SwatchData _selectedColor;
    
    public string DefaultStamp = "0";

    #endregion Fields
    
    #region Getters
    
    public StampItem Selected { get { return _selectedStamp; }}
    
    #endregion Getters

    private void Start()
    {
    }

    protected override void Reset(DialogController ctrl)
    {
        Frame.anchoredPosition = new Vector2(240, 0);
        StampsScroll.Clear();
    }

    public override void Activate() 
    {
        // Reloads whenever the cached stamp list is null or empty, so an inventory with no
        // unlocked stamps is queried again on every activation.
        if (_itemsData == null || _itemsData.Length == 0)
        {
            LoadData();   //Load only once
        }
        
        // Same priority as the patterns drawer: _selectedId first, then the stamp kept from
        // before, then the HUD's current stamp.
        if(_selectedId != null)
        {
            _selectedStamp = Managers.Inventory.GetItem<StampItem>(InvType.Stamp, _selectedId);
        }
        else if (_selectedStamp == null)
        {
            var hud = Managers.DialogManager.GetDialog<ColoringHud_Ctrl>("ColoringHud");
            _selectedStamp = Managers.Inventory.GetItem<StampItem>(InvType.Stamp, hud.SelectedStamp);
        }
        
        StampsScroll.SetSpacing(115);
        StampsScroll.SetItems(_itemsData, _myController, "Stamp_Swatch", _selectedStamp);
        
        ColorsScroll.SetSpacing(90);
        // _selectedColor stays null until a colour signal arrives, so the colour scroll starts
        // with nothing passed as selected.
        ColorsScroll.SetItems(_colorsData, _myController, "StampColor_Swatch", _selectedColor);
        
        base.Activate();
    }
    
    protected override void HandleOpen()
    {
        if (_selectedStamp != null && Managers.Game.Surface != null)
        {
            Managers.Game.Surface.Coloring.HandleSetStamp(_selectedStamp);
        }

        Frame.anchoredPosition = new Vector2(0, -240);

        RedTween.UIMoveBy(Frame, new Vector3(0, 240, 0), .5f, EaseType.EaseOutQuart, Opened);
        
        Signal.AddListener<StampItem>(SignalType.SelectStamp, HandleStampSelect, true);
        Signal.AddListener<SwatchData>(SignalType.SelectStampColor, HandleColorSelect, true);
        
        StampsScroll.SlideIn();
    }
    
    protected override void HandleClose()
    {
        RedTween.UIMoveBy(Frame, new Vector3(0, -240, 0), .3f, EaseType.EaseInQuart, Closed);
        
        Signal.RemoveListener<StampItem>(SignalType.SelectStamp, HandleStampSelect);
        Signal.RemoveListener<SwatchData>(SignalType.SelectStampColor, HandleColorSelect);
    }
    
    //Helpers
    private void LoadData()
    {
        _itemsData = Managers.Inventory.GetUnlockedItemList<StampItem>(InvType.Stamp);
        
        ColorsData dict = Managers.DataHub.GetData<ColorsData>();
        // The array has one slot per id in ColorsData.StampColors, in the same order, each
        // resolved from the colour inventory.
        _colorsData = new SwatchData[dict.StampColors.Count];
        
        for (int i = 0; i < dict.StampColors.Count; ++i)
        {
            _colorsData[i] = Managers.Inventory.GetItem<SwatchData>(InvType.Color, dict.StampColors[i]);
        }
    }
    
    //Signal Handlers
    private void HandleStampSelect(StampItem stamp)
    {
        _selectedStamp = stamp;
        _myController.SetSelected(stamp.Id);
    }
    
    private void HandleColorSelect(SwatchData data)
    {
        _selectedColor = data;
        StampsScroll.ResetItems(_selectedStamp);
    }
}
