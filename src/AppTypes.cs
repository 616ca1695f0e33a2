using System;

/// <summary>
/// Shape of the screen by long side over short side (Game.CalculateScreenType): Tablet up to 1.35
/// (4:3), Phone up to 1.8 (16:9), X above that.
/// </summary>
public enum ScreenAspectType
{
	Phone,
	Tablet,
	X
}

/// <summary>Where an analytics event goes: bits tested with &amp;. ALL (also called onAll) sends it everywhere.</summary>
[Flags]
public enum AnalyticsFlags
{
	ANALYTICS = 1,
	FIREBASE = 2,
	ALL = ANALYTICS | FIREBASE,
	onAll = ALL
}

/// <summary>
/// The music tracks. MusicManager plays the SoundId of the same name, so every track is named as
/// its SoundId. None stops the music; Unknown is what is playing after a stop.
/// </summary>
public enum MusicId
{
	None,
	Unknown,
	Music_Arcade,
	Music_Coloring,
	Music_GameBouncy,
	Music_GameChill,
	Music_GameUpbeat,
	Music_General,
	Music_Habitat_Beach,
	Music_Habitat_Jungle,
	Music_Lab
}

/// <summary>The button the navigation dialog shows for a location: back, or cancel.</summary>
public enum NavigationButtonType
{
	Back,
	Cancel
}

/// <summary>Called when a location change (or a location's enter or exit) has ended.</summary>
public delegate void LocationChangeCallback(bool success);

/// <summary>Called when a dialog has finished showing or hiding.</summary>
public delegate void DialogTransitionDelegate(bool success);

/// <summary>Called when a BtnUtil button is clicked.</summary>
public delegate void BtnClickEvent(BtnUtil button);

/// <summary>Names of locations (scenes) that code travels to.</summary>
public static class LocationName
{
	public const string ActivityMap = "ActivityMap";
	public const string BookBrowser = "BookBrowser";
	public const string ColoringMap = "ColoringMap";
}

/// <summary>Names of dialog prefabs.</summary>
public static class DialogName
{
	public const string ColoringControls = "ColoringControls";
	public const string ColoringHud = "ColoringHud";
	public const string ColoringToolsDialog = "ColoringToolsDialog";
	public const string GenericMessageDialog = "GenericMessageDialog";
}

/// <summary>Names of the dialog canvases (layouts).</summary>
public static class LayoutName
{
	public const string Standard = "Standard";
}

/// <summary>Keys of the data a location hands to the next one (LocationManager.SetDestinationData).</summary>
public static class DataName
{
	public const string SelectedPage = "SelectedPage";
	public const string SelectedBook = "SelectedBook";
}

/// <summary>A direction of a drag or a scroll; None is no direction.</summary>
public enum DirectionType
{
	None,
	Up,
	Down,
	Left,
	Right
}

/// <summary>The states of a slide-out drawer; each one is a state of its state machine.</summary>
public enum DrawerState
{
	Inactive,
	Closed,
	Opening,
	Open,
	Closing
}

/// <summary>The kinds of saved art work in the gallery; NewArtButton is the tile that starts a new one.</summary>
public enum ArtType
{
	Undefined,
	ColoringArt,
	FreeDrawArt,
	PetPhoto,
	MoldArt,
	NewArtButton
}

/// <summary>
/// Which clip of an audio item plays: the first (Normal), one at random (PlayRandom, also called
/// Random), the next in turn (PlayInSequence), or the first once and then the rest looping
/// (FirstThenLoop).
/// </summary>
public enum ClipSelectionType
{
	Normal,
	PlayRandom,
	Random = PlayRandom,
	PlayInSequence,
	FirstThenLoop
}

/// <summary>Features of a coloring page; page data stores them as ints. None is 0.</summary>
public enum ColoringPageFeature
{
	None
}
