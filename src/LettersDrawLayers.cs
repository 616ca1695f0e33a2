/*
 * Points three mesh layers (edge, inside, outside) at one shared drawing render texture and shows
 * them. The inside and outside layers also get the letter sprite's texture in their _AlphaTex
 * slot. SetTexture later swaps only the main texture on all three layers.
 */
using UnityEngine;

public class LettersDrawLayers : MonoBehaviour 
{
    private const string TEX_NAME = "_MainTex";
    private const string ALPHA_TEX_NAME = "_AlphaTex";

    public MeshRenderer EdgeDrawMesh;
    public MeshRenderer InsideDrawMesh;
    public MeshRenderer OutsideDrawMesh;

    /// <summary>
    /// Each texture goes through the renderer's .material property, so Unity gives each renderer
    /// its own material copy. Other objects that share the material asset keep their textures.
    /// </summary>
    public void SetDrawTexure(Sprite letter, Sprite letterCard, RenderTexture drawTexture)
    {
        EdgeDrawMesh.material.SetTexture(TEX_NAME, drawTexture);
        EdgeDrawMesh.gameObject.SetActive(true);
        InsideDrawMesh.material.SetTexture(TEX_NAME, drawTexture);
        InsideDrawMesh.material.SetTexture(ALPHA_TEX_NAME, letter.texture);
        InsideDrawMesh.gameObject.SetActive(true);
        OutsideDrawMesh.material.SetTexture(TEX_NAME, drawTexture);
        OutsideDrawMesh.material.SetTexture(ALPHA_TEX_NAME, letter.texture);
        OutsideDrawMesh.gameObject.SetActive(true);
    }

    public void SetTexture(Texture2D image)
    {
        EdgeDrawMesh.material.SetTexture(TEX_NAME, image);
        InsideDrawMesh.material.SetTexture(TEX_NAME, image);
        OutsideDrawMesh.material.SetTexture(TEX_NAME, image);
    }
}
