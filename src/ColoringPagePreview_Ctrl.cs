/*
 * Shows a preview dialog for one coloring page, offering to continue its saved coloring, start a
 * new copy, delete the saved coloring or cancel. SetUp must run before any button handler, because
 * it stores the browser and page that those handlers use. OnInitialize parks the dialog hidden,
 * OnEnter fades the backdrop in and slides the options up, and OnExit reverses both. While the
 * dialog is open, the location's back action is routed to Cancel.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

//-------------------------------------------------------------------
public class ColoringPagePreview_Ctrl : DialogController {

	//-------------------------------------------------------------------
	public Image SaveThumb;
	public Image NewThumb;

	public Image Background;
	public RectTransform OptionsContainer;

	private BookBrowser_Ctrl _browser;
	private ColoringPage _page;

	//-------------------------------------------------------------------
	protected override bool OnInitialize () {
		// Start the backdrop fully transparent so the fade in OnEnter begins from alpha 0.
		Background.color = new Color(1,1,1,0);

		// Park the options panel 1200 units below its place; OnEnter slides it up by the same 1200
		// to bring it back.
		MoveBy(OptionsContainer.gameObject, new Vector3(0,-1200,0));
		return(true);
	}
	
	//-------------------------------------------------------------------
	protected override void OnTerminate () {
	}

	//-------------------------------------------------------------------
	protected override void OnEnter () {
		FadeContents(Background.gameObject, 0, 0.95f, 0.5f);

		// Entered is reported when the slide finishes (0.6s), after the 0.5s backdrop fade.
		SlideUp(OptionsContainer.gameObject, 1200, 0.6f, Entered, 0, Red.EaseType.EaseOutQuint);
		// While open, the back action closes this dialog through Cancel; OnExit clears it again.
		Managers.LocationManager.GetCurrentLocationController().BackOverride = Cancel;
	}
	
	//-------------------------------------------------------------------
	protected override void OnExit () {
		// Exited is tied to the 0.4s fade rather than the slide, so the 0.25s slide-down has
		// already finished when exit completes.
		FadeContents(Background.gameObject, 0.95f, 0f, 0.4f, Exited);


		SlideDown(OptionsContainer.gameObject, 1200, 0.25f, delay:0f, easeType:Red.EaseType.EaseInQuad);

		Managers.LocationManager.GetCurrentLocationController().BackOverride = null;
	}

	//-------------------------------------------------------------------
	void Start () {
	}

	//-------------------------------------------------------------------
	void Update () {
	}

	//-------------------------------------------------------------------
	public void SetUp ( BookBrowser_Ctrl browser, ColoringPage page ) {
		_browser = browser;
		_page = page;

		// The saved-coloring thumbnail is assigned directly from the page; only the fresh-page
		// thumbnail needs loading.
		SaveThumb.sprite = page.SaveThumb;

		Sprite sprite = null;
		
		// User-made pages build their thumbnail from a file right away; others load a texture from
		// the asset bundle map asynchronously.
		if(page.UserGenerated) {
			sprite = Managers.ArtOrganizer.CreateSpriteFromFile(page.Thumb);
			NewThumb.sprite = sprite;
		}
		else {
			StartCoroutine( Managers.AssetBundleHelperManager.LoadAssetAsyncFromMap<Texture2D>(page.Thumb, false, 
				delegate(Texture2D tex) {
					// A null texture leaves NewThumb unchanged.
					if(tex != null) {
						Sprite s = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
						NewThumb.sprite = s;
					}
				}
			));
		}
	}

	public void SelectSaved() {
		// The dialog is removed first and ColorPage runs in the removal callback; the success
		// value is ignored, and true asks the browser to open the saved coloring.
		Managers.DialogManager.Remove("ColoringPagePreviewDialog", (success) => {
			_browser.ColorPage(_page, true);
		});
	}

	public void SelectNew() {
		Managers.DialogManager.Remove("ColoringPagePreviewDialog", (success) => {
			// false asks the browser to start the page fresh.
			_browser.ColorPage(_page, false);
		});
	}

	public void Cancel() {
		Managers.DialogManager.Remove("ColoringPagePreviewDialog");
	}

	public void DeleteColoredPage() {
		// The delete is handed to the browser before the dialog closes; no confirmation is asked
		// here.
		_browser.DeleteColoredPage(_page);
		Managers.DialogManager.Remove("ColoringPagePreviewDialog");
	}
}
