/*
 * UI panel for picking an image: Activate and Deactivate toggle its GameObject, and its button
 * handlers forward to the photo scene held by DemoGame.Inst, which swaps the dialogs.
 */
using UnityEngine;

public class ImageSelectController : MonoBehaviour
{
	// RUNTIME FUNCTIONS ==========================================
	public void Activate()
	{
		gameObject.SetActive(true);
	}
	public void Deactivate()
	{
		gameObject.SetActive(false);
	}

	// RUNTIME FUNCTIONS ==========================================
	void Start()
	{
		
	}
	void Update()
	{
		
	}
	
	// EVENTS =====================================================
	public void TakeAPhoto()
	{
		DemoGame.Inst.PhotoScene.TakeAPhoto();
	}
	public void SelectPhoto(int i)
	{
		Debug.Log("Select Photo: " + i);
		DemoGame.Inst.PhotoScene.SelectAPhoto(i);
	}
}
