/*
 * Plays the egg-drying stage. Entering builds a "DryEgg" tween set that rocks the egg container's
 * parent about its z axis through a row of angles. The same set triggers a looping leaf wave with
 * wind particles, and later settles the leaves back to idle. When the set ends, EndDry advances
 * the location. The wind particles are hidden on activation, and again 1.5 s after exit through a
 * separate "wind" tween. Taps are ignored here, and OnDestroy kills both tween tags.
 */
using UnityEngine;
using Red;

/// <seealso cref="HatchArea" />
public class HatchDryArea : HatchArea
{
	/// <summary>
	/// The Leaves1
	/// </summary>
	public SpineUtil Leaves1;

	/// <summary>
	/// The Leaves2
	/// </summary>
	public SpineUtil Leaves2;

	/// <summary>
	/// The Leaves3
	/// </summary>
	public SpineUtil Leaves3;

	/// <summary>
	/// The wind particles
	/// </summary>
	public GameObject WindParticles;

	private int _waveCount = 0;

	#region Unity Frame

	/// <summary>
	/// Activates this instance.
	/// </summary>
	public override void Activate()
	{
		base.Activate();
		// Particles stay hidden until Wave turns them on.
		WindParticles.SetActive(false);
	}

	/// <summary>
	/// Deactivates this instance.
	/// </summary>
	public override void Deactivate()
	{
		base.Deactivate();
	}

	#endregion

	#region HatchArea Interface

	/// <summary>
	/// Enters the area.
	/// </summary>
	public override void EnterArea()
	{
		base.EnterArea();

		// Spin
		RedTween.Set spinner = RedTween.CreateSet("DryEgg");
		spinner.Track(0, true)
			.AddWait(.5f);
		spinner.Track(0, true)
			.AddRotateTo(_location.Egg.EggContainer.transform.parent.gameObject, new Vector3(0.0f, 0.0f, 12.0f), 0.3f, EaseType.EaseInOutSine);
		spinner.Track(0, true)
			.AddRotateTo(_location.Egg.EggContainer.transform.parent.gameObject, new Vector3(0.0f, 0.0f, 9.0f), 0.2f, EaseType.EaseInOutSine);
		spinner.Track(0, true)
			.AddRotateTo(_location.Egg.EggContainer.transform.parent.gameObject, new Vector3(0.0f, 0.0f, 17.0f), 0.4f, EaseType.EaseInOutSine);
		spinner.Track(0, true)
			.AddRotateTo(_location.Egg.EggContainer.transform.parent.gameObject, new Vector3(0.0f, 0.0f, 8.0f), 0.3f, EaseType.EaseInOutSine);
		spinner.Track(0, true)
			.AddRotateTo(_location.Egg.EggContainer.transform.parent.gameObject, new Vector3(0.0f, 0.0f, 14.0f), 0.25f, EaseType.EaseInOutSine);
		spinner.Track(0, true)
			.AddRotateTo(_location.Egg.EggContainer.transform.parent.gameObject, new Vector3(0.0f, 0.0f, 9.0f), 0.25f, EaseType.EaseInOutSine);
		spinner.Track(0, true)
			.AddRotateTo(_location.Egg.EggContainer.transform.parent.gameObject, new Vector3(0.0f, 0.0f, 20.0f), 0.35f, EaseType.EaseInOutSine);
		spinner.Track(0, true)
			.AddRotateTo(_location.Egg.EggContainer.transform.parent.gameObject, new Vector3(0.0f, 0.0f, 6.0f), 0.25f, EaseType.EaseInOutSine);
		spinner.Track(0, true)
			.AddRotateTo(_location.Egg.EggContainer.transform.parent.gameObject, new Vector3(0.0f, 0.0f, 15.0f), 0.2f, EaseType.EaseInOutSine);
		spinner.Track(0, true)
			.AddRotateTo(_location.Egg.EggContainer.transform.parent.gameObject, new Vector3(0.0f, 0.0f, 9.0f), 0.2f, EaseType.EaseInOutSine);
		spinner.Track(0, true)
			.AddRotateTo(_location.Egg.EggContainer.transform.parent.gameObject, new Vector3(0.0f, 0.0f, 13.0f), 0.25f, EaseType.EaseInOutSine);
		spinner.Track(0, true)
			.AddRotateTo(_location.Egg.EggContainer.transform.parent.gameObject, new Vector3(0.0f, 0.0f, 10.0f), 0.25f, EaseType.EaseInOutSine);
		spinner.Track(0, true)
			.AddRotateTo(_location.Egg.EggContainer.transform.parent.gameObject, new Vector3(0.0f, 0.0f, 11.0f), 0.2f, EaseType.EaseInOutSine);
		spinner.Track(0, true)
			.AddRotateTo(_location.Egg.EggContainer.transform.parent.gameObject, new Vector3(0.0f, 0.0f, 10.0f), 0.2f, EaseType.EaseInOutSine);

		// This bare 4.25 s wait is longer than track 0's 4.1 s and track 2's 3.25 s in total.
		spinner.Track(1, true)
			.AddWait(4.25f);

		spinner.Track(2, true)
			.AddWait(1.0f + 0.25f, Wave);
		spinner.Track(2, true)
			.AddWait(2.0f, Settle);

		// EndDry is the set's end action and moves the location to its next stage.
		spinner.SetEndAction(EndDry);
		spinner.Play();
	}

