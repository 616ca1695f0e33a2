/*
 * Represents a treat object that cannot be eaten until it has existed for 1.5 seconds, and that
 * can be recolored to show a flavor. Awake caches the treat's mesh renderers and Rigidbody. Update
 * counts elapsed time until the treat becomes eatable. ApplyFlavor records the flavor id and
 * pushes its color and texture into the cached renderers' materials.
 */
using UnityEngine;
using System.Collections.Generic;


public class PetTreat : MonoBehaviour
{
    public string TypeId;
    public string FlavorId;
    
    private bool _eatable;
    private float _lifespan;
    private float _inedibleTime;
    private Rigidbody _body;
    private List<MeshRenderer> _renderers = new List<MeshRenderer>();
    
    public bool IsEatable
    {
        get { return _eatable; }
    }

    public Rigidbody Body
    {
        get { return _body;  }
    }
    
    private void Awake()
    {
        // The list overload fills the existing list and also includes renderers on this object
        // itself, so ApplyFlavor reaches every mesh of the treat.
        this.GetComponentsInChildren(_renderers);
        _body = this.gameObject.GetComponent<Rigidbody>();
        _inedibleTime = 1.5f;
        _eatable = false;
    }
    
    void Update()
    {
        
        // Once set, the flag is never cleared, so the timer stops accumulating after the first 1.5
        // seconds.
        if (!_eatable)
        {
            _lifespan += Time.deltaTime;
            if (_lifespan >= _inedibleTime)
            {
                _eatable = true;
            }
        }
    }

    public void ApplyFlavor(PetTreatFlavorItem flavorItem)
    {
        FlavorId = flavorItem.Id;
        foreach (var renderer in _renderers)
        {
            // In Unity, renderer.materials hands back per-renderer material instances, so
            // recoloring one treat leaves shared materials alone.
            foreach (var mat in renderer.materials)
            {
                SetFlavorColorTexture(mat, flavorItem.BaseColor, flavorItem.TreatTexture);
            }
        }
    }
    
    public void SetFlavorColorTexture(Material material, Color color, Texture texture)
    {
        material.SetColor("_Color", color);
        material.SetTexture("_FlavorTex", texture);
    }
}
