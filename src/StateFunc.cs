/// <summary>
/// Delegate type for a routine that takes no parameters and returns nothing.
/// </summary>
public delegate void StateFunc();
