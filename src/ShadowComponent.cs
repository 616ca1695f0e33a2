/*
 * Keeps a shadow sprite and a larger drop-target sprite under a moving object. UpdateShadow
 * raycasts down from the object to place the shadow on the ground and fades it with the object's
 * height. Initialize must run first, because it records the sprite's original colour and scale
 * that sizing and opacity read back. FadeShadow takes manual control of opacity while fading out
 * so UpdateOpacity stops overriding it, and hands control back when a fade-in ends;
 * ToggleDropTarget fades the target sprite separately.
 */
using UnityEngine;
using Red;

public class ShadowComponent : MonoBehaviour 
{
    public Transform MyObject;

    public SpriteRenderer Sprite;

    public SpriteRenderer DropTarget;

    private Color _shadowOriginColor;

    /// <summary>
    /// Original sprite scale recorded by Initialize; _targetFootprint is 1.25 times it.
    /// </summary>
    private Vector3 _footprint;

    private Vector3 _targetFootprint;

    private RedTween.Set _fade;

    private float _fadeFrom;

    /// <summary>
    /// True while fading out or faded out; blocks automatic opacity updates.
    /// </summary>
    private bool _manualControl;

    private bool _initialized;

    private bool _showTarget;

    private RedTween.Set _fadeAnim;

    public Vector3 FootPrint
    {
        get
        {
            return _footprint;
        }
    }

    public Vector3 Target
    {
        get
        {
            return transform.position;
        }
    }

    public Vector3 Angle
    {
        get
        {
            return transform.eulerAngles;
        }
    }

    #region Unity Methods

    void Start () 
    {
		
	}
	
	private void OnDestroy()
	{
        if (_fade != null)
        {
            _fade.Kill();
        }
	}

	#endregion

	#region Public Methods

	public void Initialize()
    {
        _shadowOriginColor = Sprite.color;
        _footprint = Sprite.gameObject.transform.localScale;
        _targetFootprint = _footprint * 1.25f;
        DropTarget.transform.localScale = _targetFootprint;
        DropTarget.gameObject.SetActive(false);

        _initialized = true;
    }

    public void ToggleDropTarget(bool show)
    {
        // The fade starts from the current alpha, so reversing midway continues without a jump.
        _fadeFrom = DropTarget.color.a;
        if (_fade != null)
            _fade.Kill();

        // Enabled before fading so a fade-in is visible; a fade-out disables it only at the end.
        DropTarget.gameObject.SetActive(true);
        _fade = RedTween.CreateSet("fadeDropTarget", null);
        _fade.Track(0, true).AddStepFunction((float value) => 
        {
            float a = 0f;
            if (show)
            {
                a = Mathf.Lerp(_fadeFrom, 1f, value);
            }
            else
            {
                a = Mathf.Lerp(_fadeFrom, 0f, value);
            }
            DropTarget.color = new Color(1f, 1f, 1f, a);
        }, 0.25f, EaseType.EaseInOutSine);

        _fade.SetEndAction(delegate () 
        {
            _fade = null;
            _showTarget = show;
            if (show)
            {
                DropTarget.color = new Color(1f, 1f, 1f, 1f);
            }
            else
            {
                DropTarget.color = new Color(1f, 1f, 1f, 0f);
                DropTarget.gameObject.SetActive(false);
            }            
        });

        _fade.Play();
    }

    public void PopDropTarget()
    {
    }

    public void UpdateShadow(bool loose = false)
    {
        // Returns before touching the shadow when there is no object to follow.
        if (MyObject == null)
        {
            return;
        }
        SetOnGroundPosition(loose);
        SetDropTarget();
        if (!_manualControl)
        {
            UpdateOpacity();            
        }
    }

    public void SetShadow(Vector3 target)
    {
        gameObject.transform.position = target;
        SetDropTarget();
        if (!_manualControl)
        {
            UpdateOpacity();
        }
    }

    public void SetShadow(Vector3 target, Vector3 angle, Vector3 size)
    {
        gameObject.transform.eulerAngles = angle;

        gameObject.transform.position = target;
        // Sized 1.25 times size, the same ratio Initialize uses.
        DropTarget.transform.localScale = size * 1.25f;
        Sprite.gameObject.transform.localScale = size;
        SetDropTarget();
        if (!_manualControl)
        {
            UpdateOpacity();
        }
    }

