/*
 * Base for dialog parts owned by a DialogController. InitializeBase stores the parent and name,
 * renames and positions the GameObject, and only then calls the subclass Initialize. TerminateBase
 * runs Terminate before destroying the object.
 */
using System;
using UnityEngine;

public abstract class DialogModule : MonoBehaviour
{
	protected DialogController Parent;

	public RectTransform Rect;

	protected string Name;

	protected abstract void Initialize();

	public abstract void Terminate();

	protected DialogModule()
	{
	}

	public void InitializeBase(string name, DialogController parent, Vector2 pos)
	{
		Parent = parent;
		Name = name;
		base.gameObject.name = name;
		Rect = GetComponent<RectTransform>();
		if (Rect != null)
		{
			Rect.anchoredPosition = pos;
		}
		Initialize();
	}

	public void TerminateBase()
	{
		Terminate();
		UnityEngine.Object.Destroy(base.gameObject);
	}
}
