/*
 * Walks a character up to an object of interest, plays an investigate animation for a set time,
 * then hands control back to the brain. GetPotentialTargets offers candidates, preferring the
 * brain's pending investigate info and otherwise scanning nearby environment objects that carry an
 * InvestigateComponent. SetTarget builds that target's InvestigateInfo and sets a navigation
 * destination, and Begin resets the flags and sets the destination again. UpdateAction then runs
 * in two phases: walking until within arrive distance, then facing the target until the wait runs
 * out. Both End and that timeout clear the brain's investigate info and the curious trait.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class InvestigateAction : CharacterAction
{
    // Params

    public string InvestigateAnim = AnimNames.PET_Investigate;
    /// <summary>
    /// Default seconds the investigate animation plays; a positive WaitOverride in the target's
    /// info replaces it.
    /// </summary>
    public float Wait = 4.0f;
    /// <summary>
    /// Default arrival radius, used when the info has no positive ArriveDist.
    /// </summary>
    public float ArriveDist = 2.0f;
    /// <summary>
    /// Radius searched around the character for fallback targets when the brain's investigate info
    /// gives none.
    /// </summary>
    public float InterestRange = 10.0f;

    // State

    private InvestigateInfo _info;
    /// <summary>
    /// False while walking to the target; Investigate sets it true when the timed animation phase
    /// starts.
    /// </summary>
    private bool _investigating;
    /// <summary>
    /// Set when the timed phase ends or the action ends; UpdateAction does nothing while it is
    /// true.
    /// </summary>
    private bool _done;

    private Transform _targetTransform;
    /// <summary>
    /// Time.time when the animation phase started and its length; UpdateAction finishes once
    /// Time.time passes their sum.
    /// </summary>
    private float _startTime;
    private float _duration;

    public override void Begin(Character character)
    {
        base.Begin(character);
        _investigating = false;
        _done = false;

        // Uses the target chosen by SetTarget; with none set, SetDestination does nothing and no
        // destination is issued.
        SetDestination(_targetTransform);
    }

    public override void End()
    {
        base.End();
        _info = null;
        _targetTransform = null;
        _investigating = false;
        _done = true;

        // Clearing here as well as on timeout stops an interrupted investigation from leaving info
        // that GetPotentialTargets would read again.
        _character.Brain.ClearInvestigateInfo();
        _character.Brain.SetTraitValue(TraitType.CURIOUS, 0);

        if (_character.EngagedWithObject != null)
        {
            // Forces the engaged object to release the character; Investigate may have engaged it.
            bool forceDisengage = true;
            _character.EngagedWithObject.Disengage(_character, forceDisengage, null);
        }
    }

    public override void UpdateAction()
    {
        base.UpdateAction();
        if (_done)
        {
            return;
        }

        // En route to the investigate target
        if (!_investigating)
        {
            // A positive ArriveDist from the target's info wins over the field; e.g. info
            // ArriveDist 0 and field 2.0 means arriving when closer than 2 units.
            if (_targetTransform != null)
            {
                // Check arrive distance
                float arriveDist = _info != null && _info.ArriveDist > 0 ? 
                    _info.ArriveDist : ArriveDist;

                float distance = Vector3.Distance(_character.transform.position, _targetTransform.position);
                if (distance < arriveDist)
                {
                    // Got there; stop trait and investigate
                    _character.Brain.SetTraitValue(TraitType.CURIOUS, 0);

                    Investigate();
                }
            }
        }
        // Currently playing investigate anim
        else
        {
            if (_targetTransform != null)
            {
                // Turns toward the target on every frame of the animation phase.
                Vector3 dir = _targetTransform.position - _character.transform.position;
                _character.FaceDirection(dir);
            }

            // when indefinite anim is complete, finish the action
            float time = Time.time;
            // Example: started at 10.0 with a 4.0 wait, the action finishes on the first frame
            // where Time.time exceeds 14.0.
            if (time > _startTime + _duration)
            {
                _done = true;

                _info = null;

                // Clear investigate trigger info
                _character.Brain.ClearInvestigateInfo();
                _character.Brain.SetTraitValue(TraitType.CURIOUS, 0);

                // A new action is chosen only when the character is not engaged with an object.
                if (_character.EngagedWithObject == null)
                {
                    _character.Brain.ChooseAction();
                }
            }
        }
    }

    // ------------------------------------------------------------------------
    // Overrides/Implementations
    public override bool Interruptible()
    {
        // While engaged with an environment object, the action cannot be interrupted.
        bool interruptible = _character.EngagedWithObject == null;
        return interruptible;
    }

    public override void GetPotentialTargets(List<ActionTarget> targets)
    {
        // Brain info takes priority: a source in range becomes the only candidate and the area
        // scan is skipped, even if that source lacks the required components and nothing is added.
        InvestigateInfo info = _character.Brain.GetInvestigateInfo();
        // A Range of zero or less means no limit; e.g. Range 5 with the source 6 units away falls
        // through to the area scan.
        if (info != null && info.Source != null)
        {
            // Check range at the source of investigate info
            if (info.Range <= 0 || 
                Vector3.Distance(info.Source.position, _character.transform.position) < info.Range)
            {
                AddPotentialActionTarget(info.Source.gameObject, targets);
                return;
            }
        }

        if (Managers.LocationManager != null)
        {
            HabitatLocation location = Managers.LocationManager.GetCurrentLocation<HabitatLocation>();
            if (location != null)
            {
                List<EnvObject> potentialTargets = new List<EnvObject>();
                location.Env.GetParentObjectsInRange(_character.transform.position,
                    InterestRange, potentialTargets);

                foreach (EnvObject envObject in potentialTargets)
                {
                    // Each candidate is checked and added through its MoveTarget game object, not
                    // the EnvObject itself.
                    AddPotentialActionTarget(envObject.MoveTarget, targets);
                }
            }
        }
    }

    private void AddPotentialActionTarget(GameObject gameObject, List<ActionTarget> targets)
    {
        // A game object becomes a target only when it has both an EnvObject and an
        // InvestigateComponent.
        EnvObject env = gameObject.GetComponent<EnvObject>();
        if (env == null)
        {
            return;
        }

        InvestigateComponent invComponent = gameObject.GetComponent<InvestigateComponent>();
        if (invComponent == null)
        {
            return;
        }

        EnvObjectTarget t = new EnvObjectTarget(env);
        targets.Add(t);
    }

    public override void SetTarget(ActionTarget target)
    {
        // Targets of any other type are ignored, leaving the previous target in place.
        EnvObjectTarget t = target as EnvObjectTarget;
        if (t == null)
        {
            return;
        }

        InitTarget(t.Target);
    }

    private void InitTarget(EnvObject envObjectTarget)
    {
        if (envObjectTarget == null)
        {
            return;
        }

        _targetTransform = envObjectTarget.transform;

        // Info is built from the component's settings with the target as source; without a
        // component the earlier _info is kept.
        InvestigateComponent invComponent = envObjectTarget.GetComponent<InvestigateComponent>();
        if (invComponent != null)
        {
            InvestigateInfo newInfo = invComponent.CreateInvestigateInfo(_targetTransform, _character);
            _info = newInfo;
        }

        SetDestination(_targetTransform);
    }

    // ------------------------------------------------------------------------
    // Implementations

    // Set destination slightly short of the investigation target,
    // on the character's side, so they don't walk right into the table.
    private void SetDestination(Transform targetTransform)
    {
        if (targetTransform != null)
        {
            var targetPosition = targetTransform.position;
            // Pulls the point 0.25 units toward the character: target at (0,0,0), character at
            // (4,0,0) gives (0.25,0,0).
            targetPosition += (_character.transform.position - targetTransform.position).normalized * 0.25f;

            NavMeshHit hit;
            // NavMesh sample radius is the info's positive Range, otherwise 5 units; if no point
            // is found within it, the offset point is used as is.
            float navigateRange = _info != null && _info.Range > 0 ? _info.Range : 5.0f;
            if (NavMesh.SamplePosition(targetPosition, out hit, navigateRange, NavMesh.AllAreas))
            {
                targetPosition = hit.position;
            }

            _character.SetDestination(targetPosition);
        }
    }

    public void Investigate()
    {
        string investigateAnimName = InvestigateAnim;

        float wait = Wait;

        // If there's any overrides in the info, use those
        if (_info != null)
        {
            if (!string.IsNullOrEmpty(_info.InvestigateAnimOverride))
            {
                investigateAnimName = _info.InvestigateAnimOverride;
            }

            if (_info.WaitOverride > 0.0f)
            {
                wait = _info.WaitOverride;
            }
        }

        // Setting the destination to the current position and warping the agent there halts
        // movement before the animation starts.
        _character.SetDestination(_character.transform.position);    

        _character.NavMeshAgent.Warp(_character.transform.position);
        _character.AnimationController.GoToState(investigateAnimName);

        // Timing starts here, so the wait counts from arrival, not from Begin.
        _startTime = Time.time;
        _duration = wait;
        _investigating = true;

        if (_targetTransform != null)
        {
            // The target is engaged, with false passed to Engage, only while the character drags
            // an environment object and the target is engageable.
            if (_character.DragEnvObject != null)
            {
                EnvObject envObject = _targetTransform.GetComponent<EnvObject>();
                if (envObject != null)
                {
                    if (envObject.Engageable)
                    {
                        bool success = false;
                        envObject.Engage(_character, success);
                    }
                }
            }
        }
    }
}
