/*
 * Hands out items in shuffled rounds: each round draws every option once at random without
 * replacement, then refills from the stored options. At the start of each later round it steers
 * away from repeating the previous round's last item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RandomizedSet<T>
{

    private System.Random _random;
    private T _lastItem;

    /// <summary>
    /// Seeds System.Random from Unity's random value scaled to the int range.
    /// </summary>
    public RandomizedSet(IEnumerable<T> options) : this(options, (int)(UnityEngine.Random.value*2147483647f))
    {
    }

    public RandomizedSet(IEnumerable<T> options, int randomSeed)
    {
        _options = options.ToArray();
        _queue = new List<T>(_options);

        _random = new System.Random(randomSeed);
    }

    private T[] _options;
    private List<T> _queue;




	public T Next()
	{
        bool reshuffled = false;
		if (_queue.Count == 0)
		{
            _queue.AddRange(this._options);
            reshuffled = true;
        }

        // After a refill the last slot is left out of the draw and reached only by stepping past a
        // repeat. With options A, B, C and last item B, index 0 or 1 is drawn, and a hit on B at 1
        // moves to C at 2; with a single option it is returned every time.
        int length = reshuffled ? _queue.Count-1 : _queue.Count;

        int index = _random.Next(length);

        if (reshuffled)
        {
            if (_queue[index].Equals(_lastItem) && index + 1 < _queue.Count)
            {
                index++;
            }
        }

        _lastItem = _queue[index];
        _queue.RemoveAt(index);
        return _lastItem;
	}
}
