namespace Red
{
    /// <summary>
    /// A step of a tween: called every frame with the eased progress, 0 at the start and 1 at the end.
    /// </summary>
    public delegate void TweenFunction(float value);
}
