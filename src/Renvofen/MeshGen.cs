// Builds one block's faces (cube, wedge, tridge, corner), turned by the block's rotation and culled against solid cube neighbours.
using UnityEngine;

namespace Renvofen
{
	public static class MeshGen
	{
		/// <summary>
		/// One face of a shape: tris index into verts in groups of three, and side names the cube
		/// side the face lies on, so it can be skipped when a solid cube covers that side.
		/// </summary>
		class Face
		{
			public Vector3[] verts; // unit-cube corners, 0..1
			public int[] tris;
			public Vector3 side; // the cube side the face lies on (zero for a slope)

			public Face (Vector3 _side, int[] _tris, params Vector3[] _verts)
			{
				side = _side; tris = _tris; verts = _verts;
			}
		}

		static readonly int[] squareTris = { 0, 2, 1, 3, 1, 2 }; // BlockFace.Cube order
		/// <summary>
		/// fanQuad splits a four-corner face into two triangles that share corner 0; fanTri is a
		/// face with a single triangle.
		/// </summary>
		static readonly int[] fanQuad = { 0, 1, 2, 0, 2, 3 };
		static readonly int[] fanTri = { 0, 1, 2 };

		static Vector3 P (float x, float y, float z) { return new Vector3(x, y, z); }

		/// <summary>
		/// Cube sides reuse BlockFace.Cube's corner arrays, so every shape's flat sides match the
		/// cube's corner order.
		/// </summary>
		static Face square (BlockFace f, Vector3 side) { return new Face(side, squareTris, f.verts); }

		static readonly Face[] cubeFaces = {
			square(BlockFace.Cube.bottom, Vector3.down),
			square(BlockFace.Cube.top, Vector3.up),
			square(BlockFace.Cube.front, Vector3.forward),
			square(BlockFace.Cube.back, Vector3.back),
			square(BlockFace.Cube.left, Vector3.left),
			square(BlockFace.Cube.right, Vector3.right)
		};

		// rot 0: rises toward +x
		static readonly Face[] wedgeFaces = {
			square(BlockFace.Cube.bottom, Vector3.down),
			square(BlockFace.Cube.right, Vector3.right),
			new Face(Vector3.zero, fanQuad, P(1,1,0), P(0,0,0), P(0,0,1), P(1,1,1)),
			new Face(Vector3.back, fanTri, P(1,0,0), P(0,0,0), P(1,1,0)),
			new Face(Vector3.forward, fanTri, P(1,1,1), P(0,0,1), P(1,0,1))
		};

		// rot 0: inner corner, high along the +x and -z sides, low at the top's (-x,+z) corner
		static readonly Face[] cornerFaces = {
			square(BlockFace.Cube.bottom, Vector3.down),
			square(BlockFace.Cube.right, Vector3.right),
			square(BlockFace.Cube.back, Vector3.back),
			new Face(Vector3.left, fanTri, P(0,1,0), P(0,0,0), P(0,0,1)),
			new Face(Vector3.forward, fanTri, P(1,1,1), P(0,0,1), P(1,0,1)),
			new Face(Vector3.up, fanTri, P(1,1,0), P(0,1,0), P(1,1,1)),
			new Face(Vector3.zero, fanTri, P(1,1,1), P(0,1,0), P(0,0,1))
		};

		// rot 0: outer corner, a single high point over the (+x,-z) corner
		static readonly Face[] tridgeFaces = {
			square(BlockFace.Cube.bottom, Vector3.down),
			new Face(Vector3.right, fanTri, P(1,0,1), P(1,0,0), P(1,1,0)),
			new Face(Vector3.back, fanTri, P(1,0,0), P(0,0,0), P(1,1,0)),
			new Face(Vector3.zero, fanTri, P(0,0,1), P(1,1,0), P(0,0,0)),
			new Face(Vector3.zero, fanTri, P(1,0,1), P(1,1,0), P(0,0,1))
		};

