/*
 * Treat flavor record. The constructor sets the id and the base, accent and shade colors; the
 * sprites, texture and effects prefab are assigned later.
 */
using UnityEngine;

public class PetTreatFlavorItem : BaseData
{
	public Sprite Icon;
	public Sprite Icon2;
	public Sprite Background;
	public Sprite Particle;
	public Color BaseColor;
	public Color AccentColor;
	public Color ShadeColor;
	public Texture TreatTexture;
	public GameObject EffectsPrefab;
	
	public PetTreatFlavorItem(string id, Color baseColor, Color accentColor, Color shadeColor) : base(id)
	{
		Id = id;
		BaseColor = baseColor;
		AccentColor = accentColor;
		ShadeColor = shadeColor;
	}
}
