/*
 * A serializable pairing of an input type with its scene object group.
 */
using UnityEngine;

[System.Serializable]
public class RoboLogicInputSlotSetting
{
    public RoboLogicInputType InputType;
    public GameObject InputGrp;
}
