/*
 * Lab location with an environment map. Initialization sets up the map, starts loading the
 * "audio/lab" bundle and reports completion a frame later. Entering waits for the map's enter
 * callback and then plays the intro sound after half a second. Exiting back unloads the bundle.
 */
using UnityEngine;
using System.Collections;

public class LabLocation : LocationController
{
    public EnvironmentMap Env;

    protected override void Initialize()
    {
        Debug.Log("Init Habitat: " + _name);
        StartCoroutine(InitializeAsync());
    }

    protected override IEnumerator InitializeAsync()
    {
        Env.Initialize();
        StartCoroutine(Managers.SoundManager.LoadAudioBundle("audio/lab"));
        // InitComplete runs after one frame. The audio bundle load runs as its own coroutine and
        // is not waited on.
        yield return null;
        InitComplete();
    }

    public override void Terminate()
    {
        Env.Terminate();
        base.Terminate();
    }

    protected override void Enter()
    {
        Env.Enter(() =>
        {
            StartCoroutine(DelayPlaySound(0.5f, SoundId.LabLobby_Intro));
            Entered();
        });
    }

    protected override void Exit(bool back)
    {
        // The bundle is unloaded only on back exits; other exits leave "audio/lab" loaded.
        if (back)
        {
            Managers.SoundManager.UnloadAudioBundle("audio/lab");
        }
        Exited();
    }

    public override string Parent
    {
        get
        {
            return "ActivityMap";
        }
    }

    public override void SaveReturnData(SaveFile saveTo, string returnFrom)
    {
        // if back from parent, keep return data (do nothing),
        // otherwise save the current camera position
        if (returnFrom.Equals(Parent))
        {
            return;
        }

        // Only the camera's x position is saved under DEST. When returning from Parent, whatever
        // was saved earlier is kept.
        saveTo.SetFloat(DEST, "CameraPos", Env.EnvCam.transform.position.x);
    }

    IEnumerator DelayPlaySound(float delay, SoundId sfx)
    {
        yield return new WaitForSeconds(delay);
        Managers.SoundManager.PlaySound(sfx);
    }


    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update () {
	
	}

    public void StopIntroSound()
    {
        Managers.SoundManager.StopSounds(SoundId.LabLobby_Intro);
    }
}
