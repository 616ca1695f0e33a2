/*
 * Shows or hides a badge object by asking the unlocks manager whether there is new content, either
 * for a list of inventory types or for one item, with an optional elastic scale tween. Start
 * checks the list only when ShowOnStart is set and the unlocks manager exists; otherwise callers
 * use an Initialize overload.
 */
using System.Collections.Generic;
using Red;
using UnityEngine;

public class NewContentBadge : MonoBehaviour
{
    public List<InvType> Types;
    public bool ShowOnStart;
    public GameObject Badge;
    
    private bool _showing;

    void Start()
    {
        if(Managers.UnlocksManager == null)
            return;

        if (!ShowOnStart)
            return;

        Evaluate(false);
    }

    /// <summary>
    /// An empty type list hides the badge without querying the unlocks manager.
    /// </summary>
    void Evaluate(bool pop)
    {
        if (Types.Count > 0)
        {
            ShowHide(Managers.UnlocksManager.HasNewContent(Types), pop);
        }
        else
        {
            ShowHide(false, pop);
        }
    }

    void OnDestroy()
    {
        RedTween.KillTweensWithTag("BadgePop");
    }

    public void Initialize(bool pop)
    {
        Evaluate(pop);
    }

    public void Initialize(List<InvType> types, bool pop)
    {
        Types = types;
        Evaluate(pop);
    }

    public void Initialize(InvType type, string id, bool pop = false)
    {
        ShowHide(Managers.UnlocksManager.IsNewContent(type, id), pop);
    }

    public void Pop()
    {
        _showing = true;
        Badge.SetActive(true);
        Badge.transform.localScale = Vector3.zero;
        RedTween.ScaleTo(Badge.gameObject, Vector3.one, 0.65f, EaseType.EaseOutElastic, null, 0, "BadgePop");
    }

    public void Hide(bool bounce = false)
    {
        if(_showing)
            ShowHide(false, bounce);
    }
    
    void ShowHide(bool show, bool pop)
    {
        // Hiding with pop shrinks the badge first. It is deactivated and _showing is cleared only
        // when the 0.65 s tween completes, so a Hide called during the shrink starts another
        // shrink.
        if (!show && pop)
        {
            RedTween.ScaleTo(Badge.gameObject, Vector3.zero, 0.65f, EaseType.EaseOutElastic,
                () =>
                {
                    Badge.SetActive(show);
                    _showing = show;
                }, 0, "BadgePop");
        }
        else
        {
            _showing = show;
            Badge.SetActive(show);

            // Popping in starts from zero scale so that the tween grows the badge to full size.
            if (show && pop)
            {
                Badge.transform.localScale = Vector3.zero;
                RedTween.ScaleTo(Badge.gameObject, Vector3.one, 0.65f, EaseType.EaseOutElastic, null, 0, "BadgePop");
            }
        }
    }

    void Update()
    {
	
    }
}
