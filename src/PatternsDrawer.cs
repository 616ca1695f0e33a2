/*
 * Drawer listing every pattern in the inventory. Activate fills the scroll and picks the
 * selection. HandleOpen applies that pattern to the surface, slides the frame up and starts
 * listening for SelectPattern. HandleClose slides the frame down and stops listening, so cell
 * selections are only acted on while the drawer is open.
 */
using UnityEngine;
using Red;

public class PatternsDrawer : ColoringDrawer
{
    public InfiniteScroll Scroll;
    
    private PatternItem _selectedPattern;

    private PatternItem[] _items;

    private string _default = "0";

    private void Start()
    {
    }

    protected override void Reset(DialogController ctrl)
    {
        // Parks the frame at x 240 and empties the scroll until the next Activate refills it.
        Frame.anchoredPosition = new Vector2(240, 0);
        Scroll.Clear();
    }

    public override void Activate()
    {   
        _items = Managers.Inventory.GetItemList<PatternItem>(InvType.Pattern);
        // Selection priority is an explicit _selectedId first, then the pattern kept from an
        // earlier activation, then the HUD's current pattern.
        if(_selectedId != null)
        {
            _selectedPattern = Managers.Inventory.GetItem<PatternItem>(InvType.Pattern, _selectedId);
        }
        else if(_selectedPattern == null) //The player did not select one in the previous session, so grabbing the default pattern set by ColoringHud_Ctrl
        {
            var hud = Managers.DialogManager.GetDialog<ColoringHud_Ctrl>("ColoringHud");
            _selectedPattern = Managers.Inventory.GetItem<PatternItem>(InvType.Pattern, hud.SelectedPattern);
        }
        
        Scroll.SetItems(_items, _myController, "PatternSwatch", _selectedPattern);
        
        base.Activate();
    }

    public override void Deactivate()
    {   
        base.Deactivate();
    }
    
    protected override void HandleOpen()
    {
        if (_selectedPattern != null && Managers.Game.Surface != null)
        {
            Managers.Game.Surface.Coloring.HandleSetPattern(_selectedPattern);
        }

        Frame.anchoredPosition = new Vector2(0, -240);

        // The frame starts 240 below and moves up 240 in 0.5 s to rest at y 0. Opened runs when
        // the tween ends.
        RedTween.UIMoveBy(Frame, new Vector3(0, 240, 0), .5f, EaseType.EaseOutQuart, Opened);
        
        Signal.AddListener<string>(SignalType.SelectPattern, HandleSelectPattern, true);
        
        Scroll.SlideIn();
    }
    
    protected override void HandleClose()
    {
        RedTween.UIMoveBy(Frame, new Vector3(0, -240, 0), .3f, EaseType.EaseInQuart, Closed);
        Signal.RemoveListener<string>(SignalType.SelectPattern, HandleSelectPattern);
    }

    private void HandleSelectPattern(string id)
    {
        // Unknown ids are ignored. A found pattern is kept for the next open, applied to the
        // surface and marked selected through the controller.
        var pattern = Managers.Inventory.GetItem<PatternItem>(InvType.Pattern, id);
        
        if (pattern == null)
        {
            return;
        }
        
        _selectedPattern = pattern;
        Managers.Game.Surface.Coloring.HandleSetPattern(pattern);
        _myController.SetSelected(id);
    }
}
