/*
 * Animates a set of shutter panels open and shut with RedTween. Initialize snaps to the open
 * layout, with each shutter at y 1000 and the container unrotated. Open and Close each build one
 * tween set, with the container's rotation on track 0 and one track per shutter, after killing any
 * set still held. They report completion through endAction, and _isOpen changes only in a set's
 * end action.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Red;

public class ShutterControl : MonoBehaviour
{
	public RectTransform ShutterContainer;
	public List<RectTransform> Shutters;

	/// <summary>
	/// State after the last completed animation; it does not change while a set is running.
	/// </summary>
	private bool _isOpen;
	/// <summary>
	/// The set currently playing, or null once its end action has run.
	/// </summary>
	private RedTween.Set _anim;
	private bool _initialized = false;
	
	void Start()
	{
		Initialize();
	}

	private void Initialize()
	{
		_isOpen = true;

		for (int i = 0; i < Shutters.Count; i++)
		{
			Shutters[i].anchoredPosition = new Vector2(0f, 1000f);
		}
		ShutterContainer.localEulerAngles = new Vector3(0f, 0f, 0f);

		_initialized = true;
	}
	void Update()
	{
	}
	
	/// <summary>
	/// Before initialization this only snaps to the open layout and returns, without calling
	/// endAction. When already open, endAction runs at once.
	/// </summary>
	public void Open(Action endAction = null, float delay = 0f)
	{
		// Instantly open
		if (!_initialized)
		{
			Initialize();
			return;
		}

		// Already open
		if (_isOpen)
		{
			if(endAction != null)
				endAction();
			return;
		}
	
		if (_anim != null)
			_anim.Kill();

		_anim = RedTween.CreateSet("OpenAnim", null);
		// A delay of about zero is not set at all.
		if (!Mathf.Approximately(delay, 0f))
			_anim.SetDelay(delay);
		
		// Open tilts the container to -10 degrees, whereas the snapped open layout from Initialize
		// leaves it at 0.
		_anim.Track(0).AddLocalRotateTo(ShutterContainer.gameObject, new Vector3(0f, 0f, -10f), 0.35f, EaseType.EaseInQuad);
		for (int i = 0; i < Shutters.Count; i++)
		{
			int track = i + 1;
			// The move is measured from the current position, so a shutter left partway by a
			// killed set still ends at y 1000; from 0 it moves by 1000.
			_anim.Track(track).AddUIMoveBy(Shutters[i], new Vector3(0f, 1000f - Shutters[i].anchoredPosition.y, 0f), 0.35f, EaseType.EaseInQuad);		
		}

		// Clearing _anim here means a later call will not try to kill a set that has already
		// finished.
		_anim.SetEndAction(() =>
		{	_isOpen = true;
			_anim = null;
			if(endAction != null)
				endAction();
		});

		_anim.Play();
	}
	
	/// <summary>
	/// Unlike Open, an uninitialized Close first snaps to the open layout and then animates the
	/// close.
	/// </summary>
	public void Close(Action endAction = null, float delay = 0f)
	{
		if (!_initialized)
			Initialize();
		else if (!_isOpen)
		{
			if(endAction != null)
				endAction();
			return;
		}
		
		if (_anim != null)
			_anim.Kill();
		
		_anim = RedTween.CreateSet("CloseAnim", null);
		if(!Mathf.Approximately(delay, 0f))
			_anim.SetDelay(delay);
		// Rotates the container back to 0 while the shutters drop.
		_anim.Track(0).AddLocalRotateTo(ShutterContainer.gameObject, new Vector3(0f, 0f, 0f), 0.35f, EaseType.EaseOutQuad);
		for (int i = 0; i < Shutters.Count; i++)
		{
			int track = i + 1;
			// Moves back down to 0 from wherever a killed move left the shutter.
			_anim.Track(track).AddUIMoveBy(Shutters[i], new Vector3(0f, -Shutters[i].anchoredPosition.y, 0f), 0.35f, EaseType.EaseOutQuad);		
		}

		_anim.SetEndAction(() =>
		{	_isOpen = false;
			_anim = null;
			if(endAction != null)
				endAction();
		});

		_anim.Play();
	}
}
