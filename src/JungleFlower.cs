/*
 * A touch toggles the flower between its open and closed Spine animations, and a closed flower
 * reopens itself after 4 seconds.
 */
using UnityEngine;

public class JungleFlower : EnvObject 
{
    public SpineUtil FlowerSpine;

    public string Color;

    private bool _open;
    private float _timer;

    /// <summary>
    /// Seconds a flower stays closed before Update reopens it.
    /// </summary>
    private const float kCloseTime = 4f;

    #region Unity Methods

    protected override void Start() 
    {
        base.Start();
    }

	void Update() 
    {
        if (!_open)
        {
            // Unscaled time, so the countdown runs even when Time.timeScale is zero; Close resets
            // it to 0.
            _timer += Time.unscaledDeltaTime;
            if (_timer >= kCloseTime)
            {
                Open();
            }
        }
	}

    void OnDestroy()
    {
    }

    #endregion

    #region Public Methods

    public void HandleTouch(Touchable touchable)
    {
        if (_open)
        {
            Close();
        }
        else
        {
            Open();
        }
    }

    public void Open()
    {
        _open = true;
        FlowerSpine.PlayAnimation("open");
    }

    public void Close()
    {
        _open = false;
        _timer = 0f;
        FlowerSpine.PlayAnimation("closed");
    }

    #endregion

}
