/*
 * Displays a pet portrait sprite. SetData swaps the sprite and stores the pet id, and entry and
 * exit complete immediately.
 */
using Red;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class PetPortrait_Ctrl : DialogController
{
    public Image Portrait;

    private string  _petId;

	protected override void OnEnter()
	{
        Entered();
    }
    
    protected override void OnExit()
    {
        Exited();
    }

    protected override bool OnInitialize()
    {
        return true;
    }

    protected override void OnTerminate()
    {
        
    }

    public void SetData(Sprite s, string id)
    {
        Portrait.sprite = s;
        _petId = id;
    }

    private void Start()
    {
	}
	
    private void Update()
    {
		
	}
}
