/// <summary>
/// Image view variants; None has value 0 and is the default.
/// </summary>
public enum ViewType
{
	None,
	Original,
	LumOutline,
	ColorOutline,
	Outline,
	Shadow,
	Highlight,
	CompositeShadow,
	CompositeFinal
}
