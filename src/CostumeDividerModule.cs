using Red;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

/// <summary>
/// Scroll divider between costume groups that tilts with its horizontal screen position.
/// </summary>
public class CostumeDividerModule : InfiniteScrollModule
{
    public RectTransform Divider;
    
    /// <summary>
    /// Raises the initialize event.
    /// </summary>
    protected override void Initialize()
    {
        _cam = Managers.DialogManager.GetCanvasControl("Standard").MyCanvas.worldCamera;
    }

    /// <summary>
    /// Raises the terminate event.
    /// </summary>
    public override void Terminate()
    {
        
    }

    /// <summary>
    /// Sets the data.
    /// </summary>
    /// <param name="data">Data.</param>
    public override void SetData(BaseData data)
    {
        Debug.Log("Setting Divider.");
        _id = data.Id;

        BaseData = data;
    }
    
    /// <summary>
    /// Select this instance.
    /// </summary>
    public override void Select()
    {
        
    }
    
    /// <summary>
    /// Unselect this instance.
    /// </summary>
    public override void Unselect()
    {
    }
    
    /// <summary>
    /// Marks as selected.
    /// </summary>
    public override void MarkSelected()
    {   
    }

    private void Start()
    {
		
	}
	
    private void Update()
    {
        Vector3 viewPos = _cam.WorldToViewportPoint(Divider.position);

        // Viewport x of 0 gives -40 degrees, 0.5 gives 0 and 1 gives 40; values outside 0..1 are
        // clamped by Lerp.
        float leftTilt = Mathf.Lerp(-40f, 40f, viewPos.x);

        Divider.localEulerAngles = new Vector3(0f, 0f, leftTilt);
    }
}
