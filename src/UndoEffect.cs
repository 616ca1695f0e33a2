/*
 * Records one undoable action made of effect spawns and replays it on the effect surface. Each
 * AddEffectSpawn call stores save data for the spawned effect and for the one it replaced. Undo
 * re-spawns the replaced effects and Redo re-spawns the new ones. Both go through AddEffects,
 * which looks up the current surface manager's effect surface when the replay runs.
 */
using System.Collections.Generic;
using UnityEngine;
using InputInterfaces;

///<summary>
/// Undo state for effect spawns, used by the UndoManager.
/// This class both "Undoes" and "Redoes" effect spawn events.
///</summary>
public class UndoEffect : UndoItem
{
    //effect info:
    private List<EffectSaveData> newEffects = new List<EffectSaveData>();         // effects spawned by this action.
    /// <summary>
    /// Filled front-first, so it runs newest-first: spawning A over X, then B over Y, gives
    /// newEffects [A, B] and this list [Y, X], and Undo re-spawns Y before X.
    /// </summary>
    private List<EffectSaveData> replacedEffects = new List<EffectSaveData>();         // effects replaced by this action.

    public UndoEffect()
    {

    }

    public void AddEffectSpawn(EffectInstance newEffect, EffectInstance replacedEffect, Vector3 surfacePoint)
    {
        EffectSaveData newSave = null;
        if(newEffect != null)
        {
            newSave = new EffectSaveData(newEffect);
        }
        else
        {
            newSave = new EffectSaveData(surfacePoint);
        }
        
        newEffects.Add(newSave);

        EffectSaveData oldSave = null;
        if(replacedEffect != null)
        {
            oldSave = new EffectSaveData(replacedEffect);
        }
        else
        {
            oldSave = new EffectSaveData(surfacePoint);
        }

        replacedEffects.Insert(0, oldSave);
    }

    public bool HasEffectSpawns()
    {
        return newEffects.Count > 0;
    }

    public override void Undo()
    {
        AddEffects(replacedEffects);
    }

    public override void Redo()
    {
        AddEffects(newEffects);
    }

    public void AddEffects(List<EffectSaveData> effectList)
    {
        EffectSurface effectSurface = null;
        SurfaceManager surfaceManager = Managers.LocationManager.FindSurfaceManager();
        if(surfaceManager)
        {
            effectSurface = surfaceManager.Effects;
        }

        // Replay does nothing if no surface manager or effect surface can be found.
        if (effectSurface == null)
        {
            return;
        }

        foreach(EffectSaveData effectSave in effectList)
        {
            EffectItem item = Managers.Inventory.GetItem<EffectItem>(InvType.Effect, effectSave.EffectId);
            effectSurface.AddSpawnEffect(item, effectSave.Pos);
        }
    }
}