	/// <summary>
	/// Waves this instance.
	/// </summary>
	void Wave()
	{
		Leaves1.PlayAnimation("leaf1_wave", true, null, 0.5f);
		Leaves2.PlayAnimation("leaf2_wave", true, null, 0.5f);
		Leaves3.PlayAnimation("leaf3_wave", true, null, 0.5f);
		// Particles stay on until the wind tween in ExitArea hides them.
		WindParticles.SetActive(true);
	}

	/// <summary>
	/// Settles this instance.
	/// </summary>
	void Settle()
	{
		// Each leaf plays its settle clip once, and the callback then switches it to its idle
		// clip.
		Leaves1.PlayAnimation("leaf1_settle", false, () =>
		{
			Leaves1.PlayAnimation("leaf1_idle", false, null, 1.0f);
		}, 0.75f);
		Leaves2.PlayAnimation("leaf2_settle", false, () =>
		{
			Leaves2.PlayAnimation("leaf2_idle", false, null, 1.0f);
		}, 0.75f);
		Leaves3.PlayAnimation("leaf3_settle", false, () =>
		{
			Leaves3.PlayAnimation("leaf3_idle", false, null, 1.0f);
		}, 0.75f);
	}

	/// <summary>
	/// Ends the dry.
	/// </summary>
	void EndDry()
	{
		_location.Advance();
	}

	/// <summary>
	/// Exits the area.
	/// </summary>
	/// <param name="quitting">if set to <c>true</c> [quitting].</param>
	public override void ExitArea(bool quitting = false)
	{
		base.ExitArea(quitting);

		// Particles keep running for 1.5 s after exit before this end action hides them.
		RedTween.Set wind = RedTween.CreateSet("wind");
		wind.Track(0, true)
			.AddWait(1.5f);
		wind.SetEndAction(() => { WindParticles.SetActive(false); });
		wind.Play();
	}

	/// <summary>
	/// Handles the tap.
	/// </summary>
	/// <param name="position">The position.</param>
	public override void HandleTap(Vector3 position)
	{
	}

	#endregion

	#region Messages

	/// <summary>
	/// Called when [destroy].
	/// </summary>
	private void OnDestroy()
	{
		// Killing both tags stops pending callbacks from touching the leaves or particles after
		// destruction.
		RedTween.KillTweensWithTag("DryEgg");
		RedTween.KillTweensWithTag("wind");
	}

	#endregion
}
