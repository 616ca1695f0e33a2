/*
 * A dialog listing free-draw pages in a horizontal scroll area. The first card, keyed "0", starts
 * a new page, and one card follows for each saved page from the ArtOrganizer. On initialize all
 * cards are moved 1200 units down. On enter they slide back up, staggered one by one, while the
 * background fades in; on exit they slide down again. Deleting a page is a three-step chain:
 * SelectRemovePage remembers the id and animates that card away, SlideContentsOver shifts the
 * cards after it left by one Spacing, and EndDelete removes the page from the save history.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Red;

public class FreeDrawOptions_Ctrl : DialogController {
    public RectTransform ScrollContainer;
    public ScrollRect Scroll;
    public Image Background;
    public float Spacing;

    private ArtWorkSaveInfo[] _items;
    /// <summary>
    /// Cards keyed by PageId, plus "0" for the new-page card.
    /// </summary>
    private Dictionary<string, FreeDrawPage_Module> _pages = new Dictionary<string, FreeDrawPage_Module>();
    /// <summary>
    /// Id of the page being deleted, held from SelectRemovePage until EndDelete.
    /// </summary>
    private string _removeId;

    // =========================================================

    protected override bool OnInitialize() {
        // load pages
        this.LoadPages();

        // move ALL pages off screen
        Background.color = new Color(1, 1, 1, 0);

        // Cards start 1200 units below their place; OnEnter and OnExit move them by the same
        // amount.
        MoveBy(_pages["0"].Container.gameObject, new Vector3(0, -1200, 0));
        for (int i = 0; i < _items.Length; i++) {
            MoveBy(_pages[_items[i].PageId].Container.gameObject, new Vector3(0, -1200, 0));
        }

        return true;
    }

    protected override void OnTerminate() {
    }

    protected override void OnEnter() {
        // animate in background
        FadeContents(Background.gameObject, 0f, 1f, 0.3f);

        // animate in pages
        Red.RedTween.Set anim = RedTween.CreateSet("sliiiide");
        anim.Track(0).AddUIMoveBy(_pages["0"].Container, new Vector3(0, 1200, 0), 0.5f, EaseType.EaseOutBack);
        for (int i = 0; i < _items.Length; i++) {
            // Track i+1 waits (i+1)*0.15s; for example, the third saved page waits 0.45s, on top
            // of the 0.2s delay of the whole set.
            anim.Track(i + 1).AddWait((i + 1) * 0.15f);
            anim.Track(i + 1).AddUIMoveBy(_pages[_items[i].PageId].Container, new Vector3(0, 1200, 0), 0.5f, EaseType.EaseOutBack);
        }
        anim.SetDelay(0.2f);
        // Entered is reported only after every card has finished sliding in.
        anim.SetEndAction(Entered);
        anim.Play();
    }

    protected override void OnExit() {
        // animate out pages
        Red.RedTween.Set anim = RedTween.CreateSet("sliiiide");
        anim.Track(0).AddUIMoveBy(_pages["0"].Container, new Vector3(0, -1200, 0), 0.4f, EaseType.EaseOutBack);
        for (int i = 0; i < _items.Length; i++) {
            anim.Track(i + 1).AddUIMoveBy(_pages[_items[i].PageId].Container, new Vector3(0, -1200, 0), 0.4f, EaseType.EaseOutBack);
        }
        anim.SetEndAction(Exited);
        anim.Play();
    }

    // Use this for initialization
    void Start() {

    }

    // Update is called once per frame
    void Update() {

    }

    // =========================================================
    // initialization functions

    private void LoadPages() {
        int count = 0;

        // new page
        FreeDrawPage_Module drawNew = this.AddModule<FreeDrawPage_Module>("FreeDraw_Module", ScrollContainer.gameObject, Vector3.zero);
        drawNew.SetData(this);
        _pages.Add("0", drawNew);
        count++;

        // load pages from location
        _items = Managers.ArtOrganizer.GetFreeDrawPages();
        count += _items.Length;

        Canvas main = DialogManager.GetCanvasControl("Standard").MyCanvas;
        // Converts the canvas pixel width into canvas units by dividing by the scale factor.
        float refWidth = main.pixelRect.width / main.scaleFactor;
        if (Managers.Game.ScreenType == ScreenAspectType.X) {
            // figure out equivalent of 1920 in whatever resolution we're on
            refWidth = main.pixelRect.height * 1.778f / main.scaleFactor;
        }
        // The content is at least one screen wide; with 5 cards, Spacing 300 and refWidth 1920,
        // max(1620, 1920) gives 1920.
        float totalSize = Mathf.Max(count * Spacing + 120, refWidth);
        ScrollContainer.sizeDelta = new Vector2(totalSize, 700);

        // add pages
        for (int i = 0; i < _items.Length; i++) {
            // A duplicate PageId is logged and skipped, so the first card for that id is kept.
            if (_pages.ContainsKey(_items[i].PageId)) {
                Debug.LogWarning("Attempting to load a duplicate freedraw page: " + _items[i]);
            }
            else {
                FreeDrawPage_Module freeDraw = this.AddModule<FreeDrawPage_Module>("FreeDraw_Module", ScrollContainer.gameObject, Vector3.zero);
                freeDraw.SetData(this, _items[i]);
                _pages.Add(_items[i].PageId, freeDraw);
            }
        }
    }

    // =========================================================
    // interaction functions

    public void SelectRemovePage(string id) {
        if (!_pages.ContainsKey(id)) {
            Debug.LogWarning("WARNING: Attempting to delete a page that does not exist: " + id);
            return;
        }

        Debug.Log("Delete Page: " + id);
        _removeId = id;
        // The removed card rises 750 units and fades out over 0.3s, and the other cards start
        // shifting 0.1s later.
        SlideUp(_pages[id].Rect.gameObject, 750, 0.3f, null, 0, EaseType.EaseInQuad);
        FadeContents(_pages[id].Rect.gameObject, 1f, 0f, 0.3f, null, 0, EaseType.EaseInQuad);

        this.SlideContentsOver(0.1f);
    }

    public void SlideContentsOver(float delay) {
        Red.RedTween.Set anim = RedTween.CreateSet("woohoo");
        anim.SetDelay(delay);

        // remove pages
        bool found = false;
        // Only cards listed after the removed id in _items move; earlier cards and the removed
        // card stay put.
        for (int i = 0; i < _items.Length; i++) {
            if (_items[i].PageId == _removeId) {
                found = true;
            }
            else if (found) {
                if (_pages.ContainsKey(_items[i].PageId)) {
                    // Each later card moves one Spacing to the left to close the gap.
                    anim.Track(i).AddUIMoveBy(_pages[_items[i].PageId].Rect, new Vector3(-Spacing, 0, 0), 0.5f, EaseType.EaseInOutQuad);
                }
            }
        }

        anim.SetEndAction(this.EndDelete);
        anim.Play();
    }

    public void EndDelete() {
        // The save-history entry is removed only after the shift animation ends.
        Managers.ArtOrganizer.RemoveFromArtWorkSaveHistory(_removeId);
        _removeId = null;
    }

    public void SelectCancel() {
        // back to coloring map
        Managers.LocationManager.GoTo(LocationName.ColoringMap);
    }
}
