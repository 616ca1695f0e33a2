/*
 * Gives every SortChild under this object, including inactive ones, a sort offset based on depth.
 * SortSprites computes the offset from how far this object sits in front of the environment's back
 * wall. LoadSprites gathers the children and sorts them once.
 */
using UnityEngine;

public class EnvSorter : MonoBehaviour
{
    public EnvironmentMap Env;

    private SortChild[] _sprites;
    private int[] _order;

    private void Start()
    {
        LoadSprites();
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void LoadSprites( bool refresh = false )
    {
        _sprites = gameObject.GetComponentsInChildren<SortChild>( true );
        SortSprites();
    }

    public void SortSprites()
    {
        float posz = gameObject.transform.position.z;

        // An object behind the back wall leaves its children's sorting untouched.
        if ( posz > Env.SpriteSortBackWall )
        {
            return;
        }

        // With the back wall at 10 and z at 6, the distance is round(4 × 5) = 20, giving an offset
        // of 100.
        int distanceZ = Mathf.RoundToInt( ( ( Env.SpriteSortBackWall - posz ) ) * 5f );
        int perspective = distanceZ * 5;

        for ( int i = 0; i < _sprites.Length; i++ )
        {
            _sprites[i].UpdateSort( perspective );
        }
    }

    public void UpdatePosition()
    {
        SortSprites();
    }
}
