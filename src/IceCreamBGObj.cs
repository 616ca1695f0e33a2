/*
 * Serializable spawn entry holding an object, a 0 to 100 spawn chance and a spawn viewport.
 */
using System;
using UnityEngine;

[Serializable]
public class IceCreamBGObj
{
    [Range(0, 100)]
    public int SpawnChance;

    public GameObject Object;

    public Vector4 SpawnViewport = Vector4.one;
}
