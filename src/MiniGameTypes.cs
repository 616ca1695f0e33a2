// Enums of the mini-games and of their onboarding prompts.

/// <summary>The hand gestures the onboarding player can show.</summary>
public enum OnboardingGesture
{
	TAP,
	DRAG,
	FLIP,
	SHAKE
}

/// <summary>The onboarding prompts of the hatchery.</summary>
public enum HatcheryOnboardingStep
{
	Tap,
	Draw,
	OpenToolbox
}

// RoboLogic ----------------------------------------------------------------------------------

/// <summary>
/// The tiles of RoboLogic. Every value but Empty and Left gets a tile in the drawer, in this
/// order (RoboLogicLocation.LoadDrawer).
/// </summary>
public enum RoboLogicInputType
{
	Empty,
	Left,
	Right,
	Up,
	Down,
	Spring
}

/// <summary>The way a ball moves on the board; HighJump is the jump of a Spring tile.</summary>
public enum RoboLogicInputDirection
{
	None,
	Left,
	Right,
	Up,
	Down,
	HighJump
}

/// <summary>Where a RoboLogic tile is.</summary>
public enum RoboLogicInputTileState
{
	Default,
	InDrawer,
	Dragged,
	Dropped,
	Placed
}

/// <summary>
/// The ball colours. A ball picks one at random and gives its index to the animator as "Color",
/// so the order follows the animator's states.
/// </summary>
public enum RoboLogicBallColor
{
	Red,
	Blue,
	Green,
	Yellow
}

// ColorBots ----------------------------------------------------------------------------------

/// <summary>Where a ColorBots paint bucket is.</summary>
public enum ColorBotsBucketState
{
	Idle,
	OnPlatform,
	Dragging,
	RobotHolding
}

/// <summary>The robot animations; the animator gets the value as its "State" int.</summary>
public enum ColorBotsRobotAnim
{
	Idle,
	Movement,
	Incorrect,
	Correct,
	Exit,
	Pouring,
	Floating
}

/// <summary>
/// The robot colours; the animator gets the value as its "Color" int. Blue is the colour of a
/// colour index that no setting maps.
/// </summary>
public enum ColorBotsRobotColor
{
	Blue,
	Red,
	Yellow,
	Green
}

// MoldMaker ----------------------------------------------------------------------------------

/// <summary>The colours that the hoses pour into the mould maker's tank.</summary>
public enum MoldMakerColorKind
{
	WHITE,
	BLUE
}

/// <summary>
/// The steps of the mould maker, in play order: the game walks them by number (MIX is 0) and
/// counts them to know when it is over.
/// </summary>
public enum MoldMakerGameStep
{
	MIX,
	MODIFY,
	SHAKE,
	DRAIN,
	MOLD,
	BREAK,
	REVEAL
}

/// <summary>How a finished mould cast is placed against its position: centred or standing on it.</summary>
public enum MoldMakerMoldCastAlign
{
	Center,
	Bottom
}

// Shapes and Puzzle --------------------------------------------------------------------------

/// <summary>
/// The shapes. An outline sprite is matched by the name it contains and cast from its position,
/// so the values run 0, 1, 2 ... in this order, and no name is part of another.
/// </summary>
public enum ShapesType
{
	Circle,
	Oval,
	Rectangle,
	Square,
	Triangle,
	Diamond
}

/// <summary>The steps of a Shapes round: a shape is asked for, then the object is built from shapes.</summary>
public enum ShapesStep
{
	ShapeRequest,
	BuildShapeObj
}

/// <summary>Where a puzzle piece is.</summary>
public enum PuzzlePieceState
{
	Default,
	Dragged,
	Dropped,
	Placed
}