    public void FadeShadow(bool fadeIn, float time, bool resetSize = false)
    {
        
        // Killing an unfinished fade hands opacity back to automatic updates until a fade-out
        // below claims it again.
        if (_fadeAnim != null)
        {
            _fadeAnim.Kill();
            _manualControl = false;
        }
        if (!fadeIn)
        {
            _manualControl = true;
        }
        float startOpacity = Sprite.color.a;
        // Fading in returns to the original alpha; resetSize also scales the sprite back to the
        // recorded footprint over the same time.
        float targetOpacity = fadeIn ? _shadowOriginColor.a : 0f;
        Vector3 startSize = Sprite.gameObject.transform.localScale;
        
        _fadeAnim = RedTween.CreateSet("fadeShadow", null);
        _fadeAnim.Track(0, true).AddStepFunction((float value) => 
        {
            float opacity = Mathf.Lerp(startOpacity, targetOpacity, value);
            Sprite.color = new Color(_shadowOriginColor.r, _shadowOriginColor.g, _shadowOriginColor.b, opacity);
            if (resetSize)
            {
                Vector3 size = Vector3.Lerp(startSize, _footprint, value);
                Sprite.gameObject.transform.localScale = size;
            }
        }, time, EaseType.EaseOutQuad);

        _fadeAnim.SetEndAction(delegate ()
        {
            // Only a finished fade-in returns control; after a fade-out the shadow stays hidden
            // until FadeShadow(true) runs.
            if (fadeIn)
            {
                _manualControl = false;
            }
            _fadeAnim = null;
        });

        _fadeAnim.Play();
    }

    public void UpdateOpacity()
    {
        // Height above the shadow from 0 to 2 maps onto original alpha down to 0: at 1 unit the
        // ratio is 0.5 and the alpha half the original; 2 or more gives 0 and negative heights
        // clamp to full.
        float dist = MyObject.position.y - gameObject.transform.position.y;
        float ratio = Mathf.InverseLerp(0f, 2f, dist);
        float opacity = Mathf.Lerp(_shadowOriginColor.a, 0f, ratio);
        Sprite.color = new Color(_shadowOriginColor.r, _shadowOriginColor.g, _shadowOriginColor.b, opacity);
        Sprite.sortingOrder = 50;
    }

    #endregion

    #region Private Methods

    Vector3 SetOnGroundPosition(bool loose)
    {
        Vector3 target = MyObject.position;
        // The ray starts 5 units above the object, so ground slightly above it is still found, and
        // reaches 40 units down against the layer mask; a miss leaves the shadow at the object's
        // own position.
        Ray ray = new Ray(MyObject.position + new Vector3(0f, 5f, 0f), Vector3.down);
        int mask = 2048;
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, 40f, mask))
        {
            target = hit.point;
        }

        // Loose mode moves 40% of the remaining way per call (30% for rotation), so repeated calls
        // ease the shadow into place; 1 unit away becomes 0.6, then 0.36.
        if (loose)
        {
            Vector3 moveTo = Vector3.Lerp(gameObject.transform.position, target, 0.4f);
            Vector3 size = Vector3.Lerp(Sprite.gameObject.transform.localScale, _footprint, 0.4f);
            // The drop-target size is eased from the shadow sprite's current scale toward
            // _targetFootprint.
            Vector3 targetSize = Vector3.Lerp(Sprite.gameObject.transform.localScale, _targetFootprint, 0.4f);
            Vector3 angle = Vector3.Lerp(gameObject.transform.eulerAngles, new Vector3(0f, 180f, 0f), 0.3f);

            gameObject.transform.position = moveTo;
            transform.eulerAngles = angle;
            Sprite.gameObject.transform.localScale = size;
            DropTarget.gameObject.transform.localScale = targetSize;
        }
        else
        {
            transform.eulerAngles = new Vector3(0f, 180f, 0f);
            gameObject.transform.position = target;
            Sprite.gameObject.transform.localScale = _footprint;
            DropTarget.gameObject.transform.localScale = _targetFootprint;
        }
        // UpdateShadow ignores this return value.
        return target;
    }

    void SetDropTarget()
    {
        // Centres the drop target on the shadow sprite.
        DropTarget.transform.position = Sprite.transform.position;
    }
    #endregion
}
