/*
 * Plays game sounds through a pool of eight AudioSource copies of TemplateSource. A queue of free
 * indices hands out pool slots, and slots return to it when a clip ends or is stopped. AudioItem
 * assets load per bundle id listed in AudioData and are keyed by item name, which must equal
 * SoundId.ToString() for PlaySound to find them. Each playback gets an AudioInstance with a
 * generated id in _activeSources. A RedTween wait tagged with that id fires after the clip length
 * and ends, replays or switches the clip. LoopSound, EndLoop and PlaySoundOld use the pool without
 * instance tracking.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using GameTools;
using Red;
using UnityEngine;

public class SoundManager : ManagerBase
{ 
	public AudioSource TemplateSource;

	private const string glyphs = "abcdefghijklmnopqrstuvwxyz";

	private Dictionary<string, AudioItem> _audioItems = new Dictionary<string, AudioItem>();
	private List<AudioSource> _sources = new List<AudioSource>(); 
	private Queue<int> _availableIndices = new Queue<int>();
	private Dictionary<string, AudioInstance> _activeSources = new Dictionary<string, AudioInstance>();
	private HashSet<string> _loadedBundles = new HashSet<string>();
	private List<IEnumerator> _soundSequences = new List<IEnumerator>();

	public override IEnumerator RunInitialization()
	{
		InitState = InitState.Initialized;
		// The pool size is fixed at eight, and when every slot is busy the play calls play nothing
		// and return an empty string or null.
		for(int i = 0; i < 8; i++)
		{
			GameObject newTemplate = GameObject.Instantiate(TemplateSource.gameObject, transform);
			AudioSource source = newTemplate.GetComponent<AudioSource>();
			_sources.Add(source);
			_availableIndices.Enqueue(i);
		}
		yield return null;
	}

	public override IEnumerator RunSetup()
	{
		InitState = InitState.Complete;
		yield return null;
	}

	public override IEnumerator RunAssetLoad()
	{
		yield return Managers.SoundManager.LoadAudioBundle("audio/general");
		yield return Managers.SoundManager.LoadAudioBundle("audio/menu");
	}

	public IEnumerator LoadAudioBundle(string bundle)
	{
		// The bundle is marked as loaded before its items finish, so a second call made during
		// loading also returns at once.
		if(_loadedBundles.Contains(bundle))
		{
			yield break;
		}

		Debug.Log("Loading Audio Asset Bundle: " + bundle);
		AudioData data = Managers.DataHub.GetData<AudioData>();
		int index = -1;
		for(int i = 0; i < data.Bundles.Count;i++)
		{
			if(data.Bundles[i].Id == bundle)
			{
				index = i;
				break;
			}
		}

		if(index == -1)
		{
			Debug.LogWarning("Could not find audio asset bundle: " + bundle);
			yield break;
		}

		// Each item load starts as a subtask of the joiner, and the yield on WaitForAll waits for
		// them before the list is printed.
		CoroutineJoin joiner = new CoroutineJoin(this);

		for(int i = 0; i < data.Bundles[index].Items.Count; i++)
		{
			string item  = data.Bundles[index].Items[i];
			joiner.StartSubtask(Managers.AssetBundleHelperManager.LoadAssetAsyncFromMap<AudioItem>(item, false, (obj) => {
				if(obj != null)
				{
					obj.Bundle = bundle;
					obj.SoundId = item;
					// Items that fail to load arrive as null and are skipped, and Add throws if
					// another bundle already loaded the same item name.
					_audioItems.Add(item,obj);
				}
				}));
		}

		_loadedBundles.Add(bundle);
		yield return joiner.WaitForAll();
		PrintLoadedItems();
	}

	public void UnloadAudioBundle(string bundle)
	{
		Debug.Log("Unloading Audio Asset Bundle: " + bundle);
		// Keys are collected first because a Dictionary cannot be changed while it is being
		// enumerated.
		List<string> toRemove = new List<string>();
		foreach(var item in _audioItems)
		{
			if(item.Value.Bundle == bundle)
			{
				Managers.AssetBundleHelperManager.UnloadAssetFromMap<AudioItem>(item.Key);
				toRemove.Add(item.Key);
			}
		}

		for(int i = 0; i < toRemove.Count;i++)
		{
			_audioItems.Remove(toRemove[i]);
		}

		_loadedBundles.Remove(bundle);
		PrintLoadedItems();
	}

	public void PrintLoadedItems()
	{
		StringBuilder builder = new StringBuilder();
		builder.AppendLine("Loaded Audio Items");
		foreach(string item in _audioItems.Keys)
		{
			builder.AppendLine(item);
		}
		Debug.LogWarning(builder.ToString());
	}

	public void PlaySound(string name)
	{
		Debug.LogWarning("WARNING - Add Actual sound for: " + name);
		
	}

	public void PlaySoundOld(AudioClip clip, float volume = 1)
	{
		if(_availableIndices.Count == 0)
		{
			return;
		}

		int sourceIndex = _availableIndices.Dequeue();
		AudioSource source = _sources[sourceIndex];
		source.clip = clip;
		source.volume = volume;
		source.loop = false;
		ApplySpatialSettings(source, null);
		source.Play();

		RedTween.Wait(clip.length, () =>
		{
			MakeSourceAvailable(sourceIndex);
		}, string.Empty);
	}

	public string PlaySound(SoundId sound, Action endAction = null, Vector3 spatialPos = new Vector3())
	{
		if(!_audioItems.ContainsKey(sound.ToString()))
		{
			Debug.LogWarning("Could not Play Sound: " + sound.ToString() + " it has not been loaded.");
			return string.Empty;
		}

		AudioItem item = _audioItems[sound.ToString()];

		int index = 0;
		// Example: with three clips and PlayCount 4 in sequence mode, index = 4 % 3 = 1. Normal
		// and FirstThenLoop items start at clip 0.
		if(item.ClipType == ClipSelectionType.PlayRandom)
		{
			index = UnityEngine.Random.Range(0, item.Clips.Length);
		}
		else if(item.ClipType == ClipSelectionType.PlayInSequence)
		{
			index = item.PlayCount % item.Clips.Length;
		}

		return PlaySound(sound, index, endAction, spatialPos);
	}

	public string PlaySound(SoundId sound, int index, Action endAction = null, Vector3 spatialPos = new Vector3())
	{
		if(!_audioItems.ContainsKey(sound.ToString()))
		{
			Debug.LogWarning("Could not Play Sound: " + sound.ToString() + " it has not been loaded.");
			return string.Empty;
		}
		AudioItem item = _audioItems[sound.ToString()];

		if(item.SpatialData.Enabled)
		{
			item.SpatialData.Position = spatialPos;
		}

		item.PlayCount++;

		// An explicit index wraps around, so index 5 with three clips plays clip 2.
		index = index % item.Clips.Length;

		if(_availableIndices.Count == 0)
		{
			return string.Empty;
		}

		int sourceIndex = _availableIndices.Dequeue();
		AudioSource source = _sources[sourceIndex];
		source.clip = item.Clips[index];
		source.volume = item.Volume;
		// FirstThenLoop starts without looping so the first clip plays once, and the end callback
		// then switches to a looping clip.
		source.loop = item.Loop && item.ClipType != ClipSelectionType.FirstThenLoop;
		ApplySpatialSettings(source, item.SpatialData);

		// The id is the sound name, "_" and ten random characters. Callers get it back for
		// StopSound and AdjustVolume, and it also tags the end tween.
		string id = sound.ToString() + "_" + Utils.RandomString(10);
		AudioInstance instance = new AudioInstance(sound, id, sourceIndex, endAction);
		PlaySound(instance);
		return id;
	}

	public int PlaySoundSequence(List<SoundId> sounds, Action endAction = null)
	{
		IEnumerator method = StartSoundSequence(sounds, endAction);
		StartCoroutine(method);
		_soundSequences.Add(method);
		// The returned id is a position in _soundSequences, and entries are never removed, so the
		// id stays valid for StopSoundSequence.
		return _soundSequences.Count - 1;
	}

	IEnumerator StartSoundSequence(List<SoundId> sounds, Action endAction = null)
	{
		bool playing = true;
		int index = 0;
		string soundID = string.Empty;
		AudioSource source = null;
		while(playing && index < sounds.Count)
		{
			soundID = PlaySound(sounds[index]);
			//wait at least a frame to make sure we've started
			yield return new WaitForEndOfFrame();

			source = null;
			// If the sound could not play, its id is empty, the lookup fails, and the sequence
			// moves on without waiting.
			if(_activeSources.ContainsKey(soundID))
			{
				source = _sources[_activeSources[soundID].SourceIndex];
				// The next sound waits until this source stops, checked once per frame, rather
				// than for the end tween.
				while(source != null && source.isPlaying)
				{
					yield return new WaitForEndOfFrame();
				}
			}

			index++;
			if(index >= sounds.Count)
			{
				playing = false;
			}
		}

		if(endAction != null)
		{
			endAction.Invoke();
		}
	}

	public void StopSoundSequence(int sequenceId)
	{
		if(sequenceId >= 0 && sequenceId < _soundSequences.Count)
		{
			if(_soundSequences[sequenceId] != null)
			{
				StopCoroutine(_soundSequences[sequenceId]);
			}
		}
	}

	public void StopAllStopSoundSequences()
	{
		for(int i = 0; i < _soundSequences.Count; i++)
		{
			StopSoundSequence(i);
		}
	}

	private void PlaySound(AudioInstance instance)
	{
		if(!_activeSources.ContainsKey(instance.InstanceId))
		{
			_activeSources.Add(instance.InstanceId, instance);
		}
		
		_sources[instance.SourceIndex].Play();
		// The callback runs after one clip length and is tagged with the instance id so a forced
		// EndClip can kill it first.
		RedTween.Wait(_sources[instance.SourceIndex].clip.length, () =>
		{
			bool endClip = true;
			AudioItem item = null;
			if(_audioItems.TryGetValue(instance.SoundType.ToString(), out item))
			{
				instance.PlayCount++;
				if(item.ClipType == ClipSelectionType.FirstThenLoop)
				{
					// On the first completion the source switches to a random clip from index 1
					// upward, because the int Random.Range maximum is exclusive (four clips give 1
					// to 3), and it loops from then on.
					if(instance.PlayCount == 1 && item.ClipType == ClipSelectionType.FirstThenLoop)
					{
						int index = UnityEngine.Random.Range(1, item.Clips.Length);
						AudioClip newClip = item.Clips[index];

						_sources[instance.SourceIndex].clip = newClip;
						_sources[instance.SourceIndex].loop = true;
					}

					endClip = false;
					PlaySound(instance);
				}
				else if(item.ClipType == ClipSelectionType.Normal)
				{
					// A looping Normal item keeps its slot and instance until StopSound,
					// StopSounds or StopAllSounds ends it.
					if(item.Loop)
					{
						endClip = false;
					}
				}
			}

			if(endClip)
			{
				EndClip(instance, false);
			}
		}, instance.InstanceId);
	}

	public void StopSound(string instanceId)
	{
		if(_activeSources.ContainsKey(instanceId))
		{
			EndClip(_activeSources[instanceId], true);
		}
	}

	public void StopSounds(SoundId id)
	{
		// The values are copied because EndClip removes entries from _activeSources during the
		// loop.
		List<AudioInstance> playingInstances = new List<AudioInstance>(_activeSources.Values);
		foreach(AudioInstance instance in playingInstances)
		{
			if(instance.SoundType == id)
			{
				EndClip(instance, true);
			}
		}
	}

	public void StopAllSounds()
	{ 
		List<AudioInstance> playingInstances = new List<AudioInstance>(_activeSources.Values);
		foreach(AudioInstance instance in playingInstances)
		{
			EndClip(instance, true);
		}
	}

	public void EndClip(AudioInstance instance, bool forceEnd)
	{
		if(forceEnd)
		{
			// A forced end kills the pending tween so its callback cannot end the instance a
			// second time, and it stops audio that is still playing.
			RedTween.KillTweensWithTag(instance.InstanceId);
			_sources[instance.SourceIndex].Stop();
		}
		
		_activeSources.Remove(instance.InstanceId);
		MakeSourceAvailable(instance.SourceIndex);

		if(instance.EndAction != null)
		{
			// EndAction runs after the slot is freed, so it can start another sound at once.
			instance.EndAction();
		}
	}

	public void AdjustVolume(string instanceId, float volume)
	{
		AudioInstance instance = null;
		if(_activeSources.TryGetValue(instanceId, out instance))
		{
			float baseVolume = 1f;
			AudioItem item = null;
			if(_audioItems.TryGetValue(instance.SoundType.ToString(), out item))
			{
				baseVolume = item.Volume;
			}
			// volume multiplies the item's base volume, so a base of 0.8 and a volume of 0.5 give
			// 0.4.
			_sources[instance.SourceIndex].volume = baseVolume*volume;
		}
	}

	public float GetVolumeAdjustment(string instanceId)
	{
		AudioInstance instance = null;
		if(_activeSources.TryGetValue(instanceId, out instance))
		{
			float baseVolume = 1f;
			AudioItem item = null;
			if(_audioItems.TryGetValue(instance.SoundType.ToString(), out item))
			{
				baseVolume = item.Volume;
			}
			float adjustment = 0;
			// This reverses AdjustVolume: 0.4 / 0.8 = 0.5. A zero base or an unknown id gives 0.
			if(!Mathf.Approximately(baseVolume, 0f))
			{
				adjustment = _sources[instance.SourceIndex].volume / baseVolume;
			}
			return adjustment;
		}

		return 0f;
	}

	public AudioSource LoopSound(AudioClip clip, float volume = 1f, SpatializeInfo spatializeInfo = null)
	{
		if(clip == null)
		{
			return null;
		}

		if(_availableIndices.Count == 0)
		{
			return null;
		}

		int sourceIndex = _availableIndices.Dequeue();
		AudioSource source = _sources[sourceIndex];

		source.clip = clip;
		source.volume = volume;
		source.loop = true;
		ApplySpatialSettings(source, spatializeInfo);
		source.Play();

		// The caller owns the source until EndLoop. It is not in _activeSources, so StopAllSounds
		// leaves it playing.
		return source;
	}

	public void EndLoop(AudioSource source)
	{
		if(source == null)
		{
			return;
		}

		int sourceIndex = -1;

		for(int i = 0; i < _sources.Count; i++)
		{
			if(source == _sources[i])
			{
				sourceIndex = i;
				break;
			}
		}

		source.Stop();

		// A source from outside the pool is stopped but never added to the queue.
		if(sourceIndex == -1)
		{
			return;
		}

		MakeSourceAvailable(sourceIndex);
	}


	/// <summary>
	/// The queue has no duplicate check, so release each index only once or two sounds will share a
	/// source.
	/// </summary>
	private void MakeSourceAvailable(int index)
	{
		_availableIndices.Enqueue(index);
	}
		
	private void ApplySpatialSettings(AudioSource source, SpatializeInfo spatializeInfo)
	{
		// Without spatial info the source sits at the manager's origin and plays fully 2D, with
		// spatialBlend 0.
		if(spatializeInfo != null && spatializeInfo.Enabled)
		{
			source.transform.position = spatializeInfo.Position;
			source.spatialBlend = spatializeInfo.SpatialBlend;
			source.rolloffMode = spatializeInfo.RolloffMode;
			source.minDistance = spatializeInfo.MinDist;
			source.maxDistance = spatializeInfo.MaxDist;
		}
		else
		{
			source.transform.localPosition = Vector3.zero;
			source.spatialBlend = 0f;
			source.rolloffMode = AudioRolloffMode.Custom;
			source.minDistance = 0f;
			source.maxDistance = 500f;
		}
	}
}
