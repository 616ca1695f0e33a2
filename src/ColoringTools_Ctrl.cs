/*
 * Runs the coloring tools box: a lid that animates open, a scroll of tool items, and a swatch
 * drawer matching the selected tool. Initialization reads the default color and tool data, loads
 * the tool scroll, and subscribes to the selection signals that OnTerminate unsubscribes. Entering
 * is deferred: a flag set in OnInitialize or OnEnter makes Update run PsuedoOnEnter on the next
 * frame, which plays the open animation and opens the drawer for the current tool. Most selections
 * hide the dialog, while dragging a sticker slides the box away and marks it hidden, so the next
 * OnExit completes without animating again.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class ColoringTools_Ctrl : DialogController {

	/// <summary>
	/// True while the open-lid lip is shown instead of the lid top; the lid step functions swap
	/// them as the tilt crosses 30 degrees.
	/// </summary>
	private bool _showingLip;
	
	/// <summary>
	/// The tween set currently playing; each enter, exit or slide-out replaces it.
	/// </summary>
	Red.RedTween.Set _boxAnim;

	public RectTransform Rect;
	public RectTransform Box;
	
	public RectTransform LidFront;
	public RectTransform LidBack;
	public RectTransform SwatchDrawers;
	public RectTransform BoxFront;
	public GameObject LidTop;
	public GameObject LidLip;
	
	public Image BoxBack;
	public Image LidLeft;
	public Image LidRight;
	public Image LidInnerBack;
	public Image LidInnerTop;
	public Image BackgroundImg;
	public GameObject BackgroundButton;

	public InfiniteScroll ToolsScroll;

	public RectTransform CloseButton;

	private SwatchData _defaultSwatch;
	/// <summary>
	/// Created in OnInitialize; nothing in the shown code reads or writes its entries.
	/// </summary>
	private Dictionary<ColorDrawer, int> DrawerIndex;

	private ToolItem _selectedTool;
	private Color _selectedColor;

	private BaseData[] _toolItems;
	private ToolsData _toolsData;

	private ColoringDrawer _activeDrawer;

	/// <summary>
	/// The long screen side divided by the short one, so it is 1 or more whatever the orientation.
	/// </summary>
	private float _aspect = 1;

	/// <summary>
	/// Set by SlideOut after the box has already animated away, so OnExit can call Exited without a
	/// second close animation.
	/// </summary>
	private bool _hidden = false;

	/// <summary>
	/// Maps each tool type to its main brush id; Dictionary.Add rejects a second entry for the same
	/// tool type.
	/// </summary>
	private Dictionary<ToolType, string> _defaultBrushes = new Dictionary<ToolType, string>();

	/// <summary>
	/// When set, Update runs PsuedoOnEnter on the next frame and clears it.
	/// </summary>
	private bool _doPsuedoOnEnter = false;

	private bool _fullyInitialized = false;

	/// <summary>
	/// Tool ids left out of the scroll; they are applied only when LoadTools runs.
	/// </summary>
	private List<string> _toolExcludes;

	/// <summary>
	/// Passed to the next drawer opened so it can show that item as selected; a tool change clears
	/// it.
	/// </summary>
	private string _lastSelected;

	public float Aspect { get { return _aspect; } }

	//----------------------------------------

	public ToolType SelectedTool { get { return _selectedTool.Type; } }

	public Color SelectedColor { get { return _selectedColor; } set { _selectedColor = value; } }

	//-------------------------------------------------------------------
	protected override bool OnInitialize () {
		// Layout depends on screen shape, so it is set before the box is pushed 800 units down for
		// the open animation.
		AdjustForPerspective();
		
		LidFront.localEulerAngles = new Vector3(0,0,0);
		LidBack.localEulerAngles = new Vector3(0,0,0);
		
		MoveBy(Box.gameObject, new Vector2(0, -800));
		BackgroundImg.color = new Color(1,1,1,0);
		
		DrawerIndex = new Dictionary<ColorDrawer, int>();
		
		// The swatch at index 18 of the color data is the default, so that list needs at least 19
		// entries; its hex string is parsed into the starting color.
		_defaultSwatch = Managers.DataHub.GetData<ColorsData>().Colors[18];
		ColorUtility.TryParseHtmlString("#" + _defaultSwatch.Color, out _selectedColor);
		
		_toolsData = Managers.DataHub.GetData<ToolsData>();
		
		// Runs after the tools data is loaded and before the signals are subscribed.
		LoadTools();

		for(int i = 0; i < _toolsData.Tools.Count; ++i) {
			if(_toolsData.Tools[i].IsBrush || string.IsNullOrEmpty(_toolsData.Tools[i].MainBrushId)) {
				string id = _toolsData.Tools[i].MainBrushId;
				_defaultBrushes.Add((ToolType)_toolsData.Tools[i].ToolType, id);
			}
		}


		// Each handler is removed again in OnTerminate, so the lists here and there must stay in
		// step.
		Signal.AddListener<ToolType>( SignalType.SelectColoringTool, HandleToolSelection, true );
		Signal.AddListener<SwatchData>( SignalType.SelectColor, HandleColorSelection, true );
		Signal.AddListener<SwatchData>( SignalType.SelectStampColor, HandleStampColorSelection, true );
		Signal.AddListener<StickerItem, Vector2>( SignalType.SelectSticker, HandleStickerSelection, true );
		Signal.AddListener<StickerItem>( SignalType.DragSticker, HandleStickerDragOut, true );
		Signal.AddListener<StampItem>( SignalType.SelectStamp, HandleStampSelection, true );
		Signal.AddListener<string>( SignalType.SelectPattern, HandlePatternSelection, true );
		Signal.AddListener<EffectItem>( SignalType.SelectEffect, HandleEffectSelect, true );
		

		// The first entry after initialization is driven from Update rather than OnEnter, which
		// only sets the flag again once _fullyInitialized is true.
		_doPsuedoOnEnter = true;
		_fullyInitialized = true;
		return(true);
	}

	private void AdjustForPerspective() {
		_aspect = 1;

		// For example, 1920x1080 gives 1.78, above the 1.35 threshold, so the box sits at -50 and
		// the front and drawers move to their deeper positions; 1024x768 gives 1.33 and keeps the
		// box at -100.
		if(Screen.width > Screen.height) {
			_aspect = (float)Screen.width / (float)Screen.height;
		}
		else {
			_aspect = (float)Screen.height / (float)Screen.width;
		}

		Box.anchoredPosition = new Vector2(0, -100f);
		if(_aspect > 1.35) {
			Box.anchoredPosition = new Vector2(0, -50f);
			BoxFront.anchoredPosition3D = new Vector3(0, 0, -100);
			SwatchDrawers.anchoredPosition3D = new Vector3(0, -30, -540);
		}
	}
	
	//-------------------------------------------------------------------
	protected override void OnTerminate () {

		Signal.RemoveListener<ToolType>( SignalType.SelectColoringTool, HandleToolSelection);
		Signal.RemoveListener<SwatchData>( SignalType.SelectColor, HandleColorSelection);
		Signal.RemoveListener<SwatchData>( SignalType.SelectStampColor, HandleStampColorSelection);
		Signal.RemoveListener<StickerItem, Vector2>( SignalType.SelectSticker, HandleStickerSelection);
		Signal.RemoveListener<StickerItem>( SignalType.DragSticker, HandleStickerDragOut);
		Signal.RemoveListener<StampItem>( SignalType.SelectStamp, HandleStampSelection);
		Signal.RemoveListener<string>( SignalType.SelectPattern, HandlePatternSelection);
		Signal.RemoveListener<EffectItem>( SignalType.SelectEffect, HandleEffectSelect);
	}
	
	//-------------------------------------------------------------------
	private void LoadTools() {
		// The full inventory tool list is fetched on every load, and any exclusions are filtered
		// out again each time.
		_toolItems = Managers.Inventory.GetItemList<ToolItem>(InvType.Tool);
		
		// Each tool is kept unless its id matches an exclusion; the order of the remaining tools
		// is preserved.
		if(_toolExcludes != null && _toolExcludes.Count > 0) {
			List<BaseData> items = new List<BaseData>();
			for(int i = 0; i < _toolItems.Length; ++i) {
				bool found = false;
				for(int j = 0; j < _toolExcludes.Count; ++j) {
					if(_toolItems[i].Id == _toolExcludes[j]) {
						found = true;
						break;
					}
				}

				if(!found) {
					items.Add(_toolItems[i]);
				}
			}
			_toolItems = items.ToArray();
		}
		string id = "Tool_Swatch";

		// The default tool must be chosen before SetItems, which receives it as the starting item.
		LoadDefaultTool();
		ToolsScroll.SetSpacing(340f);
		ToolsScroll.SetItems(_toolItems, this, id, _selectedTool);
	}

	private void LoadDefaultTool() {
		// The HUD's current tool becomes the preselected item; if the HUD is missing or no tool
		// matches, _selectedTool keeps its previous value.
		ColoringHud_Ctrl hud = Managers.DialogManager.GetDialog<ColoringHud_Ctrl>("ColoringHud");
		if(hud != null) {
			ToolType defTool = hud.SelectedTool;
			
			for(int i = 0; i < _toolItems.Length; ++i) {
				ToolItem item = (ToolItem)_toolItems[i];
				
				if(item.Type == defTool) {
					_selectedTool = item;
					break;
				}
			}
		}
	}

	/// <summary>
	/// Takes effect only when LoadTools runs, which is during OnInitialize or on entry while the
	/// scroll is not yet initialized.
	/// </summary>
	public void SetToolExclusions(List<string> exclusions) {
		_toolExcludes = exclusions;
	}

	private void PsuedoOnEnter() {
		_hidden = false;
		BackgroundButton.SetActive(true);
		LidLip.SetActive(false);
		LidTop.SetActive(true);
		_showingLip = false;

		// The close button starts 200 below its place and the third track raises it by 200 after a
		// 0.4s wait.
		CloseButton.anchoredPosition = new Vector2(0, -200);
		Debug.Log("Enter Coloring Tools");
		
		_boxAnim = Red.RedTween.CreateSet("AnimateIn");
		
		// Three tracks run in parallel: the box rises 800, the lid opens over 0.75s, and the close
		// button moves in; Entered fires when the set finishes.
		_boxAnim.Track(0).AddUIMoveBy(Box, new Vector3(0,800,0), 0.5f, Red.EaseType.EaseOutQuart);
		_boxAnim.Track(1).AddStepFunction(LidOpenUpdate, 0.75f, Red.EaseType.EaseOutCubic);
		_boxAnim.Track(2).AddWait(0.4f).AddUIMoveBy(CloseButton, new Vector3(0, 200, 0), 0.35f, Red.EaseType.EaseOutQuad);
		_boxAnim.SetEndAction(Entered);
		_boxAnim.Play();
		
		// Opening the drawer dereferences _selectedTool, so a tool must have been chosen by this
		// point.
		OpenSwatchDrawer(_selectedTool.Type);

		// An initialized scroll is only reset to the current tool; otherwise it is loaded from
		// scratch, which also reapplies exclusions.
		if(ToolsScroll.Initialized) {
			ToolsScroll.ResetItems(_selectedTool);
		}
		else {
			LoadTools();
		}

		ToolsScroll.SettleOnStartItem(800f, 1.5f, null);

		Managers.SoundManager.PlaySound(SoundId.Coloring_BoxOpen);		
	}
	
	//-------------------------------------------------------------------
	protected override void OnEnter () {
		// Re-arms the deferred entry for every later entry once initialization has finished.
		if(!_doPsuedoOnEnter && _fullyInitialized) {
			_doPsuedoOnEnter = true;
		}

		Managers.Game.Surface.DisablePinch();
	}
	
	//-------------------------------------------------------------------
	protected override void OnExit () {
		Debug.Log("Exit Coloring Tools");
		Managers.Game.Surface.EnablePinch();
		BackgroundButton.SetActive(false);
		
		// The open drawer is closed without waiting for its close to finish.
		if(_activeDrawer != null) {
			_activeDrawer.Close();
			_activeDrawer = null;
		}

		// After SlideOut the box is already off screen, so exit completes at once and the hidden
		// flag is cleared.
		if(_hidden) {
			_hidden = false;
			Exited();
			return;
		}
		
		_boxAnim = Red.RedTween.CreateSet("AnimateOut");
		
		// The 0.5s wait extends track 0 so the set, and thus Exited, runs past the 0.5s lid close.
		_boxAnim.Track(0).AddUIMoveBy(Box, new Vector3(0,-800,0), 0.4f, Red.EaseType.EaseInQuart);
		_boxAnim.Track(0).AddWait(0.5f);
		_boxAnim.Track(1).AddStepFunction(LidCloseUpdate, 0.5f, Red.EaseType.EaseInOutCubic);
		_boxAnim.Track(2).AddUIMoveBy(CloseButton, new Vector3(0, -200, 0), 0.25f, Red.EaseType.EaseOutQuad);
		_boxAnim.SetEndAction(Exited);
		_boxAnim.Play();

		Managers.SoundManager.PlaySound(SoundId.Coloring_BoxClose);	
	}

	private void SlideOut() {
		// Same motion as the OnExit animation, but with no end action and no close-button move;
		// OnExit later finishes the exit because _hidden is set.
		_hidden = true;
		_boxAnim = Red.RedTween.CreateSet("AnimateOut");
		
		_boxAnim.Track(0).AddUIMoveBy(Box, new Vector3(0,-800,0), 0.4f, Red.EaseType.EaseInQuart);
		_boxAnim.Track(0).AddWait(0.5f);
		_boxAnim.Track(1).AddStepFunction(LidCloseUpdate, 0.5f, Red.EaseType.EaseInOutCubic);
		_boxAnim.Play();

		Managers.SoundManager.PlaySound(SoundId.Coloring_BoxClose);	
	}

	public void SetSelected(string id) {
		_lastSelected = id;
	}
	
	//-------------------------------------------------------------------
	private void HandleToolSelection ( ToolType tool ) {
		// Reselecting the current tool is ignored, so the drawer is not closed and reopened.
		if(_selectedTool != null && _selectedTool.Type == tool)
			return;

		StickersDrawer sDrawer = _activeDrawer as StickersDrawer;
		if(sDrawer != null) {
			sDrawer.HandleToolSelect();
		}

		Managers.SoundManager.PlaySound(SoundId.Coloring_ChangeTool);

		// Clears the remembered item so the new drawer opens with nothing preselected.
		_lastSelected = null;
		
		for(int i = 0; i < _toolsData.Tools.Count; ++i) {
			// The first tools-data entry with this type supplies the id used to fetch the
			// inventory item.
			if((int)tool == _toolsData.Tools[i].ToolType) {
				string id = _toolsData.Tools[i].Id;
				
				_selectedTool = Managers.Inventory.GetItem<ToolItem>(InvType.Tool, id, false);
				
				// The eraser has no drawer, so choosing it hides the tools dialog.
				if(tool == ToolType.Eraser) {
					Managers.DialogManager.Hide("ColoringToolsDialog");
				}
				else {
					OpenSwatchDrawer((ToolType)_toolsData.Tools[i].ToolType);
				}
				return;
			}
		}
	}
	
	//-------------------------------------------------------------------
	private void OpenSwatchDrawer(ToolType tool) {
		if(tool == ToolType.Eraser)
			return;

		// Tool types not listed below, such as brushes, fall back to the color drawer.
		ColorDrawer draw = ColorDrawer.Colors;
		switch(tool) {
		case ToolType.Pattern:
			draw = ColorDrawer.Patterns;
			break;
		case ToolType.Stamp:
			draw = ColorDrawer.Stamps;
			break;
		case ToolType.Wand:
			draw = ColorDrawer.Effects;
			break;
		case ToolType.Sticker:
			draw = ColorDrawer.Stickers;
			break;
		} 

		OpenSwatchDrawer(draw);
	}
	
	private void OpenSwatchDrawer(ColorDrawer drawer) {
		if(_activeDrawer != null) {
			// A drawer that is already open is closed first; the new one opens from the close
			// callback, so only one drawer is active at a time.
			_activeDrawer.Close(() => {
				_activeDrawer = null;
				OpenSwatchDrawer(drawer);
			});

			return;
		}

		// The module name is the enum name plus "Drawer", for example ColorDrawer.Stamps gives
		// "StampsDrawer".
		string drawerName = drawer + "Drawer";
		ColoringDrawer newDraw = AddModule<ColoringDrawer>(drawerName, SwatchDrawers.gameObject, Vector3.zero);

		if(newDraw != null) {
			_activeDrawer = newDraw;
			_activeDrawer.Open(_lastSelected);

			Managers.SoundManager.PlaySound(SoundId.Coloring_SwatchDrawer);
		}
		else {
			Debug.LogWarning("The Drawer: " + drawer + " does not exist.");
		}
	}
	
	//-------------------------------------------------------------------
	private void HandleColorSelection( SwatchData data ) {
		Managers.DialogManager.Hide("ColoringToolsDialog");

		Color col;
		// The swatch stores hex without a leading "#"; if parsing fails, col holds the default
		// color.
		ColorUtility.TryParseHtmlString("#" + data.Color, out col);
		
		_selectedColor = col;
	}

	private void HandleStampColorSelection( SwatchData data ) {
		Color col;
		ColorUtility.TryParseHtmlString("#" + data.Color, out col);
		
		_selectedColor = col;
		// Unlike other selections, a stamp color keeps the dialog open and refreshes the tool
		// scroll with the current tool.
		ToolsScroll.ResetItems(_selectedTool);
	}

	private void HandleStickerSelection( StickerItem sticker, Vector2 pos ) {
		if(_activeDrawer != null) {
			// Only a sticker drawer is told about the chosen sticker; the dialog hides either way.
			StickersDrawer draw = _activeDrawer as StickersDrawer;
			if(draw != null) {
				draw.HandleStickerSelect(sticker);
			}
		}
		Managers.DialogManager.Hide("ColoringToolsDialog");
	}

	private void HandleStampSelection( StampItem sticker ) {
		Managers.DialogManager.Hide("ColoringToolsDialog");
	}

	private void HandleStickerDragOut( StickerItem sticker ) {
		SlideOut();
	}

	private void HandlePatternSelection( string pattern ) {
		Managers.DialogManager.Hide("ColoringToolsDialog");
	}

	private void HandleEffectSelect( EffectItem effect ) {
		Managers.DialogManager.Hide("ColoringToolsDialog");
	}

	// Events----------------------------------------
	public void SelectCloseBox () {
		Managers.DialogManager.Hide("ColoringToolsDialog");
	}

	private void LidOpenUpdate(float percent) {
		// Percent 0 to 1 tilts both lids from 0 to 65 degrees; at percent 0.5 the tilt is 32.5,
		// past 30, so the lip replaces the top.
		float curTilt = Mathf.Lerp(0, 65, percent);
		LidFront.localEulerAngles = new Vector3(curTilt, 0, 0);
		LidBack.localEulerAngles = new Vector3(curTilt, 0, 0);
		
		if(!_showingLip && curTilt > 30) {
			LidLip.SetActive(true);
			LidTop.SetActive(false);
			_showingLip = true;
		}
		
		// Shading holds at its 0.4 values until percent passes 0.4; for example, the box back
		// starts at 0.1 + 0.9 * 0.4 = 0.46.
		float p = Mathf.Max(0.4f, percent);
		
		float bb = Mathf.Lerp(0.1f, 1, p);
		float li = Mathf.Lerp(0.1f, 0.9f, p);
		float side = Mathf.Lerp(0, 0.66f, p);
		float topIn = Mathf.Lerp(-0.2f, 0.54f, p);
		BoxBack.color = new Color(bb, bb, bb, 1);
		LidLeft.color = new Color(side, side, side, 1);
		LidRight.color = new Color(side, side, side, 1);
		LidInnerBack.color = new Color(li, li, li, 1);
		LidInnerTop.color = new Color(topIn, topIn, topIn, 1);
		      
		// The backdrop alpha alone follows the full percent, from 0 to 0.5.
		float backOp = Mathf.Lerp(0, 0.5f, percent);
		BackgroundImg.color = new Color(1,1,1,backOp);
	}
	
	private void LidCloseUpdate(float percent) {
		float curTilt = Mathf.Lerp(65, 0, percent);
		LidFront.localEulerAngles = new Vector3(curTilt, 0, 0);
		LidBack.localEulerAngles = new Vector3(curTilt, 0, 0);
		
		// Mirrors the open swap: the top returns once the tilt falls below 30 degrees.
		if(_showingLip && curTilt < 30) {
			LidLip.SetActive(false);
			LidTop.SetActive(true);
			_showingLip = false;
		}
		
		// Shading stops at the 60% point, where the box back reaches 1 - 0.9 * 0.6 = 0.46, the
		// value the open animation starts from.
		float p = Mathf.Min(0.6f, percent);
		
		float bb = Mathf.Lerp(1, 0.1f, p);
		float li = Mathf.Lerp(1, 0.9f, p);
		float side = Mathf.Lerp(0.66f, 0, p);
		float topIn = Mathf.Lerp(0.54f, -0.2f, p);
		BoxBack.color = new Color(bb, bb, bb, 1);
		LidLeft.color = new Color(side, side, side, 1);
		LidRight.color = new Color(side, side, side, 1);
		LidInnerBack.color = new Color(li, li, li, 1);
		LidInnerTop.color = new Color(topIn, topIn, topIn, 1);
		
		float backOp = Mathf.Lerp(0.5f, 0, percent);
		BackgroundImg.color = new Color(1,1,1,backOp);
	}
	
	//-------------------------------------------------------------------
	void Start () {
	}
	
	//-------------------------------------------------------------------
	void Update () {
		// Deferred entry runs once per request, on the frame after OnInitialize or OnEnter set the
		// flag.
		if(_doPsuedoOnEnter) {
			PsuedoOnEnter();
			_doPsuedoOnEnter = false;
		}
	}
}
