/*
 * Keypad button module: when its click handler runs, it raises OnClick with the digit stored in
 * Num, so a listener can react to that digit.
 */
using UnityEngine;
using UnityEngine.UI;

public class AgeGateNumButton_Module : DialogModule
{
    public Image ButtonFill;
    public Text NumText;

    [EditorReadOnly]
    public int Num;

    protected override void Initialize()
    {

    }

    public override void Terminate()
    {

    }

    public delegate void OnClickEvent(int num);
    public event OnClickEvent OnClick;

    public void OnClickButton()
    {
        if (OnClick != null)
        {
            OnClick(Num);
        }
    }
}
