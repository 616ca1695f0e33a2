/*
 * Runs the heads-up controls for the page-creation screen: top and bottom bars that slide in and
 * out, photo, line-art and save actions sent to the current CreateAPageLocation, and undo/redo
 * buttons driven by signals. Placing a sticker reveals undo and hides redo. Each undo or redo
 * sends a signal, then asks the SurfaceManager whether more steps remain, and shrinks away a
 * button that has nothing left to do.
 */
using UnityEngine;
using UnityEngine.UI;
using GameTools;
using GameTools.DataHub;
using Red;

public class CreateAPageHUD_Ctrl : DialogController
{
	public RectTransform BotContainer;
	public RectTransform TopContainer;
	public RectTransform SaveButton;

	public GameObject RedoBtn;
	public GameObject UndoBtn;
	
	bool _lineArtDialogOpened = false;
	
	protected override bool OnInitialize ()
	{
		//Start Off Screen
		MoveBy(BotContainer.gameObject, new Vector3(0f, -250f, 0f));
		// Both bars are pushed 250 units away from their layout spots, the same distance OnEnter
		// slides them back.
		MoveBy(TopContainer.gameObject, new Vector3(0f, 250f, 0f));

		Signal.AddListener<Sticker>(SignalType.PlacedSticker, HandlePlacedSticker, true);

		// Undo and redo are optional: every handler below does nothing unless both are assigned.
		// Both stay hidden until the first sticker is placed.
		if(RedoBtn != null && UndoBtn != null)
		{
			RedoBtn.SetActive(false);
			UndoBtn.SetActive(false);
		}
		
		return true;
	}

	protected override void OnTerminate ()
	{
		Signal.RemoveListener<Sticker>(SignalType.PlacedSticker, HandlePlacedSticker);

		RedTween.KillTweensWithTag("deactivate");
	}

	protected override void OnEnter ()
	{
		// Entered is signalled when the bottom bar's half-second slide finishes.
		SlideUp(BotContainer.gameObject, 250f, 0.5f, Entered);
		SlideDown(TopContainer.gameObject, 250f, 0.5f);
	}
	
	protected override void OnExit ()
	{
		SlideDown(BotContainer.gameObject, 250f, 0.3f, Exited, 0f, EaseType.EaseOutQuad);
		SlideUp(TopContainer.gameObject, 250f, 0.5f);
	}
	
	// Use this for initialization
	void Start () 
	{
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		
	}

	public void HandlePlacedSticker(Sticker sticker)
	{
		if(RedoBtn == null || UndoBtn == null)
			return;

		// A new placement makes undo possible and leaves nothing to redo, so redo is shrunk away.
		UndoBtn.SetActive(true);
		DeactivateButton(RedoBtn);
	}

	public void SelectPhoto()
	{
		Debug.Log("Select Take a Photo.");
		CreateAPageLocation page = Managers.LocationManager.GetCurrentLocation<CreateAPageLocation>();
		
		page.SelectActivatePhoto();
	}
	
	public void SelectLineArt()
	{
		Debug.Log("Select Use line Art.");

		StartCoroutine(
			Managers.DialogManager.ShowAsync<LineArt_Ctrl>("LineArtDialog", "Standard")
		);

		// The dialog opens on every call, but the sound plays only the first time for this HUD
		// instance.
		if(_lineArtDialogOpened == false)
		{
			_lineArtDialogOpened = true;
			Managers.SoundManager.PlaySound(
				SoundId.CreateAPage_DragDropStickers);
		}
	}
	
	public void Save()
	{
		Debug.Log("Select Save.");
		CreateAPageLocation page = Managers.LocationManager.GetCurrentLocation<CreateAPageLocation>();

		page.HandleSave();
	}
	
	public void HandleUndo(BtnUtil btn)
	{
		if(RedoBtn == null || UndoBtn == null)
			return;

		Signal.Send(SignalType.Undo);
		RedoBtn.SetActive(true);

		SurfaceManager sm = Managers.LocationManager.FindSurfaceManager();
		if(sm != null)
		{
			if(!sm.UndoAvailable)
			{
				btn.KillAnimation();
				DeactivateButton(UndoBtn);
			}
		}

		RedoBtn.SetActive(true);
	}
	
	public void HandleRedo(BtnUtil btn)
	{
		if(RedoBtn == null || UndoBtn == null)
			return;

		Signal.Send(SignalType.Redo);
		SurfaceManager sm = Managers.LocationManager.FindSurfaceManager();
		if(sm != null)
		{
			if(!sm.RedoAvailable)
			{
				btn.KillAnimation();
				DeactivateButton(RedoBtn);
			}
		}

		UndoBtn.SetActive(true);
	}

	/// <summary>
	/// Adds two scale tweens tagged "deactivate", to full size over 0.1 s and to a fifth of it over
	/// 0.06 s. The end action hides the button and restores scale 1, so it reappears at normal
	/// size. OnTerminate kills this tag.
	/// </summary>
	void DeactivateButton(GameObject btn)
	{
		if(RedoBtn == null || UndoBtn == null)
			return;

		RedTween.Set set = RedTween.CreateSet("deactivate");
		set.Track().AddScaleTo(btn, Vector3.one, 0.1f, EaseType.EaseOutQuad);
		set.Track().AddScaleTo(btn, Vector3.one * 0.2f, 0.06f, EaseType.EaseOutQuad);
		set.SetEndAction(()=> {btn.SetActive(false); btn.transform.localScale = Vector3.one;});
		set.Play();
	}
}
