/*
 * A tab in the debug menu. It stores its label and section index, forwards clicks to its parent
 * dialog through SelectModule, and swaps text colour and highlight when marked selected or not.
 */
using UnityEngine;
using GameTools;
using GameTools.DataHub;
using UnityEngine.UI;

public class DebugMenuTab_Module : DialogModule 
{
	public Text Label;
	public GameObject Highlight;
	public int SectionIndex;
	public Color NormalText;
	public Color SelectedText;

	public override void Terminate()
	{

	}

	protected override void Initialize()
	{
		// Tabs start unhighlighted until a section marks them.
		Highlight.SetActive(false);
	}
	
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	public void SetData(string name, int section)
	{
		Label.text = name;
		SectionIndex = section;
	}

	public void Select()
	{
		Parent.SelectModule(this);
	}

	public void MarkSelected(bool selected)
	{
		if(selected)
		{
			Label.color = SelectedText;
			Highlight.SetActive(true);
		}else
		{
			Label.color = NormalText;
			Highlight.SetActive(false);
		}
	}
}
