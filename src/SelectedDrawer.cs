/*
 * Shows the tool currently in use. Activate maps each tool type to a prefab name from ToolsData,
 * SelectTool swaps the displayed tool prefab behind a slide animation, and SelectColor recolours
 * it the same way. _currentColor carries the chosen colour so that a newly loaded tool is tinted
 * with it, and _changingColor blocks ToggleOpen while a colour slide runs. Opening and closing
 * finish at once, without animation.
 */
using System.Collections.Generic;
using Red;
using UnityEngine;

public class SelectedDrawer : ColoringDrawer
{
    public ToolType Selected;
    public RectTransform ToolContainer;

    private Dictionary<ToolType, string> Tools = new Dictionary<ToolType, string>();

    private GameObject _selectedTool;

    private bool _changingColor;
    private Color _currentColor;

    protected override void Reset(DialogController ctrl)
    {
        Frame.anchoredPosition = new Vector2(0, 0);
    }
    
    public override void Activate()
    {
        ToolsData data = Managers.DataHub.GetData<ToolsData>();
        
        for(int i = 0; i < data.Tools.Count; ++i)
        {
            // The stored integer is cast straight to the enum, so the ToolsData values must match
            // ToolType members.
            ToolType type = (ToolType) data.Tools[i].ToolType;
            Tools.Add(type, data.Tools[i].Asset);
        }
        
        base.Activate();
    }
    
    protected override void HandleOpen()
    {
        Opened();
    }
    
    protected override void HandleClose()
    {
        Closed();
    }

    public void SetCurrentColor(SwatchData sd)
    {
        Color color;
        // Swatch colours are stored as hex strings without the leading '#', which is added here
        // before parsing.
        ColorUtility.TryParseHtmlString("#" + sd.Color, out color);
        _currentColor = color;
    }

    public void SelectTool(ToolType tool)
    {
        if (!Tools.ContainsKey(tool))
        {
            return;
        }
        
        // Prefabs are looked up by name under Coloring/BrushToolPrefabs in a Resources folder. A
        // missing prefab is logged and the current tool stays.
        var resource = Resources.Load("Coloring/BrushToolPrefabs/" + Tools[tool]) as GameObject;
        
        if (resource == null)
        {
            Debug.LogWarning("The tool: " + tool + " does not have a prefab: " + Tools[tool] + " in Resources.");
            return;
        }
        
        // The new tool is created hidden at x 260 inside the container and only becomes visible in
        // the tween callback.
        var toolObj = Instantiate(resource, Vector3.zero, Quaternion.identity);
        toolObj.transform.SetParent(ToolContainer, false);
        var toolMod = toolObj.GetComponent<Tool_Module>();
        
        toolMod.Rect.anchoredPosition = new Vector2(260, 0);
        toolObj.SetActive(false);
        
        RedTween.Set s = RedTween.CreateSet("changeTool");
        // One track slides the container 300 to the right and, when it finishes, destroys the old
        // tool, shows the new one and tints it. The other track slides the container 300 back, so
        // it ends where it started.
        s.Track().AddUIMoveBy(ToolContainer, new Vector3(300, 0, 0), .3f, EaseType.EaseInQuad, () =>
        {
            if (_selectedTool != null)
            {
                Destroy(_selectedTool);
            }
            
            toolObj.SetActive(true);
            _selectedTool = toolObj;
            toolMod.SetColor(_currentColor);
        });
        s.Track().AddUIMoveBy(ToolContainer, new Vector3(-300, 0, 0), .5f, EaseType.EaseOutQuad);
        s.Play();
    }
    
    public void SelectColor(SwatchData swatch)
    {
        RedTween.Set s = RedTween.CreateSet("changeTool");
        _changingColor = true;
        // The colour is only parsed and stored when a tool is held. With no tool, _currentColor
        // keeps its old value.
        s.Track().AddUIMoveBy(ToolContainer, new Vector3(300, 0, 0), .2f, EaseType.EaseInQuad, () =>
        {
            if (_selectedTool != null)
            {
                var mod = _selectedTool.GetComponent<Tool_Module>();

                Color c;
                ColorUtility.TryParseHtmlString("#" + swatch.Color, out c);
                _currentColor = c;
                mod.SetColor(c);
            }
        });
        s.Track().AddUIMoveBy(ToolContainer, new Vector3(-300, 0, 0), .35f, EaseType.EaseOutBack);
        s.SetEndAction(EndColorChange);
        s.Play();
    }
    
    public void SelectSticker(StickerItem sticker)
    {
    }

    private void EndColorChange()
    {
        _changingColor = false;
    }
    
    public void ToggleOpen()
    {
        if (_changingColor)
        {
            return;
        }
        
        Debug.Log("Toggle");
    }
}
