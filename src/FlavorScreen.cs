using UnityEngine;

/// <summary>
/// Associated screen and visualization of flavors in the <seealso cref="FlavorDispenser">treat machine</seealso>
/// </summary>
public class FlavorScreen : MonoBehaviour
{

    #region Unity Exposed Public Fields
    /// <summary>
    /// The 'accent' sprite renderer of the flavor screen.
    /// </summary>
    public SpriteRenderer Background;

    /// <summary>
    /// The 'flavor' sprite renderer's main icon.
    /// </summary>
    public SpriteRenderer Icon;

    /// <summary>
    /// The 'flavor' sprite renderer's icon's drop-shadow.
    /// </summary>
    public SpriteRenderer Icon2;

    /// <summary>
    /// The associated particle effect when we present this flavor.
    /// </summary>
    public ParticleSystem Particles;
    #endregion

    #region Member Variables
    /// <summary>
    /// The treat flavor item associated with this flavor screen.
    /// </summary>
    private PetTreatFlavorItem _item;

    /// <summary>
    /// Whether or not this flavor screen is the current one associated with the flavor dispenser.
    /// </summary>
    private bool _isCurrent = false;
    #endregion

    /// <summary>
    /// The flavor associated with this screen.
    /// </summary>
    public PetTreatFlavorItem Item
    {
        get
        {
            return _item;
        }
    }
    


    /// <summary>
    /// Sets the flavor of this screen.
    /// </summary>
    /// <param name="item"> The item associated with this flavor. </param>
    public void SetFlavor(PetTreatFlavorItem item)
    {
        _item = item;
        // Item must not be null here; its sprites are read directly.
        Background.sprite = item.Background;
        Icon.sprite = item.Icon;
        Icon2.sprite = item.Icon2;
        // The screen is shown whenever a flavor is assigned, so the incoming screen in a
        // transition needs no separate activation.
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Sets this flavor screen to be the current one.
    /// </summary>
    public void SetCurrent()
    {
        _isCurrent = true;
    }

    /// <summary>
    /// Clears any flavor that this screen is associated with.
    /// </summary>
    public void Clear()
    {
        // Item becomes null until the next SetFlavor, so anything reading Item on a cleared screen
        // gets null.
        _item = null;
        // The cleared screen stays active, not hidden, because it is reused as the next incoming
        // screen.
        gameObject.SetActive(true);
        _isCurrent = false;
    }

    #region MonoBehavior
    private void Start()
    {
    }

    private void Update()
    {
    }
    #endregion
}
