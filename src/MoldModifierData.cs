/*
 * Serializable record of five strings for one mold modifier: Name, Icon, Item, TankFX, FX.
 */
using System;

[Serializable]
public class MoldModifierData : BaseData
{
    public string Name;
    public string Icon;
    public string Item;
    public string TankFX;
    public string FX;
}
