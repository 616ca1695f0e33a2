/*
 * Fills a scroll with every unlocked instrument, spaced 330 apart and built from the instrument
 * swatch prefab. Entry and exit are reported at once, without animation.
 */
using Red;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class PetDance_Ctrl : DialogController
{
    public InfiniteScroll Scroll;

    InstrumentItem[]   _items;

    InstrumentItem     _selectedSticker;
    
    protected override bool OnInitialize()
    {
        _items = Managers.Inventory.GetUnlockedItemList<InstrumentItem>(InvType.Instrument);

        Scroll.SetSpacing(330);

        // Nothing is preselected; each cell's attached look comes from its own SetData.
        _selectedSticker = null;
        Scroll.SetItems(_items, this, "Instrument_Swatch", _selectedSticker);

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

    private void Start()
    {
        
	}
	
    private void Update()
    {
		
	}
}
