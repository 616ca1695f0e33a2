/*
 * Drives two groups of suds particle systems on one wash area. SetSudsColors pushes each new soap
 * colour into a small ring buffer and averages that history in linear space. It then restarts
 * every system with the mixed material colour, so the tint blends the most recent soaps.
 * StopEmittingSuds makes suds fall away: it adds gravity, shortens live particles, adds a local z
 * drift, stops emission and clears the colour history. SetSudsColor undoes that gravity and drift
 * when the systems are replayed.
 */
using UnityEngine;
using System.Collections.Generic;

public class WashPetEffects : MonoBehaviour
{
    public List<ParticleSystem> PrimarySuds;
    public List<ParticleSystem> SecondarySuds;

    /// <summary>
    /// A scratch array shared by every system; it grows to the largest maxParticles seen and is
    /// then reused.
    /// </summary>
    private ParticleSystem.Particle[]   _workingParticles;
    /// <summary>
    /// Ring buffers built with a size of 3 hold the recent soap colours that GetMixColor averages
    /// for each group.
    /// </summary>
    public RingBuffer<Color>            _primaryColorBuffer = new RingBuffer<Color>(3);
    public RingBuffer<Color>            _secondaryColorBuffer = new RingBuffer<Color>(3);

    /// <summary>
    /// Gravity applied while suds fall away. SetSudsColor resets gravity to 0 only when it matches
    /// this value, and StopEmittingSuds adds it only when gravity is 0, so a system's own non-zero
    /// gravity is kept.
    /// </summary>
    private float _fallGravity = 0.15f;

    private void Start ()
    {
        // Every system starts cleared, so no suds show until a soap touches the area.
        ClearSuds();
    }

    public void ClearSuds()
    {
        const bool withChildren = true;
        const ParticleSystemStopBehavior behavior = ParticleSystemStopBehavior.StopEmittingAndClear;
        foreach (ParticleSystem ps in PrimarySuds)
        {
            ps.Stop(withChildren, behavior);
        }

        foreach (ParticleSystem ps in SecondarySuds)
        {
            ps.Stop(withChildren, behavior);
        }
    }

    public void SetSudsColors(Color primary, Color seconday)
    {
        AddMixColor(primary, _primaryColorBuffer);
        Color primaryColor = GetMixColor(_primaryColorBuffer);

        AddMixColor(seconday, _secondaryColorBuffer);
        Color secondaryColor = GetMixColor(_secondaryColorBuffer);

        foreach (ParticleSystem ps in PrimarySuds)
        {
            SetSudsColor(ps, primaryColor);
        }

        foreach (ParticleSystem ps in SecondarySuds)
        {
            SetSudsColor(ps, secondaryColor);
        }
    }

    private void InitWorkingParticlesIfNeeded(ParticleSystem particleSys)
    {
        // The array only grows. Because it is at least maxParticles long, GetParticles can return
        // every live particle.
        if (_workingParticles == null || _workingParticles.Length < particleSys.main.maxParticles)
        {
            _workingParticles = new ParticleSystem.Particle[particleSys.main.maxParticles];
        }
    }

    public void StopEmittingSuds()
    {
        foreach (ParticleSystem ps in PrimarySuds)
        {
            StopEmittingSuds(ps);
        }

        foreach (ParticleSystem ps in SecondarySuds)
        {
            StopEmittingSuds(ps);
        }

        ClearMixColor(_primaryColorBuffer);
        ClearMixColor(_secondaryColorBuffer);
    }
    
    public void StopEmittingSuds(ParticleSystem particleSys)
    {
        var main = particleSys.main;
        if (Mathf.Approximately(main.gravityModifier.constant, 0.0f))
        {
            main.gravityModifier = _fallGravity;
        }

        InitWorkingParticlesIfNeeded(particleSys);

        int count = particleSys.GetParticles(_workingParticles);
        for (int idx = 0; idx < count; ++idx)
        {
            // Each live particle is left with 0.25 to 0.5 seconds, so existing suds vanish quickly
            // instead of living out their full lifetime.
            _workingParticles[idx].remainingLifetime = UnityEngine.Random.Range(0.25f, 0.5f);
        }

        // Only the first count entries are written back, leaving stale slots of the shared array
        // unused.
        particleSys.SetParticles(_workingParticles, count);

        var velocity = particleSys.velocityOverLifetime;
        velocity.enabled = true;
        velocity.space = ParticleSystemSimulationSpace.Local;
        velocity.z = 0.5f;

        const bool withChildren = true;
        const ParticleSystemStopBehavior behavior = ParticleSystemStopBehavior.StopEmitting;
        // StopEmitting, unlike the clear used elsewhere, keeps the shortened particles alive so
        // they visibly drift and fall.
        particleSys.Stop(withChildren, behavior);
    }

