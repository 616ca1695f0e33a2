/*
 * Caches its SpriteRenderer in Awake so SetColor can tint this section; SectionIndex is only
 * stored for callers.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class SnakeSection : MonoBehaviour
{
    public int SectionIndex { get; set; }
    
    private SpriteRenderer _renderer;

    void Awake()
    {
        _renderer = GetComponent<SpriteRenderer>();
    }

    public void SetColor(Color color)
    {
        _renderer.color = color;
    }
}
