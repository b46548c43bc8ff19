// A MapMagic node that levels a straight road, with blended shoulders, along z through the middle of each tile's height map.
using System.Collections.Generic;
using MapMagic;

namespace Zalritor
{
	[System.Serializable]
	public class RoadGenerator : Generator
	{
		public Input input = new Generator.Input(InoutType.Map);
		public Output output = new Generator.Output(InoutType.Map);
		public float roadWidth = 8f; // in height-map cells
		/// <summary>
		/// Blend band outside each road edge, in cells; at 0 the shoulder branch never runs, since
		/// it would need half &lt; dist &lt; half.
		/// </summary>
		public float shoulderWidth = 8f;

		public override IEnumerable<Input> Inputs () { yield return input; }
		public override IEnumerable<Output> Outputs () { yield return output; }

		public override void Generate (Chunk chunk, Biome biome = null)
		{
			Matrix matrix = (Matrix)input.GetObject(chunk);
			if (matrix == null || chunk.stop) return;
			if (!enabled) {
				// Disabled, the node passes the input matrix on unchanged.
				output.SetObject(chunk, matrix);
				return;
			}

			Matrix result = new Matrix(matrix.rect);
			Coord min = matrix.rect.Min; Coord max = matrix.rect.Max;
			// Max is exclusive, as the loops show: x from 0 to 513 gives centerX = 512 / 2 = 256.
			int centerX = (min.x + max.x - 1) / 2;
			float half = roadWidth * 0.5f;
			for (int z = min.z; z < max.z; z++) {
				float roadHeight = matrix[centerX, z]; // the road follows the ground along its centre line
				for (int x = min.x; x < max.x; x++) {
					float dist = System.Math.Abs(x - centerX);
					float h = matrix[x, z];
					// With road 8 and shoulder 8, half is 4: cells up to 4 from the centre take
					// roadHeight, a cell at 6 gets t = 0.25 and moves a quarter of the way back
					// toward its own height, and cells at 12 or more keep the ground.
					if (dist <= half) {
						h = roadHeight;
					} else if (dist < half + shoulderWidth) {
						float t = (dist - half) / shoulderWidth;
						h = roadHeight + (h - roadHeight) * t;
					}
					result[x, z] = h;
				}
			}

			if (chunk.stop) return;
			output.SetObject(chunk, result);
		}

		public override void OnGUI ()
		{
			layout.Par(20);
			input.DrawIcon(layout, "Height");
			output.DrawIcon(layout, "Output", show:false);
			layout.Field(ref roadWidth, "Road Width", min: 1f, max: 200f);
			layout.Field(ref shoulderWidth, "Shoulder", min: 0f, max: 200f);
		}
	}
}
