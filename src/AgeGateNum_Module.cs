/*
 * Code slot module holding a text for one entered digit and a fill image.
 */
using UnityEngine;
using UnityEngine.UI;

public class AgeGateNum_Module : DialogModule
{
    public Text NumText;
    public Image Fill;

    protected override void Initialize()
    {

    }

    public override void Terminate()
    {

    }
}
