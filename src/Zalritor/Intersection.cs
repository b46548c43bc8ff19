// A square road crossing on a terrain tile, with up to four connected crossings and the roads to them.
using UnityEngine;

namespace Zalritor
{
	public class Intersection : MapNode
	{
		public TerrainManager terrainManager;
		public GameObject meshObj;
		public Vector3? lookAtPos;
		public AnimationCurve roadShape;
		public float roadShapeYcoef;
		public Material mat;
		public bool terrainConformed;
		// indexed by MapNode.Dir
		public Intersection[] connectedSects = new Intersection[4];
		public GameObject[] connectedRoads = new GameObject[4];

		public Intersection (Vector3 _pos, TerrainManager _terrainManager, float width, AnimationCurve _roadShape, float _roadShapeYcoef, Material _mat) : base(_pos)
		{
			terrainManager = _terrainManager;
			size = width;
			roadShape = _roadShape;
			roadShapeYcoef = _roadShapeYcoef;
			mat = _mat;
		}

		// links other on the side facing it and returns that side
		public Dir addConnection (Intersection other)
		{
			Dir dir = dirTo(other.pos);
			connectedSects[(int)dir] = other;
			return dir;
		}

		// the road on that side is now road; an older one there is removed
		public void replaceConnectedRoad (Dir dir, GameObject road)
		{
			GameObject old = connectedRoads[(int)dir];
			if (old != null && old != road) {
				Object.Destroy(old);
			}
			connectedRoads[(int)dir] = road;
		}
	}
}
