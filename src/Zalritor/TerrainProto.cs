// The terrain settings a chunk manager or terrain tile generates with, and the zone it belongs to.
namespace Zalritor
{
	[System.Serializable]
	public class TerrainProto
	{
		public int perlinIterations = 32;
		public float altitudeCoef = 4f;
		public float perlinScale = 4f;
		public Zone zone;
	}
}
