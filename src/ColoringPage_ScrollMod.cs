/*
 * Fills one entry of the infinite scroll of coloring pages from a PageScrollData and forwards its
 * focus and selection changes to the book browser dialog. SetData looks up the page and picks a
 * thumbnail from a saved coloring, a user file, or an asynchronous asset-bundle load, with a
 * placeholder when the page cannot be found. A load spinner stays active from Initialize until a
 * thumbnail is assigned, and Update spins it while it is visible. Selection state in _selected
 * decides whether Unselect and Unfocus tell the controller to drop the selected page.
 */
using UnityEngine;
using UnityEngine.UI;
//-------------------------------------------------------------------
public class ColoringPage_ScrollMod : InfiniteScrollModule {

	//-------------------------------------------------------------------
	public Text PageName;
	public Image PageThumb;
	public GameObject LoadSpinner;

	public ColoringPage ColorPage;

	private PageScrollData _data;
	private BookBrowser_Ctrl _myController;
	private Vector3 _spinEulers = Vector3.zero;

	// Properties -------------
	public string BookId { get { return _data.BookId; } }
	public string PageId { get { return _data.PageId; } }
	public string ScrollId { get { return _data.Id; } }
	//--------------------------

	//-------------------------------------------------------------------
	protected override void Initialize () {
		// The browser is fetched by dialog name; Focus checks it for null, while the other
		// handlers use it as is.
		_myController = Managers.DialogManager.GetDialog<BookBrowser_Ctrl>("BookBrowserDialog");

		if(LoadSpinner != null) {
			LoadSpinner.SetActive(true);
		}
	}

	//-------------------------------------------------------------------
	public override void Terminate () {
	}
	
	//-------------------------------------------------------------------
	public override void SetData ( BaseData data ) {
		// A non-PageScrollData argument becomes null here; the entry then just hides its spinner
		// and keeps its old contents.
		_data = data as PageScrollData;

		if( _data == null ) {
			OnDoneLoading();
			return;
		}

		ColorPage = Managers.ArtOrganizer.GetPage(_data.PageId);

		if(ColorPage == null) {
			PageName.text = "Page Missing!";
		}

		_id = data.Id;
		BaseData = data;
		Sprite sprite = null;

		// For a missing page a placeholder texture is loaded, and an empty ColoringPage is
		// substituted so later calls such as Focus can still read ColorPage.Name.
		if(ColorPage == null) {
			PageName.text = "Missing Page.";
			StartCoroutine( Managers.AssetBundleHelperManager.LoadAssetAsyncFromMap<Texture2D>("ColoringPage_00", false, 
				delegate(Texture2D tex) {
					if(tex != null) {
						Sprite s = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
						PageThumb.sprite = s;
					}
				}
			));
			ColorPage = new ColoringPage();
			OnDoneLoading();
			return;
		}
		else if(ColorPage.HasSave) {
			sprite = ColorPage.SaveThumb;
		}
		else if(ColorPage.UserGenerated) {
			sprite = Managers.ArtOrganizer.CreateSpriteFromFile(ColorPage.Thumb);
		}
		else {
			// The bundled image arrives later; the spinner is hidden only when a non-null texture
			// comes back, so it keeps spinning if the load yields null.
			StartCoroutine( Managers.AssetBundleHelperManager.LoadAssetAsyncFromMap<Texture2D>(ColorPage.Thumb, false, 
				delegate(Texture2D tex) {
					if(tex != null) {
						Sprite s = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
						PageThumb.sprite = s;
						OnDoneLoading();
					}
				}
			));
		}

		// For example, scroll id "3" and page name "Farm" show "Page: 3 - Farm".
		PageName.text = "Page: " + _data.Id + " - " + ColorPage.Name;

		// Only the synchronous branches leave a sprite here; the asynchronous branch assigns its
		// own sprite in the callback.
		if(sprite != null) {
			PageThumb.sprite = sprite;
			OnDoneLoading();
		}
	}

	//-------------------------------------------------------------------
	private void OnDoneLoading() {
		if(LoadSpinner != null) {
			LoadSpinner.SetActive(false);
		}
	}

	//-------------------------------------------------------------------
	public void ResetData() {
		// Rebuilds the entry from the stored data, for example after the page's save thumbnail has
		// changed.
		SetData(_data);
	}
	
	//-------------------------------------------------------------------
	public override void Select () {
		Debug.Log("Page Selected");
		_selected = true;
		PageName.color = Color.green;
		// The green name marks the selected entry until Unselect or Unfocus turns it white again.
		_myController.SelectPage(this);
	}
	
	//-------------------------------------------------------------------
	public override void Unselect () {
		// The controller is told to drop the selection only if this entry was selected, so
		// repeated calls do nothing.
		if( _selected ) {
			_selected = false;
			PageName.color = Color.white;
			_myController.UnselectSelectedPage();
		}
	}

	//-------------------------------------------------------------------
	public override void MarkSelected () {
	}
	
	//-------------------------------------------------------------------
	public override void Reset () {
	}

	//-------------------------------------------------------------------
	public override void Focus () {
		// A selected entry keeps its green highlight instead of turning red on focus.
		if(_selected)
			return;

		Debug.Log("Focused on: " + ColorPage.Name);
		if(_myController == null)
			return;

		_myController.FocusOnPage(this);
		PageName.color = Color.red;
	}

	//-------------------------------------------------------------------
	public override void Unfocus () {
		PageName.color = Color.white;
		_myController.UnfocusPage();

		// Losing focus also drops any selection, so a selected page never stays selected off
		// focus.
		if(_selected) {
			_myController.UnselectSelectedPage();
			_selected = false;
		}
	}

	//-------------------------------------------------------------------
	void Start () {
	}

	//-------------------------------------------------------------------
	void Update () {
		if(LoadSpinner == null)
			return;

		if(LoadSpinner.activeSelf) {
			// The spinner turns 6 degrees per frame; after 61 frames z reaches -366, passes -360
			// and restarts at 0.
			_spinEulers.z -= 6;
			if(_spinEulers.z < -360)
				_spinEulers.z = 0;

			Quaternion q = LoadSpinner.transform.localRotation;
			q.eulerAngles = _spinEulers;
			LoadSpinner.transform.localRotation = q;
		}
	}
}
