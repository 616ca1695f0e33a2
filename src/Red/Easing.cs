/*
 * Maps a tween's linear progress to eased progress: Ease picks a formula by a switch over
 * EaseType, and EaseFunction wraps Ease into a Function that interpolates from start to end. Pow
 * gives small whole powers by repeated multiplication, and OutBounce is the piecewise curve that
 * both bounce types share. Any type without a case, Linear included, leaves progress unchanged.
 */
using System;

namespace Red
{
    /// <summary>
    /// The easing curves. Ease(type, t) maps linear progress t (0 to 1) to eased progress; a
    /// Function interpolates from start to end at linear progress t with one curve.
    /// </summary>
    public static class Easing
    {
        public delegate float Function(float start, float end, float t);

        /// <summary>
        /// Sets how far the Back curves swing outside 0 to 1; EaseInBack at t = 1/3 gives
        /// 2.70158/27 - 1.70158/9, about -0.09.
        /// </summary>
        private const float BackOvershoot = 1.70158f;

        public static Function EaseFunction(EaseType type)
        {
            // The lambda captures type; with start 10, end 20 and EaseInQuad at t = 0.5 it gives
            // 10 + 10 * 0.25 = 12.5.
            return (float start, float end, float t) => start + (end - start) * Ease(type, t);
        }

        public static float Ease(EaseType type, float t)
        {
            switch (type)
            {
                case EaseType.EaseInQuad: return t * t;
                case EaseType.EaseOutQuad: return 1f - (1f - t) * (1f - t);
                // The two halves meet at t = 0.5, where 2 * 0.25 and 1 - 1 / 2 are both 0.5.
                case EaseType.EaseInOutQuad: return t < 0.5f ? 2f * t * t : 1f - Pow(-2f * t + 2f, 2) / 2f;
                case EaseType.EaseInCubic: return t * t * t;
                case EaseType.EaseOutCubic: return 1f - Pow(1f - t, 3);
                case EaseType.EaseInOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - Pow(-2f * t + 2f, 3) / 2f;
                case EaseType.EaseInQuart: return t * t * t * t;
                case EaseType.EaseOutQuart: return 1f - Pow(1f - t, 4);
                case EaseType.EaseInOutQuart: return t < 0.5f ? 8f * Pow(t, 4) : 1f - Pow(-2f * t + 2f, 4) / 2f;
                case EaseType.EaseInQuint: return Pow(t, 5);
                case EaseType.EaseOutQuint: return 1f - Pow(1f - t, 5);
                case EaseType.EaseInSine: return 1f - (float)Math.Cos(t * Math.PI / 2.0);
                case EaseType.EaseOutSine: return (float)Math.Sin(t * Math.PI / 2.0);
                case EaseType.EaseInOutSine: return -((float)Math.Cos(Math.PI * t) - 1f) / 2f;
                // Without the check, t = 1 would give 1 - 2^-10, about 0.999, so the curve would
                // never quite reach 1.
                case EaseType.EaseOutExpo: return t >= 1f ? 1f : 1f - (float)Math.Pow(2.0, -10.0 * t);
                case EaseType.EaseOutCirc: return (float)Math.Sqrt(1.0 - (t - 1.0) * (t - 1.0));
                case EaseType.EaseInBack:
                    return (BackOvershoot + 1f) * t * t * t - BackOvershoot * t * t;
                case EaseType.EaseOutBack:
                    return 1f + (BackOvershoot + 1f) * Pow(t - 1f, 3) + BackOvershoot * Pow(t - 1f, 2);
                case EaseType.EaseInOutBack:
                {
                    float c = BackOvershoot * 1.525f;
                    return t < 0.5f
                        ? (Pow(2f * t, 2) * ((c + 1f) * 2f * t - c)) / 2f
                        : (Pow(2f * t - 2f, 2) * ((c + 1f) * (t * 2f - 2f) + c) + 2f) / 2f;
                }
                case EaseType.EaseOutElastic:
                {
                    // Pins both ends so the tween starts at exactly 0 and ends at exactly 1.
                    if (t <= 0f) return 0f;
                    if (t >= 1f) return 1f;
                    double c = 2.0 * Math.PI / 3.0;
                    return (float)(Math.Pow(2.0, -10.0 * t) * Math.Sin((t * 10.0 - 0.75) * c) + 1.0);
                }
                case EaseType.EaseOutBounce: return OutBounce(t);
                case EaseType.EaseInOutBounce:
                    // Each half squeezes OutBounce into half the time and half the value, and both
                    // give 0.5 at t = 0.5.
                    return t < 0.5f ? (1f - OutBounce(1f - 2f * t)) / 2f : (1f + OutBounce(2f * t - 1f)) / 2f;
                default: return t;
            }
        }

        private static float OutBounce(float t)
        {
            const float n = 7.5625f;
            const float d = 2.75f;
            // Four parabolas; at t = 1 the last gives 7.5625 * (1 - 2.625 / 2.75)^2 + 0.984375 =
            // 0.015625 + 0.984375 = 1.
            if (t < 1f / d) return n * t * t;
            if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
            if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
            t -= 2.625f / d;
            return n * t * t + 0.984375f;
        }

        private static float Pow(float value, int power)
        {
            float result = 1f;
            // A power of zero or less leaves the loop unrun and gives 1.
            for (int i = 0; i < power; i++) result *= value;
            return result;
        }
    }
}
