/*
 * Formats the decision a brain chose and the decisions it chose from, and reports trait values for
 * debug display. It reads the brain from the same GameObject in Start, so GetTraitInfo depends on
 * Start having run. LogChoice builds one line for the winner and one per potential, and sends each
 * line through LogMessage.
 */
using System.Collections.Generic;
using UnityEngine;

public class BrainDebugger : MonoBehaviour
{
    public string Log { get { return _log; } }
    private string _log = string.Empty;
    CharacterBrain _brain;

    void Start()
    {
        _brain = GetComponent<CharacterBrain>();
    }

    public void LogChoice(ActionDecision decision, List<ActionDecision> potentials)
    {
        LogMessage(string.Empty);
        LogMessage("Winner:");
        LogMessage(DecisionString(decision));
        LogMessage("\tPotentials:");

        // Walks the list from its end, so for a list sorted ascending by ActionDecision.CompareTo
        // the highest score is printed first.
        for (int i = potentials.Count - 1; i >= 0; --i)
        {
            var potential = potentials[i];
            LogMessage("\t" + DecisionString(potential));
        }
    }

    private string DecisionString(ActionDecision decision)
    {
        string targetStr = decision.Target != null ? decision.Target.ToString() : string.Empty;
        // The action is identified by its runtime type name, because ActionDecision carries no
        // display name.
        return string.Format("Decision: {0}, Target: {1}, Score: {2}", decision.Action.GetType().ToString(), targetStr, decision.Score);
    }

    public void LogMessage(string message)
    {
    }

    public string GetTraitInfo(TraitType trait)
    {
        // Before Start runs, or when the GameObject has no CharacterBrain, there is no brain to
        // query.
        if (_brain == null)
            return "<null>";

        float value = _brain.GetTraitValue(trait);
        return string.Format("{0} = {1}", trait.ToString(), value);
    }
}
