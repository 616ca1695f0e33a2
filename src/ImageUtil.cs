/*
 * Static image helpers for Unity textures and the project's PixelArray: drawing an int array as a
 * bar histogram, per-channel color blends, flipping images, turning a webcam frame into a
 * Texture2D with an optional centered crop, and resizing a RectTransform to an aspect ratio. The
 * webcam path runs PixelArray, CropImg and GetAsArray before SetPixels, so the texture it creates
 * must match the crop size.
 */
using UnityEngine;

public static class ImageUtil
{
        public static Texture2D GetHistogramAsTexture(int[] data, IntVec2 dimensions, Color background, Color graph)
        {
        int max = GetHistogramMax(data);
        // Maps the largest bin to the full height: with a height of 100 and a maximum of 50, each
        // count is worth 2 rows.
        float scaleFactor = (float)dimensions.y / (float)max;
        // Up Scale in W always:
        float widthScale = (float)data.Length / dimensions.x;

        PixelArray histogram = new PixelArray(dimensions, Color.white);

        // Start at left:
        for (int x = 0; x < dimensions.x; x++)
        {
            int index = (int)(x*widthScale);
            // A column whose sampled bin lies past the data is skipped with a warning and keeps
            // the array's initial white.
            if (index >= data.Length) 
            {
                Debug.LogWarning("Index not found");
                continue;
            }
            // Because the test below is y <= height, row 0 is painted even for an empty bin; a
            // count of 10 at scale 2 fills rows 0 to 20.
            int height = Mathf.CeilToInt(data[index] * scaleFactor);
            // Down Scale...
            for (int y = 0; y < dimensions.y; y++)
            {
                if (y >= histogram.H)
                    continue;
                if (y <= height)
                    histogram.Pixels[x,y] = graph;
                else 
                    histogram.Pixels[x,y] = background;
            }
        }

        return histogram.CreateTexture();
    }

    private static int GetHistogramMax(int[] data)
    {
        int max = 0;
        // Count how large the histogram will be...
        for (int i = 0; i < data.Length; i++)
        {
            if (data[i] > max)
            {
                max = data[i];
            }
        }
        return max;
    }

    #region Color Blend Modes

    /// <summary>
    /// Channel-wise product including alpha, so multiplying by white leaves a color unchanged.
    /// </summary>
    public static Color Multiply(Color a, Color b) 
    {
        return new Color(  
            a.r * b.r, 
            a.g * b.g, 
            a.b * b.b,
            a.a * b.a
        );
    }
    
    /// <summary>
    /// Adds the channels and clamps each to 1, so red 0.6 plus 0.7 gives 1; input alpha is dropped
    /// and the result is opaque.
    /// </summary>
    public static Color Screen(Color a, Color b) 
    {
        float r = Mathf.Clamp(a.r + b.r, 0f, 1f);
        float g = Mathf.Clamp(a.g + b.g, 0f, 1f);
        float bb = Mathf.Clamp(a.b + b.b, 0f, 1f);
        return new Color(r,g,bb, 1f);
    }

    /// <summary>
    /// Adds the light, scaled by intensity, to the color and clamps; intensity 0 returns the color
    /// with alpha forced to 1.
    /// </summary>
    public static Color SoftLight(Color color, Color light, float intensity)
    {
        float r = Mathf.Clamp(light.r * intensity + color.r, 0f, 1f);
        float g = Mathf.Clamp(light.g * intensity + color.g, 0f, 1f);
        float b = Mathf.Clamp(light.b * intensity + color.b, 0f, 1f);
        return new Color(r,g,b, 1f);
    }

    #endregion Color Blend Modes

    public static PixelArray Soften(PixelArray image) 
    {
        PixelArray soft = new PixelArray(new IntVec2(image.H, image.W));
        // Avoid Edges:
        for (int x = 1; x < image.W-1; x++) 
        {
            for (int y = 1; y < image.H-1; y++) 
            {
            }
        }
        return soft;
    }

    /// <summary>
    /// GetPixels lists rows bottom to top, so reversing the whole array turns the image 180
    /// degrees; SetPixels and Apply write it back to the texture.
    /// </summary>
    public static void ReverseImage(Texture2D img)
    {
        var pixels = img.GetPixels();
        int midPoint = Mathf.FloorToInt(pixels.Length * 0.5f);
        for (int i = 0; i < midPoint; i++)
        {
            var temp = pixels[i];
            pixels[i] = pixels[pixels.Length - 1 - i];
            pixels[pixels.Length - 1 - i] = temp;
        }
        img.SetPixels(pixels);
        img.Apply();
    }

