/*
 * Dialog controller with no behaviour of its own: initialization always succeeds, and entering or
 * exiting only calls the base Entered and Exited.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

using Red;
using static Red.RedTween;

public class IceCream_Ctrl : DialogController
{
    [HeaderAttribute("References:")]
    public CanvasGroup DialogGrp;
    public Text StackNumText;

    protected override bool OnInitialize()
    {
        return true;
    }

    protected override void OnTerminate()
    {

    }

    protected override void OnEnter()
    {
        Entered();
    }

    protected override void OnExit()
    {
        Exited();
    }
}
