/*
 * Lists unlocked costume accessories in a scroll, grouped by accessory type with divider cells
 * between the groups and items spaced 410 apart. Entry and exit are reported at once, without
 * animation.
 */
using System;
using System.Collections.Generic;
using Red;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class PetCostume_Ctrl : DialogController
{
    public InfiniteScroll Scroll;

    AccessoryUIItem[]   _items;
    AccessoryUIItem[][] _groupedItems;

    AccessoryUIItem     _selectedSticker;
    
    protected override bool OnInitialize()
    {
        _items = Managers.Inventory.GetUnlockedItemList<AccessoryUIItem>(InvType.AccessoryUI);

        Scroll.SetSpacing(410);

        // The first unlocked item is preselected; nothing is preselected when the unlock list is empty.
        _selectedSticker = _items.Length > 0 ? _items[0] : null;
        // Grouping has to run before SetGroupedItems, which takes the grouped arrays.
        GroupItems();
        Scroll.SetGroupedItems(_groupedItems, this, "Costume_Swatch", "CostumeDividerModule", _selectedSticker);

        return true;
    }

    protected override void OnTerminate()
    {
        
    }

    protected override void OnEnter()
    {
        Entered();
    }
    
    protected override void OnExit()
    {
        Exited();
    }

    /// <summary>
    /// Items are bucketed by Type, and each group keeps the inventory order. For example, [hat A,
    /// glasses B, hat C] becomes {A, C} and {B}. The group order follows the Dictionary's
    /// enumeration of its values.
    /// </summary>
    private void GroupItems()
    {
        Dictionary<AccessoryType, List<AccessoryUIItem>> map = new Dictionary<AccessoryType, List<AccessoryUIItem>>();

        for (int i = 0; i < _items.Length; ++i) {
            if (!map.ContainsKey(_items[i].Type)) {
                map.Add(_items[i].Type, new List<AccessoryUIItem>());
            }

            map[_items[i].Type].Add(_items[i]);
        }

        // There is one inner array per distinct accessory type.
        _groupedItems = new AccessoryUIItem[map.Count][];

        int id = 0;
        foreach (var items in map.Values) {
            _groupedItems[id] = items.ToArray();
            ++id;
        }
    }

    private void Start()
    {
        
	}
	
    private void Update()
    {
		
	}
}
