/*
 * Scrolls the main texture offset of this object's material each frame by UScrollSpeed and
 * VScrollSpeed per second, keeping both offsets between -1 and 1.
 */
using UnityEngine;

public class UVScroller : MonoBehaviour
{
	public float UScrollSpeed;
	public float VScrollSpeed;
	
	private Renderer mRenderer;
	/// <summary>
	/// Public, so a starting offset can be set; Start applies it before the first scroll.
	/// </summary>
	public float mUVal;
	public float mVVal;
	
	// Use this for initialization
	void Start () 
	{
		mRenderer = GetComponent<Renderer>();
		mRenderer.material.mainTextureOffset = new Vector2(mUVal, mVVal);
	}
	
	// Update is called once per frame
	void Update () 
	{
		mUVal += Time.deltaTime * UScrollSpeed;
		mVVal += Time.deltaTime * VScrollSpeed;
		
		// Whole units are dropped; e.g. 1.05 becomes 0.05, which a repeating texture shows the
		// same.
		while(mUVal > 1)
			mUVal -= 1;
		
		while(mUVal < -1)
			mUVal += 1;
		
		while(mVVal > 1)
			mVVal -= 1;
		
		while(mVVal < -1)
			mVVal += 1;
			
		// Update renderer. 		
		mRenderer.material.mainTextureOffset = new Vector2(mUVal, mVVal);
	}
	
	public void Reset()
	{
		// Looks up the Renderer itself, so it works before Start has run.
		mRenderer = GetComponent<Renderer>();
		mUVal = 0;
		mVVal = 0;
		
		mRenderer.material.mainTextureOffset = new Vector2(mUVal, mVVal);
		
	}
}
