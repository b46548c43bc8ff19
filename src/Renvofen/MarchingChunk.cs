/*
 * Builds one terrain chunk. It fills a density grid of (size+1)×height×(size+1) samples from
 * Perlin noise at world-offset coordinates. TerrainMeshGenerator.FillMesh turns the grid into a
 * mesh at surfaceCrossValue. The mesh goes on a new GameObject at (x,y,z) under parent, and
 * Dispose destroys that GameObject.
 */
using UnityEngine;

namespace Renvofen {
	public class MarchingChunk
	{
		float xOrigin, yOrigin, zOrigin;
		float noiseScaleFactor;
		public int size, height;
		Mesh chunkMesh;
		GameObject meshGameObject;
		
		
		public MarchingChunk(float x, float y, float z, int size, int height, float noiseScaleFactor, float surfaceCrossValue, Material meshMaterial, Transform parent)
		{
			// N cells need N+1 corner samples per side, so the stored size is the number of
			// samples, not cells.
			size++;
			this.size = size;
			this.height = height;
			float[,,] data = new float[size,height,size];
			xOrigin = x;
			yOrigin = y;
			zOrigin = z;
			this.noiseScaleFactor = noiseScaleFactor;
			//add gameobject componenets
			meshGameObject = new GameObject("Chunk" + x + "," + y + "," + z, typeof(MeshFilter), typeof(MeshRenderer));
			//set position
			meshGameObject.transform.position = new Vector3(x,y,z);
			//create mesh
			chunkMesh = new Mesh();
			//fill data
			FillData(data);
			//generate mesh using chunk data
			
			TerrainMeshGenerator.FillMesh(ref chunkMesh, data, size, height, surfaceCrossValue);
			
			//release data
			data = null;
			meshGameObject.GetComponent<MeshFilter>().mesh = chunkMesh;
			meshGameObject.GetComponent<MeshRenderer>().material = meshMaterial;
			meshGameObject.transform.parent = parent;
		}
		
		void FillData(float[,,] data)
		{
			//add some data
			for (int i = 0; i < size; i++) {
				for (int j = 0; j < height; j++) {
					for (int k = 0; k < size; k++) {
						// The top layer is always -1 and the bottom always +1, so the surface
						// always passes between them and the chunk has a floor.
						if(j == height - 1)
						{
							data[i,j,k] = -1;
							continue;
						}
						if(j == 0)
						{
							data[i,j,k] = 1;
							continue;
						}
						
						// Sampling at origin plus index keeps the noise continuous across chunks
						// whose origins line up.
						float x = (xOrigin + i) / noiseScaleFactor;
						float y = (yOrigin + j) / noiseScaleFactor;
						float z = (zOrigin + k) / noiseScaleFactor;
						
						
						data[i,j,k] = Mathf.PerlinNoise(y, x + z) - Mathf.PerlinNoise(x, z);
						// Subtracting j/height − 0.5 raises density in lower layers and lowers it
						// in higher ones. With height 32, j = 8 adds 0.25 and j = 24 subtracts
						// 0.25.
						data[i,j,k] -= (j / (float) height - 0.5f); //<-- Offset of height
					}
				}
			}
		}
		
		public void Dispose()
		{
			GameObject.Destroy(chunkMesh);
			chunkMesh = null;
			GameObject.Destroy(meshGameObject);
		}
	}
}
