/*
 * Visual for a finished cast: a shape sprite with shading, a shadow and a sprite mask, an optional
 * modifier effect, and the cast data it shows. SetSpriteOrder and SetColor pass their value on to
 * the effect when one is set. Align moves the inner Offset transform between a centred spot and
 * the position recorded in Awake.
 */
using UnityEngine;

/// <summary>
/// MoldMakerMoldCast
/// </summary>
public class MoldMakerMoldCast : MonoBehaviour
{
    [Header("References:")]
    public SpriteRenderer Shape;
    public SpriteRenderer Shading;
    public SpriteMask Mask;
    public SpriteRenderer Shadow;
    public Transform Offset;
    public Transform FXPos;
    public BoxCollider ColliderRef;

    //
    // Private
    //
    private Vector3 _offsetStartPos = Vector3.zero;

    //
    // Public
    //
    [EditorReadOnly]
    public MoldMakerModifierFX FX;

    [EditorReadOnly]
    public MoldMakerCastData MoldData;

    /// <summary>
    /// Awake
    /// </summary>
    private void Awake()
    {
        // This is recorded before any Align call, so Bottom can restore the prefab's own offset.
        _offsetStartPos = Offset.localPosition;
    }

    /// <summary>
    /// SetSpriteOrder
    /// </summary>
    /// <param name="layerIndex"></param>
    public void SetSpriteOrder(int layerIndex)
    {
        // Everything is layered around one order. For 10, the shadow gets 9, the shape 10 and the
        // shading 11. The custom mask range limits the mask to orders 8 through 12.
        Shading.sortingOrder = layerIndex + 1;
        Shape.sortingOrder = layerIndex;
        Mask.isCustomRangeActive = true;
        Mask.frontSortingOrder = layerIndex + 2;
        Mask.backSortingOrder = layerIndex - 2;
        Shadow.sortingOrder = layerIndex - 1;

        if (FX)
        {
            FX.SetSpriteOrder(layerIndex);
        }
    }

    /// <summary>
    /// ToggleShadow
    /// </summary>
    /// <param name="show"></param>
    public void ToggleShadow(bool show)
    {
        Shadow.gameObject.SetActive(show);
    }

    /// <summary>
    /// SetColor
    /// </summary>
    /// <param name="color"></param>
    public void SetColor(Color color)
    {
        Shape.color = color;

        if (FX)
        {
            FX.SetColor(color);
        }
    }

    /// <summary>
    /// Align
    /// </summary>
    /// <param name="alignment"></param>
    public void Align(MoldMakerMoldCastAlign alignment)
    {
        switch (alignment)
        {
            // Any alignment other than these two leaves Offset where it is.
            case MoldMakerMoldCastAlign.Center:
                {
                    Offset.localPosition = new Vector3(0, 1, 0);
                    break;
                }
            case MoldMakerMoldCastAlign.Bottom:
                {
                    Offset.localPosition = _offsetStartPos;
                    break;
                }
        }
    }
}
