/*
 * Tracks which PetTreat objects are inside this trigger's collider and forwards treat events to a
 * PetFeedLocation according to Type. Treats are recorded in a set on entry, so each is reported
 * once until it leaves. Leaving happens through OnTriggerExit or the TreatRemoved signal, and both
 * paths go through HandleExit. INTEREST triggers report enter and exit, CHOMP triggers report
 * eatable treats on entry, and FLAVOR triggers only record membership.
 */
using System.Collections.Generic;
using UnityEngine;

public class TreatTrigger : MonoBehaviour
{
    public enum TriggerType
    {
        INTEREST,
        CHOMP,
        FLAVOR
    };

    public PetFeedLocation Location;
    public TriggerType Type;
    public BoxCollider Collider;

    /// <summary>
    /// Guards against repeat enter events for a treat already inside, and answers ContainsTreat and
    /// GetContainedTreats.
    /// </summary>
    private HashSet<PetTreat> _enteredTreats = new HashSet<PetTreat>();

    // Use this for initialization
    void Start ()
    {
        Signal.AddListener<PetTreat>(SignalType.TreatRemoved, OnTreatRemoved, true);
    }

    void OnDestroy()
    {
        Signal.RemoveListener<PetTreat>(SignalType.TreatRemoved, OnTreatRemoved);
    }

    void OnTriggerEnter(Collider other)
    {
        if (Type == TriggerType.CHOMP)
        {
            //Check is the treat is the drop-monitor predictor
            TreatDropPredictor dropPredict = other.gameObject.GetComponent<TreatDropPredictor>();
            // A drop predictor chomps at once with a null treat and returns before the set is
            // touched, so it is never tracked.
            if (dropPredict != null)
            {
                Debug.Log("Drop Chomp");
                Location.TriggerChomp(null);
                return;
            }
        }

        PetTreat petTreat = other.GetComponent<PetTreat>();

        // A CHOMP trigger records non-eatable treats too, so a treat that becomes eatable while
        // still inside will not chomp until it exits and re-enters.
        if (petTreat != null && !_enteredTreats.Contains(petTreat))
        {
            _enteredTreats.Add(petTreat);

            if (Type == TriggerType.INTEREST)
            {
                TriggerInterest(petTreat);
            }
            else if (Type == TriggerType.CHOMP && petTreat.IsEatable)
            {
                Debug.Log("Normal Chomp");
                TriggerChomp(petTreat);
            }
        }
    }

    void OnTriggerExit(Collider other)
    {
        PetTreat pTreat = other.GetComponent<PetTreat>();
        if (pTreat != null)
        {
            HandleExit(pTreat);
        }
    }

    private void HandleExit(PetTreat petTreat)
    {
        _enteredTreats.Remove(petTreat);

        if (Type == TriggerType.INTEREST)
        {
            TriggerInterestExit(petTreat);
        }
    }

    /// <summary>
    /// Removed treats may never raise OnTriggerExit, so this signal clears them; the ContainsTreat
    /// check keeps interest-exit from firing for treats this trigger never reported.
    /// </summary>
    private void OnTreatRemoved(PetTreat treat)
    {
        if (ContainsTreat(treat))
        {
            HandleExit(treat);
        }
    }

    private void TriggerInterest(PetTreat treat)
    {
        Location.TriggerInterest(treat);
    }

    private void TriggerInterestExit(PetTreat treat)
    {
        Location.TriggerInterestExit(treat);
    }

    private void TriggerChomp(PetTreat treat)
    {
        Location.TriggerChomp(treat);
    }

    public bool ContainsTreat(PetTreat treat)
    {
        return _enteredTreats.Contains(treat);
    }

    public bool ContainsPos(Vector3 pos)
    {
        return Collider.bounds.Contains(pos);
    }

    /// <summary>
    /// Returns the live set rather than a copy, so callers see later changes, and any edits they
    /// make alter this trigger's tracking.
    /// </summary>
    public HashSet<PetTreat> GetContainedTreats()
    {
        return _enteredTreats;
    }
}
