/*
 * Scroll-list cell for one coloring tool: it instantiates the tool's prefab, tints it from the
 * selected color, and shows the current stamp, sticker, effect or pattern depending on the tool
 * type. SetData builds the prefab, applies the HUD color, then runs the matching SetUp method.
 * That method reads the HUD's current item and, for stamps and stickers, subscribes to later
 * changes. Select highlights the cell, signals the tool choice and plays a bounce, while Unselect
 * and MarkSelected settle the scale. SelectColor signals only store the color in _color, which
 * Reset and SetData later apply.
 */
using UnityEngine;
using UnityEngine.UI;

public class Tool_Module : InfiniteScrollModule
{
    public ToolType Type;
    public Image ToolTint;
    public Image BackgroundTint;

    public Image Frame;
    public Image FrameMask;

    public GameObject Highlight;
    /// <summary>
    /// Last color applied or received from a SelectColor signal; Reset applies it again.
    /// </summary>
    public Color _color;
    /// <summary>
    /// Prefab instance owned by this cell, destroyed and replaced on each SetData.
    /// </summary>
    private GameObject _tool;

    public ToolItem Data;

    public RectTransform ToolContainer;

    /// <summary>
    /// Running scale tween, nulled when it ends so MarkSelected and Unselect can stop it only while
    /// it runs.
    /// </summary>
    private Red.RedTween.Set _scaleAnim;
    private Sprite _defaultSprite;
    private Image _selectionImg;

    private ColoringHud_Ctrl _hud;

    /// <summary>
    /// Parsed from #ffcc33 in Initialize and used as the background for pattern, eraser, sticker
    /// and wand tools.
    /// </summary>
    private Color _defaultYellow;

    protected override void Initialize()
    {
        // Captures the prefab's background sprite before anything changes it, so SetColor can
        // restore it for every type.
        _defaultSprite = BackgroundTint.sprite;
        Reset();

        _hud = Managers.DialogManager.GetDialog<ColoringHud_Ctrl>("ColoringHud");
        if (_hud != null)
        {
            SetColor(_hud.SelectedColor);
        }
        else
        {
            SetColor(new Color(20, 50, 200));
        }

        ColorUtility.TryParseHtmlString("#ffcc33", out _defaultYellow);

        // Only the color listener is added here; SetUpStamp and SetUpSticker add the stamp and
        // sticker listeners, and Terminate removes all three.
        Signal.AddListener<SwatchData>(SignalType.SelectColor, HandleColorSelected);
    }

    public override void Terminate()
    {
        Signal.RemoveListener<SwatchData>(SignalType.SelectColor, HandleColorSelected);
        Signal.RemoveListener<StampItem>(SignalType.SelectStamp, HandleStampSelect);
        Signal.RemoveListener<StickerItem>(SignalType.DragSticker, SetSticker);
    }

    private void OnDestroy()
    {
        // Unsubscribing on destroy stops signals from reaching this cell once it is gone.
        Terminate();
    }

    public override void SetData(BaseData data)
    {
        Data = data as ToolItem;
        if (Data == null)
        {
            Debug.LogError("Error");
            return;
        }

        // The previous prefab instance is destroyed before the new one is made, so after the frame
        // only the new tool remains under ToolContainer.
        if (_tool != null)
        {
            Destroy(_tool);
            _tool = null;
        }
        _tool = Instantiate(Data.Prefab, ToolContainer);
        // Requires the prefab's first child to hold the Image that takes the tint.
        ToolTint = _tool.transform.GetChild(0).gameObject.GetComponent<Image>();
        // Type must be set before SetColor below, because SetColor branches on it.
        Type = Data.Type;
        // Initialize may not have found the HUD, so look it up again and fall back to the
        // stored colour when it is still missing.
        if (_hud == null)
        {
            _hud = Managers.DialogManager.GetDialog<ColoringHud_Ctrl>("ColoringHud");
        }
        SetColor(_hud != null ? _hud.SelectedColor : _color);

        // Types other than these four get only the color tint.
        if (Type == ToolType.Stamp)
        {
            SetUpStamp();
        }
        else if (Type == ToolType.Sticker)
        {
            SetUpSticker();
        }
        else if (Type == ToolType.Wand)
        {
            SetUpWand();
        }
        else if (Type == ToolType.Pattern)
        {
            SetUpPattern();
        }

        Rect.gameObject.name = Data.Id;

        _id = Data.Id;
        BaseData = data;
    }

