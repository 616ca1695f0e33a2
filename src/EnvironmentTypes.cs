/// <summary>
/// The physics layers of the pet habitats, by layer number: code shifts 1 by the value to build a
/// raycast mask and compares it with GameObject.layer. Layers 0 to 7 are the engine's own.
/// </summary>
public enum GameLayers
{
	EnvObject = 8,
	TouchableObject = 9,
	DragIntercept = 10,
	Floor = 11,
	HabitatWall = 12,
	HabitatPlatform = 13,
	HabitatStackable = 14,
	HabitatCollision = 15
}

/// <summary>What a touch in the habitat is doing: nothing, dragging an object, or a touchable's own handling.</summary>
public enum InteractType
{
	None,
	Drag,
	Custom
}

/// <summary>Size class of a habitat object, set on objects and drop zones in the editor. No code names one yet.</summary>
public enum EnvObjSize
{
}

/// <summary>The kinds of character that walk the habitats.</summary>
public enum CharacterType
{
	PET,
	CRAYON
}

/// <summary>The inputs an action consideration can score (ActionDecider.GetConsiderationInput).</summary>
public enum ConsiderationInputType
{
	NEVER,
	ALWAYS,
	TRAIT_SLEEPY,
	TRAIT_RESTLESS,
	TRAIT_CURIOUS,
	TRAIT_PLAYFUL,
	TRAIT_REACTIVE,
	DIST_TO_TARGET,
	INVESTIGATE_DIST,
	TIME_SINCE_PREVIOUS,
	VISIBLE_TO_CAMERA
}
