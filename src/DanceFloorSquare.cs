/*
 * Fades one floor square in and out by tweening the alpha of three sprite layers: a tint in the
 * given colour, plus white glow and light layers. TurnOn activates the object and fades it up over
 * 0.2 seconds. TurnOff fades it down over 0.1 seconds and deactivates it when the fade ends.
 */
using Red;
using UnityEngine;

public class DanceFloorSquare : MonoBehaviour {

    public SpriteRenderer TintLayer;
    public SpriteRenderer GlowLayer;
    public SpriteRenderer LightLayer;
    
    private Color _color;
    private bool _on;

    private RedTween.Set _fadeAnim;

    private float _tintOpacity;
    private float _glowOpacity;
    private float _lightOpacity;

    public int Index { get; set; }

    private void Start() {
        _tintOpacity = 0.75f;
        _glowOpacity = 0.65f;
        _lightOpacity = 0.5f;
    }

    private void Update() {

    }

    private void OnDestroy() {
        if( _fadeAnim != null ) {
            _fadeAnim.Kill();
            _fadeAnim = null;
        }
    }

    public void TurnOn( Color c ) {
        // Repeat calls do nothing, so a square left on keeps its first colour until it is turned
        // off.
        if( _on ) {
            return;
        }

        _color = c;
        _on = true;

        if( _fadeAnim != null ) {
            _fadeAnim.Kill();
            _fadeAnim = null;
        }

        gameObject.SetActive( true );

        // A new fade replaces and stops a running one, so only one drives Fade at a time.
        _fadeAnim = RedTween.CreateSet( "fade", null );
        _fadeAnim.Track( 0 ).AddStepFunction( Fade, 0.2f );
        // Clearing the reference when the set finishes stops later calls from killing a set that
        // has already ended.
        _fadeAnim.SetEndAction( () => {
            _fadeAnim = null;
        } );
        _fadeAnim.Play();
    }

    public void TurnOff() {
        if( !_on ) {
            return;
        }

        _on = false;

        if( _fadeAnim != null ) {
            _fadeAnim.Kill();
            _fadeAnim = null;
        }

        _fadeAnim = RedTween.CreateSet( "fade", null );
        _fadeAnim.Track( 0 ).AddStepFunction( Fade, 0.1f );
        // The object is deactivated only at the end, so the fade-out plays visibly first.
        _fadeAnim.SetEndAction( () => {
            _fadeAnim = null;
            gameObject.SetActive( false );
        } );
        _fadeAnim.Play();
    }

    public void Fade( float val ) {
        // t is progress toward lit and is reversed while turning off; at val 0.5 while turning on,
        // tint alpha is 0.375, glow 0.325 and light 0.25.
        float t = _on ? val : 1- val;

        float tTint = Mathf.Lerp( 0, _tintOpacity, t );
        TintLayer.color = new Color( _color.r, _color.g, _color.b, tTint );

        float tGlow = Mathf.Lerp( 0, _glowOpacity, t );
        GlowLayer.color = new Color( 1, 1, 1, tGlow );

        float tLight = Mathf.Lerp( 0, _lightOpacity, t );
        LightLayer.color = new Color( 1, 1, 1, tLight );
    }
}