    /// <summary>
    /// True when any primary or secondary system is still emitting. Each break leaves only its own
    /// loop, which does not change the result.
    /// </summary>
    public bool SudsActive()
    {
        bool didFind = false;
        foreach (ParticleSystem ps in PrimarySuds)
        {
            if (ps.isEmitting)
            {
                didFind = true;
                break;
            }
        }

        foreach (ParticleSystem ps in SecondarySuds)
        {
            if (ps.isEmitting)
            {
                didFind = true;
                break;
            }
        }

        return didFind;
    }

    void AddMixColor(Color color, RingBuffer<Color> colorBuffer)
    {
        colorBuffer.Add(color);
    }

    void ClearMixColor(RingBuffer<Color> colorBuffer)
    {
        colorBuffer.Clear();
    }

    /// <summary>
    /// Sums the buffered colours in linear space, divides by the count and converts back to gamma.
    /// For example, pure red plus black averages to 0.5 linear red, about 0.74 in gamma. An empty
    /// buffer gives opaque black.
    /// </summary>
    Color GetMixColor(RingBuffer<Color> colorBuffer)
    {
        Color col = Color.black;
        if (colorBuffer.Size > 0)
        {
            for (int i = 0; i < colorBuffer.Size; i++)
            {
                Color temp = colorBuffer.ValueAt(i);
                temp = temp.linear;
                col += temp;
            }
            col /= colorBuffer.Size;
            col = col.gamma;
        }
        return col;
    }

    void InvertColor(ref Color color)
    {
        color.r = 1.0f - color.r;
        color.g = 1.0f - color.g;
        color.b = 1.0f - color.b;
    }

    /// <summary>
    /// Averages hue as an angle on the colour wheel, and saturation and value arithmetically. Hues
    /// 0.95 and 0.05 average to 0 (red) instead of 0.5.
    /// </summary>
    Color GetMixColorHSV(RingBuffer<Color> colorBuffer)
    {
        float hue = 0.0f;
        float sat = 0.0f;
        float val = 0.0f;
        
        float hueX = 0.0f;
        float hueY = 0.0f;

        for (int i = 0; i < colorBuffer.Size; i++)
        {
            Color col = colorBuffer.ValueAt(i);
            col = col.linear;

            float h, s, v;
            UnityEngine.Color.RGBToHSV(col, out h, out s, out v);

            float hueRadian = h * 2.0f * Mathf.PI;
            hueX += Mathf.Cos(hueRadian);
            hueY += Mathf.Sin(hueRadian);

            sat += s;
            val += v;
        }

        // Atan2 returns -π to π; negative angles are wrapped into 0 to 2π and scaled to the 0 to 1
        // hue range HSVToRGB expects.
        hue = Mathf.Atan2(hueY, hueX);
        if (hue < 0.0f)
        {
            hue += Mathf.PI * 2.0f;
        }
        hue /= (Mathf.PI * 2.0f);

        sat /= colorBuffer.Size;
        val /= colorBuffer.Size;

        Color final = UnityEngine.Color.HSVToRGB(hue, sat, val);
        final = final.gamma;

        return final;
    }

    void SetSudsColor(ParticleSystem particleSys, Color color)
    {
        var renderer = particleSys.GetComponent<ParticleSystemRenderer>();
        renderer.material.color = color;

        const bool withChildren = true;
        // Stopping with clear first lets the check below see a stopped system, so it restarts with
        // the new colour and the old particles are removed.
        particleSys.Stop(withChildren, ParticleSystemStopBehavior.StopEmittingAndClear);
        
        if (!particleSys.isPlaying)
        {
            particleSys.Play(withChildren);

            var main = particleSys.main;
            // This reverses the fall gravity that StopEmittingSuds added, so replayed suds float
            // again.
            if (Mathf.Approximately(main.gravityModifier.constant, _fallGravity))
            {
                main.gravityModifier = 0.0f;
            }

            var velocity = particleSys.velocityOverLifetime;
            velocity.enabled = false;
        }
    }
}
