using UnityEngine.Events;
using UnityEngine;

/// <summary>
/// UnityEvent that will take a <seealso cref="TreatActionButton">Treat Action Button</seealso>, when the button is pressed.
/// </summary>
[System.Serializable]
public class FeedButtonEvent : UnityEvent<TreatActionButton> { }

/// <summary>
/// Script associated with the treat action buttons on the card game.
/// </summary>
public class TreatActionButton : MonoBehaviour
{
    #region Unity Inspector Exposed Fields
    /// <summary>
    /// The action invoked by the button.
    /// </summary>
    public FeedButtonEvent Action;

    /// <summary>
    /// A string that holds the associated treat id for find its pooled treat instances
    /// </summary>
    public string TreatId;

    /// <summary>
    /// The normal state of the button.
    /// </summary>
    public Sprite Normal;

    /// <summary>
    /// The pressed state of the button.
    /// </summary>
    public Sprite Pressed;

    /// <summary>
    /// The main button sprite.
    /// </summary>
    public SpriteRenderer Button;

    /// <summary>
    /// The icon that represents the button, such as a yarn ball icon, or rope icon.
    /// </summary>
    public SpriteRenderer Icon;

    /// <summary>
    /// This is the 'shake' effect on the button.
    /// </summary>
    public Shake ShakeFX;
    #endregion
    #region Monobehavior Functions
    private void Start()
    {
    }

    private void Update()
    {
    }
    #endregion

    /// <summary>
    /// Initializes the feed button with the given icon and id.
    /// </summary>
    /// <param name="icon"> The icon to render on the button. </param>
    /// <param name="id"> The id of the button, which is the type of treat spawned when pressed. </param>
    public void Initialize(Sprite icon, string id)
    {
        // The id is stored even when the icon is missing, so the button still spawns its treat and
        // only the picture stays stale.
        TreatId = id;
        if (icon == null)
            Debug.LogWarning("TREAT INIT ERROR: No sprite found for " + id);
        else
            Icon.sprite = icon;
    }

    /// <summary>
    /// This function is called when a treat button is pressed, swapping it to the pressed sprite from the normal button sprite, and translates the cartoon-y icon to look even more button like.
    /// </summary>
    public void Press()
    {
        // Each part is null-checked, so a button without a sprite or icon still takes press and
        // release calls.
        if (Button != null) Button.sprite = Pressed;
        // The icon moves to the centre on press and back 0.06 right on release; the offset is the
        // resting look, and zero is the sunk, pressed look.
        if (Icon != null) Icon.transform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// This function is called when a treat button is released, swapping it to the normal sprite from the pressed button sprite, and resets the position of the translation if any.
    /// </summary>
    public void Release()
    {
        if (Button != null) Button.sprite = Normal;
        if (Icon != null) Icon.transform.localPosition = new Vector3(0.06f, 0, 0); //BandAid to get icon to look cartoony
    }

    public void Shake()
    {
        // Without a Shake assigned, the call does nothing.
        if (ShakeFX)
            ShakeFX.Play();
    }
}
