using System.Collections.Generic;
using GameTools;
using UnityEngine;

/// <summary>
/// Watches the keyboard each frame and tells its listeners about every letter key that went down.
/// </summary>
public class KeystrokeManager : ManagerBase
{
    public delegate void KeyDownDelegate(Keystroke key);

    private readonly List<KeyDownDelegate> _keyListeners = new List<KeyDownDelegate>();

    /// <summary>
    /// A listener already registered is not added again.
    /// </summary>
    public void AddKeyListener(KeyDownDelegate listener)
    {
        if (listener != null && !_keyListeners.Contains(listener))
        {
            _keyListeners.Add(listener);
        }
    }

    void Update()
    {
        if (_keyListeners.Count == 0)
        {
            return;
        }

        for (int i = (int)Keystroke.A; i <= (int)Keystroke.Z; i++)
        {
            // Letter key codes follow one another from A, as Keystroke does.
            if (Input.GetKeyDown((KeyCode)((int)KeyCode.A + i)))
            {
                Keystroke key = (Keystroke)i;
                // A copy, so a listener may register or unregister while being told.
                foreach (KeyDownDelegate listener in _keyListeners.ToArray())
                {
                    listener(key);
                }
            }
        }
    }
}
