/*
 * Sets the sorting order of every child particle renderer, starting from the draw order it is
 * given.
 */
using UnityEngine;

public class ParticleSpawnEffect : BaseSpawnEffect
{
    public int SortOffset = 4;

    private void Start()
    {
    }

    public override void Init(Vector3 screenPos, int drawOrder)
    {
        SurfaceManager surface = Managers.Game.Surface;
        if (surface != null)
        {
            // Moves the order forward by SortOffset grid rows, for example 4 * 96 = 384.
            drawOrder += SortOffset * surface.Effects.GridSizeX;
        }

        ParticleSystemRenderer[] renderers = GetComponentsInChildren<ParticleSystemRenderer>();
        foreach (var item in renderers)
        {
            item.sortingOrder = drawOrder;
        }
    }
}
