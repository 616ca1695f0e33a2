/// <summary>
/// Drawing tool kinds; None comes first, so it is the default zero value.
/// </summary>
public enum ToolType
{
	None,
	Crayon,
	Pencil,
	Marker,
	Brush,
	Bucket,
	Sticker,
	Stamp,
	Pattern,
	Wand,
	Eraser
}
