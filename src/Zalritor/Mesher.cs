// Bends a terrain tile's height map onto one face of a cube-sphere planet as a mesh.
using System.Collections.Generic;
using UnityEngine;

namespace Zalritor
{
	public class Mesher
	{
		public int maxVertsPerSide = 129; // keeps the mesh under 16-bit indices

		// up: the face's outward axis; right and forward: the terrain's x and z on that face.
		// The planet's centre is the returned object's origin, its radius half the terrain's width.
		public GameObject createPlanetFromTerrain (Terrain terrain, Vector3 up, Vector3 right, Vector3 forward)
		{
			TerrainData td = terrain.terrainData;
			int res = td.heightmapResolution;
			float[,] heights = td.GetHeights(0, 0, res, res);
			int step = Mathf.Max(1, Mathf.CeilToInt((res - 1) / (float)(maxVertsPerSide - 1)));
			int n = (res - 1) / step + 1;
			float radius = td.size.x * 0.5f;

			List<Vector3> verts = new List<Vector3>(n * n);
			List<Vector2> uvs = new List<Vector2>(n * n);
			for (int iz = 0; iz < n; iz++) {
				for (int ix = 0; ix < n; ix++) {
					int hx = Mathf.Min(ix * step, res - 1);
					int hz = Mathf.Min(iz * step, res - 1);
					float u = hx / (float)(res - 1);
					float v = hz / (float)(res - 1);
					Vector3 dir = (up + right * (u * 2f - 1f) + forward * (v * 2f - 1f)).normalized;
					verts.Add(dir * (radius + heights[hz, hx] * td.size.y));
					uvs.Add(new Vector2(u, v));
				}
			}

			bool flip = Vector3.Dot(Vector3.Cross(forward, right), up) < 0;
			List<int> tris = new List<int>((n - 1) * (n - 1) * 6);
			for (int iz = 0; iz < n - 1; iz++) {
				for (int ix = 0; ix < n - 1; ix++) {
					int i00 = iz * n + ix, i10 = i00 + 1, i01 = i00 + n, i11 = i01 + 1;
					if (flip) {
						tris.AddRange(new int[] { i00, i10, i01, i10, i11, i01 });
					} else {
						tris.AddRange(new int[] { i00, i01, i10, i10, i01, i11 });
					}
				}
			}

			Mesh mesh = new Mesh();
			mesh.name = terrain.name + " planet tile";
			mesh.vertices = verts.ToArray();
			mesh.triangles = tris.ToArray();
			mesh.uv = uvs.ToArray();
			mesh.RecalculateNormals();
			mesh.RecalculateBounds();

			GameObject go = new GameObject(terrain.name + " (planet)");
			go.AddComponent<MeshFilter>().mesh = mesh;
			go.AddComponent<MeshRenderer>();
			return go;
		}
	}
}
