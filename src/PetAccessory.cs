/*
 * Data for one accessory piece: attach socket, parts it hides and an optional texture overlay.
 */
using System.Collections.Generic;
using UnityEngine;

public class PetAccessory : MonoBehaviour 
{
    public PetSocket TargetSocket;
    public List<PetPartType> PartsToHide;
    public string AccessoryId { get; set; }
    public AccessoryType AccessoryType { get; set; }
    public Texture2D TextureOverlay;
    public PetMaterialType TextureOverlayType;
}
