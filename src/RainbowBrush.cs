using System.Collections;
using UnityEngine;

// Manages the generation of rainbow brush colors
// The Effect is based on a DistancePerColor, which indicates the
// distance the brush needs to travel to transition to the next color
public class RainbowBrush
{
    // Holds a ref. to the behaviour that runs the brush animation
    private MonoBehaviour _mono;

    // Holds a ref. to the surface
    private ColoringSurface _surface;

    // Holds the colors to use during the rainbow stroke
    private Color[] _colors;

    // Whether or not the brush should be updating...
    private bool _playing;

    // Holds a ref. to the coroutine handle for the brush animation thread
    private IEnumerator _animateBrush;

    // The current color index
    private int _colorIndex;

    // The distance the brush needs to travel to be considered at the
    // next color in the rainbow
    private float _distancePerColor = 500f;

    // The color this brush will be changing to
    private Color _targetColor = Color.white;

    // The color this brush is currently
    private Color _currentColor = Color.white;

    /// <summary>
    /// A standard constructor
    /// </summary>
    /// <param name="mono">The behaviour to run the brush animation on</param>
    /// <param name="surface">The surface to color</param>
    /// <param name="distancePerColor">The distance the brush must travel before transistioning to the next rainbow color</param>
    /// <param name="colors">The rainbow colors to use</param>
    public RainbowBrush(MonoBehaviour mono, ColoringSurface surface, float distancePerColor = 500f, Color[] colors = null)
    {
        // Setup Env
        _mono = mono;
        _surface = surface;
        _distancePerColor = distancePerColor;

        // Setup Colors
        if (colors != null)
        {
            _colors = colors;
        }
        else
        {
            _colors = new Color[] {
                ParseColor("ee2a26"),
                ParseColor("f68c1f"),
                ParseColor("fce827"),
                ParseColor("009933"),
                ParseColor("23a1dc"),
                ParseColor("652c88")
            };
        }
    }

    /// <summary>
    /// Starts the animating thread if its not running already.  
    /// This thread adjusts the brushes color based on the colors the user has input to the class constructor
    /// </summary>
    public void Play()
    {
        if (_mono == null || _surface == null)
        {
            return;
        }

        if (!_playing)
        {
            // Clears any leftover coroutine handle before starting again.
            Stop();

            _playing = true;
            // The brush starts on colour 0 and fades toward colour 1.
            _colorIndex = 1;

            _currentColor = _colors[0];
            _targetColor = _colors[_colorIndex];

            _animateBrush = AnimateBrush();

            _mono.StartCoroutine(_animateBrush);
        }
    }

    /// <summary>
    /// Stops the animating thread if its running.  
    /// </summary>
    public void Stop()
    {
        if (_mono == null || _surface == null)
        {
            return;
        }

        if (_playing)
        {
            _playing = false;

            if (_animateBrush != null)
            {
                _mono.StopCoroutine(_animateBrush);
                _animateBrush = null;
            }
        }
    }

    /// <summary>
    /// Sets the brush to a specific color, save that for the animating process
    /// </summary>
    /// <param name="color">The color to set the brush to</param>
    public void SetBrushColor(Color color)
    {
        if (_mono == null || _surface == null)
        {
            return;
        }

        _currentColor = color;
        _surface.SetBrushColor(color);
    }

    /// <summary>
    /// Sets the current rainbow color to the next color in the list
    /// </summary>
    private void NextColor()
    {
        _colorIndex++;
        // Wraps around, so the cycle repeats forever. With 6 colours, index 6 → 0.
        _colorIndex = (_colorIndex >= _colors.Length) ? 0 : _colorIndex;
        _targetColor = _colors[_colorIndex];
    }

    /// <summary>
    /// Animating thread for the brush.
    /// 
    /// Sets the brush based on the distance the brush has travelled.  This establishes progress,
    /// and linearly interpolates between the old color and the new color
    /// </summary>
    /// <returns></returns>
    private IEnumerator AnimateBrush()
    {
        if (_mono == null || _surface == null)
        {
            yield break;
        }

        float lastPercent = -1;
        while (_playing)
        {
            // Percentage between this color and the target color (i.e. 75% of the brush is of targetColor, 25% of the brush is of activeColor)
            float percent = Mathf.Clamp(_surface.CurrentBrushContext.StrokeDist % _distancePerColor / _distancePerColor, 0.0f, 1.0f);
            // _currentColor is overwritten by SetBrushColor every frame, so each lerp starts from
            // the colour blended on the previous frame, not from a fixed colour.
            SetBrushColor(Color.Lerp(_currentColor, _targetColor, percent));

            // The modulo drops back to near 0 once the distance passes a span boundary. That drop,
            // or reaching 1, moves the target to the next colour.
            if (Mathf.Approximately(percent, 1.0f) || lastPercent > percent)
            {
                NextColor();
            }
            lastPercent = percent;

            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Parses a hex string into a color
    /// </summary>
    /// <param name="colorHex">The hex color where the format is 000000 (no alpha)</param>
    /// <returns>The parsed color of the input hex string</returns>
    private Color ParseColor(string colorHex)
    {
        Color result = Color.white;
        ColorUtility.TryParseHtmlString(string.Format("#{0}", colorHex), out result);
        return result;
    }
}
