/*
 * Plays an instrument's audio on one speaker and animates the speaker to the sound. StartSpeaker
 * keeps the instrument, shows ActiveObject and the start effect, and tells the location to recheck
 * its music. It then schedules the first clip to join the shared loop one beat later; StopSpeaker
 * reverses these steps. Each frame while audio plays, UpdateLoudness turns the output samples into
 * a smoothed 0 to 1 loudness that is fed to BeatAnimator.
 */
using UnityEngine;

public class DanceSpeaker : MonoBehaviour {

    public GameObject ActiveObject;
    public Animator BeatAnimator;
    public ParticleSystem ColorGlow;
    public Transform InstrumentTarget;
    public Transform WideTarget;
    public AudioSource AudioSource;
    public GameObject StartEffect;
    public GameObject StopEffect;

    public DanceInstrument InstrumentInstance { get; set; }

    private PetDanceLocation _location;

    private const int _sampleCount = 256;

    private float _smoothedValue;
    private float[] _samples = new float[_sampleCount];
    private Vector2 _sampleMinMax = new Vector2(0f, 0.09f);
    private float _smoothFactor = 0.6f;

    private void Start() {
        if( Managers.LocationManager != null ) {
            _location = Managers.LocationManager.GetCurrentLocation<PetDanceLocation>();
        }
    }

    private void Update() {
        UpdateLoudness();
    }

    public void MoveToWideTarget() {
        transform.position = WideTarget.position;
    }

    public void StartSpeaker( DanceInstrument danceInstrument ) {
        InstrumentInstance = danceInstrument;

        ActiveObject.SetActive( true );

        // Turning the effect off and then on reactivates it even if it was already active.
        StartEffect.SetActive( false );
        StartEffect.SetActive( true );

        if( _location != null ) {
            _location.CheckForMusicActivation();
        }

        PlayInstrumentAudio( danceInstrument.InstrumentItem );

        BeatAnimator.SetBool( "Playing", true );
    }

    public void StopSpeaker() {
        if( InstrumentInstance != null ) {
            StopInstrumentAudio();

            InstrumentInstance = null;

            if( _location != null ) {
                _location.CheckForMusicActivation();
            }
        }

        StopEffect.SetActive( false );
        StopEffect.SetActive( true );

        // Loudness is reset here because UpdateLoudness stops writing it once the source is no
        // longer playing.
        BeatAnimator.SetFloat( "Loudness", 0f );
        BeatAnimator.SetBool( "Playing", false );
    }

    private void PlayInstrumentAudio( InstrumentItem instrument ) {
        if( instrument == null ||
            instrument.InstrumentAudio == null ||
            instrument.InstrumentAudio.Clips.Length == 0 ) {
            return;
        }

        AudioSource.Stop();
        AudioSource.clip = instrument.InstrumentAudio.Clips[0];

        if( _location != null ) {
            double originalLoopLength = _location.GetLoopLength();
            double beatLength = _location.GetBeatLength();

            double audioTime = _location.GetAdjustedAudioTime();
            // The clip starts at the loop position it will reach one beat from now, so it joins in
            // time. For example, a loop of 8 s, a beat of 0.5 s and an audio time of 7.8 s give
            // (7.8 + 0.5) % 8 = 0.3 s. Without a location, the clip is assigned but never played.
            AudioSource.time = (float)( ( audioTime + beatLength ) % originalLoopLength );
            AudioSource.PlayScheduled( AudioSettings.dspTime + beatLength );
        }
    }

    private void StopInstrumentAudio() {
        AudioSource.Stop();
        AudioSource.clip = null;
    }

    private void UpdateLoudness() {
        if( !AudioSource.isPlaying ) {
            return;
        }

        int channel = 0;

        AudioSource.GetOutputData( _samples, channel );

        float result = AnalyzeSamples( _samples );

        BeatAnimator.SetFloat( "Loudness", result );
    }

    private float AnalyzeSamples( float[] sampleData ) {
        float value = 0;

        value = GetRootMeanSquareSampleValue( sampleData );

        // RMS values from 0 to 0.09 map to 0 to 1; louder output clamps at 1.
        value = Mathf.InverseLerp( _sampleMinMax.x, _sampleMinMax.y, value );

        value = Mathf.Clamp01( value );

        // Exponential smoothing keeps 60% of the previous value: starting from 0, an input of 0.5
        // gives 0.2, then 0.32 on the next frame.
        _smoothedValue = (1 - _smoothFactor) * value + _smoothFactor * _smoothedValue;
        value = _smoothedValue;

        return value;
    }

    private float GetRootMeanSquareSampleValue( float[] samples ) {
        float value = 0;

        // An empty buffer yields 0 instead of dividing by zero.
        if( samples.Length <= 0 ) {
            return value;
        }

        for( int i = 0; i < samples.Length; i++ ) {
            float sample = samples[i];
            value += sample * sample;
        }

        value /= samples.Length;
        value = Mathf.Sqrt( value );

        return value;
    }
}
