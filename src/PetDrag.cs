/*
 * Lets the player pick up and carry a pet. StartDrag stops its behaviour, plays the picked-up
 * animation and ends any engagement, Drag keeps it turned toward Vector3.back, and EndDrop
 * restores behaviour and sends an investigate signal. SelectPet focuses the map on the pet and
 * raises OnSelect, while OnDrag fires at the start of each drag.
 */
using UnityEngine;
using Red;

public class PetDrag : EnvObject 
{
    #region Public Delegates
    
    public delegate void OnSelectEvent(Character Pet);

    public delegate void OnDragEvent(Character Pet);
    
    #endregion

    #region Public Events

    public event OnSelectEvent OnSelect;

    public event OnDragEvent OnDrag;

    #endregion

    #region Public Variables

    public Character Pet;
    
    #endregion

    #region Private Variables
    
    private bool _selected;

    private string _pickedUpState = AnimNames.PET_PickedUp;

    private string _idleState = AnimNames.GENERIC_Idle;

    #endregion

    #region Properties

    public bool IsSelected
    {
        get
        {
            return _selected;
        }
    }
    #endregion

    #region Public Methods

    public override void StartDrag(Vector3 position)
    {
        base.StartDrag(position);
        Pet.SetBehaviorEnabled(false);
        Pet.AnimationController.GoToState(_pickedUpState);
        if (Pet.EngagedWithObject != null)
        {
            // Immediate disengage skips hop-off animations; JungleSpout, for one, drops the object
            // without hopping it off.
            bool immediate = true;
            Pet.EngagedWithObject.Disengage(Pet, immediate, null);
        }

        // Resets the shadow's rotation as the drag begins.
        ShadowManager.gameObject.transform.localEulerAngles = Vector3.zero;

        if (OnDrag != null)
        {
            OnDrag(Pet);
        }
    }

    public override void Drag(Vector3 position, Vector3 delta)
    {
        base.Drag(position, delta);
        Pet.RotateTowards(Vector3.back, Vector3.up);
    }

    public override void EndDrag(Vector3 position)
    {
        base.EndDrag(position);
        Pet.AnimationController.GoToState(_idleState);
    }

    public override void EndDrop()
    {
        base.EndDrop();
        Pet.SetBehaviorEnabled(true);

        // Asks for an investigation around the dropped pet, with range 6, arrive distance 1 and no
        // source.
        InvestigateInfo info = new InvestigateInfo();
        info.Source = null;
        info.TargetCharacter = Pet;
        info.Range = 6f;
        info.ArriveDist = 1f;
        Signal.Send(SignalType.TriggerInvestigate, info);
        // The shadow's local position and rotation are both reset after the drop.
        ShadowManager.gameObject.transform.localPosition = Vector3.zero;
        ShadowManager.gameObject.transform.localEulerAngles = Vector3.zero;
    }

    public void SelectPet()
    {
        Debug.Log("Selected Pet!");
        _selected = true;
        _map.FocusPet(Pet, null);

        if (OnSelect != null)
        {
            OnSelect(Pet);
        }
    }

    public void DeselectPet()
    {
        Debug.Log("Un Select Pet!");
        // Only clears the flag; no event fires and the map focus is left as it is.
        _selected = false;
    }
    
    #endregion
}
