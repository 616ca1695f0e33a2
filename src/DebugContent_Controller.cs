/*
 * Base for the debug dialog's content sections. DebugMain_Ctrl assigns MyTab, then shows and hides
 * sections through Activate and Deactiviate. Initialize runs once, on the first activation.
 */
using UnityEngine;
using GameTools;
using GameTools.DataHub;

public class DebugContent_Controller : DialogController 
{
	public string SectionName;

	public DebugMenuTab_Module MyTab
	{
		get;
		set;
	}

	bool _initialized = false;

	public virtual void Initialize()
	{

	}

	// Use this for initialization
	void Start () 
	{
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		
	}

	/// <summary>
	/// MyTab must already be set when this runs.
	/// </summary>
	public virtual void Activate()
	{
		gameObject.SetActive(true);
		MyTab.MarkSelected(true);

		if(!_initialized)
			Initialize();
	
		_initialized = true;
	}

	public virtual void Deactiviate()
	{
		gameObject.SetActive(false);
		MyTab.MarkSelected(false);
	}

	protected override bool OnInitialize ()
	{
		return true;
	}

	protected override void OnTerminate ()
	{
	}

	protected override void OnEnter ()
	{

	}
	
	protected override void OnExit ()
	{

	}
}
