/*
 * Scrolls a MeshRenderer's main texture sideways in proportion to the distance travelled, keeping
 * the existing vertical offset.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class SceneryScroll : MonoBehaviour
{
    MeshRenderer _renderer;

    [SerializeField]
    float _size = 40f;

    [SerializeField]
    float _multiplier = 0.5f;

    void Awake()
    {
        _renderer = GetComponent<MeshRenderer>();
    }

    public void SetTotalDistance(float distance)
    {
        // Every _size units of distance shift the texture by _multiplier: with the defaults, 100
        // units give 100 / 40 * 0.5 = 1.25, which wraps to 0.25.
        float offset = distance / _size* _multiplier;

        // Keep offset to within 0-1.
        offset -= Mathf.Floor(offset);

        // Get existing Y offset.
        float y = _renderer.material.mainTextureOffset.y;

        // Apply new parallax offset.
        _renderer.material.mainTextureOffset = new Vector2(offset, y);
    }
}
