using UnityEngine;

/// <summary>
/// Forwards a pulse at a position to the registered controller, or does nothing if none is set.
/// </summary>
public static class TouchPulse 
{
	public static TouchPulse_Ctrl DialogRef;

	public static void Pulse (Vector2 pos)
	{
		if (DialogRef == null)
		{
			return;
		}

		Debug.Log("Pulse");
		DialogRef.Pulse(pos);
	}
}
