using UnityEngine;

/// <summary>
/// Callback of InputManager for a pointer event at a screen position (down, up, held, tap).
/// </summary>
public delegate void InputPosition(Vector3 position);
