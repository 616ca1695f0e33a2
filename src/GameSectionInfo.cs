/*
 * Serializable pairing of a game section with its room color.
 */
using UnityEngine;

[System.Serializable]
public class GameSectionInfo
{
    public GameSection Section;
    public RoomColor RoomColor;
}
