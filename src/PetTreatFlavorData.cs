/*
 * Serializable record for a treat flavor: six strings for icons, background, particle, texture and
 * effects prefab, plus three color strings named base, accent and shade.
 */
using System;

[Serializable]
public class PetTreatFlavorData : BaseData
{
    public string Icon;
    public string Icon2;
    public string Background;
    public string Particle;
    public string TreatTexture;
    public string EffectsPrefab;
    public string BaseColor;
    public string AccentColor;
    public string ShadeColor;
}
