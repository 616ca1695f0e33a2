/*
 * Effects drawer. Activate loads the effect inventory, resolves which effect to preselect, narrows
 * the scroll when the list fits on screen and fills it. Opening applies the selected effect to the
 * current surface, slides the panel up and tracks SelectEffect signals, which Effect_Module sends
 * when a cell is selected. Each choice's id is forwarded to the tools controller.
 */
using UnityEngine;

public class EffectsDrawer : ColoringDrawer
{
    public string DefaultFx;
    public InfiniteScroll Scroll;

    private EffectItem[] _itemsData;
    private EffectItem _selectedEffect;
    public EffectItem Selected { get { return _selectedEffect; } }

    private void Start()
    {
    }

	protected override void Reset(DialogController ctrl)
    {
        Frame.anchoredPosition = new Vector2(240, 0);
		Scroll.Clear();
    }

	public override void Activate()
    {
        // The load repeats whenever the cached list is empty, so an empty inventory is queried
        // again on each activation.
        if (_itemsData == null || _itemsData.Length == 0)
            LoadData();

        // An id given to Open takes priority; otherwise the HUD's effect is used only when nothing
        // has been selected yet, so an earlier choice survives reopening.
        if (_selectedId != null)
        {
            _selectedEffect = Managers.Inventory.GetItem<EffectItem>(InvType.Effect, _selectedId);
        }
        else if (_selectedEffect == null)
        {
            ColoringHud_Ctrl ctrl = Managers.DialogManager.GetDialog<ColoringHud_Ctrl>("ColoringHud");
            _selectedEffect = Managers.Inventory.GetItem<EffectItem>(InvType.Effect, ctrl.SelectedEffect);         
        }

        // Width becomes the item count when the list fits: at most 9 items on Tablet, or 11 on
        // Phone or X. For example, 7 effects on a tablet set Width to 7, while 12 effects on a
        // phone leave Width as it was.
        if (Managers.Game.ScreenType == ScreenAspectType.Tablet && _itemsData.Length <= 9)
        {
			Scroll.Width = _itemsData.Length;
        }
        else if (Managers.Game.ScreenType == ScreenAspectType.Phone && _itemsData.Length <= 11)
        {
            Scroll.Width = _itemsData.Length;
        }
        else if (Managers.Game.ScreenType == ScreenAspectType.X && _itemsData.Length <= 11)
        {
            Scroll.Width = _itemsData.Length;
        }

        Scroll.SetSpacing(130);

        Scroll.SetItems(_itemsData, _myController, "EffectSwatch", _selectedEffect);

        base.Activate();
	}

    protected override void HandleOpen()
    {
        if (_selectedEffect != null && Managers.Game.Surface != null)
        {
            Managers.Game.Surface.Effects.HandleEffectChange(_selectedEffect);
        }

        // This overrides the (240, 0) set by Reset, so every opening tweens from 240 below up to y
        // 0.
        Frame.anchoredPosition = new Vector2(0, -240);
        Red.RedTween.UIMoveBy(Frame, new Vector3(0, 240, 0), 0.5f, Red.EaseType.EaseOutQuart, Opened);

        Signal.AddListener<EffectItem>(SignalType.SelectEffect, HandleEffectSelect);
		Scroll.SlideIn();
    }
    
    protected override void HandleClose()
    {
        Red.RedTween.UIMoveBy(Frame, new Vector3(0, -240, 0), 0.3f, Red.EaseType.EaseInQuart, Closed);

        Signal.RemoveListener<EffectItem>(SignalType.SelectEffect, HandleEffectSelect);
    }

    private void LoadData()
    {
        _itemsData = Managers.Inventory.GetItemList<EffectItem>(InvType.Effect);
    }

    private void HandleEffectSelect(EffectItem fx)
    {
        _selectedEffect = fx;
        // Keeps the tools controller's selection in step with the drawer's.
        _myController.SetSelected(fx.Id);
    }
}
