/*
 * Caches the active SpriteRenderers on this object and its children at Start. SetLineColor paints
 * every cached renderer with LineColor, so it works only after Start has run, in play or edit
 * mode.
 */
using System.Collections.Generic;
using UnityEngine;
using Red;

[ExecuteInEditMode]
public class ZigZagController : MonoBehaviour
{
    public List<GameObject>  ZigZagLines;
    public Color             LineColor;

    SpriteRenderer[]      _sprites;

    void Start()
    {
        _sprites = gameObject.GetComponentsInChildren<SpriteRenderer>();
    }

    void Update()
    {
        
    }

    public void SetLineColor()
    {
        for (int i = 0; i < _sprites.Length; i++)
        {
            _sprites[i].color = LineColor;
        }
    }
}
