using UnityEngine;
using System;
using System.Collections.Generic;

public class PetPart : MonoBehaviour
{
	// A reference to the MeshParent Transform of the parent.  GameObject must be instantiated as a child
	// of this transform to be parented to the apporpriate Bone properly
	public PetPartType PartType;

	// For parts that need to be parented to a non-Bone part of the hierarchy, this string
	// indicates where to look for the target transform.
	public PetSocket TargetSocket;

	// Can Support different parts on different meshRenderers, to support multiple materials etc
	[NonSerialized]
	public List<MeshRenderer> MeshRenderers = new List<MeshRenderer>();
	[NonSerialized]
	public List<SkinnedMeshRenderer> SkinnedMeshRenderers = new List<SkinnedMeshRenderer>();

	/// <summary>
	/// Renderers are gathered once here, so renderers added later are not included.
	/// </summary>
	private void Awake()
	{
		GetComponentsInChildren<SkinnedMeshRenderer>(SkinnedMeshRenderers);
		GetComponentsInChildren<MeshRenderer>(MeshRenderers);
	}
		
}
