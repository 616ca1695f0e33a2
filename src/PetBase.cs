/*
 * Assembles and dresses a pet model at runtime. Awake gives the pet its own copies of the head,
 * face and body materials, swaps them into the skinned renderers, and indexes the skeleton's
 * transforms by name and by socket. Parts and accessories added later are parented to sockets or
 * the mesh parent, skinned meshes are rebound to the base skeleton, and all get the same material
 * copies. A part-type map of renderers lets accessories hide and restore parts. Skin, colour and
 * overlay setters write shader properties on those shared copies, reaching every renderer that
 * uses them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class PetBase : MonoBehaviour 
{
    public PetDefinition PetDef;

    // Transform root for the skeleton, if skeleton is nested under another gameObject.
    public Transform SkeletonRoot;

    public Transform MeshParent;
    /// <summary>
    /// Overwritten in Awake with the skinned renderers found under this object, each registered as
    /// the BASE part.
    /// </summary>
    public List<SkinnedMeshRenderer> SkinnedMeshRenderers;
    /// <summary>
    /// Matched by name against renderer materials; Awake clones each one, so property changes
    /// affect only this pet.
    /// </summary>
    public Material HeadMatDefinition;
    public Material FaceMatDefinition;
    public Material BodyMatDefinition;

    private Material _headMatInstance;
    private Material _faceMatInstance;
    private Material _bodyMatInstance;

    private Texture _skinTexture;

    /// <summary>
    /// First transform found for each name under the skeleton root; later ones with the same name
    /// are logged and skipped.
    /// </summary>
    private Dictionary<string, Transform> _boneMap = new Dictionary<string, Transform>();
    private Dictionary<string, PetSocket> _socketNameMap = new Dictionary<string, PetSocket>();
    private Dictionary<PetSocket, Transform> _socketTransformMap = new Dictionary<PetSocket, Transform>();

    /// <summary>
    /// Renderers grouped by part type, so an accessory can toggle every renderer of a part at once.
    /// </summary>
    private MultiMap<PetPartType, Renderer> _partMeshMap = new MultiMap<PetPartType, Renderer>();

    /// <summary>
    /// Attached accessories in the order added; one id can appear on several entries.
    /// </summary>
    private List<PetAccessory> _accessories = new List<PetAccessory>();

    private void Awake()
    {
        GetComponentsInChildren(SkinnedMeshRenderers);

        foreach (SkinnedMeshRenderer skinnedMeshRenderer in SkinnedMeshRenderers)
        {
            _partMeshMap.Add(PetPartType.BASE, skinnedMeshRenderer);
        }

        _headMatInstance = Instantiate(HeadMatDefinition);
        _faceMatInstance = Instantiate(FaceMatDefinition);
        _bodyMatInstance = Instantiate(BodyMatDefinition);

        // Apply instance materials
        foreach (SkinnedMeshRenderer skinnedMeshRenderer in SkinnedMeshRenderers)
        {
            // sharedMaterials hands back a copy of the array, so it is edited and then assigned
            // back to take effect.
            Material[] mats = skinnedMeshRenderer.sharedMaterials;
            ReassignMaterials(mats);
            skinnedMeshRenderer.sharedMaterials = mats;
        }

        // Get SOCKET nodes by name
        _socketNameMap["SKT_pelvis"] = PetSocket.PELVIS;
        _socketNameMap["SKT_chest"] = PetSocket.CHEST;
        _socketNameMap["SKT_neck"] = PetSocket.NECK;
        _socketNameMap["SKT_hats"] = PetSocket.HAT;
        _socketNameMap["SKT_glasses"] = PetSocket.GLASSES;

        // Must run after the socket names above are set, since InitBoneMap looks each transform
        // name up in that map.
        InitBoneMap();
    }

    private void InitBoneMap()
    {
        List<Transform> childTransforms = new List<Transform>();

        // If SkeletonRoot is set, use this, otherwise just use transform of PetBase object.
        Transform skeletonRoot = transform;
        if (SkeletonRoot != null)
        {
            skeletonRoot = SkeletonRoot;
        }

        // The result includes the root itself as well as all its descendants.
        skeletonRoot.GetComponentsInChildren<Transform>(childTransforms);

        foreach (Transform t in childTransforms)
        {
            PetSocket s = PetSocket.NONE;
            bool foundSocket = _socketNameMap.TryGetValue(t.name, out s);
            // Sockets match by exact transform name anywhere under the root; e.g. a transform
            // named SKT_chest becomes the CHEST socket.
            if (foundSocket && s != PetSocket.NONE)
            {
                _socketTransformMap.Add(s, t);
            }

            // Note: there may be multiple transforms of the same name, but we'll
            // never reference them via bone map
            if (!_boneMap.ContainsKey(t.name))
            {
                _boneMap.Add(t.name, t);
            }
            else
            {
                Debug.LogErrorFormat("Multiple bones/transforms of the same name: '{0}'!", t.name);
            }
        }
    }

    private Transform FindBone(string boneName)
    {
        Transform bone = null;
        _boneMap.TryGetValue(boneName, out bone);
        return bone;
    }

    /// <summary>
    /// Returns null when the skeleton has no transform for that socket; callers treat this as no
    /// attach point.
    /// </summary>
    public Transform GetSocketTransform(PetSocket socket)
    {
        Transform t = null;
        if (_socketTransformMap.TryGetValue(socket, out t))
        {
            return t;
        }

        return null;
    }

    public void AddPart(PetPart part)
    {
        // Rigid meshes attach to the part's socket; skinned meshes are rebound to the base
        // skeleton.
        foreach (MeshRenderer mesh in part.MeshRenderers)
        {
            AddSocketPart(part, mesh);
        }

        foreach (SkinnedMeshRenderer skinnedMesh in part.SkinnedMeshRenderers)
        {
            AddSkinnedPart(part, skinnedMesh);
        }
    }

    private void AddSocketPart(PetPart part, MeshRenderer mesh)
    {
        Transform socketTransform = GetSocketTransform(part.TargetSocket);
        // With no socket transform the mesh stays where it is and is not registered under its part
        // type, so accessories cannot hide it.
        if (socketTransform != null)
        {
            mesh.transform.SetParent(socketTransform, false);
            mesh.transform.localPosition = Vector2.zero;

            Material[] mats = mesh.sharedMaterials;
            ReassignMaterials(mats);
            mesh.sharedMaterials = mats;

            _partMeshMap.Add(part.PartType, mesh);
        }
    }

    private void AddSkinnedPart(PetPart part, SkinnedMeshRenderer skinnedMesh)
    {
        // Without a MeshParent the skinned mesh keeps its current parent.
        if (MeshParent != null)
        {
            skinnedMesh.transform.SetParent(MeshParent, false);
            skinnedMesh.transform.localPosition = Vector3.zero;
        }

        // Rebinds by name: each bone of the part is replaced by the base skeleton's transform with
        // the same name, so the part follows the pet's bones; names not found are logged and left
        // null.
        Transform[] bones = new Transform[skinnedMesh.bones.Length];
        for (int i = 0; i < skinnedMesh.bones.Length; ++i)
        {
            Transform sourceBone = skinnedMesh.bones[i];
            Transform targetBone = FindBone(sourceBone.name);
            if (targetBone == null)
            {
                Debug.LogErrorFormat("Couldn't find matching base bone for skinned PetPart! Bone: {0}", sourceBone.name);
            }
            bones[i] = targetBone;
        }

        skinnedMesh.bones = bones;

        Material[] mats = skinnedMesh.sharedMaterials;
        ReassignMaterials(mats);
        skinnedMesh.sharedMaterials = mats;

        _partMeshMap.Add(part.PartType, skinnedMesh);
    }

    public void AddAccessory(PetAccessory accessory)
    {
        if (accessory == null)
        {
            return;
        }

        // Recorded before placement, so it can be removed later even when no socket or mesh parent
        // exists.
        _accessories.Add(accessory);

        // Falls back to MeshParent when the socket is missing; if both are unset the accessory
        // keeps its position.
        Transform socketTransform = GetSocketTransform(accessory.TargetSocket);

        // Fall back on root
        if (socketTransform == null)
        {
            socketTransform = MeshParent;
        }

        if (socketTransform != null)
        {
            accessory.transform.SetParent(socketTransform, false);
            accessory.transform.localPosition = Vector2.zero;
        }

        // Disables every renderer of each listed part type; RemoveAccessory enables them again.
        foreach (PetPartType partType in accessory.PartsToHide)
        {
            List<Renderer> renderers = _partMeshMap[partType];
            foreach (Renderer r in renderers)
            {
                r.enabled = false;
            }
        }

        if (accessory.TextureOverlay != null)
        {
            SetMaterialOverlayTexture(accessory.TextureOverlayType, accessory.TextureOverlay);
        }
    }

    public void RemoveAccessoriesOfType(AccessoryType accessoryType)
    {
        // Iterates a copy because RemoveAccessory removes from _accessories during the loop.
        foreach (PetAccessory accessory in _accessories.ToArray())
        {
            if (accessory.AccessoryType == accessoryType)
            {
                RemoveAccessory(accessory);
            }
        }
    }

    public void RemoveAccessory(string accessoryId)
    {
        // Removes every accessory with this id, since one id can cover several pieces.
        foreach (PetAccessory accessory in _accessories.ToArray())
        {
            if (accessory.AccessoryId == accessoryId)
            {
                RemoveAccessory(accessory);
            }
        }
    }

    public void RemoveAccessory(PetAccessory accessory)
    {
        if (accessory == null)
        {
            return;
        }

        foreach (PetPartType partType in accessory.PartsToHide)
        {
            List<Renderer> renderers = _partMeshMap[partType];
            foreach (Renderer r in renderers)
            {
                r.enabled = true;
            }
        }

        if (accessory.TextureOverlay != null)
        {
            // Clears the overlay texture on that material type and resets its fade to 0.
            SetMaterialOverlayTexture(accessory.TextureOverlayType, null);
        }

        _accessories.Remove(accessory);
        // The accessory's game object is destroyed, so callers must not reuse it afterwards.
        Destroy(accessory.gameObject);
    }

    public void GetAccessories(List<PetAccessory> accessories)
    {
        // Appends to the caller's list without clearing it.
        accessories.AddRange(_accessories);
    }

    public void GetAccessoryIds(List<string> ids)
    {
        foreach (PetAccessory accessory in _accessories)
        {
            // Adds each id once; e.g. three pieces sharing two ids add two entries.
            if (!ids.Contains(accessory.AccessoryId))
            {
                ids.Add(accessory.AccessoryId);
            }
        }
    }

    public void GetAccessoryPartsForId(string id, List<PetAccessory> parts)
    {
        foreach (PetAccessory accessory in _accessories)
        {
            if (accessory.AccessoryId == id)
            {
                parts.Add(accessory);
            }
        }
    }

    // -- Materials

    public void SetSkinTexture(Texture texture)
    {
        _skinTexture = texture;
        ApplySkinTexture(_skinTexture);
    }

    private void ApplySkinTexture(Texture skinTexture)
    {
        // With a skin texture, head and body get it with a white tint; without one they take the
        // pet definition's base colour.
        if (_skinTexture != null)
        {
            SetMaterialBaseTexture(PetMaterialType.HEAD, _skinTexture);
            SetMaterialBaseTexture(PetMaterialType.BODY, _skinTexture);
            SetMaterialBaseColor(PetMaterialType.HEAD, Color.white);
            SetMaterialBaseColor(PetMaterialType.BODY, Color.white);
        }
        else
        {
            SetMaterialBaseColor(PetMaterialType.HEAD, PetDef.GetBaseColor());
            SetMaterialBaseColor(PetMaterialType.BODY, PetDef.GetBaseColor());
        }
    }

    /// <summary>
    /// Swaps in place each material whose name equals a definition's name for this pet's clone;
    /// other materials stay.
    /// </summary>
    private void ReassignMaterials(Material[] materials)
    {
        for (int i = 0; i < materials.Length; ++i)
        {
            if (materials[i].name == HeadMatDefinition.name)
            {
                materials[i] = _headMatInstance;
            }
            else if (materials[i].name == FaceMatDefinition.name)
            {
                materials[i] = _faceMatInstance;
            }
            else if (materials[i].name == BodyMatDefinition.name)
            {
                materials[i] = _bodyMatInstance;
            }
        }
    }

    private Material GetMaterial(PetMaterialType matType)
    {
        Material mat = null;
        // Any other type leaves mat null, and the setters below then do nothing.
        switch (matType)
        {
            case PetMaterialType.HEAD:
                mat = _headMatInstance;
                break;
            case PetMaterialType.FACE:
                mat = _faceMatInstance;
                break;
            case PetMaterialType.BODY:
                mat = _bodyMatInstance;
                break;            
        }
        return mat;
    }

    public void SetMaterialBaseColor(PetMaterialType matType, Color value)
    {
        Material mat = GetMaterial(matType);
        if (mat != null)
        {
            string propName = "_Color";
            mat.SetColor(propName, value);
        }
    }

    public void SetMaterialBaseTexture(PetMaterialType matType, Texture texture)
    {
        Material mat = GetMaterial(matType);
        if (mat != null)
        {
            string propName = "_MainTex";
            mat.SetTexture(propName, texture);
        }
    }

    public void SetMaterialOverlayTexture(PetMaterialType matType, Texture texture)
    {
        Material mat = GetMaterial(matType);
        if (mat != null)
        {
            // Setting an overlay also resets _OverlayFade to 0; SetMaterialOverlayFade changes it
            // afterwards.
            string propName = "_OverlayTex";
            mat.SetTexture(propName, texture);

            propName = "_OverlayFade";
            mat.SetFloat(propName, 0.0f);
        }
    }

    public void SetMaterialOverlayFade(PetMaterialType matType, float fade)
    {
        Material mat = GetMaterial(matType);
        if (mat != null)
        {
            string propName = "_OverlayFade";
            mat.SetFloat(propName, fade);
        }
    }
}