    public void SetUpStamp()
    {
        if (_tool == null)
        {
            // If no prefab instance exists, the container itself stands in as the tool.
            _tool = ToolContainer.gameObject;
        }

        // The tool's third child holds the stamp preview image that SetStamp and SetColor update.
        _selectionImg = _tool.transform.GetChild(2).gameObject.GetComponent<Image>();

        var item = Managers.Inventory.GetItem<StampItem>(InvType.Stamp, _hud.SelectedStamp);
        SetStamp(item);
        // The color is applied again now that _selectionImg exists, so the stamp preview gets its
        // darker tint.
        SetColor(_hud.SelectedColor);

        Signal.AddListener<StampItem>(SignalType.SelectStamp, HandleStampSelect);
    }

    public void SetUpSticker()
    {
        var item = Managers.Inventory.GetItem<StickerItem>(InvType.Sticker, _hud.SelectedSticker);
        // With no current sticker the DragSticker listener is not added, so the icon will not
        // follow later drags.
        if (item == null)
        {
            return;
        }
        SetSticker(item);
        // StickerModule sends DragSticker on drag and at the start of its fly-out, so this icon
        // follows the last sticker used.
        Signal.AddListener<StickerItem>(SignalType.DragSticker, SetSticker);
    }

    public void SetUpWand()
    {
        var item = Managers.Inventory.GetItem<EffectItem>(InvType.Effect, _hud.SelectedEffect);
        if (item != null)
        {
            SetEffect(item);
        }

        // Wand icons are shown white whether or not an effect was found.
        ToolTint.color = Color.white;
    }

    public void SetUpPattern()
    {
        var item = Managers.Inventory.GetItem<PatternItem>(InvType.Pattern, _hud.SelectedPattern);

        if (item != null)
        {
            SetPattern(item);
        }
        
        ToolTint.color = Color.white;
    }

    public void SetPattern(PatternItem pattern)
    {
        // The null-conditional lets the log run for a null pattern, and the sprite is then left as
        // it is.
        Debug.Log($"Setting Pattern: {pattern?.Id}");

        if(pattern != null)
        {
            ToolTint.sprite = pattern.Roller;
            ToolTint.color = Color.white;
        }
    }

    public void SetEffect(EffectItem effect)
    {
        Debug.Log($"Setting Effect: {effect?.Id}");

        if (effect != null)
        {
            ToolTint.sprite = effect.Thumb;
            ToolTint.color = Color.white;
        }
    }

    /// <summary>
    /// Returns the cell to unhighlighted, unit scale and the stored color; Initialize also calls it
    /// before the HUD color is read.
    /// </summary>
    public override void Reset()
    {
        ToggleHighlight(false);
        Rect.gameObject.transform.localScale = Vector3.one;
        SetColor(_color);
    }

    public override void Select()
    {
        Debug.Log("Selected Tool: " + Type);

        ToggleHighlight(true);

        // Sends the tool type to listeners before the bounce starts.
        Signal.Send(SignalType.SelectColoringTool, Type);

        _scaleAnim = Red.RedTween.CreateSet("bounce");
        var track = _scaleAnim.Track();

        // The bounce shrinks to 0.75 in 0.1 s, then springs to 1.2 over 0.4 s; 1.2 is the selected
        // scale that MarkSelected sets directly.
        track.AddScaleTo(Rect.gameObject, Vector3.one * .75f, .1f, Red.EaseType.EaseOutQuad);
        track.AddScaleTo(Rect.gameObject, Vector3.one * 1.2f, .4f, Red.EaseType.EaseOutBounce);

        _scaleAnim.SetEndAction(() => _scaleAnim = null);
        _scaleAnim.Play();

        _selected = true;
    }

    public override void MarkSelected()
    {
        ToggleHighlight(true);

        // Stops a running bounce so it cannot overwrite the 1.2 scale set next.
        _scaleAnim?.Kill();
        Rect.gameObject.transform.localScale = Vector3.one * 1.2f;
    }

    public override void Unselect()
    {
        ToggleHighlight(false);

        // Kills a running bounce first so two tweens do not drive the scale at once.
        _scaleAnim?.Kill();

        // Scales back to 1 over 0.3 s, and the callback clears the field when this tween ends.
        _scaleAnim = Red.RedTween.ScaleTo(Rect.gameObject, Vector3.one, .3f, Red.EaseType.EaseOutBack, () => _scaleAnim = null);
    }

    private void HandleColorSelected(SwatchData data)
    {
        // SwatchData.Color is stored without '#', so one is added before parsing; the tint is not
        // applied here, only stored.
        ColorUtility.TryParseHtmlString("#" + data.Color, out var h);
        _color = h;
    }

