// An integer grid position with value equality.
using UnityEngine;

public struct int3
{
	public int x, y, z;

	public int3 (int _x, int _y, int _z)
	{
		x = _x; y = _y; z = _z;
	}

	// the grid cell containing v (blocks are centred on whole numbers)
	public int3 (Vector3 v)
	{
		x = Mathf.RoundToInt(v.x); y = Mathf.RoundToInt(v.y); z = Mathf.RoundToInt(v.z);
	}

	public Vector3 v ()
	{
		return new Vector3(x, y, z);
	}

	public static bool operator == (int3 a, int3 b)
	{
		return a.x == b.x && a.y == b.y && a.z == b.z;
	}

	public static bool operator != (int3 a, int3 b)
	{
		return !(a == b);
	}

	public override bool Equals (object obj)
	{
		return obj is int3 && this == (int3)obj;
	}

	public override int GetHashCode ()
	{
		return (x * 73856093) ^ (y * 19349663) ^ (z * 83492791);
	}

	public override string ToString ()
	{
		return "(" + x + ", " + y + ", " + z + ")";
	}
}
