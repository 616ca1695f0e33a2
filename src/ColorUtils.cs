using UnityEngine;


public static class ColorUtils
{
    /// <summary>
    /// Uses Mathf.Approximately per channel. Alpha is ignored unless checkAlpha is set.
    /// </summary>
    public static bool CompareColors(Color color1, Color color2, bool checkAlpha = false)
    {
        bool r = Mathf.Approximately(color1.r, color2.r);
        bool b = Mathf.Approximately(color1.b, color2.b);
        bool g = Mathf.Approximately(color1.g, color2.g);

        // If we want to compare opacity
        if (checkAlpha == true)
        {
            // Also check match on alpha
            bool a = Mathf.Approximately(color1.a, color2.a);

            // Return match on all four alues
            return r && b && g && a;
        }


        // Return match on RGB values
        return r && b && g;
    }

    /// <summary>
    /// Multiplies RGB by amount and keeps alpha. The result is not clamped. When brightening
    /// (amount &gt; 1), zero channels are first raised to 0.1 so they can grow. For example, (0,
    /// 0.5, 0) × 2 gives (0.2, 1, 0.2).
    /// </summary>
    public static Color ShiftColor(Color color, float amount)
    {
        float r = color.r;
        r = (Mathf.Approximately(r, 0f) && amount > 1) ? 0.1f : r;

        float g = color.g;
        g = (Mathf.Approximately(g, 0f) && amount > 1) ? 0.1f : g;

        float b = color.b;
        b = (Mathf.Approximately(b, 0f) && amount > 1) ? 0.1f : b;

        r *= amount;
        g *= amount;
        b *= amount;

        return new Color(r, g, b, color.a);
    }
}
