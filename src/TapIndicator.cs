/*
 * A tap marker that starts as a white sprite at 25% alpha and, over 0.5 seconds, fades to zero
 * while shrinking from full to half scale, then destroys itself.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class TapIndicator : MonoBehaviour
{
    private SpriteRenderer _renderer;
    private float _progress;
    private const float _time = 0.5f;
    
    void Awake()
    {
        _renderer = GetComponent<SpriteRenderer>();
        _renderer.color = new Color(1, 1, 1, 0.25f);
    }

    void Update()
    {
        _progress += Time.deltaTime / _time;
        if (_progress > 1)
            Destroy(gameObject);
        
        float invProgress = (1 - _progress);
        _renderer.color = new Color(1, 1, 1, invProgress * 0.25f);
        // Scale runs from 1 at progress 0 to 0.75 at progress 0.5 and 0.5 at the end.
        float scale = 0.5f + invProgress * 0.5f;
        _renderer.transform.localScale = new Vector3(scale, scale, scale);
    }
}