    private void HandleStampSelect(StampItem stamp)
    {
        Debug.Log("Stamp Tool Selected: " + stamp.Id);
        SetStamp(stamp);
    }

    public void SetStamp(StampItem stamp)
    {
        // Ignored until SetUpStamp has found the preview image, or when no stamp is given.
        if (_selectionImg != null && stamp != null)
        {
            _selectionImg.sprite = stamp.Stamp;
        }
    }

    public void SetSticker(StickerItem sticker)
    {
        if (ToolTint != null)
        {
            ToolTint.sprite = sticker.StickerIcon;
        }
    }

    public void SetColor(Color c)
    {
        // c is stored for every type, including those that then show white.
        _color = c;

        if (ToolTint != null)
        {
            // These three types show their item sprite untinted instead of the color.
            if (Type == ToolType.Sticker || Type == ToolType.Wand || Type == ToolType.Pattern)
            {
                ToolTint.color = Color.white;
            }
            else
            {
                ToolTint.color = c;
            }
        }

        if (Type == ToolType.Stamp && _selectionImg != null)
        {
            // The stamp preview is 20% darker per channel with full alpha; for example, (1, 0.5,
            // 0) becomes (0.8, 0.4, 0).
            _selectionImg.color = new Color(c.r - (c.r * .2f), c.g - (c.g * .2f), c.b - (c.b * .2f), 1);
        }

        if (BackgroundTint != null)
        {
            // Pattern, eraser, sticker and wand get the yellow background; every other type gets a
            // shade derived from c.
            if(Type == ToolType.Pattern)
            {
                BackgroundTint.sprite = _defaultSprite;
                BackgroundTint.color = _defaultYellow;
            }
            else if (Type == ToolType.Eraser)
            {
                BackgroundTint.sprite = _defaultSprite;
                BackgroundTint.color = _defaultYellow;
            }
            else if(Type == ToolType.Sticker)
            {
                BackgroundTint.sprite = _defaultSprite;
                BackgroundTint.color = _defaultYellow;
            }
            else if(Type == ToolType.Wand)
            {
                BackgroundTint.sprite = _defaultSprite;
                BackgroundTint.color = _defaultYellow;
            }
            else
            {
                BackgroundTint.sprite = _defaultSprite;
                BackgroundTint.color = GetBackgroundShade(c);
            }
        }
    }

    private void ToggleHighlight(bool selected)
    {
        Highlight.SetActive(selected);

        // Selected frames turn green (0.25, 0.8, 0.5) with full alpha and go back to white when
        // unselected.
        var color = Color.white;
        if (Type == ToolType.Eraser || Type == ToolType.Pattern || Type == ToolType.Sticker || Type == ToolType.Wand)
        {
            color = selected ? new Color(.25f, .8f, .5f, 1f) : Color.white;
        }
        else
        {
            color = selected ? new Color(.25f, .8f, .5f) : Color.white;
        }

        Frame.color = color;
        FrameMask.color = color;
    }

    public void SetImage(Sprite image)
    {
        // Does nothing until a prefab has supplied ToolTint; the sprite is then shown untinted.
        if(ToolTint != null)
        {
            ToolTint.sprite = image;
            ToolTint.color = Color.white;
        }
    }

    public void Activate()
    {

    }

    public void Deactivate()
    {

    }

    /// <summary>
    /// Colors with grayscale above 0.25 are squared per channel, so (1, 0.5, 0.5) becomes (1, 0.25,
    /// 0.25). Dark colors stay as they are for crayons. For other types each channel is raised by
    /// 60% with a 0.2 floor, so (0.2, 0, 0.1) becomes (0.32, 0.2, 0.2).
    /// </summary>
    private Color GetBackgroundShade(Color c)
    {
        var grey = c.grayscale;
        var shade = Color.white;

        if (grey > .25f)
        {
            // Color multiplication is per channel, alpha included, so an opaque c stays opaque.
            shade = c * c;
        }
        else if (Type == ToolType.Crayon)
        {
            shade = c;
        }
        else
        {
            var scale = .6f;
            var r = Mathf.Max(c.r + (c.r * scale), .2f);
            var g = Mathf.Max(c.g + (c.g * scale), .2f);
            var b = Mathf.Max(c.b + (c.b * scale), .2f);
            shade = new Color(r, g, b, 1f);
        }

        return shade;
    }

    private Color GetLighterShade(Color c)
    {
        var r = Mathf.Lerp(c.r, 1, .25f);
        var g = Mathf.Lerp(c.g, 1, .25f);
        var b = Mathf.Lerp(c.b, 1, .25f);

        var shade = new Color(r, g, b, 1);

        return shade;
    }
}
