/*
 * A scroll-list entry for one sticker group. It looks up the line-art dialog's controller when
 * initialized and labels itself with the group's Asset string once data arrives. On selection it
 * hands the group to that controller and plays the shared selection animation.
 */
using UnityEngine;
using UnityEngine.UI;


public class LineArtGroup_ScrollMod : InfiniteScrollModule {

    public Text BookName;
    public Image CoverImage;
    public Image Icon;

    private StickerGroupData _group;
    private LineArt_Ctrl _myController;

    protected override void Initialize () {
        _myController = Managers.DialogManager.GetDialog<LineArt_Ctrl>("LineArtDialog");
    }

    public override void Terminate () {
    }

    public override void SetData (BaseData data) {
        // This is a direct cast, so null data gives a null group and the warning label below,
        // while data of another type throws an InvalidCastException here.
        _group = (StickerGroupData)data;

        if (_group == null) {
            BookName.text = "Group Data Missing!";
            return;
        }

        BookName.text =_group.Asset; 
        _id = data.Id;
        BaseData = data;
    }

    public override void Select() {
        Debug.Log("Book: " + _group.Asset + " Selected");

        // When Initialize found no controller, selection only plays the animation.
        if (_myController != null) {
            _myController.SelectGroup(_group);
        }

        DefaultSelectAnim();
    }

    public override void Unselect () {
    }

    public override void MarkSelected () {
    }

    public override void Reset ()
    {
    }

    public override void DragOut () {
    }

    // Use this for initialization
    void Start () {
    }
    
    // Update is called once per frame
    void Update () {
    }

}
