/*
 * A bare dialog controller with no layout or animation: entering and exiting complete at once by
 * calling Entered and Exited directly.
 */
using UnityEngine;
using Red;

public class TestDialog1_Ctrl : DialogController
{
    #region Dialog Controls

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
    
    #endregion



    void Start()
    {
    }

    void Update()
    {
    }

}
