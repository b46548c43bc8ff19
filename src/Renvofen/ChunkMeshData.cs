// Vertex, triangle, uv and colour lists of a block or a whole chunk mesh.
using System.Collections.Generic;
using UnityEngine;

namespace Renvofen
{
	public class ChunkMeshData
	{
		public List<Vector3> worldVertices = new List<Vector3>();
		public List<int> triangleVertIndicesList = new List<int>();
		public List<Vector2> uvs = new List<Vector2>();
		public List<Color> colors = new List<Color>();

		// moves every vertex by pos
		public void addPos (Vector3 pos)
		{
			for (int i = 0; i < worldVertices.Count; i++) {
				worldVertices[i] += pos;
			}
		}

		// appends other's mesh, its triangle indices shifted past the vertices already here
		public void Add (ChunkMeshData other)
		{
			int offset = worldVertices.Count;
			worldVertices.AddRange(other.worldVertices);
			foreach (int t in other.triangleVertIndicesList) {
				triangleVertIndicesList.Add(t + offset);
			}
			uvs.AddRange(other.uvs);
			colors.AddRange(other.colors);
		}
	}
}
