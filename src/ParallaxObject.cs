using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

/// <seealso cref="UnityEngine.MonoBehaviour" />
[ExecuteInEditMode()]
public class ParallaxObject : MonoBehaviour 
{
	/// <summary>
	/// The camera origin
	/// </summary>
	public Vector3 CamOrigin;

	/// <summary>
	/// The object origin
	/// </summary>
	public Vector3 ObjOrigin;

	/// <summary>
	/// if set to <c>true</c> [sort children]
	/// </summary>
	public bool SortChilren;

	/// <summary>
	/// The camera
	/// </summary>
	public Camera Cam;

	/// <summary>
	/// The parallax factor
	/// </summary>
	[Range(-100, 1000)]
	public int ParallaxFactor;

	private bool _active;
	private int _factor;

	private Renderer[] _renderers;

	/// <summary>
	/// Gets a value indicating whether this <see cref="ParallaxObject"/> is active.
	/// </summary>
	/// <c>true</c> if active; otherwise, <c>false</c>.
	public bool Active { get { return _active; } }

	private void Start()
	{
		Initailize();
	}

	/// <summary>
	/// Initailizes this instance.
	/// </summary>
	public void Initailize()
	{
		if(SortChilren)
		{
			_renderers = gameObject.GetComponentsInChildren<Renderer>();
		}
		else
		{
			_renderers = new Renderer[1];
			_renderers[0] = gameObject.GetComponent<Renderer>();
		}

		SetSpriteOrder();
		
		_active = true;
	}

	void Update()
	{
		if(_factor != ParallaxFactor) SetSpriteOrder();
		if(!_active || Cam == null) return;

		gameObject.transform.position = ObjOrigin + (Cam.transform.position - CamOrigin) * (_factor * 0.001f);
	}

	private void SetSpriteOrder()
	{
		_factor = ParallaxFactor;
		for(int i = 0; i < _renderers.Length; ++i)
		{
			int order = (1000 - Mathf.FloorToInt(ParallaxFactor));
			_renderers[i].sortingOrder = order;
		}
	}

	/// <summary>
	/// Toggles the activate.
	/// </summary>
	/// <param name="active">if set to <c>true</c> [active].</param>
	public void ToggleActivate(bool active)
	{
		_active = active;
	}

	/// <summary>
	/// Editors the refresh.
	/// </summary>
	public void EditorRefresh()
	{
		ObjOrigin = transform.position;
		CamOrigin = Cam.transform.position;
		Initailize();
	}
}
