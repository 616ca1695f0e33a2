/*
 * Holds a brush footprint as a weight grid sized at construction.
 */
using UnityEngine;

public class Stamp
{
    public float[,] Shape;

    public IntVec2 Size;

    public Stamp(IntVec2 size)
    {
        Size = size;
        Shape = new float[Size.x, Size.y];

    }
}
