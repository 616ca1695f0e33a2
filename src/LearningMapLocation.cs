using UnityEngine;

public class LearningMapLocation : LocationController
{
    public EnvironmentMap Env;

    public override string Parent
    {
        get
        {
            return "ActivityMap";
        }
    }
    protected override void Initialize()
    {
        Env.Initialize();

        // push away from the middle
        if (Managers.Game.ScreenType == ScreenAspectType.X)
            Env.EnvCam.transform.position += new Vector3(0f, 0.12f, 0f);
        else if (Managers.Game.ScreenType == ScreenAspectType.Phone)
            Env.EnvCam.transform.position += new Vector3(0f, 0.1f, 0f);

        // preload sound bundle
        StartCoroutine(Managers.SoundManager.LoadAudioBundle("audio/learning"));

        InitComplete();
    }

    protected override void Enter()
    {
        Env.Enter(() =>
        {
            Entered();
        });
    }

    protected override void Exit(bool back)
    {
        // Sound bundle is released only on back navigation, but the environment is terminated on
        // every exit.
        if (back)
        {
            Managers.SoundManager.UnloadAudioBundle("audio/learning");
        }

        Env.Exit(() =>
        {
            // Terminate runs inside the exit callback so the environment finishes its exit before
            // being torn down.
            Env.Terminate();
            Exited();
        });
    }

    public override void SaveReturnData(SaveFile saveTo, string returnFrom)
    {
        // if back from parent, keep return data (do nothing),
        // otherwise save the current camera position
        if (returnFrom.Equals(Parent))
        {
            return;
        }

        saveTo.SetFloat(DEST, "CameraPos", Env.EnvCam.transform.position.x);
    }

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
