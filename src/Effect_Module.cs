/*
 * List cell in an infinite scroll that shows one EffectItem's thumbnail. SetData binds the item
 * and names the object after its id. Select plays the animation, shows the highlight and
 * broadcasts SelectEffect, while MarkSelected shows the same highlight without broadcasting.
 * Unselect hides the highlight only when the cell is selected.
 */
using UnityEngine;
using UnityEngine.UI;

public class Effect_Module : InfiniteScrollModule 
{
    public EffectItem Data;

    public Image Fill;
    public RectTransform Highlight;
    
    protected override void Initialize()
    {
        Highlight.gameObject.SetActive(false);
    }

    public override void Terminate()
    {
    }

    public override void SetData(BaseData data)
    {
        Data = data as EffectItem;

        // A failed cast leaves Data null and the cell's other fields unchanged.
        if (Data == null)
        {
            Debug.LogError("Error: Could not convert data to EffectItem.");
            return;
        }

        // A missing thumb keeps the previous sprite, but the id is still bound below.
        if (Data.Thumb == null)
        {
            Debug.LogWarning("Could not find Sprite: " + data.Id);
        }
        else
        {
            Fill.sprite = Data.Thumb;
        }

        Rect.gameObject.name = Data.Id;
        _id = Data.Id;
        BaseData = data;
    }

    public override void Select()
    {
        DefaultSelectAnim();

        _selected = true;
        Highlight.gameObject.SetActive(true);
        Signal.Send(SignalType.SelectEffect, Data);
    }

    public override void Unselect()
    {
        if (!_selected)
            return;
        
        Color color;
        ColorUtility.TryParseHtmlString("#FECB33FF", out color);
        
        Highlight.gameObject.SetActive(false);
        _selected = false;
    }

    public override void MarkSelected()
    {
        DefaultSelectAnim();
        Highlight.gameObject.SetActive(true);
        // Recenters the highlight on the cell when the selection is restored.
        Highlight.anchoredPosition = Vector3.zero;
        _selected = true;
    }

    private void Start()
    {
    }

    private void Update()
    {
    }
}
