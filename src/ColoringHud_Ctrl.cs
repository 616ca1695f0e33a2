/*
 * Runs the coloring screen's tool bar. Signals for tool, colour, pattern, effect, stamp and
 * sticker choices arrive here and are applied to a single Tool_Module, which is rebuilt each time
 * a tool is chosen. OnInitialize registers the listeners and OnTerminate removes the same eight.
 * OnEnter picks default items and then sends a tool signal before a colour signal, because colour
 * handling needs a module. Three timestamps measure how long the tool, its current sub-item and
 * the colour stay in use, and changes, exit and app pause log those times as analytics events.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Red;

public class ColoringHud_Ctrl : DialogController
{
    public RectTransform ToolContainer;
    public RectTransform Rect;

    public GameObject RedoBtn;
    public GameObject UndoBtn;

    private SimpleStates _state;

    // selected data

    public ToolType SelectedTool { get { return _selectedTool; } }

    /// <summary>
    /// Tool whose module currently sits in ToolContainer; the analytics on exit and pause read it.
    /// </summary>
    private ToolType _selectedTool;
    private Tool_Module _selectedModule;

    private SwatchData _defaultSwatch;

    private StampItem _defaultStamp;

    private SwatchData _selectedColorData;
    private Color _selectedColor;
    public SwatchData SelectedColorData { get { return _selectedColorData; } }
    public Color SelectedColor { get { return _selectedColor; } }

    private UndoManager _undo;

    /// <summary>
    /// Main brush id per tool type, filled in OnInitialize and sent as a SelectBrush signal when
    /// that tool is chosen.
    /// </summary>
    private Dictionary<ToolType, string> _defaultBrushes = new Dictionary<ToolType, string>();

    /// <summary>
    /// Time.time values marking when the current tool, sub-item and colour were picked; logged
    /// durations are measured from them.
    /// </summary>
    private float _selectedToolTimeStamp;
    private float _selectedSubToolTimeStamp;
    private float _selectedColorTimeStamp;

    public string SelectedPattern   { get; set; }
    public string SelectedEffect    { get; set; }
    public string SelectedStamp     { get; set; }
    public string SelectedSticker   { get; set; }

    /// <summary>
    /// Both are set through SetToolExclusions; _showUndo is read only in OnInitialize.
    /// </summary>
    private List<string> _toolExclusions;
    private bool _showUndo = true;

    #region DialogController implementation
    protected override bool OnInitialize()
    {
        // Parks the tool bar 400 units down so that the slide in OnEnter brings it up.
        MoveBy(ToolContainer.gameObject, new Vector3(0f, -400f, 0f));

        LoadDefaultSelections();

        ToolsData toolsData = Managers.DataHub.GetData<ToolsData>();
        for (int i = 0; i < toolsData.Tools.Count; i++)
        {
            // Skips non-brush tools that name a main brush; brushes, and non-brush tools with an
            // empty id, are kept. A tool type listed twice would make Add throw.
            if (!toolsData.Tools[i].IsBrush && !string.IsNullOrEmpty(toolsData.Tools[i].MainBrushId)) continue;

            string brush = toolsData.Tools[i].MainBrushId;
            _defaultBrushes.Add((ToolType)toolsData.Tools[i].ToolType, brush);
        }

        Signal.AddListener<ToolType>(SignalType.SelectColoringTool, HandleToolSelection);
        Signal.AddListener<SwatchData>(SignalType.SelectColor, HandleColorSelection);
        Signal.AddListener<SwatchData>(SignalType.SelectStampColor, HandleColorSelection);
        Signal.AddListener(SignalType.UndoItemAdded, DeactivateRedo);
        Signal.AddListener<string>(SignalType.SelectPattern, HandlePatternSelection);
        Signal.AddListener<EffectItem>(SignalType.SelectEffect, HandleEffectSelect);
        Signal.AddListener<StampItem>(SignalType.SelectStamp, HandleStampSelection);
        Signal.AddListener<StickerItem, Vector2>(SignalType.SelectSticker, HandleStickerSelection);

        // Redo starts hidden and is shown only after an undo.
        RedoBtn.SetActive(false);

        if (!_showUndo) UndoBtn.SetActive(false);

        return true;
    }
    protected override void OnTerminate()
    {
        Signal.RemoveListener<ToolType>(SignalType.SelectColoringTool, HandleToolSelection);
        Signal.RemoveListener<SwatchData>(SignalType.SelectColor, HandleColorSelection);
        Signal.RemoveListener<SwatchData>(SignalType.SelectStampColor, HandleColorSelection);
        Signal.RemoveListener(SignalType.UndoItemAdded, DeactivateRedo);
        Signal.RemoveListener<string>(SignalType.SelectPattern, HandlePatternSelection);
        Signal.RemoveListener<EffectItem>(SignalType.SelectEffect, HandleEffectSelect);
        Signal.RemoveListener<StampItem>(SignalType.SelectStamp, HandleStampSelection);
        Signal.RemoveListener<StickerItem, Vector2>(SignalType.SelectSticker, HandleStickerSelection);
    }

    protected override void OnEnter()
    {
        _defaultSwatch = Managers.DataHub.GetData<ColorsData>().Colors[39];

        string defaultStamp = Managers.DataHub.GetData<StampsData>().Stamps[0].Id;
        _defaultStamp = Managers.Inventory.GetItem<StampItem>(InvType.Stamp, defaultStamp, false);
        SelectedStamp = defaultStamp;

        string defaultSticker = Managers.DataHub.GetData<StickersData>().Stickers[0].Id;
        StickerItem defaultStickerItem = Managers.Inventory.GetItem<StickerItem>(InvType.Sticker, defaultSticker, false);
        SelectedSticker = defaultSticker;

        string defaultEffect = Managers.DataHub.GetData<EffectsData>().Effects[0].Id;
        EffectItem defaultEffectItem = Managers.Inventory.GetItem<EffectItem>(InvType.Effect, defaultEffect, false);
        SelectedEffect = defaultEffect;

        // The tool goes first because HandleColorSelection ignores colours while no module exists.
        Signal.Send<ToolType>(SignalType.SelectColoringTool, ToolType.Crayon);
        Signal.Send<SwatchData>(SignalType.SelectColor, _defaultSwatch);

        SlideUp(ToolContainer.gameObject, 400.0f, 0.25f, Entered, 0.0f, EaseType.EaseOutQuart);
    }

    /// <summary>
    /// Logs the tool, sub-item and colour durations before sliding away.
    /// </summary>
    protected override void OnExit()
    {
        AnalyticsToolDeselectHelper();
        AnalyticsLogItemUsed(AnalyticsStrings.COLOR_USED, _selectedColorData.Name, Time.time - _selectedColorTimeStamp);
        SlideDown(ToolContainer.gameObject, 400.0f, 0.25f, Exited, 0.0f, EaseType.EaseOutQuad);
    }

    /// <summary>
    /// Skipped in the editor. Pausing logs durations up to now, and resuming resets all three
    /// timestamps so time away is not counted. For example, a colour picked at 10s and paused at
    /// 30s logs 20s, and after resuming at 100s counting restarts from 100.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        if (Application.isEditor) return;

        Debug.Log("~~~> App Pause: " + pause);
        if (pause)
        {
            AnalyticsToolDeselectHelper();
            AnalyticsLogItemUsed(AnalyticsStrings.COLOR_USED, _selectedColorData.Name, Time.time - _selectedColorTimeStamp);
        }
        else
        {
            _selectedToolTimeStamp = _selectedSubToolTimeStamp = _selectedColorTimeStamp = Time.time;
        }
    }

    private void LoadDefaultSelections()
    {
        SelectedPattern = "0";
    }
    #endregion

    #region General
    /// <summary>
    /// Call this before the dialog initializes if showUndo is to hide the undo button; the
    /// exclusions are passed on each time the tool box opens.
    /// </summary>
    public void SetToolExclusions(List<string> exclusions, bool showUndo)
    {
        _toolExclusions = exclusions;
        _showUndo = showUndo;
    }

    public void OpenToolBox(BtnUtil btn)
    {
        StartCoroutine(Managers.DialogManager.ShowAsync<ColoringTools_Ctrl>("ColoringToolsDialog", "Perspective", ToolsSetUp));

        SurfaceManager surfManager = Managers.LocationManager.FindSurfaceManager();
        if (surfManager != null)
        {
            surfManager.Stickers.DeselectSticker();
        }

        Signal.Send(SignalType.ColoringToolsOpened);
    }

    /// <summary>
    /// Setup callback for the tools dialog, handing it the current colour and the exclusions.
    /// </summary>
    private void ToolsSetUp(ColoringTools_Ctrl ctrl)
    {
        ctrl.SelectedColor = _selectedColor;
        ctrl.SetToolExclusions(_toolExclusions);
    }

    /// <summary>
    /// Colours that arrive before any tool are dropped. The first colour starts its timer. A
    /// different colour logs the previous one's time and restarts the timer, while the same colour
    /// again keeps counting.
    /// </summary>
    private void HandleColorSelection(SwatchData color)
    {
        if (_selectedModule == null) return;

        if (_selectedColorData == null)
        {
            _selectedColorTimeStamp = Time.time;
        }
        else if (_selectedColorData.Color != color.Color)
        {
            AnalyticsLogItemUsed(AnalyticsStrings.COLOR_USED, _selectedColorData.Name, Time.time - _selectedColorTimeStamp);
            _selectedColorTimeStamp = Time.time;
        }

        _selectedColorData = color;
        // Swatch colours are stored without the leading '#' that the parse needs, so "1a2b3c" is
        // parsed as "#1a2b3c".
        ColorUtility.TryParseHtmlString("#" + _selectedColorData.Color, out _selectedColor);

        _selectedModule.SetColor(_selectedColor);
        SetActiveToolColor();
    }

    /// <summary>
    /// Replaces the module even when the same tool is chosen again, but logs tool analytics only
    /// when the tool changes.
    /// </summary>
    private void HandleToolSelection(ToolType tool)
    {
        if (_selectedModule != null)
        {
            if (_selectedTool != tool)
            {
                AnalyticsToolDeselectHelper();
            }

            DestroyModule(_selectedModule);
            _selectedModule = null;
        }

        _selectedTool = tool;
        // The module is loaded by a name built from the enum, so ToolType.Crayon loads
        // "Tool_Crayon".
        _selectedModule = AddModule<Tool_Module>("Tool_" + tool.ToString(), ToolContainer.gameObject);

        if (tool == ToolType.Stamp)
        {
            _selectedModule.SetUpStamp();
        }
        else if (tool == ToolType.Sticker)
        {
            _selectedModule.SetUpSticker();
        }
        else if (tool == ToolType.Wand)
        {
            _selectedModule.SetUpWand();
        }
        else if (tool == ToolType.Pattern)
        {
            _selectedModule.SetUpPattern();
        }

        // A fresh module takes the current colour and starts inactive and unselected.
        _selectedModule.SetColor(_selectedColor);
        _selectedModule.Deactivate();
        _selectedModule.Unselect();

        // Both timers restart because any sub-item choice belonged to the previous module.
        _selectedToolTimeStamp = _selectedSubToolTimeStamp = Time.time;
        _selectedToolTimeStamp = Time.time;

        // Only tools kept in _defaultBrushes with a non-empty id trigger a SelectBrush signal.
        if (!_defaultBrushes.ContainsKey(tool)) return;

        bool selected = !string.IsNullOrEmpty(_defaultBrushes[tool]);

        if (selected)
        {
            Signal.Send<string>(SignalType.SelectBrush, _defaultBrushes[tool]);
        }
    }

    /// <summary>
    /// An empty id only restarts the sub-tool timer. A pattern found in the inventory is logged
    /// under its own name with the time since the last sub-tool change, then applied to the module.
    /// </summary>
    private void HandlePatternSelection(string id)
    {
        SelectedPattern = id;

        if (!string.IsNullOrEmpty(SelectedPattern))
        {
            PatternItem item = Managers.Inventory.GetItem<PatternItem>(InvType.Pattern, SelectedPattern, false);
            if (item != null)
            {
                AnalyticsLogItemUsed(AnalyticsStrings.PATTERN_USED, item.Name, Time.time - _selectedSubToolTimeStamp);
                _selectedSubToolTimeStamp = Time.time;
                _selectedModule.SetPattern(item);
            }
        }
        else
        {
            _selectedSubToolTimeStamp = Time.time;
        }

        SetActiveToolColor();
    }

    private void HandleEffectSelect(EffectItem effect)
    {
        // The id is kept even when no module exists, so the choice is still there for analytics
        // and later tools.
        SelectedEffect = effect.Id;
        if (_selectedModule != null)
        {
            _selectedModule.SetEffect(effect);
        }
    }

    /// <summary>
    /// Compares the stamp already held with the new one. A different stamp logs the old one's time
    /// and restarts the timer, the same stamp keeps counting, and with none held the timer simply
    /// starts.
    /// </summary>
    private void HandleStampSelection(StampItem stamp)
    {
        if (!string.IsNullOrEmpty(SelectedStamp))
        {
            StampItem item = Managers.Inventory.GetItem<StampItem>(InvType.Stamp, SelectedStamp, false);
            if (item.Id != stamp.Id)
            {
                AnalyticsLogItemUsed(AnalyticsStrings.STAMP_USED, item.Name, Time.time - _selectedSubToolTimeStamp);
                _selectedSubToolTimeStamp = Time.time;
            }
        }
        else
        {
            _selectedSubToolTimeStamp = Time.time;
        }

        SelectedStamp = stamp.Id;
    }

    /// <summary>
    /// Follows the same rule as stamps, for stickers; the Vector2 argument is not used here.
    /// </summary>
    private void HandleStickerSelection(StickerItem sticker, Vector2 pos)
    {
        if (!string.IsNullOrEmpty(SelectedSticker))
        {
            StickerItem item = Managers.Inventory.GetItem<StickerItem>(InvType.Sticker, SelectedSticker, false);
            if (item.Id != sticker.Id)
            {
                AnalyticsLogItemUsed(AnalyticsStrings.STICKER_USED, item.Name, Time.time - _selectedSubToolTimeStamp);
                _selectedSubToolTimeStamp = Time.time;
            }
        }
        else
        {
            _selectedSubToolTimeStamp = Time.time;
        }

        SelectedSticker = sticker.Id;
    }

    private void SetActiveToolColor()
    {
        _selectedModule.SetColor(_selectedColor);
    }
    #endregion

    /// <summary>
    /// Shrinks the redo button through a tween set, then hides it and restores its scale so it
    /// appears at full size when an undo shows it again.
    /// </summary>
    private void DeactivateRedo()
    {
        RedTween.Set set = RedTween.CreateSet("redo");
        set.Track(0, true).AddScaleTo(RedoBtn, Vector3.one, 0.1f);
        set.Track(0, true).AddScaleTo(RedoBtn, Vector3.one * 0.2f, 0.06f);

        set.SetEndAction(() =>
        {
            RedoBtn.SetActive(false);
            RedoBtn.transform.localScale = Vector3.one;
        });

        set.Play();
    }

    #region Undo/Redo
    /// <summary>
    /// Any undo makes a redo possible, so the button is shown at once.
    /// </summary>
    public void HandleUndo(BtnUtil btn)
    {
        Signal.Send(SignalType.Undo);
        RedoBtn.SetActive(true);
    }

    /// <summary>
    /// After redoing, hides the button once the surface reports nothing left to redo, stopping the
    /// tap animation first.
    /// </summary>
    public void HandleRedo(BtnUtil btn)
    {
        Signal.Send(SignalType.Redo);

        SurfaceManager surfManager = Managers.LocationManager.FindSurfaceManager();
        if (surfManager != null && !surfManager.RedoAvailable)
        {
            btn.KillAnimation();
            DeactivateRedo();
        }
    }
    #endregion

    #region Refresh
    public void HandleRefresh()
    {
        Signal.Send(SignalType.RefreshColoringPage);
    }
    #endregion

    #region Analytics
    /// <summary>
    /// Each event carries the item name plus the time and session parameters that the analytics
    /// manager adds.
    /// </summary>
    private void AnalyticsLogItemUsed(string eventName, string itemName, float timeSpent)
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add(AnalyticsStrings.name, itemName);
        Managers.AnalyticsManager.AddTimeParameters(dict, timeSpent);
        Managers.AnalyticsManager.AddSessionParameters(dict);

        Managers.AnalyticsManager.LogEvent(eventName, dict);
    }

    /// <summary>
    /// For sticker, stamp and pattern tools, first logs the current sub-item's time; then logs the
    /// tool's own time for every tool.
    /// </summary>
    private void AnalyticsToolDeselectHelper()
    {
        switch (_selectedTool)
        {
            case ToolType.Sticker:
                {
                    if (!string.IsNullOrEmpty(SelectedSticker))
                    {
                        StickerItem item = Managers.Inventory.GetItem<StickerItem>(InvType.Sticker, SelectedSticker, false);
                        AnalyticsLogItemUsed(AnalyticsStrings.STICKER_USED, item.Name, Time.time - _selectedSubToolTimeStamp);
                    }
                }

                break;
            case ToolType.Stamp:
                {
                    if (!string.IsNullOrEmpty(SelectedStamp))
                    {
                        StampItem item = Managers.Inventory.GetItem<StampItem>(InvType.Stamp, SelectedStamp, false);
                        AnalyticsLogItemUsed(AnalyticsStrings.STAMP_USED, item.Name, Time.time - _selectedSubToolTimeStamp);
                    }
                }
                break;
            case ToolType.Pattern:
                {
                    if (!string.IsNullOrEmpty(SelectedPattern))
                    {
                        PatternItem item = Managers.Inventory.GetItem<PatternItem>(InvType.Pattern, SelectedPattern, false);
                        AnalyticsLogItemUsed(AnalyticsStrings.PATTERN_USED, item.Name, Time.time - _selectedSubToolTimeStamp);
                    }
                }
                break;
        }

        AnalyticsLogItemUsed(AnalyticsStrings.TOOL_USED, _selectedTool.ToString(), Time.time - _selectedToolTimeStamp);
    }
    #endregion

    public void ClickTest(Vector3 pos)
    {
        Debug.Log("Click at : " + pos);
    }
}