		/// <summary>
		/// Every type without its own shape, including none, water and air, is drawn as a full
		/// cube.
		/// </summary>
		static Face[] facesOf (BlockType type)
		{
			switch (type) {
				case BlockType.wedge: return wedgeFaces;
				case BlockType.corner: return cornerFaces;
				case BlockType.tridge: return tridgeFaces;
				default: return cubeFaces;
			}
		}

		// the block's mesh in its own unit cell (0..1 on each axis); Chunk.drawChunk moves it into place
		public static ChunkMeshData getData (Block block, Chunk chunk)
		{
			ChunkMeshData data = new ChunkMeshData();
			// The modulo keeps any stored rot inside RotationTypes.
			Quaternion rot = Block.RotationTypes[block.rot % Block.RotationTypes.Length];
			Vector3 center = Vector3.one * 0.5f;
			// Brightness is floored at Block.darkestLight and scaled to 0..1; for example, 255
			// gives white, and every vertex of the block gets this same grey.
			float light = Mathf.Max(block.brightness, Block.darkestLight) / 255f;
			Color color = new Color(light, light, light, 1f);

			foreach (Face f in facesOf(block.type)) {
				// The face's side is turned by the block's rotation and snapped to whole units, so
				// a 90° turn yields an exact neighbour offset such as (0,0,-1) rather than one
				// with float error. Slopes have a zero side and are always drawn.
				if (f.side != Vector3.zero && hides(neighbour(block, chunk, round(rot * f.side, 1f)))) {
					continue;
				}
				Vector3[] vs = new Vector3[f.verts.Length];
				for (int i = 0; i < vs.Length; i++) {
					// Corners turn about the cell centre (0.5,0.5,0.5), so the block stays in its
					// own cell, and snapping to 1/10000 removes float noise.
					vs[i] = round(rot * (f.verts[i] - center) + center, 10000f);
				}
				// The first triangle's normal picks the projection: its largest axis is dropped
				// from the uv. A normal of (1,0,0) maps the face by (z,y).
				Vector3 n = Vector3.Cross(vs[f.tris[1]] - vs[f.tris[0]], vs[f.tris[2]] - vs[f.tris[0]]);
				float ax = Mathf.Abs(n.x), ay = Mathf.Abs(n.y), az = Mathf.Abs(n.z);

				// Triangle indices are offset by the vertices already added, so each face indexes
				// only its own corners.
				int start = data.worldVertices.Count;
				foreach (Vector3 v in vs) {
					data.worldVertices.Add(v);
					if (ax >= ay && ax >= az) {
						data.uvs.Add(new Vector2(v.z, v.y));
					} else if (ay >= az) {
						data.uvs.Add(new Vector2(v.x, v.z));
					} else {
						data.uvs.Add(new Vector2(v.x, v.y));
					}
					data.colors.Add(color);
				}
				foreach (int t in f.tris) {
					data.triangleVertIndicesList.Add(start + t);
				}
			}
			return data;
		}

		static Vector3 round (Vector3 v, float res)
		{
			return new Vector3(Mathf.Round(v.x * res) / res, Mathf.Round(v.y * res) / res, Mathf.Round(v.z * res) / res);
		}

		// an opaque full cube covers the whole side it touches
		static bool hides (Block other)
		{
			return other != null && other.type == BlockType.cube && !other.isTransparent && !other.isInvisible;
		}

		static Block neighbour (Block block, Chunk chunk, Vector3 dir)
		{
			// Neighbours inside this chunk come straight from its block array after rounding to
			// indices in 0..Chunk.size-1. Any other position is looked up in the world, which
			// gives null when no UniCraft exists.
			Vector3 p = block.pos + dir;
			if (chunk != null && chunk.blocks != null) {
				Vector3 local = p - chunk.pos.v();
				int x = Mathf.RoundToInt(local.x), y = Mathf.RoundToInt(local.y), z = Mathf.RoundToInt(local.z);
				if (x >= 0 && y >= 0 && z >= 0 && x < Chunk.size && y < Chunk.size && z < Chunk.size) {
					return chunk.blocks[x, y, z];
				}
			}
			return UniCraft.s != null ? UniCraft.s.getBlockAt(p) : null;
		}
	}
}
