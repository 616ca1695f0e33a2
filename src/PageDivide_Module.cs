/*
 * A spacer entry for an infinite scroll list; it only records the data's id and object and has no
 * selection behaviour.
 */
using UnityEngine;

public class PageDivide_Module : InfiniteScrollModule {
    public RectTransform Divider;
    
    protected override void Initialize ()
    {
        // Caches the "Standard" canvas's world camera in the inherited _cam field.
        _cam = Managers.DialogManager.GetCanvasControl("Standard").MyCanvas.worldCamera;
    }

    public override void Terminate ()
    {
    }

    public override void SetData (BaseData data)
    {
        Debug.Log("Setting Divider.");
        _id = data.Id;
        BaseData = data;
    }

    public override void Select ()
    {
    }

    public override void Unselect ()
    {
    }

    public override void MarkSelected ()
    {
    }

    // Use this for initialization
    void Start () {
    }
	
    // Update is called once per frame
    void Update () {
    }

}
