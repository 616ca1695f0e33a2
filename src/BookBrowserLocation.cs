/*
 * Hosts the coloring book browser dialog. Enter opens it asynchronously, and SetUp picks the book
 * and page it starts on from save state. SaveReturnData records the browser's focused book and
 * page only when returning from "Coloring". If the dialog fails to load, a message appears whose
 * button sends the player back to ColoringMap.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;


public class BookBrowserLocation : LocationController
{
	public override string Parent{get {return "ColoringMap";}}
	
	private BookBrowser_Ctrl _browser;
	private const string kRecord = "BookBrowser";
	private const string kBook = "SelectedBook";
	private const string kPage = "SelectedPage";
	private bool _pageOverride;

	protected override void Initialize()
	{
		InitComplete();
	}
	
	private string _defaultPage = "Dinos_BabyDino_007";
	private string _defaultBook = "6";

	protected override void Enter()
	{
		StartCoroutine(Managers.DialogManager.ShowAsync<BookBrowser_Ctrl>("BookBrowserDialog", "Standard", SetUp, (success) =>
			{
				// Called whether or not the dialog loaded, so the location always finishes
				// entering.
				Entered();

				if(!success)
				{
					//require internet connection
					StartCoroutine(Managers.DialogManager.ShowAsync<GenericMessage_Ctrl>("GenericMessageDialog", "Dialog", 
						delegate (GenericMessage_Ctrl ctrl)
						{
							ctrl.SetUp("Sorry!", "The Coloring Book Library was not able to load. Please try connecting to WiFi and restarting your game.", () =>
								{
									Managers.LocationManager.GoTo("ColoringMap");
								});
						}));
				}
			}));
	}

	protected override void Exit(bool back)
	{
		//purge all other instances of dialog.
		Managers.DialogManager.Remove("ColoringPagePreviewDialog");
		Exited();
	}

	public override void Terminate()
	{
		Managers.DialogManager.Remove("BookBrowserDialog");

		base.Terminate();
	}

	private void SetUp(BookBrowser_Ctrl ctrl)
	{
		_browser = ctrl;

		string page = string.Empty;
		string book = string.Empty;

		_saveState.GetString(DEST, kPage, ref page);
		_saveState.GetString(DEST, kBook, ref book);
		// Only the page decides the fallback: an empty page replaces both page and book with the
		// defaults, even if a book was saved.
		if(string.IsNullOrEmpty(page))
		{
			Debug.Log("No starting Page is set. Using the default Page.");
			page = _defaultPage;
			book = _defaultBook;
		}
		Debug.Log("SetUp Dialog - Last Page: " + page + " , Last Book: " + book);
		ctrl.SetStarters(book, page);
	}

	public override void SaveReturnData(SaveFile saveTo, string returnFrom)
	{
		// read from coloringBook and save to this page
		if(returnFrom == "Coloring"){
			// Relies on _browser, which SetUp assigns once the dialog has been shown.
			saveTo.SetString(kRecord, kPage, _browser.FocusPage);
			saveTo.SetString(kRecord, kBook, _browser.FocusBook);
		}else{
			// Any other return clears both stored values to empty strings.
			saveTo.SetString(kRecord, kPage, string.Empty);
			saveTo.SetString(kRecord, kBook, string.Empty);
		}
	}

	public void SetStartPage(string page, string book)
	{
		// Writes the same DEST keys that SetUp reads.
		_saveState.SetString(DEST, kPage, page);
		_saveState.SetString(DEST, kBook, book);
	}
}
