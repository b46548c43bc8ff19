// A building to be placed on a terrain tile, optionally turned to face a point.
using UnityEngine;

namespace Zalritor
{
	public class MapBuilding : MapNode
	{
		public Vector3? lookAtPos;
		public int idNum;
		public TerrainManager terrainManager;

		public MapBuilding (Vector3 _pos, Vector3? _lookAtPos, int _idNum, TerrainManager _terrainManager) : base(_pos)
		{
			lookAtPos = _lookAtPos;
			idNum = _idNum;
			terrainManager = _terrainManager;
		}
	}
}
