/*
 * Defines a colour-palette asset, created from the Assets menu. It holds one gradient and six
 * colour lists in light and dark pairs for upper, mid and low bands.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
[CreateAssetMenu(fileName = "RoomColor", menuName = "RED/RoomColor", order = 4)]
public class RoomColor : ScriptableObject {

    public Gradient Grad;
    public List<Color> UpperLight = new List<Color>();
    public List<Color> UpperDark = new List<Color>();
    public List<Color> MidLight = new List<Color>();
    public List<Color> MidDark = new List<Color>();
    public List<Color> LowLight = new List<Color>();
    public List<Color> LowDark = new List<Color>();
}
