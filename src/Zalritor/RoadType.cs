// How MapManager lays roads on new terrain tiles.
namespace Zalritor
{
	public enum RoadType
	{
		None,
		Infinite,
		Circuit,
		City
	}
}
