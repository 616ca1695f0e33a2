/*
 * A drop target for one letter. Setup stores the letter string and sprite. ToggleActive switches
 * the slot between an idle look and an active one: idle has a dim outline, a hidden letter and the
 * collider off, while active shows a pulsing, fading letter. OnDropLetter makes the slot idle and
 * hides both visuals for good.
 */
using UnityEngine;
using Red;
using System;

public class LettersDropSlot : MonoBehaviour
{
    public SpriteRenderer LetterImage;
    public SpriteRenderer Outline;
    public BoxCollider2D ColliderRef;

    [EditorReadOnly]
    public string Letter = String.Empty;

    private RedTween.Set _animateLetter;
    private float _letterStartScale = 1f;

    /// <summary>
    /// Only the x scale is read, and AnimateLetter scales the pulse relative to this value.
    /// </summary>
    private void Awake()
    {
        _letterStartScale = LetterImage.transform.localScale.x;
    }

    /// <summary>
    /// The slot starts idle on every enable, which also kills any running pulse.
    /// </summary>
    void OnEnable()
    {
        ToggleActive(false);
    }

    void OnDestroy()
    {
        StopAnimatingLetter();
    }

    public void Setup(string letter, Sprite letterImage)
    {
        Letter = letter;
        LetterImage.sprite = letterImage;
    }

    public void ToggleActive(bool active)
    {
        // An idle slot keeps its outline at 35% alpha, and an active one at full alpha.
        Outline.color = SetColorAlpha(Outline.color, active ? 1f : 0.35f);
        ColliderRef.enabled = active;
        LetterImage.enabled = active;

        if (active)        
            AnimateLetter();        
        else
            StopAnimatingLetter();
    }

    public void OnDropLetter()
    {
        ToggleActive(false);
        LetterImage.gameObject.SetActive(false);
        Outline.gameObject.SetActive(false);
    }

    Color SetColorAlpha(Color color, float alpha)
    {
        color.a = alpha;

        return color;
    }

    /// <summary>
    /// Any earlier set is stopped first so that only one runs. Track 0 scales to 105% and then 95%
    /// of the start scale. Track 1 fades the letter's alpha to 1 and then 0.5. Each step takes 0.5
    /// s.
    /// </summary>
    void AnimateLetter()
    {
        StopAnimatingLetter();

        _animateLetter = RedTween.CreateSet("AnimateLetter");
        _animateLetter.Track(0, true).AddScaleTo(LetterImage.gameObject, _letterStartScale * 1.05f, 0.5f, EaseType.EaseInOutQuad);
        _animateLetter.Track(0, true).AddScaleTo(LetterImage.gameObject, _letterStartScale * 0.95f, 0.5f, EaseType.EaseInOutQuad);
        _animateLetter.Track(0, true).Loop(-1);
        _animateLetter.Track(1, true).AddSpriteFadeTo(LetterImage, 1f, 0.5f, EaseType.EaseInOutQuad);
        _animateLetter.Track(1, true).AddSpriteFadeTo(LetterImage, 0.5f, 0.5f, EaseType.EaseInOutQuad);
        _animateLetter.Track(1, true).Loop(-1);
        _animateLetter.Play();
    }

    void StopAnimatingLetter()
    {
        if (_animateLetter != null)
        {
            _animateLetter.Kill();
            _animateLetter = null;
        }
    }
}
