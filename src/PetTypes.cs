using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Where an accessory is worn. A pet wears one accessory of each type; NONE is 0 and means no
/// accessory. Data files store the value as a number.
/// </summary>
public enum AccessoryType
{
	NONE,
	HEAD,
	FACE,
	CHEST,
	BACK,
	COSTUME
}

/// <summary>
/// The parts a pet is built from. BASE is the body every pet has; each other type gets one randomly
/// picked part (PetBuilder.GenerateRandomPet). Data files store the value as a number.
/// </summary>
public enum PetPartType
{
	NONE,
	BASE,
	EARS,
	EYES,
	TAIL
}

/// <summary>
/// The activities a pet can be sent to. PetActivityData stores the value as an int. MainActivity
/// is the button that opens the activity menu; game is another name for it.
/// </summary>
public enum PetActivityType
{
	None,
	Feed,
	Dress,
	Dance,
	Wash,
	Travel,
	MainActivity,
	game = MainActivity
}

/// <summary>Attachment points on a pet's skeleton (bones named SKT_...); NONE is no socket.</summary>
public enum PetSocket
{
	NONE,
	PELVIS,
	CHEST,
	NECK,
	HAT,
	GLASSES
}

/// <summary>The materials of a pet whose colour and textures are set by code.</summary>
public enum PetMaterialType
{
	HEAD,
	FACE,
	BODY
}

/// <summary>Called with the pet's object once it and its accessories are built (null when it could not be).</summary>
public delegate void InstantiatePetCallback(GameObject petInstance);

/// <summary>Called with the loaded accessory (null when it could not be loaded).</summary>
public delegate void LoadAccessoryCallback(AccessoryItem accessoryItem);

/// <summary>Called with the accessory parts that were put on the pet.</summary>
public delegate void ApplyAccessoryCallback(List<PetAccessory> accessoryParts);
