using UnityEngine;

/// <summary>
/// MoldMakerMold
/// </summary>
public class MoldMakerMold : MonoBehaviour
{
    //
    // Setup
    //
    [Header("Settings:")]
    public float DefaultScale = 0.75f;
    public int DefaultSpriteOrder = 2;

    [Header("References:")]
    public BoxCollider ColliderRef;
    public SpriteRenderer Icon;
    public SpriteRenderer IconShadow;
    public SpriteRenderer Mold;
    public SpriteRenderer[] Cracks;
    public NewContentBadge Badge;

    //
    // Private
    //
    private Transform _parent;
    private Vector3 _startPos = Vector3.zero;

    //
    // Public
    //
    [EditorReadOnly]
    public string Id;

    [EditorReadOnly]
    public int Index;

    [EditorReadOnly]
    public float CrackedAmount;

    /// <summary>
    /// Setup
    /// </summary>
    public void Setup(int index)
    {
        // Parent and position captured here are where Reset puts the mold back.
        Index = index;
        _parent = transform.parent;
        _startPos = transform.localPosition;

        Reset();

        //
        Badge.Initialize(InvType.Mold, Id, false);
    }

    /// <summary>
    /// Reset
    /// </summary>
    public void Reset()
    {
        // Reset always leaves the collider disabled; enabling it is left to other code.
        ColliderRef.enabled = false;

        IconShadow.enabled = true;

        // Transform
        transform.SetParent(_parent, false);
        transform.localPosition = _startPos;
        transform.localRotation = Quaternion.identity;

        // Offsetted sprites
        SetSpriteOrder(DefaultSpriteOrder);
        SetScale(DefaultScale);

        CrackedAmount = 0;
        SetCrackAmount(CrackedAmount);
    }

    /// <summary>
    /// SetSpriteOrder
    /// </summary>
    /// <param name="layerIndex"></param>
    public void SetSpriteOrder(int layerIndex)
    {
        Icon.sortingOrder = layerIndex;
        // The mold body sits one order below the icon, and the cracks stack above it.
        Mold.sortingOrder = layerIndex - 1;

        for (int i = 0; i < Cracks.Length; i++)
        {
            if (Cracks[i])
            {
                Cracks[i].sortingOrder = layerIndex + (i + 1);
            }
        }
    }

    /// <summary>
    /// SetScale
    /// </summary>
    /// <param name="scale"></param>
    public void SetScale(float scale)
    {
        Mold.transform.localScale = Vector3.one * scale;
    }

    /// <summary>
    /// ToggleShadow
    /// </summary>
    /// <param name="show"></param>
    public void ToggleShadow(bool show)
    {
        IconShadow.enabled = show;
    }

    /// <summary>
    /// SetCrackAmount
    /// </summary>
    /// <param name="amount"></param>
    public void SetCrackAmount(float amount)
    {
        // Clamp to range
        amount = Mathf.Clamp(amount, 0, 1);

        // Stash
        CrackedAmount = amount;

        // Note we only enable the crack that represents the amount.
        //  this is to eliminate the need for Alpha settings.
        var crackIndex = Mathf.Clamp(Mathf.RoundToInt(Cracks.Length * amount), 0, Cracks.Length);

        for (int i = 0; i < Cracks.Length; i++)
        {
            if (Cracks[i])
            {
                Cracks[i].enabled = (i == (crackIndex - 1));
            }
        }
    }
}
