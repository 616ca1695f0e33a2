/*
 * A member debug dialog that slides in from above. OnInitialize shifts it 1200 units up, OnEnter
 * slides it down that distance over half a second and OnExit slides it back up, calling Entered or
 * Exited when done. The back button hides it by its dialog name.
 */
using UnityEngine;
using UnityEngine.UI;

public class MemberDebugDialog_Ctrl : DialogController 
{
    public Text MemberNameText;
    public Text IsParentText;
    public Text IsDirtyText;
    public Text LastModifiedText;
    public Text LastRemoteText;
    public InputField AvatarInput;

    protected override bool OnInitialize ()
    {
        MoveBy(gameObject, new Vector3(0f, 1200f, 0f));

        return true;
	}

    protected override void OnTerminate ()
    {
		
	}

    protected override void OnEnter()
    {
        SlideDown(gameObject, 1200f, 0.5f, Entered, 0f, Red.EaseType.EaseOutQuad);
    }

    protected override void OnExit()
    {
        SlideUp(gameObject, 1200f, 0.5f, Exited, 0f, Red.EaseType.EaseOutQuart);
    }

    // Use this for initialization
    void Start () 
    {
        RefreshUserData();
	}

    void RefreshUserData()
    {
        
    }
	
    // Update is called once per frame
    void Update () 
    {
    }

    public void OnBackButton()
    {
        Managers.DialogManager.Hide("MemberDebugDialog");
    }

    public void OnResolveButton()
    {
    }

    public void OnEndEdit(string _value)
    {
    }
}
