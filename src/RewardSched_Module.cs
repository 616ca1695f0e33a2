/*
 * One entry in a reward schedule list, labelled with its reward type and tinted green when it is
 * the last awarded.
 */
using UnityEngine;
using GameTools;
using GameTools.DataHub;
using UnityEngine.UI;

public class RewardSched_Module : DialogModule 
{
	public Image Background;
	public Text Label;

	int _awardIndex;
	
	// Use this for initialization
	void Start () 
	{
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		
	}

	protected override void Initialize ()
	{

	}

	public override void Terminate ()
	{

	}

	public void SetData(InvType type, int index, bool isLast)
	{
		if(isLast)
			Background.color = Color.green;

		Label.text = type.ToString();
		_awardIndex = index;
	}

	public void Select()
	{
		// Records this entry as the last award. Inside a DebugRewardsContent the callback rebuilds
		// the list; elsewhere nothing is refreshed.
		Managers.RewardManager.SetLastAwardIndex(_awardIndex, ()=>{
			DebugRewardsContent content = Parent as DebugRewardsContent;
			if(content != null)
				content.Reset();
		});
	}
}
