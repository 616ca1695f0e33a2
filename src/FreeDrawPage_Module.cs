/*
 * One card in the free-draw page list. With no data it acts as the new-page card, with its delete
 * button and thumbnail hidden. With save data it hides the new button and shows the saved
 * thumbnail when one exists. Deleting forwards the page id to FreeDrawOptions_Ctrl, and selecting
 * starts free draw on the current FreeDrawLocation, either for a new page or for the saved page
 * id.
 */
using UnityEngine;
using UnityEngine.UI;
using Red;

public class FreeDrawPage_Module : DialogModule {
    public GameObject NewButton;
    public GameObject DeleteButton;
    public RectTransform Container;
    public Image Thumb;

    private ArtWorkSaveInfo _data;
    private FreeDrawOptions_Ctrl _controller;

    protected override void Initialize() {
    }
    public override void Terminate() {
    }

    // Use this for initialization
    void Start() {

    }

    // Update is called once per frame
    void Update() {

    }
    
    // =========================================

    public void SetData(FreeDrawOptions_Ctrl ctrl, ArtWorkSaveInfo data = null) {
        _controller = ctrl;
        _data = data;
        if (data == null) {
            DeleteButton.SetActive(false);
            Thumb.gameObject.SetActive(false);
        }
        else {
            NewButton.SetActive(false);
            // Without a saved thumbnail, the Thumb image keeps the sprite it already has.
            if (_data.Thumb != null) {
                this.Thumb.sprite = data.Thumb;
            }
        }
    }

    public void DeletePage() {
        // Depends on _data, which only saved-page cards have; the new-page card hides its delete
        // button.
        _controller.SelectRemovePage(_data.PageId);
    }

    public void SelectPage() {
        FreeDrawLocation freeDraw = Managers.LocationManager.GetCurrentLocation<FreeDrawLocation>();
        // A null _data means this is the new-page card, so free draw starts fresh with no page id.
        if (_data == null) {
            freeDraw.StartFreeDraw(true, null);
        }
        else {
            freeDraw.StartFreeDraw(false, _data.PageId);
        }
    }
}
