/*
 * Describes one face of a unit cube as a vertex array plus an optional UV array, and supplies
 * shared static instances for the six cube faces and an empty face. Each cube face takes four
 * corners from the corner table. The constructor copies the given vertices into a new array but
 * keeps the UV array by reference, and the cube faces pass no UVs, so their uvs stay null.
 */
using UnityEngine;

public class BlockFace {
	public Vector3[] verts;
	public Vector2[] uvs;

	public BlockFace(Vector3[] _verts, int[] _triangles, Vector2[] _uvs = null) {
		verts = new Vector3[_verts.Length];
		int i = 0;
		foreach (Vector3 vert in _verts)
		{
			verts[i] = vert; i++;
		}
		uvs = _uvs;
	}

	public struct Cube {
		/// <summary>
		/// Corners of the unit cube; every face below indexes this table, so reordering it reshapes
		/// all six faces.
		/// </summary>
		static int3[] p = new int3[]{
				new int3 (0, 0, 0),
				new int3 (0, 0, 1),
				new int3 (0, 1, 0),
				new int3 (0, 1, 1),
				new int3 (1, 0, 0),
				new int3 (1, 0, 1),
				new int3 (1, 1, 1),
				new int3 (1, 1, 0)
			};

		static int[] tris = new int[] {0, 2, 1, 3, 1, 2};
		public static BlockFace bottom = new BlockFace (new Vector3[] { p[0].v(), p[1].v(), p[4].v(), p[5].v() }, tris);
		public static BlockFace top = new BlockFace (new Vector3[] { p[7].v(), p[6].v(), p[2].v(), p[3].v() }, tris);
		public static BlockFace front = new BlockFace (new Vector3[] { p[6].v(), p[5].v(), p[3].v(), p[1].v() }, tris);
		public static BlockFace back = new BlockFace (new Vector3[] { p[2].v(), p[0].v(), p[7].v(), p[4].v() }, tris);
		public static BlockFace left = new BlockFace (new Vector3[] { p[3].v(), p[1].v(), p[2].v(), p[0].v() }, tris);
		public static BlockFace right = new BlockFace (new Vector3[] { p[7].v(), p[4].v(), p[6].v(), p[5].v() }, tris);
		public static BlockFace empty = new BlockFace (new Vector3[] { }, new int[] { });
	}
}
