// Which zone pool a map building is taken from.
namespace Zalritor
{
	public enum BuildingType
	{
		Standard,
		VictimHome,
		CenterTerrain
	}
}
