/*
 * Environment map that scatters characters onto the nav mesh when entered, plays a load sound
 * after a delay, and keeps clouds drifting in the background. Initialize spawns four clouds at
 * once. A 16-second tween set then spawns one more cloud each time it ends and re-arms itself,
 * until Terminate kills it. Enter and Terminate both stop any pending delayed sound first, so
 * re-entering never queues two.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Red;
using UnityEngine;
using UnityEngine.AI;

public class Coloring_EnvironmentMap : EnvironmentMap
{
	public GameObject Cloud;

	public Transform Background;

	private RedTween.Set _cloudSpawner;

	/// <summary>
	/// Flips on each spawn, so successive clouds alternate between heights 3.5 and 1.5.
	/// </summary>
	private bool _upperDecker;

	/// <summary>
	/// Held so the pending delayed-sound coroutine can be stopped.
	/// </summary>
	private IEnumerator _delaySound;

	public Coloring_EnvironmentMap()
	{
	}

	public override void Initialize()
	{
		base.Initialize();
		StartCloudSpawn();
	}

	public override void Terminate()
	{
		if (_cloudSpawner != null)
		{
			_cloudSpawner.Kill();
			_cloudSpawner = null;
		}
		StopDelaySound();
		Managers.SoundManager.StopSounds(SoundId.Coloring_OnLoad);
		base.Terminate();
	}

	public override void Enter(Action endAction)
	{
		Vector3 center = default(Vector3);
		foreach (Character character in Characters)
		{
			// Each character gets a random x and z inside the navigable bounds at y 0, then snaps
			// to the nearest nav mesh point within 5 units across all areas. If no point is found,
			// it keeps its position.
			center = Vector3.zero;
			Vector3 max = NavigableBounds.bounds.max;
			Vector3 min = NavigableBounds.bounds.min;
			center.x = UnityEngine.Random.Range(min.x, max.x);
			center.y = 0f;
			center.z = UnityEngine.Random.Range(min.z, max.z);
			float maxDistance = 5f;
			if (NavMesh.SamplePosition(center, out var hit, maxDistance, -1))
			{
				character.transform.position = hit.position;
			}
		}
		StopDelaySound();
		_delaySound = DelayPlaySound(1.5f, SoundId.Coloring_OnLoad);
		StartCoroutine(_delaySound);
		base.Enter(endAction);
	}

	private void StopDelaySound()
	{
		if (_delaySound != null)
		{
			StopCoroutine(_delaySound);
			_delaySound = null;
		}
	}

	private IEnumerator DelayPlaySound(float delay, SoundId sfx)
	{
		yield return new WaitForSeconds(delay);
		Managers.SoundManager.PlaySound(sfx);
	}

	private void Update()
	{
	}

	private void StartCloudSpawn()
	{
		// Four clouds spaced 10 apart all drift to -20, so the one starting at -10 finishes first.
		SpawnCloud(-10f, -20f, reset: false);
		SpawnCloud(0f, -20f, reset: false);
		SpawnCloud(10f, -20f, reset: false);
		SpawnCloud(20f, -20f, reset: false);
		ResetCloudSpawn();
	}

	private void ResetCloudSpawn()
	{
		_cloudSpawner = RedTween.CreateSet("CloudSpawner", null);
		_cloudSpawner.Track(0, trackWait: true).AddWait(16f);
		_cloudSpawner.SetEndAction(delegate
		{
			// Passing reset true makes SpawnCloud call ResetCloudSpawn, creating a fresh set for
			// the next 16-second wait.
			SpawnCloud(20f, -20f, reset: true);
		});
		_cloudSpawner.Play();
	}

	private void SpawnCloud(float xPos, float targetPos, bool reset)
	{
		GameObject cloudObject = UnityEngine.Object.Instantiate(Cloud, Background);
		if (_upperDecker)
		{
			cloudObject.transform.localPosition = new Vector3(xPos, 3.5f, 0f);
		}
		else
		{
			cloudObject.transform.localPosition = new Vector3(xPos, 1.5f, 0f);
		}
		_upperDecker = !_upperDecker;
		// A random width of 2.5–4 and height of 0.75–1.5 vary each cloud.
		cloudObject.transform.localScale = new Vector3(UnityEngine.Random.Range(2.5f, 4f), UnityEngine.Random.Range(0.75f, 1.5f), 1f);
		ColoringCloud cloud = cloudObject.GetComponent<ColoringCloud>();
		if (cloud == null)
		{
			UnityEngine.Object.Destroy(cloudObject);
			return;
		}
		// Distance is target minus start. A cloud starting at 20 with target -20 gets -40, covered
		// at 0.6 units per second.
		cloud.Initialize(targetPos - xPos, -0.6f);
		if (reset)
		{
			ResetCloudSpawn();
		}
	}
}
