/*
 * Timed visual effect that, after EffectTime seconds, either fades its particle systems and
 * sprites over FadeTime or removes itself at once. Removal returns it to the SpawnPool given to
 * Setup, or destroys it when there is none. Play and FadeOut run as coroutines kept in _playEffect
 * and _fadeEffect so that Stop can cancel either, and _playing blocks a second Play while an
 * effect or fade is active. SetSpriteOrder gives one sorting order to every particle, sprite and
 * mesh renderer on the object and its children.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SimpleEffect : MonoBehaviour
{
    public float EffectTime = 1.0f;
    public float FadeTime;

    public bool AutoPlay = true;

    /// <summary>
    /// Set during the timed wait and during a fade, cleared by Stop and Despawn.
    /// </summary>
    protected bool _playing;

    protected IEnumerator _playEffect;
    protected IEnumerator _fadeEffect;
    protected SpawnPool _spawnPool;

    public virtual void Setup(SpawnPool spawnPool = null)
    {
        _spawnPool = spawnPool;

        // With AutoPlay off the caller must call Play.
        if (AutoPlay)
        {
            Play();
        }
    }

    public virtual void Play()
    {
        // Skipped while playing or when the object is inactive in the hierarchy, where Unity
        // cannot start a coroutine.
        if (!_playing && gameObject.activeInHierarchy)
        {
            // Stop also clears any leftover fade before a new play starts.
            Stop();
            _playEffect = PlayEffect();
            StartCoroutine(_playEffect);
        }
    }

    public virtual void Stop()
    {
        if (_playEffect != null)
        {
            StopCoroutine(_playEffect);
            _playEffect = null; 
        }

        if (_fadeEffect != null)
        {
            StopCoroutine(_fadeEffect);
            _fadeEffect = null;
        }
        
        _playing = false;
    }

    protected virtual IEnumerator PlayEffect()
    {
        // With EffectTime 0 or less this coroutine does nothing: _playing stays false and it never
        // despawns.
        if (EffectTime > 0)
        {
            _playing = true;

            yield return new WaitForSeconds(EffectTime);

            if (FadeTime > 0)
            {
                FadeOut();
            }
            else
            {
                Despawn();
            }
        }
    }

    public virtual void SetSpriteOrder( int layerIndex )
    {
        // The root's own component is added explicitly; a missing root component adds null, which
        // the checks below skip.
        List<ParticleSystem> systems = new List<ParticleSystem>(GetComponentsInChildren<ParticleSystem>(true));

        systems.Add(GetComponent<ParticleSystem>());

        for (int p = 0; p < systems.Count; ++p)
        {
            if (systems[p] != null)
            {
                ParticleSystemRenderer bg = systems[p].GetComponent<ParticleSystemRenderer>();

                if (bg)
                {
                    bg.sortingOrder = layerIndex;
                }
            }
        }

        List<SpriteRenderer> sprites = new List<SpriteRenderer>(GetComponentsInChildren<SpriteRenderer>(true));

        sprites.Add(GetComponent<SpriteRenderer>());

        for (int p = 0; p < sprites.Count; ++p)
        {
            if (sprites[p] != null)
            {
                sprites[p].sortingOrder = layerIndex;
            }
        }

        List<MeshRenderer> qads = new List<MeshRenderer>(GetComponentsInChildren<MeshRenderer>(true));

        qads.Add(GetComponent<MeshRenderer>());

        for (int p = 0; p < qads.Count; ++p)
        {
            if (qads[p] != null)
            {
                qads[p].sortingOrder = layerIndex;
            }
        }
    }

    public virtual void FadeOut(bool despawn = true)
    {
        // Stop cancels the timed wait and any earlier fade first; _playing is set after it because
        // Stop clears the flag.
        Stop();
        _fadeEffect = FadeEffect(despawn);
        StartCoroutine(_fadeEffect);
        _playing = true;
    }

    protected virtual IEnumerator FadeEffect(bool despawn = true)
    {
        List<ParticleSystem> particles = new List<ParticleSystem>(GetComponentsInChildren<ParticleSystem>(true));

        particles.Add(GetComponent<ParticleSystem>());

        for (int p = 0; p < particles.Count; ++p)
        {
            if (particles[p] != null)
            {
                // Stop(true) halts emission on each system and its children; particles already
                // alive play out.
                particles[p].Stop(true);
            }
        }

        List<SpriteRenderer> sprites = new List<SpriteRenderer>(GetComponentsInChildren<SpriteRenderer>(true));

        sprites.Add(GetComponent<SpriteRenderer>());

        for (int s = 0; s < sprites.Count; ++s)
        {
            if (sprites[s] != null)
            {
                // Each sprite fades in its own coroutine while this one waits FadeTime.
                StartCoroutine(FadeOutSprite(sprites[s]));
            }
        }

        yield return new WaitForSeconds(FadeTime);

        if (despawn)
        {
            Despawn();
        }
    }

    private IEnumerator FadeOutSprite( SpriteRenderer sprite )
    {
        float startAlpha = sprite.color.a;
        float alpha = startAlpha;
        float time = 0;
        // Ends early if the sprite or this object is gone or inactive. Alpha falls linearly from
        // its start: with FadeTime 2 and start alpha 1, it is 0.75 after 0.5 s.
        while (time < FadeTime && sprite != null && gameObject != null && gameObject.activeInHierarchy)
        {
            sprite.color = SetColorAlpha(sprite.color, alpha);
            yield return new WaitForEndOfFrame();
            time += Time.deltaTime;
            alpha = startAlpha * (1 - (time / FadeTime));
        }
    }

    private Color SetColorAlpha(Color color, float alpha)
    {
        color.a = alpha;
        return color;
    }

    public virtual void Despawn()
    {
        _playing = false;

        // Nothing happens if the object is inactive in the hierarchy.
        if (gameObject.activeInHierarchy)
        {
            if (_spawnPool != null)
            {
                _spawnPool.Despawn(gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }
}
