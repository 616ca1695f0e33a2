/*
 * When the component starts, sets a TextMeshPro label to the Text of every setting whose platform
 * list includes the running platform.
 */
using UnityEngine;
using TMPro;

[System.Serializable]
public class TMP_PlatformTextSetting
{
	public RuntimePlatform[]	Platforms; 
	[TextArea]
	public string Text;
}

public class TMP_PlatformText : MonoBehaviour 
{
	public TextMeshProUGUI UIText;
	public TMP_PlatformTextSetting[]	Settings;

	private void Start ()
	{
		SetPlatformText();
	}

	private void SetPlatformText ()
	{
		for (int sIndex=0; sIndex<Settings.Length; sIndex++)
		{
			for (int pIndex=0; pIndex<Settings[sIndex].Platforms.Length; pIndex++)
			{	
				// correct platform
				if (Application.platform == Settings[sIndex].Platforms[pIndex])
				{
					UIText.text = Settings[sIndex].Text;
					// The break leaves only the inner loop, so a later matching setting overwrites
					// an earlier one.
					break;
				}
			}
		}	
	}
}
