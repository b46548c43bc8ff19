// The occlusion weights DynamicChunk reads along each ambient-occlusion ray.
namespace Renvofen
{
	public static class MCTables
	{
		// weight of an occluder a quarter unit further along the ray per entry: near ground darkens most
		public static readonly float[] occlusion_amt = {
			0.500f, 0.400f, 0.333f, 0.286f, 0.250f, 0.222f, 0.200f, 0.182f,
			0.167f, 0.154f, 0.143f, 0.133f, 0.125f, 0.118f, 0.111f, 0.105f,
			0.100f, 0.095f, 0.091f, 0.087f, 0.083f, 0.080f, 0.077f, 0.074f,
			0.071f, 0.069f, 0.067f, 0.065f, 0.063f, 0.061f, 0.059f, 0.057f
		};
	}
}