    public static void ReverseImage(PixelArray pixels)
    {
        int midPoint = Mathf.FloorToInt(pixels.Size * 0.5f);
        for (int i = 0; i < midPoint; i++)
        {
            IntVec2 xy1 = new IntVec2(i%pixels.W, i/pixels.W);
            int p2 = (pixels.Size - 1 - i);

            // With Size equal to W times H, this maps back to the same column in the mirrored row,
            // so rows flip top to bottom: for width 4 and height 3, (0,0) swaps with (0,2).
            IntVec2 xy2 = new IntVec2(pixels.W - 1 - p2%pixels.W, p2/pixels.W);
            var temp = pixels.Pixels[xy1.x, xy1.y];
            pixels.Pixels[xy1.x, xy1.y] = pixels.Pixels[xy2.x, xy2.y];
            pixels.Pixels[xy2.x, xy2.y] = temp;
        }
    }

    #region WEBCAM
  
    /// <summary>
    /// With crop false the frame keeps the webcam's size and size is ignored; with crop true the
    /// texture takes size, matching the cropped array SetPixels receives.
    /// </summary>
    public static Texture2D ConvertWebCamTextureToTexture2D(WebCamTexture wct, bool crop, IntVec2 size)
    {
        Color[] data = wct.GetPixels();
        Texture2D tex = null;
        if (crop)
        {
            PixelArray src = new PixelArray(data, new IntVec2(wct.width, wct.height));
            src = CropImg(src, size);
            data = src.GetAsArray();
            tex = new Texture2D(size.x, size.y, TextureFormat.ARGB32, false);
        }
        else
            tex = new Texture2D(wct.width, wct.height, TextureFormat.ARGB32, false);
        tex.SetPixels(data);
        tex.Apply();
        return tex;
    }

    /// <summary>
    /// Offsets center the window: a 640x480 source cropped to 480x480 starts at x 80, y 0. A larger
    /// crop gets a negative offset, and the clamps repeat edge pixels.
    /// </summary>
    public static PixelArray CropImg(PixelArray original, IntVec2 size)
    {
        PixelArray crop = new PixelArray(size);
        int xOffset = (original.W - size.x)/2;
        int yOffset = (original.H - size.y)/2;

        for (int x = 0; x < size.x; x++)
        {
            for (int y = 0; y < size.y; y++)
            {
                int xC = Mathf.Clamp(xOffset + x, 0, original.Dims.x-1);
                int yC = Mathf.Clamp(yOffset + y, 0, original.Dims.y-1);
                crop.Pixels[x, y] = original.Pixels[xC, yC];
            }
            
        }
        return crop;
    }

    #endregion WEBCAM

    /// <summary>
    /// With fit the result stays inside the current size; without fit it covers it. For 400x300 and
    /// aspect 2, fit gives 400x200 and fill gives 600x300. Only sizeDelta changes.
    /// </summary>
    public static void SetRectTransformToAspect(RectTransform rt, float aspect, bool fit)
    {
        Vector2 sizeDelta = rt.sizeDelta;
        float original = rt.sizeDelta.x / rt.sizeDelta.y;
        float heightX;
        float heightY;
        if (fit)
        {
            if (aspect > original)
            {
                heightX = sizeDelta.x;
                heightY = heightX / aspect; 
            }
            else
            {           // wider
                heightY = sizeDelta.y;
                heightX = heightY * aspect; 
            }
        }
        else
        {
            if (aspect < original)
            {
                heightX = sizeDelta.x;
                heightY = heightX / aspect;
            }
            else
            {           // wider
                heightY = sizeDelta.y;
                heightX = heightY * aspect;
            }
        }

        Vector2 pos = Vector2.zero;
        pos.x = heightX;
        pos.y = heightY;

        Debug.Log("TargetAspect: "+aspect + " OriginalAspect: "+original + " X: "+ sizeDelta.x +"->"+ heightX + " - Y: " + sizeDelta.y +"->"+ heightY);
        rt.sizeDelta = pos;
    }

}
