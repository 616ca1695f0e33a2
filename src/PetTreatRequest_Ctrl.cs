/*
 * Shows a pet's treat request as two speech bubbles, one for the flavor and one for the treat. On
 * entry both grow from zero scale with an overshoot, the treat bubble 0.25 seconds later; on exit
 * they swell briefly and shrink to zero. Entered and Exited are reported only when the tween set
 * ends. SetData fills the icons from inventory lookups.
 */
using Red;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class PetTreatRequest_Ctrl : DialogController
{
    public Image            Flavor;
    public Image            Treat;

    public RectTransform    FlavorBubble;
    public RectTransform    TreatBubble;

    protected override bool OnInitialize()
    {
        return true;
    }

    protected override void OnTerminate()
    {
        
    }

    protected override void OnEnter()
    {
        // The bubbles are zeroed first, so every entry starts from hidden.
        FlavorBubble.localScale = Vector3.zero;
        TreatBubble.localScale = Vector3.zero;

        RedTween.Set set = RedTween.CreateSet("RequestEnter");

        // Each bubble overshoots to 1.2, dips to 0.9 and settles at 1, for 0.5 seconds in total.
        // The treat track waits 0.25 seconds, so the whole entry ends at 0.75 seconds.
        set.Track(0).AddScaleTo (FlavorBubble.gameObject, (Vector3.one * 1.2f), 0.25f, EaseType.EaseOutQuad);
        set.Track(0).AddScaleTo (FlavorBubble.gameObject, (Vector3.one * 0.9f), 0.15f, EaseType.EaseInOutQuad);
        set.Track(0).AddScaleTo (FlavorBubble.gameObject, Vector3.one,          0.10f, EaseType.EaseInQuad);

        set.Track(1).AddWait(0.25f);
        // A negative x scale mirrors the treat bubble, and every keyframe keeps x negative so it
        // stays flipped. For example, the overshoot is (-1.25, 1.25, 1).
        set.Track(1).AddScaleTo (TreatBubble.gameObject, new Vector3(-1, 1, 1) * 1.25f, 0.25f, EaseType.EaseOutQuad);
        set.Track(1).AddScaleTo (TreatBubble.gameObject, new Vector3(-1, 1, 1) * 0.9f,  0.15f, EaseType.EaseInOutQuad);
        set.Track(1).AddScaleTo (TreatBubble.gameObject, new Vector3(-1, 1, 1),         0.10f, EaseType.EaseInQuad);

        set.SetEndAction(Entered);

        set.Play();
    }
    
    protected override void OnExit()
    {
        RedTween.Set set = RedTween.CreateSet("RequestExit");

        set.Track(0).AddScaleTo (FlavorBubble.gameObject, (Vector3.one * 1.2f), 0.15f, EaseType.EaseOutQuad);
        set.Track(0).AddScaleTo (FlavorBubble.gameObject, Vector3.zero,         0.15f, EaseType.EaseInOutQuad);

        set.Track(1).AddWait(0.25f);
        set.Track(1).AddScaleTo (TreatBubble.gameObject, new Vector3(-1, 1, 1) * 1.25f, 0.15f, EaseType.EaseOutQuad);
        set.Track(1).AddScaleTo (TreatBubble.gameObject, Vector3.zero,                  0.15f, EaseType.EaseInOutQuad);
        
        set.SetEndAction(Exited);

        set.Play();
    }

    public void SetData(string treat, string flavor)
    {
        PetTreatItem treatItem = Managers.Inventory.GetItem<PetTreatItem>(InvType.PetTreat, treat, false);
        // When the treat or flavor is not found, the previous sprite stays in place.
        if (treatItem != null) {
            Treat.sprite = treatItem.Thumbnail;
        }

        PetTreatFlavorItem flavorItem = Managers.Inventory.GetItem<PetTreatFlavorItem>(InvType.PetTreatFlavor, flavor, false);
        if (flavorItem != null) {
            Flavor.sprite = flavorItem.Icon;
            // The flavor icon is tinted with the flavor's base color.
            Flavor.color = flavorItem.BaseColor;
        }
    }

    private void Start()
    {
	}
	
    private void Update()
    {
		
	}
}
