// TerraGen's density styles (kept in Renvofen so MapMagic.Biome is not shadowed).
namespace Renvofen
{
	public enum Biome
	{
		FlatLand,
		IcyTerrace,
		Hills
	}
}
