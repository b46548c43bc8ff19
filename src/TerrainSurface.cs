/*
 * Reads the active terrain's texture-layer weights at a world position. GetTextureMix maps the
 * position's X and Z to an alphamap cell and returns one weight per terrain layer, in the order
 * the layers were added. GetMainTexture returns the index of the largest weight. For a terrain at
 * the origin with size 1000 and alphamap width 512, x = 250 maps to cell (250/1000)×512 = 128.
 */
using UnityEngine;

public class TerrainSurface {
	public static float[] GetTextureMix(Vector3 worldPos){
		Terrain terrain		 = Terrain.activeTerrain;
		TerrainData terrainData = terrain.terrainData;
		Vector3 terrainPos		= terrain.transform.position;
		
		// returns an array containing the relative mix of textures
		// on the texture maps at worldPos
		// element [0] of the returned array corresponds to the first 
		// texture added to the terrain and so on 
		
		// calculate which splat map cell the worldPos falls within (ignoring y)
		int mapX = (int)(((worldPos.x - terrainPos.x) / terrainData.size.x) * terrainData.alphamapWidth);
		int mapZ = (int)(((worldPos.z - terrainPos.z) / terrainData.size.z) * terrainData.alphamapHeight);
		
		// get the splat data for this cell as a 1x1xN 3d array (where N = number of textures)
		float[,,] splatmapData = terrainData.GetAlphamaps(mapX, mapZ, 1, 1);
		
		// extract the 3D array data to a 1D array:
		float[] cellMix = new float[splatmapData.GetUpperBound(2) + 1];
		for(int n=0; n<cellMix.Length; ++n)
		{
			cellMix[n] = splatmapData[0,0,n];
		}
		return cellMix;
	}
	
	public static  int GetMainTexture(Vector3 worldPos)
	{	
		// returns the zero-based index of the most dominant texture
		// on the main terrain at this world position.
		float[] mix = GetTextureMix(worldPos);
		
		float maxMix = 0;
		int maxIndex = 0;
		
		// loop through each mix value and find the maximum
		for(int n=0; n<mix.Length; ++n)
		{
			// The strict comparison gives ties to the lower index, and a cell of all zeros returns
			// 0.
			if(mix[n] > maxMix)
			{
				maxIndex = n;
				maxMix = mix[n];
			}
		}
		return maxIndex;
	}
}
