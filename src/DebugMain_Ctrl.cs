/*
 * Root debug dialog. It builds one tab per section, shows the section picked by StartSection, and
 * swaps sections when a tab is selected. _activeSection holds the index of the section on show, or
 * -1 before any is shown.
 */
using System.Collections.Generic;
using UnityEngine;
using GameTools;
using GameTools.DataHub;

public class DebugMain_Ctrl : DialogController
{
	public List<DebugContent_Controller> Sections;
	public GameObject TabContainer;
	public int StartSection;

	int _activeSection;

	protected override void OnEnter ()
	{
		Entered();
	}

	protected override void OnExit ()
	{
		Exited();
	}

	protected override bool OnInitialize ()
	{
		DebugMenuTab_Module startTab = LoadTabs();
		
		// Sections from index 1 onward are hidden here; the start section is then shown through
		// ActivateSection.
		for(int i = 1; i < Sections.Count; i++)
		{
			Sections[i].Deactiviate();
		}
		
		_activeSection = -1;
		ActivateSection(startTab);
		
		return true;
	}

	protected override void OnTerminate ()
	{
	}

	/// <summary>
	/// Hides the previously shown section when its index is in range, then shows the tab's section
	/// and records its index.
	/// </summary>
	void ActivateSection(DebugMenuTab_Module section)
	{
		if(_activeSection >= 0 && _activeSection < Sections.Count)
		{
			Sections[_activeSection].Deactiviate();
		}

		Sections[section.SectionIndex].Activate();

		_activeSection = section.SectionIndex;
	}
	
	// Use this for initialization
	void Start () 
	{
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		
	}

	public DebugMenuTab_Module LoadTabs()
	{
		DebugMenuTab_Module start = null;

		for(int i = 0; i < Sections.Count; i++)
		{
			// Tabs stack downwards 150 units apart, so the third tab sits at y = -300.
			Vector3 pos = new Vector3(0f, i * -150f, 0f);
			DebugMenuTab_Module moduleInst = AddModule<DebugMenuTab_Module>("DebugMenuModule", TabContainer, pos);
			moduleInst.SetData(Sections[i].SectionName, i);
			Sections[i].MyTab = moduleInst;

			if(i == StartSection)
				start = moduleInst;
		}

		// Returns null when StartSection matches no index.
		return start;
	}

	public override void SelectModule(DialogModule module)
	{
		DebugMenuTab_Module tabModule = module as DebugMenuTab_Module;
		if(tabModule == null)
			return;

		ActivateSection(tabModule);
	}

	public void Close()
	{
		Managers.DialogManager.Remove("DebugDialog");
	}
}
