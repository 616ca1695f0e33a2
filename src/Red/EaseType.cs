namespace Red
{
    /// <summary>
    /// Easing curves of RedTween and Easing: how a tween's progress (0 to 1 in time) maps to its
    /// progress in value.
    /// </summary>
    public enum EaseType
    {
        Linear,
        EaseInQuad,
        EaseOutQuad,
        EaseInOutQuad,
        EaseInCubic,
        EaseOutCubic,
        EaseInOutCubic,
        EaseInQuart,
        EaseOutQuart,
        EaseInOutQuart,
        EaseInQuint,
        EaseOutQuint,
        EaseInSine,
        EaseOutSine,
        EaseInOutSine,
        EaseOutExpo,
        EaseOutCirc,
        EaseInBack,
        EaseOutBack,
        EaseInOutBack,
        EaseOutElastic,
        EaseOutBounce,
        EaseInOutBounce
    }
}
