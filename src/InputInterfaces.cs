using UnityEngine;

/// <summary>
/// Groups the input callback contracts; each receives screen positions in the same space as Unity's
/// touch and mouse input.
/// </summary>
public class InputInterfaces
{
	public interface IDownListener
	{
		void OnDown (Vector3 position);
	}
	public interface IUpListener
	{
		void OnUp (Vector3 position);
	}

	public interface IUpdateListener
	{
		void OnUpdate (Vector3 position);
	}

	public interface IDragListener
	{
		void OnDragUpdate ( Vector3 position, Vector3 delta);
		void OnDragStart ( Vector3 position);
		void OnDragEnd (Vector3 position);
	}

	public interface IPinchListener
	{
		void OnPinchStart ( Vector3 p0, Vector3 p1);
		void OnPinchUpdate ( Vector3 p0, Vector3 p1);
		void OnPinchEnd ( Vector3 p0, Vector3 p1);
	}
}
