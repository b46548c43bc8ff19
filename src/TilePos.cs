/*
 * Serializable integer grid coordinate on the x/z plane, with value equality that compares x and z
 * through a Vector2.
 */
using UnityEngine;
using System;

[System.Serializable]
public class TilePos : System.Object{
	public int x;
	public int z;

    public TilePos(){}
    public TilePos(int _x, int _z){
        x = _x; z = _z;
    }
    /// <summary>
    /// Rounds to the nearest integer. For example, (2.6, 5, -1.4) becomes x 3, z -1. Values ending
    /// in .5 go to the even integer, so 2.5 gives 2.
    /// </summary>
    public TilePos(Vector3 pos){
        x = Mathf.RoundToInt(pos.x);
        z = Mathf.RoundToInt(pos.z);
    }

    /// <summary>
    /// Each static property builds a new instance, so changing a returned value affects no other
    /// caller.
    /// </summary>
    public static TilePos zero{
        get{return new TilePos(0,0);}
    }
    public static TilePos one{
        get{return new TilePos(1,1);}
    }
    public static TilePos CubeLeft{
        get{return new TilePos(-1,0);}
    }
    public static TilePos CubeForward{
        get{return new TilePos(0,0);}
    }
    public static TilePos CubeRight{
        get{return new TilePos(1,0);}
    }
    public static TilePos CubeBack{
        get{return new TilePos(2,0);}
    }
    public static TilePos CubeUp{
        get{return new TilePos(0,1);}
    }
    public static TilePos CubeDown{
        get{return new TilePos(0,-1);}
    }
	public override bool Equals(System.Object obj){
		if (obj == null)
			return false;

		TilePos p = obj as TilePos;
		if ((System.Object)p == null)
			return false;

		return (v() == p.v());
	}
	public bool Equals(TilePos otherTilePos){
		return (System.Object)otherTilePos != null && (v() == otherTilePos.v());
	}
	public static bool operator == (TilePos a, TilePos b)
	{
	    // If both are null, or both are same instance, return true.
	    if (System.Object.ReferenceEquals(a, b))
	    {
	        return true;
	    }

	    // If one is null, but not both, return false.
	    if (((object)a == null) || ((object)b == null))
	    {
	        return false;
	    }

	    // Return true if the fields match:
	    return a.v() == b.v();
	}

	public static bool operator != (TilePos a, TilePos b)
	{
	    return !(a == b);
	}
    public override string ToString(){
        return ""+v();
    }
    public override int GetHashCode(){
        // Equal tiles always hash equal. For example, (1,2) and (2,1) both give 3 and land in the
        // same bucket.
        return x ^ z;
    }
    public Vector2 v(){
        return (new Vector2((float)x,(float)z));
    }
    /// <summary>
    /// The class is a reference type with public fields, so clone gives a copy whose changes do not
    /// reach the original.
    /// </summary>
    public TilePos clone(){
        return (new TilePos(x,z));
    }
}
