/*
 * Shows one coloring book in the books scroll, filled from the organizer's book for the data id. A
 * missing book shows a placeholder name but still keeps the id and data, and taps on it then do
 * nothing. A tap forwards the book to the book browser dialog and tints both frame images;
 * Unselect returns them to white.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColoringBook_ScrollMod : InfiniteScrollModule
{
    public Text BookName;
    public Image CoverImage;
    public GameObject SelectedIndicator;

    public Image FrameBack;
    public Image FrameCover;
    public Image ColorBackground;

    private ColoringBook _book;

    #region DialogController implementation
    protected override void Initialize()
    {
        Reset();
    }

    public override void Terminate()
    {

    }
    #endregion

    #region General
    public override void SetData(BaseData data)
    {
        _book = Managers.ArtOrganizer.GetBook(data.Id);
        if (_book == null)
        {
            BookName.text = "Book Missing!";
            _id = data.Id;
            BaseData = data;
            return;
        }
        BookName.text = "Book: " + data.Id + " - " + _book.Name;
        _id = data.Id;

        BaseData = data;

        CoverImage.sprite = _book.Cover;

        // Reapplies the tint when this module is refilled while still selected.
        if (_selected) MarkSelected();

    }

    /// <summary>
    /// A missing book leaves _book null here, so the tap is ignored.
    /// </summary>
    public override void Select()
    {
        if (_book == null) return;
        Debug.Log("Book: " + _book.Name + " Selected");
        Managers.DialogManager.GetDialog<BookBrowser_Ctrl>("BookBrowserDialog").SelectBook(_book);

        MarkSelected();

        DefaultSelectAnim();
    }

    public override void Unselect()
    {
        FrameBack.color = Color.white;
        FrameCover.color = Color.white;
    }

    public override void MarkSelected()
    {
        Color necessaryColor = Color.white;
        // The out parameter overwrites the white starting value whether or not parsing succeeds.
        ColorUtility.TryParseHtmlString("#00c45b", out necessaryColor);

        FrameBack.color = necessaryColor;
        FrameCover.color = necessaryColor;
    }

    public override void Reset()
    {
    }
    #endregion

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public override void DragOut()
    {
    }
}
