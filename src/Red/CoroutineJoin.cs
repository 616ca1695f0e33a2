using System.Collections;
using UnityEngine;

/// <summary>
/// Runs several coroutines side by side on one owner and lets a caller wait for all of them:
/// StartSubtask each, then yield return WaitForAll().
/// </summary>
public class CoroutineJoin
{
    private readonly MonoBehaviour _owner;
    private int _running;

    public CoroutineJoin(MonoBehaviour owner)
    {
        _owner = owner;
    }

    /// <summary>
    /// Starts the subtask at once on the owner.
    /// </summary>
    public void StartSubtask(IEnumerator subtask)
    {
        _running++;
        _owner.StartCoroutine(RunSubtask(subtask));
    }

    /// <summary>
    /// Ends when every subtask started so far (and any started while waiting) has ended.
    /// </summary>
    public IEnumerator WaitForAll()
    {
        while (_running > 0)
        {
            yield return null;
        }
    }

    private IEnumerator RunSubtask(IEnumerator subtask)
    {
        try
        {
            yield return subtask;
        }
        finally
        {
            _running--;
        }
    }
}
