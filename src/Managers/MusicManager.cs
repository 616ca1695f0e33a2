/*
 * Plays one music track at a time through the shared SoundManager and crossfades between tracks.
 * PlayMusic maps a MusicId to a SoundId by name, starts the new sound, then fades the old instance
 * out and the new one in, using tweens that set per-instance volume adjustments. The only playback
 * state is the current track and its instance id, and a fade-out tween stops its own sound when it
 * ends. Music audio is loaded from its bundle during the asset-load phase, and any running tweens
 * are killed on destroy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameTools;
using Red;

	public class MusicManager : ManagerBase
	{		
        /// <summary>
        /// StopMusic sets _currMusic to Unknown, not None, so a later PlayMusic(None) gets past the
        /// equality check and reaches StopMusic, which then returns early because the instance id
        /// is null.
        /// </summary>
        MusicId                 _currMusic          = MusicId.None;
        string                  _soundInstanceId    = null;

        Red.RedTween.Set        _fadeInAnim         = null;
        Red.RedTween.Set        _fadeOutAnim        = null;

        float _defaultFadeTime = .75f;
        SoundManager SoundManager { get { return Managers.SoundManager; } }

		public float DefaultFadeTime { get { return _defaultFadeTime; } }

        #region ManagerBase overrides
		public override IEnumerator RunInitialization()
		{
			this.InitState = InitState.Initialized;
			yield return null;
		}

		public override IEnumerator RunSetup()
		{
			this.InitState = InitState.Complete;
			yield return null;
		}


	    public override void OnFullyInitialized()
	    {
	        base.OnFullyInitialized();
	    }
	
		public override IEnumerator Reset (System.Action<string> _finished)
		{
			return base.Reset (_finished);
		}

		/// <summary>
		/// Because this is yielded as a coroutine, the asset-load phase does not finish until the
		/// SoundManager has loaded the music bundle.
		/// </summary>
		public override IEnumerator RunAssetLoad()
		{
			//load audio
			yield return StartCoroutine(SoundManager.LoadAudioBundle("audio/music"));
		}

        /// <summary>
        /// Killing both tweens stops their step functions from adjusting volumes through
        /// SoundManager once this manager is gone.
        /// </summary>
        void OnDestroy()
        {
            if(_fadeOutAnim != null)
            {
                _fadeOutAnim.Kill();
            }

            if(_fadeInAnim != null)
            {
                _fadeInAnim.Kill();            
            }
        }
        #endregion ManagerBase overrides

        #region Play/Stop
        public void PlayMusic(MusicId music, float fadeTime = 0)
        {
            // Asking for the track that is already current does nothing, so repeated calls neither
            // restart it nor fade it again.
            if (_currMusic == music)
                return;

            if (music == MusicId.None)
            {
                StopMusic(fadeTime);
                return;
            }

            SoundId soundId = GetSoundId(music);
            if (soundId == SoundId.Unkknown)
            {
                Debug.LogWarningFormat("Error playing music!  No matching soundId found for '{0}'!", music.ToString());
                return;
            }

            // The new sound is started before any fading begins, so if it fails to start, the
            // current track keeps playing untouched.
            string instanceId = SoundManager.PlaySound(soundId);

            if (string.IsNullOrEmpty(instanceId))
            {
                Debug.LogWarningFormat("Error playing music!  Sound didn't start playing for '{0}'!", music.ToString());
                return;
            }

            // Save the last instanceId so we know who to fade out
            string lastInstanceId = _soundInstanceId;

            // The previous instance fades from its current volume to 0 while the new one ramps
            // from 0 to 1 over the same fadeTime.
            FadeOut(lastInstanceId, fadeTime);
            FadeIn(instanceId, fadeTime);

            _currMusic = music;
            _soundInstanceId = instanceId;
        }

        /// <summary>
        /// Does nothing when no track is playing. Otherwise it fades the current instance out and
        /// clears it at once, so a following PlayMusic can start while the old sound is still
        /// fading.
        /// </summary>
        public void StopMusic(float fadeTime = 0)
        {
            if (string.IsNullOrEmpty(_soundInstanceId) || _currMusic == MusicId.None)
                return;

            FadeOut(_soundInstanceId, fadeTime);

            _currMusic = MusicId.Unknown;
            _soundInstanceId = null;
        }
        #endregion Play/Stop

        #region SoundManager Helpers
        /// <summary>
        /// The MusicId's name is parsed into a SoundId through EnumUtils, and an Unkknown result
        /// makes PlayMusic log a warning and return.
        /// </summary>
        SoundId GetSoundId(MusicId musicId)
        {
            return EnumUtils.ParseEnum<SoundId>(musicId.ToString(), true);
        }
        #endregion SoundManager Helpers

        #region Fade / Anim
        void FadeIn(string soundInstanceId, float fadeTime)
        {
            if (string.IsNullOrEmpty(soundInstanceId))
                return;

            // Any fade-in still running is forced to end before this one replaces it, so the field
            // always holds the latest fade-in.
            if (_fadeInAnim != null)
                _fadeInAnim.ForceEnd();

            _fadeInAnim = FadeAnim(soundInstanceId, 0.0f, 1.0f, fadeTime);
            _fadeInAnim.Play();
        }

        void FadeOut(string soundInstanceId, float fadeTime)
        {
            if (string.IsNullOrEmpty(soundInstanceId))
                return;

            // Get our current volume
            float currVolume = SoundManager.GetVolumeAdjustment(soundInstanceId);

            if (_fadeOutAnim != null)
                _fadeOutAnim.ForceEnd();

            _fadeOutAnim = FadeAnim(soundInstanceId, currVolume, 0, fadeTime);
            // The lambda captures this call's soundInstanceId, so it stops the sound this fade was
            // made for even after _soundInstanceId has changed.
            _fadeOutAnim.SetEndAction(()=> 
            {
                // Kill this sound
                SoundManager.StopSound(soundInstanceId);
            });
            _fadeOutAnim.Play();
        }

        /// <summary>
        /// Builds the tween without starting it: one linear step whose progress lerps between the
        /// two volumes. For example, a fade from 1 to 0 at progress 0.25 sets the volume to 0.75.
        /// </summary>
        Red.RedTween.Set FadeAnim(string soundInstanceId, float startVolume, float endVolume, float fadeTime)
        {
            RedTween.Set anim = RedTween.CreateSet("MusicFadeAnim");

            anim.Track(0).AddStepFunction((value) =>
            {
                float volume = Mathf.Lerp(startVolume, endVolume, value);
                SoundManager.AdjustVolume(soundInstanceId, volume);
            }, fadeTime, EaseType.Linear);

            return anim;
        }
        #endregion Fade / Anim
    }
