/*
 * Supplies the section width used to lay street sections end to end.
 */
using UnityEngine;

public class DashGround : MonoBehaviour
{
    [SerializeField]
    private float _totalWidth = 15.72f;

    public float TotalWidth
    {
        get { return _totalWidth; }
    }
}
