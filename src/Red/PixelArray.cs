using UnityEngine;

/// <summary>
/// An image as colors indexed [x, y], with y = 0 the bottom row (as Texture2D.GetPixels). Built
/// from a flat GetPixels array, or blank or filled with one color.
/// </summary>
public class PixelArray
{
    public Color[,] Pixels;

    public PixelArray(Color[] pixels, IntVec2 size)
    {
        Pixels = new Color[size.x, size.y];
        for (int y = 0; y < size.y; y++)
        {
            for (int x = 0; x < size.x; x++)
            {
                Pixels[x, y] = pixels[y * size.x + x];
            }
        }
    }

    /// <summary>
    /// Takes over an image already indexed [x, y]; it must be of the given size.
    /// </summary>
    public PixelArray(Color[,] pixels, IntVec2 size)
    {
        if (pixels.GetLength(0) != size.x || pixels.GetLength(1) != size.y)
        {
            throw new System.ArgumentException("pixels are not " + size.x + "x" + size.y);
        }
        Pixels = pixels;
    }

    public PixelArray(IntVec2 size, Color fill)
    {
        Pixels = new Color[size.x, size.y];
        for (int y = 0; y < size.y; y++)
        {
            for (int x = 0; x < size.x; x++)
            {
                Pixels[x, y] = fill;
            }
        }
    }

    public PixelArray(IntVec2 size)
    {
        Pixels = new Color[size.x, size.y];
    }

    public int W
    {
        get { return Pixels.GetLength(0); }
    }

    public int H
    {
        get { return Pixels.GetLength(1); }
    }

    public IntVec2 Dims
    {
        get { return new IntVec2(W, H); }
    }

    /// <summary>Number of pixels.</summary>
    public int Size
    {
        get { return W * H; }
    }

    /// <summary>
    /// The pixels as one array, row by row from the bottom (the order of Texture2D.SetPixels).
    /// </summary>
    public Color[] GetAsArray()
    {
        int w = W;
        int h = H;
        Color[] result = new Color[w * h];
        for (int y = 0; y < h; y++)
        {
            for (int x = 0; x < w; x++)
            {
                result[y * w + x] = Pixels[x, y];
            }
        }
        return result;
    }

    /// <summary>
    /// A new texture of the image's size holding its pixels.
    /// </summary>
    public Texture2D CreateTexture()
    {
        Texture2D texture = new Texture2D(W, H, TextureFormat.RGBA32, false);
        texture.SetPixels(GetAsArray());
        texture.Apply();
        return texture;
    }
}
