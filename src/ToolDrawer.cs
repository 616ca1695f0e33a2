/*
 * Drawer panel that lists the tool items in an infinite scroll spaced 300 apart. Activate loads
 * the items and passes them to the scroll with a ToolData of type 1 as the selection.
 * LoadDefaultTool can instead take the item whose type matches the HUD's selected tool. Opening
 * and closing finish at once with no animation.
 */
using UnityEngine;

public class ToolDrawer : ColoringDrawer
{
    public float ToolSpacing;
    public RectTransform Content;
    public InfiniteScroll Scroll;

    private BaseData _selectedTool;

    private BaseData[] _itemsData;

    protected override void Reset(DialogController ctrl)
    {
        Deactivate();
    }

    public override void Activate()
    {
        _itemsData = Managers.Inventory.GetItemList<ToolItem>(InvType.Tool);

        var id = "Tool_Swatch";

        _selectedTool = new ToolData(1, true);

        if (_selectedTool == null)
        {
            LoadDefaultTool();
        }

        Scroll.SetSpacing(300);
        Scroll.SetItems(_itemsData, _myController, id, _selectedTool);

        base.Activate();
    }

    #region Open / Close
    protected override void HandleOpen()
    {
        Opened();
    }

    protected override void HandleClose()
    {
        Closed();
    }
    #endregion

    /// <summary>
    /// The first item whose ToolType matches wins; _selectedTool is left unchanged when the HUD is
    /// missing or nothing matches.
    /// </summary>
    private void LoadDefaultTool()
    {
        var hud = Managers.DialogManager.GetDialog<ColoringHud_Ctrl>("ColoringHud");
        if(hud != null)
        {
            var tool = hud.SelectedTool;
            for(var i = 0; i < _itemsData.Length; i++)
            {
                // Each item is cast to ToolData through object, so every entry must be a ToolData
                // or the cast throws.
                var data = (ToolData)(object)_itemsData[i];
                if(data.ToolType == (int)tool)
                {
                    _selectedTool = _itemsData[i];
                    return;
                }
            }
        }
    }
}
