/*
 * Runs one shape-matching picture. Each entry in Parts pairs a shape type with an outline, a
 * collider, a target position and the sprites revealed when the right shape is matched. Gameplay
 * calls Setup, then CompleteObjectPart for each correct hit; once every part is done, the Spine
 * animation and a sound jingle play, and OnAnimationComplete reports back to the ShapesLocation.
 * In edit mode, Update applies the Editor toggles to the renderers and AutoGetParts rebuilds Parts
 * from the Spine mesh's child sprites.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ShapesObjectPart
{
	public ShapesType Shape;
	public SpriteRenderer[] Parts;
	public Transform ShapePos;
	public SpriteRenderer Outline;
	public Collider2D ColliderRef;
}

[ExecuteInEditMode]
public class ShapesObject : MonoBehaviour {

	[Header("Editor:")]
	public bool EditorAutoGetParts;
	public bool EditorShowOutlines;
	public bool EditorShowShapePositions;
	public bool EditorShowParts;

	[Header("Settings:")]
	public bool AnimateOffScreen;
	public SoundId CompleteSFX;
	public SoundId ShapeObjSound;

	[Header("References:")]
	public Animator SpineAnimator;
	public MeshRenderer SpineMesh;
	public ShapesObjectPart[] Parts;

	public void Setup(ShapesLocation location)
	{
		_location = location;

		_completedCount = 0;

		// Hides the reveal sprites, the shape position markers and the Spine mesh, so the picture
		// starts as outlines only.
		ToggleParts(false);
		ToggleShapePositions(false);

		SpineMesh.enabled = false;
	}

	public void SetShapeOutlineColors(ShapeColorSetting[] shapeColors)
	{
		// For each part, the first setting with the same shape sets the outline color; parts with
		// no matching setting keep their current color.
		for(var i=0;i < Parts.Length;i++)
		{
			for(var j=0;j < shapeColors.Length;j++)
			{
				if(Parts[i].Shape == shapeColors[j].Shape)
				{
					Parts[i].Outline.color = shapeColors[j].Color;
					break;
				}
			}
		}
	}
	
	public Transform GetShapePartPosition(Collider2D hitPart)
	{
		// Matches by collider and returns null when hitPart belongs to no part.
		for(var i=0;i < Parts.Length;i++)
			if(Parts[i].ColliderRef && Parts[i].ColliderRef == hitPart)
				return Parts[i].ShapePos;
		return null;
	}

	public Transform GetAnyShapePartPosition(ShapesType shape)
	{
		for(var i=0;i < Parts.Length;i++)
			if(Parts[i].Shape == shape && Parts[i].ShapePos)
				return Parts[i].ShapePos;
		return null;
	}

	public ShapesType[] GetRequiredShapes()
	{
		// Built once, on first call, from the distinct shapes in Parts in the order first seen;
		// later changes to Parts are not reflected.
		if(_requiredShapes == null || _requiredShapes.Length == 0)
		{
			List<ShapesType> shapes = new List<ShapesType>();
			for(var i=0;i < Parts.Length;i++)
				if(!shapes.Contains(Parts[i].Shape))
					shapes.Add(Parts[i].Shape);

			_requiredShapes = shapes.ToArray();
		}
		return _requiredShapes;
	}

	public bool IsObjectPartMatch(Collider2D hitPart, ShapesType shape)
	{
		for(var i=0;i < Parts.Length;i++)
			if(Parts[i].ColliderRef && Parts[i].ColliderRef == hitPart)
				return Parts[i].Shape == shape;
		return false;
	}

	public bool CompleteObjectPart(Collider2D hitPart)
	{
		for(var i=0;i < Parts.Length;i++)
		{
			if(Parts[i].ColliderRef && Parts[i].ColliderRef == hitPart)
			{
				// Example: with three parts, the first two distinct hits return false and the
				// third returns true. The collider is disabled below so the same part cannot be
				// counted twice.
				_completedCount++;

				Parts[i].Outline.enabled = false;
				Parts[i].ColliderRef.enabled = false;

				for(var j=0;j < Parts[i].Parts.Length;j++)
					if(Parts[i].Parts[j])
						Parts[i].Parts[j].enabled = true;

				if(_completedCount == Parts.Length)
				{
					OnCompletedShapeObject();
					return true;
				}
				
				break;
			}
		}
		return false;
	}

	private void OnCompletedShapeObject()
	{
		if(gameObject.activeInHierarchy)
			StartCoroutine(PlaySpine());
	}

	private IEnumerator PlaySpine()
	{
		// The Spine is shown and triggered for one frame 100 units to the left, then frozen at
		// speed 0 and moved back. It stays frozen for two seconds while the part sprites are
		// hidden and the jingle plays.
		Vector3 startPos = SpineAnimator.transform.localPosition;
		Vector3 offscreenPos = startPos;
		offscreenPos.x -= 100;

		SpineAnimator.transform.localPosition = offscreenPos;

		SpineMesh.enabled = true;

		SpineAnimator.speed = 1;
		SpineAnimator.SetTrigger("Play");

		yield return new WaitForEndOfFrame();

		SpineAnimator.speed = 0;
		SpineAnimator.transform.localPosition = startPos;

		ToggleParts(false);

		// The jingle plays the outcome line chosen in Awake, then this object's sound, then the
		// step end sound. It is skipped when ShapeObjSound is Unkknown.
		if(ShapeObjSound != SoundId.Unkknown)
		{
			List<SoundId> jingle = new List<SoundId>();
			jingle.Add(_outcomeSound);
			jingle.Add(ShapeObjSound);
			jingle.Add(SoundId.Shapes_Step2_End);
			Managers.SoundManager.PlaySoundSequence(jingle);
		}

		yield return new WaitForSeconds(2);

		// Resumes the animation and plays CompleteSFX, which OnAnimationComplete later stops.
		SpineAnimator.speed = 1;
		Managers.SoundManager.PlaySound(CompleteSFX);
	}

	public void OnAnimationComplete()
	{
		// Freezes the animation. The mesh is hidden only when AnimateOffScreen is set; otherwise
		// the final pose stays on screen.
		SpineAnimator.speed = 0;
		
		if(AnimateOffScreen)
			SpineMesh.enabled = false;

		Managers.SoundManager.StopSounds(CompleteSFX);

		if(_location)
			_location.OnCompletedShapeObject();
	}

	public void ToggleOutlines(bool show)
	{
		for(var i=0;i < Parts.Length;i++)
			if(Parts[i].Outline)
				Parts[i].Outline.enabled = show;
	}

	public void ToggleShapePositions(bool show)
	{
		for(var i=0;i < Parts.Length;i++)
			if(Parts[i].ShapePos)
				Parts[i].ShapePos.gameObject.SetActive(show);
	}

	public void ToggleParts(bool show)
	{
		for(var i=0;i < Parts.Length;i++)
			for(var j=0;j < Parts[i].Parts.Length;j++)
				if(Parts[i].Parts[j])
					Parts[i].Parts[j].enabled = show;
	}

	private void Update()
	{
		// Edit mode only. Each Editor flag is compared with the value last applied, so its toggle
		// runs only when the flag changes. EditorAutoGetParts works as a one-shot button and is
		// cleared once used.
		if(Application.isEditor && !Application.isPlaying)
		{
			if(EditorShowOutlines != _editorShowOutlines)
			{
				_editorShowOutlines = EditorShowOutlines;
				ToggleOutlines(_editorShowOutlines);
			}

			if(EditorShowShapePositions != _editorShowShapePositions)
			{
				_editorShowShapePositions = EditorShowShapePositions;
				ToggleShapePositions(_editorShowShapePositions);
			}

			if(EditorShowParts != _editorShowParts)
			{
				_editorShowParts = EditorShowParts;
				ToggleParts(_editorShowParts);
			}

			if(EditorAutoGetParts)
			{
				EditorAutoGetParts = false;
				AutoGetParts();
			}
		}
	}

	private void AutoGetParts()
	{
		if(SpineAnimator == null)
			SpineAnimator = GetComponentInChildren<Animator>(true);
		if(SpineMesh == null)
			SpineMesh = GetComponentInChildren<MeshRenderer>(true);

		if(SpineMesh != null)
		{
			SpineMesh.enabled = false;

			ShapesObjectPart part;
			List<ShapesObjectPart> parts = new List<ShapesObjectPart>();
			List<SpriteRenderer> sprites;
			// Each part comes from a direct child sprite of the Spine mesh; that sprite and its
			// own direct children are sorted by name. A name containing "_outlines" gives the
			// outline, shape and collider, one containing "shapes_" gives the position marker at
			// half alpha, and anything else becomes a reveal sprite.
			SpriteRenderer[] childSprites = SpineMesh.gameObject.GetComponentsInChildren<SpriteRenderer>(true);
			int i, j;
			for(i=0;i < childSprites.Length;i++)
			{
				part = new ShapesObjectPart();

				if(childSprites[i].transform.parent == SpineMesh.transform)
				{
					sprites = new List<SpriteRenderer>();

					for(j=0;j < childSprites.Length;j++)
						if(childSprites[j] == childSprites[i] || childSprites[j].transform.parent == childSprites[i].transform)
						{
							if(childSprites[j].name.ToLower().Contains("_outlines"))
							{
								part.Shape = GetShapeTypeFromOutline(childSprites[j]);
								part.Outline = childSprites[j];
								part.ColliderRef = childSprites[j].GetComponent<Collider2D>();
							}
							else if(childSprites[j].name.ToLower().Contains("shapes_"))
							{
								part.ShapePos = childSprites[j].transform;
								childSprites[j].color = SetColorAlpha(childSprites[j].color, 0.5f);
							}
							else
								sprites.Add(childSprites[j]);
						}

					part.Parts = sprites.ToArray();
					parts.Add(part);
				}
			}

			Parts = parts.ToArray();
		}
	}

	private Color SetColorAlpha(Color color, float alpha)
	{
		color.a = alpha;
		return color;
	}

	private ShapesType GetShapeTypeFromOutline(SpriteRenderer outline)
	{
		// Square is the fallback when outline is null or no enum name appears in the sprite name.
		// The match is case-sensitive, the first name in enum order wins, and the result is cast
		// from that name's position in the list.
		ShapesType shape = ShapesType.Square;
		if(outline != null)
		{
			string[] names = Enum.GetNames(typeof(ShapesType));
			for(var i=0;i < names.Length;i++)
			{
				if(outline.name.Contains(names[i]))
				{
					shape = (ShapesType)i;
					break;
				}
			}
		}
		return shape;
	}

	void Awake(){
		// The object name needs at least one underscore. The first letter of the text after the
		// first underscore picks the outcome sound; for example, a segment starting with "A" or
		// "e" selects Shapes_Step2_OutcomeAn.
		var strings = name.Split(new string[]{"_"},System.StringSplitOptions.None);
		var letter = strings[1].Substring (0,1);
		if (_vowels.Contains (letter.ToLower()))
			_outcomeSound = SoundId.Shapes_Step2_OutcomeAn;
		else
			_outcomeSound = SoundId.Shapes_Step2_Outcome;
	}

	ShapesLocation _location;

	bool _editorShowOutlines, _editorShowShapePositions, _editorShowParts;
	ShapesType[] _requiredShapes;
	int _completedCount;

	string _vowels = "aeiou";

	SoundId _outcomeSound=SoundId.Shapes_Step2_Outcome;
}
