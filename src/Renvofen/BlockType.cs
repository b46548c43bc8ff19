// Block kinds, numbered so that (int)type-1 indexes Block.names and UniCraft.blockPrefabs.
namespace Renvofen
{
	public enum BlockType
	{
		none = 0, // also ends a saved blueprint
		cube = 1,
		wedge = 2,
		axel = 3,
		wheel = 4,
		driver = 5,
		tridge = 6,
		corner = 7,
		water = 8,
		air = 9,
		terraform = 10,
		blueprint = 11
	}
}
