/*
 * Holds per-object investigate settings and copies them into InvestigateInfo records, which
 * InvestigateAction builds for a chosen target or TriggerInvestigate sends out as a signal.
 */
using UnityEngine;

public class InvestigateInfo
{
    public Transform Source;
    public Character TargetCharacter;
    public float Range;
    public float ArriveDist;
    public string InvestigateAnimOverride;
    /// <summary>
    /// Negative default means no override; InvestigateAction uses only a positive value.
    /// </summary>
    public float WaitOverride = -1.0f;
}

public class InvestigateComponent : MonoBehaviour 
{
    public void TriggerInvestigate(Transform source, Character target)
    {
        InvestigateInfo info = CreateInvestigateInfo(source, target);
        // Sends the freshly built info on the TriggerInvestigate signal.
        Signal.Send(SignalType.TriggerInvestigate, info);
    }

    public InvestigateInfo CreateInvestigateInfo(Transform source, Character target)
    {
        InvestigateInfo info = new InvestigateInfo();
        info.Source = source;
        info.TargetCharacter = target;
        info.Range = this.Range;
        info.ArriveDist = this.ArriveDist;
        info.InvestigateAnimOverride =InvestigateAnimOverride;
        info.WaitOverride = WaitOverride;

        return info;
    }

    public string InvestigateAnimOverride;
    public float Range = 5.0f;
    public float ArriveDist = 2.0f;
    public float WaitOverride = -1.0f;
}
