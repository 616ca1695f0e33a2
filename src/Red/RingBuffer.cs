/// <summary>
/// Keeps the last values added, as many as the capacity given; adding to a full buffer drops the oldest.
/// ValueAt(0) is the oldest value kept.
/// </summary>
public class RingBuffer<T>
{
    private readonly T[] _items;
    private int _start;
    private int _count;

    public RingBuffer(int capacity)
    {
        _items = new T[capacity];
    }

    /// <summary>How many values it holds now.</summary>
    public int Size
    {
        get { return _count; }
    }

    public void Add(T value)
    {
        if (_items.Length == 0)
        {
            return;
        }
        if (_count < _items.Length)
        {
            _items[(_start + _count) % _items.Length] = value;
            _count++;
        }
        else
        {
            _items[_start] = value;
            _start = (_start + 1) % _items.Length;
        }
    }

    public T ValueAt(int index)
    {
        if (index < 0 || index >= _count)
        {
            throw new System.ArgumentOutOfRangeException("index");
        }
        return _items[(_start + index) % _items.Length];
    }

    public void Clear()
    {
        for (int i = 0; i < _items.Length; i++)
        {
            _items[i] = default(T);
        }
        _start = 0;
        _count = 0;
    }
}
