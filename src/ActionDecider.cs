/*
 * Scores one configured action for a character brain and hands every positive-scoring result to
 * the brain as a potential decision. Init must run first, because it makes this decider's own copy
 * of the action definition and binds that copy to the brain's character.
 * GeneratePotentialDecisions then scores the action once with no target, or asks the action for
 * targets and scores each one. EvaluateConsiderations turns each consideration's raw input into a
 * corrected value, multiplies these together and applies Weight. GetConsiderationInput supplies
 * the raw inputs from brain traits, target distance, the action's timing or camera visibility.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class ActionDecider
{
    public string Name;
    public CharacterAction ActionDefinition;
    public bool RequiresTargets = false;
    public float Weight = 1f;

    public List<Consideration> Considerations;

    private CharacterBrain _brain;
    private CharacterAction _action;
    // Queried potential targets
    private List<ActionTarget> _targets = new List<ActionTarget>();

    public void Init(CharacterBrain brain)
    {
        _brain = brain;
        // Object.Instantiate clones the definition, so the Init call and any later state belong to
        // this decider's copy and not to the serialized ActionDefinition.
        _action = Object.Instantiate(ActionDefinition);
        _action.Init(_brain.Character);

    }

    public void GeneratePotentialDecisions()
    {
        if (RequiresTargets)
        {
            // The list is reused across passes, so it is cleared first; otherwise targets from the
            // previous pass would be scored again.
            _targets.Clear();
            GetPotentialTargets(_targets);
            foreach (ActionTarget target in _targets)
            {
                ActionDecision decision = EvaluateConsiderations(target);
                // Only scores above zero are submitted, so a single zero-valued consideration or a
                // Weight of 0 keeps this target out.
                if (decision.Score > 0)
                    _brain.AddPotentialDecision(decision);
            }
        }
        else
        {
            ActionDecision decision = EvaluateConsiderations(null);
            if (decision.Score > 0)
                _brain.AddPotentialDecision(decision);
        }
    }

    public ActionDecision EvaluateConsiderations(ActionTarget target)
    {
        float score = 1;
        // Sets how strongly low values are pulled up: 1 - 1/n gives 0 for one consideration (no
        // correction) and 0.75 for four. With an empty list the loop never runs and the score is
        // just Weight.
        float correctionWeight = 1 - (1 / (float)Considerations.Count);
        foreach (Consideration consideration in Considerations)
        {
            float inputValue = GetConsiderationInput(consideration.InputType, target);
            float evaluation = consideration.Evaluate(inputValue);
            // Correct evaluation to make sure a low evaluation doesnt dominate the utility
            float def = (1 - evaluation) * correctionWeight;
            // Example with four considerations and evaluation 0.5: def = 0.5 * 0.75 = 0.375, and
            // mod = 0.5 + 0.375 * 0.5 = 0.6875. An evaluation of 0 stays 0 and an evaluation of 1
            // stays 1.
            float mod = evaluation + (def * evaluation);

            // Because the values are multiplied, any consideration that evaluates to 0 makes the
            // whole score 0.
            score *= mod;

        }
        // Apply weight last so it isn't corrected
        score *= Weight;

        ActionDecision decision = new ActionDecision(_action, target, score);
        return decision;
    }


    public void GetPotentialTargets(List<ActionTarget> targets)
    {
        _action.GetPotentialTargets(targets);
    }

    public float GetConsiderationInput(ConsiderationInputType inputType, ActionTarget target)
    {
        // These are raw inputs; each Consideration later maps them between its own Min and Max, so
        // the ranges differ (trait values, world distance, seconds).
        switch (inputType)
        {

            case ConsiderationInputType.NEVER:
                return 0;
            case ConsiderationInputType.ALWAYS:
                return 1;
            case ConsiderationInputType.TRAIT_SLEEPY:
                return _brain.GetTraitValue(TraitType.SLEEPY);
            case ConsiderationInputType.TRAIT_RESTLESS:
                return _brain.GetTraitValue(TraitType.RESTLESS);
            case ConsiderationInputType.TRAIT_CURIOUS:
                return _brain.GetTraitValue(TraitType.CURIOUS);
            case ConsiderationInputType.TRAIT_PLAYFUL:
                return _brain.GetTraitValue(TraitType.PLAYFUL);
            case ConsiderationInputType.TRAIT_REACTIVE:
                return _brain.GetTraitValue(TraitType.REACTIVE);
            case ConsiderationInputType.DIST_TO_TARGET:
                return GetDistanceToTarget(target);
            case ConsiderationInputType.INVESTIGATE_DIST:
                return GetNormalizedInvestigateDistance(target);
            case ConsiderationInputType.TIME_SINCE_PREVIOUS:
                return _action.GetTimeSinceLastBegin();
            case ConsiderationInputType.VISIBLE_TO_CAMERA:
                return VisibleToCamera();
            // Unknown input types log a warning and score as NEVER, which zeroes the product.
            default:
                Debug.LogWarningFormat("Unsupported ConsiderationInputType: {0}!  Treating as NEVER!", inputType);
                return 0;
        }
    }

    private float GetDistanceToTarget(ActionTarget target)
    {
        // Without a target there is nothing to measure, so the distance input is 0.
        if (target == null)
            return 0;

        return Vector3.Distance(_brain.Character.transform.position, target.GetPos());
    }

    /// <summary>
    /// Returns the distance to an env-object target as a fraction of its InvestigateComponent
    /// Range, clamped to 0..1 by InverseLerp; with Range 4 and distance 1 the result is 0.25. For
    /// character targets, or env objects without the component, all three values stay 0, and
    /// InverseLerp(0, 0, 0) returns 0.
    /// </summary>
    private float GetNormalizedInvestigateDistance(ActionTarget target)
    {
        if (target == null)
            return 0;

        float distance = 0;
        float minDist = 0;
        float maxDist = 0;
        if (target.Type == ActionTarget.TargetType.ENVOBJECT)
        {
            // The Type check alone does not guarantee the subclass, so the as-cast is null-checked
            // before Target is used.
            EnvObjectTarget envTarget = target as EnvObjectTarget;
            if (envTarget != null)
            {
                InvestigateComponent investigate = envTarget.Target.GetComponent<InvestigateComponent>();
                if (investigate != null)
                {
                    distance = Vector3.Distance(_brain.Character.transform.position, target.GetPos());
                    minDist = 0;
                    maxDist = investigate.Range;
                }
            }
        }

        float normalizedPos = Mathf.InverseLerp(minDist, maxDist, distance);
        return normalizedPos;
    }

    /// <summary>
    /// Returns 1 unless the character is dragging an env object that has a collider and a camera is
    /// available. In that case it returns 0 only when the collider's bounds lie entirely outside
    /// the camera frustum, since TestPlanesAABB also counts partial overlap as visible.
    /// </summary>
    private float VisibleToCamera()
    {
        float isVisible = 1;
        if (_brain.Character.DragEnvObject != null && _brain.Character.DragEnvObject.Collider != null)
        {
            // Environment is null at init so we need to look up instead
            Camera cam = Camera.main;
            // When a habitat is the current location, its environment camera replaces Camera.main.
            HabitatLocation habitat = Managers.LocationManager.GetCurrentLocation<HabitatLocation>();
            if (habitat != null)
                cam = habitat.Env.EnvCam;

            if (cam != null)
            {
                Plane[] planes = GeometryUtility.CalculateFrustumPlanes(cam);
                Bounds bounds = _brain.Character.DragEnvObject.Collider.bounds;
                if (!GeometryUtility.TestPlanesAABB(planes, bounds))
                    isVisible = 0;
            }
        }

        return isVisible;
    }
}
