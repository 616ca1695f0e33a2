/*
 * Serializable record for a pet activity: an integer type code, an icon and a color string.
 */
using System;

[Serializable]
public class PetActivityData : BaseData
{
    public int PetActivityType;
    public string Icon;
    public string Color;
}
