/*
 * Holds a row of objective modules for a dash mode: LoadObjectives builds them, and callers then
 * complete, reset or colour them. Each module's Index counts down from the end of the array, and
 * lookups search by that Index rather than by array position. Unload destroys the modules on
 * terminate and before every reload.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

using Red;
using static Red.RedTween;

public class PetDash_Ctrl : DialogController
{
    [HeaderAttribute("References:")]
    public CanvasGroup DialogGrp;
    public RectTransform ObjectivesRect;

    private PetDashObjective[] _objectives;

    protected override bool OnInitialize()
    {
        Load();
        return true;
    }

    protected override void OnTerminate()
    {
        Unload();
    }

    protected override void OnEnter()
    {
        Entered();
    }

    protected override void OnExit()
    {
        Exited();
    }

    private void Load()
    { }

    private void Unload()
    {
        if (_objectives != null && _objectives.Length > 0)
        {
            for (int i = 0; i < _objectives.Length; i++)
            {
                DestroyModule(_objectives[i]);
            }
        }

        _objectives = null;
    }

    public void LoadObjectives(int count)
    {
        // Unload nulls the array, so the block below always builds a fresh set of count modules.
        Unload();

        if(_objectives == null || _objectives.Length <= 0)
        {
            _objectives = new PetDashObjective[count];
            for (int i = 0; i < count; i++)
            {
                _objectives[i] = AddModule<PetDashObjective>("PetDashObjective_Module", ObjectivesRect.gameObject);
                // Indices run backwards, e.g. count 3 gives Index 2, 1, 0 for slots 0, 1, 2.
                _objectives[i].Index = (count - 1) - i;
                _objectives[i].SetObjective(false);
            }
        }
    }

    public void ColorObjective(int index, Color color)
    {
        // LoadObjectives must have run first, because a null array throws here. Only the first
        // module with a matching Index changes, and an unknown index does nothing.
        for (int i = 0; i < _objectives.Length; i++)
        {
            if (_objectives[i].Index == index)
            {
                _objectives[i].SetColor(color);
                break;
            }
        }
    }

    public void ResetObjectives()
    {
        if (_objectives != null && _objectives.Length > 0)
        {
            for (int i = 0; i < _objectives.Length; i++)
            { _objectives[i].SetObjective(false);}
        }
    }

    public void CompleteObjective(int index)
    {
        for (int i = 0; i < _objectives.Length; i++)
        {
            if (_objectives[i].Index == index)
            {
                _objectives[i].SetObjective(true);
                break;
            }
        }
    }
}
