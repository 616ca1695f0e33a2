using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Kinds of inventory item. Data files store the value as a number (JsonUtility writes enums as
/// ints), so new kinds go at the end.
/// </summary>
public enum InvType
{
	Book,
	Page,
	Tool,
	Brush,
	Pattern,
	Stamp,
	Sticker,
	Color,
	LineArt,
	Effect,
	PetPart,
	AccessoryUI,
	Instrument,
	PetTreat,
	PetTreatFlavor,
	PetActivity,
	MoldModifier,
	Mold,
	ShapeObject,
	Egg
}

/// <summary>
/// The part of the game a location, item or navigation target belongs to.
/// </summary>
public enum GameSection
{
	/// <summary>
	/// NONE is 0, so an unset section reads as none. None is the same value.
	/// </summary>
	NONE,
	None = NONE,
	COLORING,
	PETS,
	LAB,
	ARCADE,
	LEARNING
}

/// <summary>Loads every item of one inventory type.</summary>
public delegate IEnumerator InventoryLoadFunction();

/// <summary>Loads only the items of one inventory type whose ids are given.</summary>
public delegate IEnumerator InventoryLoadOnlyFunction(HashSet<string> onlyLoadIds);

/// <summary>Drops every item of one inventory type.</summary>
public delegate void InventoryUnloadFunction();
