/*
 * Builds a two-scroll browser of coloring books and their pages, and routes taps on them to
 * coloring or to a preview. Initialization loads the ordered book list and drops books with no
 * pages. It then builds a flat page list and a per-book grouping of visible pages, resolving the
 * start book and page from ids given earlier through SetStarters. Both scrolls are filled from
 * that data, and page modules report selection and focus back here. A second tap on a selected or
 * focused page opens a preview when a save exists, or goes straight to coloring.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Red;

public class BookBrowser_Ctrl : DialogController 
{
    public InfiniteScroll       PagesScroll;
    public InfiniteScroll       BooksScroll;

    /// <summary>
    /// Books shown, in organizer order after VerifyBookList has removed those with no pages; index
    /// i here matches _groupedPages[i].
    /// </summary>
    private BaseData[]          _books;
    /// <summary>
    /// Flat list of every visible page in book order, searched by FocusBook, SelectBook and the
    /// start-page fallback.
    /// </summary>
    private PageScrollData[]    _pages;
    /// <summary>
    /// Visible pages per book; a book whose pages are all locked still gets an empty group.
    /// </summary>
    private PageScrollData[][]  _groupedPages;

    /// <summary>
    /// Set by page modules through SelectPage and FocusOnPage; FocusPage prefers the selected page
    /// over the focused one.
    /// </summary>
    private ColoringPage_ScrollMod _selectedPage;
    private ColoringPage_ScrollMod _focusedPage;

    private string              _selectedBook;

    private BaseData            _startBook;
    private PageScrollData      _startPage;
    /// <summary>
    /// Raw ids from SetStarters; they take effect only if set before OnInitialize runs
    /// LoadPagesData.
    /// </summary>
    private string              _startBookId;
    private string              _startPageId;

    /// <summary>
    /// Falls back to the item at the centre of the pages scroll when nothing is selected or
    /// focused.
    /// </summary>
    public string FocusPage
    { get {
        if (_selectedPage != null) return _selectedPage.ScrollId;
        else if (_focusedPage != null) return _focusedPage.ScrollId;
        else return PagesScroll.CenterItemId; } }

    /// <summary>
    /// Maps the focused page to its book by scanning _pages for a matching Id; when none matches,
    /// the book at the centre of the books scroll is returned.
    /// </summary>
    public string FocusBook
    { get {
        string pageId = FocusPage;

        for (int i = 0; i < _pages.Length; i++)
        {
            if (_pages[i].Id == pageId) return _pages[i].BookId;
        }

        return BooksScroll.CenterItemId; } }

    #region DialogController implementation
    protected override bool OnInitialize() 
    {  LoadPagesData();

        PagesScroll.SetSpacing(720f);
        BooksScroll.SetSpacing(500f);

        // Shrinks the books scroll to the book count when there are fewer books than it shows. For
        // example, width 8 with 5 books becomes 5, but on a non-tablet screen exactly 6 books give
        // width 8.
        if (_books.Length < BooksScroll.Width)
        {
            if (Managers.Game.ScreenType != ScreenAspectType.Tablet && _books.Length == 6)
            {
                BooksScroll.Width = _books.Length + 2;
            }
            else
            {
                BooksScroll.Width = _books.Length;
            }
        }

        if (_startPage != null && _startBook != null)
        {
            Debug.Log("Start Book: " + _startBook.Id + " - StartPage: " + _startPage.Id);
        }

        BooksScroll.SetItems(_books, this, "ColoringBook_Module", _startBook);
        // Pages go in grouped per book, aligned with _books, and the scroll starts on _startPage.
        PagesScroll.SetGroupedItems(_groupedPages, this, "ColoringPage_Module", "PageDivideModule",_startPage);

        return true;
    }
    protected override void OnTerminate() 
    { 
    
    }

    protected override void OnEnter() 
    { 
        PagesScroll.SettleOnStartItem(1000f, 2.5f, null);
        Entered();
    }
    protected override void OnExit() 
    {
        Exited();
    }
    #endregion

    #region General
    /// <summary>
    /// Rebuilds all browser data from the art organizer; _startBook and _startPage are cleared
    /// first so picks from an earlier load cannot survive.
    /// </summary>
    private void LoadPagesData()
    {
        _startBook = null;
        _startPage = null;

        _books = Managers.ArtOrganizer.GetBookIdsInOrder();

        // Runs before the grouping loop so that _groupedPages is sized and indexed by the filtered
        // list, and GetBook below is only asked for books that exist.
        VerifyBookList();
        

        List<PageScrollData> pages = new List<PageScrollData>();
        _groupedPages = new PageScrollData[_books.Length][];
        

        for (int i = 0; i < _books.Length; i++)
        {
            ColoringBook book = Managers.ArtOrganizer.GetBook(_books[i].Id);
            List<PageScrollData> pagesInGroup = new List<PageScrollData>();

            if (book.Id == _startBookId) _startBook = _books[i];

            for (int j = 0; j < book.Pages.Count; j++)
            {
                // Every page of book "1" is listed regardless of unlock state; other books list
                // only unlocked pages.
                if (book.Id != "1")
                {
                    if (!Managers.UnlocksManager.IsUnlocked(InvType.Page, book.Pages[j])) continue;
                }

                PageScrollData data = new PageScrollData(_books[i].Id, book.Pages[j]);
                // New is set when IsNewContent returns true.
                if (Managers.UnlocksManager.IsNewContent(InvType.Page, book.Pages[j])) data.New = true;

                pages.Add(data);
                pagesInGroup.Add(data);

                // Matched on the bare page id, not on the composite Id.
                if (data.PageId == _startPageId) _startPage = data;
            }

            _groupedPages[i] = pagesInGroup.ToArray();
        }

        _pages = pages.ToArray();

        // Without a matching start book id, the first book is used.
        if (_startBook == null) _startBook = _books[0];

        // When no start page was found, or it belongs to another book, one is taken from the start
        // book. Walking backwards without breaking leaves the earliest page of that book in
        // _pages; for example, pages 2_1, 2_4 and 2_9 of book 2 end on 2_1.
        if (_startPage == null || _startPage.BookId != _startBook.Id)
        {
            for (int i = _pages.Length - 1; i >= 0; i--)
            {
                if (_pages[i].BookId == _startBook.Id)
                {
                    _startPage = _pages[i];
                    _startPageId = _startPage.Id;
                }
            }
        }
    }

    /// <summary>
    /// Drops books the organizer cannot find or that have no pages, keeping the rest in order. For
    /// example, five books with indices 1 and 3 empty become a three-entry array of the books at 0,
    /// 2 and 4.
    /// </summary>
    private void VerifyBookList()
    {
        HashSet<int> indexToRemove = new HashSet<int>();

        // find all of the books that have no pages
        for (int i = 0; i < _books.Length; i++)
        {
            ColoringBook book = Managers.ArtOrganizer.GetBook(_books[i].Id);
            if (book == null || book.Pages.Count == 0)
            {
                indexToRemove.Add(i);
            }
        }

        // quit out if there are none to remove.
        if (indexToRemove.Count == 0) return;

        // create a new array of baseData and only add books that have more than 0 pages
        BaseData[] newBookList = new BaseData[_books.Length - indexToRemove.Count];
        int j = 0;
        for (int i = 0; i < _books.Length; i++)
        {
            if (!indexToRemove.Contains(i))
            {
                newBookList[j] = _books[i];
                j++;
            }
        }

        // set the new book array
        _books = newBookList;
    }

    private void GroupPages()
    {

    }
    #endregion

    #region CreateTestData
    /// <summary>
    /// Wraps the organizer's current featured page ids as scroll data under book id "0", so each Id
    /// reads "0_" followed by the page id.
    /// </summary>
    private List<PageScrollData> GetFeaturedPages()
    {
        List<PageScrollData> pages = new List<PageScrollData>();

        // get current featured list
        List<string> featured = Managers.ArtOrganizer.GetCurrentFeatures();

        for (int i = 0; i < featured.Count; i++)
        {
            PageScrollData data = new PageScrollData("0", featured[i]);
            pages.Add(data);
        }

        return pages;
    }
    #endregion

    // Use this for initialization
    void Start () 
    {
		
	}
	
	// Update is called once per frame
	void Update () 
    {
		
	}

    /// <summary>
    /// Jumps the pages scroll to the first page of the tapped book by rebuilding its composite id;
    /// book "3" with first page "12" looks for "3_12". If that page was left out as locked, nothing
    /// moves. _selectedBook is recorded even when the book is missing or empty.
    /// </summary>
    public void SelectBook(ColoringBook book)
    {
        _selectedBook = book.Id;

        ColoringBook targetBook = Managers.ArtOrganizer.GetBook(book.Id);
        if (targetBook == null || targetBook.Pages.Count == 0)
        {
            return;
        }
        string firstPage = targetBook.Pages[0];

        for (int i = 0; i < _pages.Length; i++)
        {
            string targetID = book.Id + "_" + firstPage;
            if (_pages[i].Id == targetID)
            {
                PagesScroll.JumpToItem(_pages[i], false);
                return;
            }
        }
    }

    /// <summary>
    /// A first tap only records the selection; tapping the page that is already selected or focused
    /// opens its options. Either way, the page becomes the selected one.
    /// </summary>
    public void SelectPage(ColoringPage_ScrollMod page)
    {
        if (_selectedPage != null && _selectedPage.Id == page.Id) {
            ShowPageOptions(page);
        } else if (_focusedPage != null && _focusedPage.Id == page.Id){
            ShowPageOptions(page);
        }

        _selectedPage = page;
    }

    public void UnselectSelectedPage()
    {
        _selectedPage = null;
    }

    public void SetStarters(string bookId, string pageId)
    {
        _startBookId    = bookId;
        _startPageId    = pageId;
    }

    public void FocusOnPage(ColoringPage_ScrollMod page)
    {
        _focusedPage = page;

        if (_selectedPage != null) return;
    }

    public void UnfocusPage()
    {
        _focusedPage = null;
    }

    /// <summary>
    /// Jumps the books scroll to the book that owns the page; nothing happens if that book is not
    /// in _books.
    /// </summary>
    private void JumpToBookForPage(ColoringPage_ScrollMod page)
    {
        for (int i = 0; i < _books.Length; i++)
        {
            if (_books[i].Id == page.BookId)
            {
                BooksScroll.JumpToItem(_books[i], false);
                return;
            }
        }
    }

    /// <summary>
    /// Pages with a save open the preview dialog, set up with this browser and the page; other
    /// pages go straight to coloring without continuing a save.
    /// </summary>
    private void ShowPageOptions(ColoringPage_ScrollMod page)
    {
        if (page.ColorPage.HasSave)
        {
            StartCoroutine(Managers.DialogManager.ShowAsync<ColoringPagePreview_Ctrl>("ColoringPagePreviewDialog", "Standard", (ColoringPagePreview_Ctrl ctrl) =>
            {
                ctrl.SetUp(this, page.ColorPage);
                
            }));
        } else {
            ColorPage(page.ColorPage, false);
        }
    }

    /// <summary>
    /// Switches to the Coloring location. Once the switch reports success and the current
    /// controller is a ColoringLocation, it receives the page's lines and the save id, and
    /// continueSaved decides whether the saved work is continued.
    /// </summary>
    public void ColorPage(ColoringPage page, bool continueSaved)
    {
        Debug.Log("Go To coloring page...");
        Managers.LocationManager.GoTo("Coloring", (bool success) =>
        {
            if (success)
            {
                ColoringLocation loc = Managers.LocationManager.GetCurrentLocationController() as ColoringLocation;
                if (loc != null)
                {
                    loc.SetColoringLines(page);

                    loc.Surface.SetColoringSavePageId(page.Id, continueSaved);
                }   
            }
        }, false, false, false);
    }

    /// <summary>
    /// Removes the save history only when the given page is the one currently selected, then resets
    /// that module's data; a selected page is expected to exist.
    /// </summary>
    public void DeleteColoredPage(ColoringPage page)
    {
        if (_selectedPage.PageId != page.Id)
        {
            return;
        }

        Managers.ArtOrganizer.RemoveFromArtWorkSaveHistory(page.Id, true);
        _selectedPage.ResetData();
    }
}

// data for each module in the pages InfiniteScroll
public class PageScrollData : BaseData
{
    public string PageId;
    public string BookId;
    public bool New;

    /// <summary>
    /// Id joins book and page with an underscore, so book "2" and page "5" give "2_5", the form
    /// SelectBook rebuilds to look pages up.
    /// </summary>
    public PageScrollData(string book, string page)
    {
        Id = book + "_" + page;
        New = false;

        PageId = page;
        BookId = book;
    }
}
