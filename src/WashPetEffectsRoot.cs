/*
 * Collects every WashPetEffects under this object when Start runs, including inactive ones, and
 * answers questions across all of them. It reports whether any area still has emitting suds and
 * how many do. It also starts, stops and reports the normal drip and drying-drip particle systems.
 */
using System.Collections.Generic;
using UnityEngine;

public class WashPetEffectsRoot : MonoBehaviour
{
    public List<WashPetEffects> AllEffects = new List<WashPetEffects>();
    public ParticleSystem DripEffects;
    public ParticleSystem DryingDripEffects;

    void Start()
    {
        const bool includeInactive = true;
        // Inactive children are included so that areas hidden at start are still tracked.
        GetComponentsInChildren(includeInactive, AllEffects);
    }

    public bool SudsActive()
    {
        bool didFind = false;
        for (int idx = 0; idx < AllEffects.Count; ++idx)
        {
            WashPetEffects cur = AllEffects[idx];
            if (cur.SudsActive())
            {
                didFind = true;
                break;
            }
        }
        return didFind;
    }

    /// <summary>
    /// Counts areas with at least one emitting system, not particles; WashSpout measures rinse
    /// progress against this number.
    /// </summary>
    public int SudsCount()
    {
        int count = 0;
        for (int idx = 0; idx < AllEffects.Count; ++idx)
        {
            WashPetEffects cur = AllEffects[idx];
            if (cur.SudsActive())
            {
                ++count;
            }
        }
        return count;
    }

    public bool DripsActive()
    {
        return (DripEffects.isEmitting);
    }

    public bool DryingDripsActive()
    {
        return (DryingDripEffects.isEmitting);
    }

    public void EnableDripEffects(bool enabled)
    {
        const bool withChildren = true;
        if (enabled)
        {
            DripEffects.Play(withChildren);
        }
        else
        {
            // StopEmitting lets drops already in flight finish rather than vanishing.
            DripEffects.Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        }
    }

    public void EnableDryingDripEffects(bool enabled)
    {
        const bool withChildren = true;
        if (enabled)
        {
            DryingDripEffects.Play(withChildren);
        }
        else
        {
            // Like the normal drips, existing drying drops are left to finish.
            DryingDripEffects.Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        }
    }
}
