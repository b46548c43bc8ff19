// Something that takes up room on the road map (an intersection, a stretch of road, a building).
using UnityEngine;

namespace Zalritor
{
	public class MapNode
	{
		// the sides a node connects on; ConnectionDirs holds their directions in the same order
		public enum Dir { Up, Down, Left, Right }
		public static readonly Vector3[] ConnectionDirs = { Vector3.forward, Vector3.back, Vector3.left, Vector3.right };

		public Vector3 pos;
		public float size;

		public MapNode (Vector3 _pos)
		{
			pos = _pos;
		}

		// the side that faces toward a point
		protected Dir dirTo (Vector3 to)
		{
			Vector3 d = to - pos;
			if (Mathf.Abs(d.z) >= Mathf.Abs(d.x)) {
				return d.z >= 0 ? Dir.Up : Dir.Down;
			}
			return d.x < 0 ? Dir.Left : Dir.Right;
		}
	}
}
