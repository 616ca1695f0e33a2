/*
 * Declares the callback contracts an input source uses to report taps, key presses, swipes,
 * presses, releases, position updates, drags and two-finger pinches; drags and pinches each split
 * into start, update and end calls.
 */
using UnityEngine;

namespace InputInterfaces
{
	public interface ITapListener
	{
		void OnTap (Vector3 position);
	}

	public interface IKeyListener
	{
		void OnKeyDown (Keystroke key);
	}

	public interface ISwipeListener
	{
		void OnSwipe (Vector3 start, Vector3 end, float time);
	}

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
