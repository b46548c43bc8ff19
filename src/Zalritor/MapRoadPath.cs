// A map node on a stretch of road between two intersections.
using UnityEngine;

namespace Zalritor
{
	public class MapRoadPath : MapNode
	{
		public MapRoadPath (Vector3 _pos) : base(_pos)
		{
		}
	}
}
