/*
 * Sets this object's renderer sorting order to a base supplied by the caller plus RelativeSort, so
 * base 10 with RelativeSort 2 gives 12. The renderer is fetched again if Awake hasn't run yet.
 */
using UnityEngine;

public class SortChild : MonoBehaviour 
{
    public int RelativeSort;

    private Renderer _renderer;

    void Awake()
    {
        _renderer = gameObject.GetComponent<Renderer>();
    }

	// Update is called once per frame
    void Update()
    {

    }

    public void UpdateSort(int baseSort)
    {
        if (_renderer == null)
        {
            _renderer = gameObject.GetComponent<Renderer>();
        }

        if (_renderer != null)
        {
            _renderer.sortingOrder = baseSort + RelativeSort;
        }
    }
}
