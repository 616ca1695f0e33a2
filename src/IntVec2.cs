/*
 * Integer 2D vector for grid positions and steps, with arithmetic, value equality and conversion
 * from the four straight Directions.
 */
using UnityEngine;

public enum Direction { none, up, left, right, down, upleft, upright, downleft, downright }

public struct IntVec2
{
	public int x;
	public int y;

	public IntVec2(int x, int y) {this.x=x; this.y=y;}
	public IntVec2(Direction dir)
	{
		switch (dir)
		{
			case Direction.up:		x = 0;	y = 1;		break;
			case Direction.left:	x = -1;	y = 0;		break;
			case Direction.right:	x = 1;	y = 0;		break;
			case Direction.down:	x = 0;	y = -1;		break;
			// Diagonals and none fall through to (0,0).
			default:	x = 0;	y = 0;		break;
		}
	}
	
	/// <summary>
	/// Each static property builds a new value.
	/// </summary>
	public static IntVec2 zero { get { return new IntVec2(0,0);} }
	public static IntVec2 up { get { return new IntVec2(0,1); } }
	public static IntVec2 down { get { return new IntVec2(0,-1); } }
	public static IntVec2 left { get { return new IntVec2(-1,0); } }
	public static IntVec2 right { get { return new IntVec2(1,0); } }

    public IntVec2 Add(IntVec2 d) 
	{
		return new IntVec2(d.x + x, d.y + y);
    }

    public IntVec2 Subtract(IntVec2 d)
	{
		return new IntVec2(x - d.x, y - d.y);
    }

    public IntVec2 Multiply(int multiplier)
    {
        return new IntVec2(multiplier*x, multiplier * y);
    }

    public bool Equals(IntVec2 d)
    {
        return (d.x == x && d.y == y);
    }

    /// <summary>
    /// Mutates in place; on a struct, calling this on a copy such as a property result changes only
    /// the copy.
    /// </summary>
    public void Reverse()
    {
        x = -x;
        y = -y;
    }

	/// <summary>
	/// Same as negating both parts; zero parts stay zero either way.
	/// </summary>
	public IntVec2 Opposite
	{
		get
		{
			int newX = x;
			int newY = y;
			if (x != 0) newX = -x;
			if (y != 0) newY = -y;
			return new IntVec2(newX, newY);
		}
	}


	/// <summary>
	/// Euclidean distance through floats: (0,0) to (3,4) gives 5.
	/// </summary>
	public float Distance(IntVec2 point)
    {
        Vector2 p1 = new Vector2(x, y);
        Vector2 p2 = new Vector2(point.x, point.y);
        return Vector2.Distance(p1, p2);
    }

    #region Operator Overloads

    public override bool Equals(System.Object obj)
    {
        // A null or a boxed value of any other type never counts as equal.
        if (obj == null || GetType() != obj.GetType())
        {
            return false;
        }
        IntVec2 other = (IntVec2)obj;
        return (x == other.x && y == other.y);
    }

	public override string ToString()
	{
		return string.Format("({0},{1})",x,y);
	}

    public static bool operator == (IntVec2 c1, IntVec2 c2)
    {
        return c1.Equals(c2);
    }

    public static bool operator != (IntVec2 c1, IntVec2 c2)
    {
        return !c1.Equals(c2);
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }
    #endregion

    /// <summary>
    /// Five offsets, (0,0) first, then the four straight neighbours; a new array each call, so
    /// edits do not carry over.
    /// </summary>
    public static IntVec2[] Adjacent
	{
		get
		{
            return new [] 
			{
                new IntVec2(0,0),
                new IntVec2(-1,0),
                new IntVec2(1,0),
                new IntVec2(0,-1),
                new IntVec2(0,1)
            };
		} 
	}
}
