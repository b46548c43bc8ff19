/*
 * Turns world density samples into a marching-cubes triangle mesh for one chunk. FillMesh walks a
 * size × (height − 1) × size block of cells whose origin is the chunk's world position and reads
 * each cell's eight corner densities from TerraGen. It classifies the corners against
 * surfaceCrossValue, interpolates crossing points on the edges flagged by
 * Contouring3D.EdgeTableLookup, and emits triangles from Contouring3D.TriangleLookupTable. The
 * mesh passed in is cleared and refilled with chunk-local vertices shifted by offsetV.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Renvofen
{
    public class WorldMeshGenerator {
        /// <summary>
        /// Added to every emitted vertex; because it is static, it shifts every chunk's mesh at
        /// once.
        /// </summary>
        public static Vector3 offsetV = new Vector3(0f, 0f, 0f);

        public static void FillMesh(ref Mesh meshToUpdate, int chunkX, int chunkY, int chunkZ, TerraGen world, int size, int height, float surfaceCrossValue)
        {
            // Each triangle adds three fresh vertices, so this counter always equals
            // vertexList.Count.
            int latestVertIndex = 0;
            // Reused across cells: only edges flagged for the current cube are rewritten, and
            // entries left from earlier cells stay in place.
            Vector3[] edgeVertices = new Vector3[12];
            List<Vector3> vertexList = new List<Vector3>();
            List<int> triIndexList = new List<int>();


            // The +1 corners read one sample past x and z into the next chunk's range, so
            // neighbouring chunks sample the same boundary values from the world.
            for (int x = 0; x < size; x++)
            {
                for (int y = 0; y < height - 1; y++)
                {
                    for (int z = 0; z < size; z++)
                    {
                        // Once the count passes 64000, each inner z loop breaks at once, so no
                        // more geometry is added while x and y run out; this stays near Unity's
                        // default 16-bit index limit of 65535.
                        if(vertexList.Count > 64000)
                        {
                            break;
                        }

                        Vector3 position = new Vector3(x, y, z);
                        // Allocated fresh for each cell; index bits 1, 2 and 4 select x + 1, y + 1
                        // and z + 1.
                        float[] corners = new float[8];
                        corners[0] = world.getDensity(chunkX + x, chunkY + y, chunkZ + z);
                        corners[1] = world.getDensity(chunkX + x + 1, chunkY + y, chunkZ + z);
                        corners[2] = world.getDensity(chunkX + x, chunkY + y + 1, chunkZ + z);
                        corners[3] = world.getDensity(chunkX + x + 1, chunkY + y + 1, chunkZ + z);
                        corners[4] = world.getDensity(chunkX + x, chunkY + y, chunkZ + z + 1);
                        corners[5] = world.getDensity(chunkX + x + 1, chunkY + y, chunkZ + z + 1);
                        corners[6] = world.getDensity(chunkX + x, chunkY + y + 1, chunkZ + z + 1);
                        corners[7] = world.getDensity(chunkX + x + 1, chunkY + y + 1, chunkZ + z + 1);

                        // Bits follow the lookup tables' corner order, not the array's: corners 2
                        // and 3 swap to bits 8 and 4, and corners 6 and 7 swap to 128 and 64, so
                        // each z face is walked as a ring. For example, with only corners[0] and
                        // corners[3] below the threshold, cubeIndex = 1 | 4 = 5.
                        int cubeIndex = 0;
                        if (corners[0] < surfaceCrossValue) cubeIndex |= 1;
                        if (corners[1] < surfaceCrossValue) cubeIndex |= 2;
                        if (corners[2] < surfaceCrossValue) cubeIndex |= 8;
                        if (corners[3] < surfaceCrossValue) cubeIndex |= 4;
                        if (corners[4] < surfaceCrossValue) cubeIndex |= 16;
                        if (corners[5] < surfaceCrossValue) cubeIndex |= 32;
                        if (corners[6] < surfaceCrossValue) cubeIndex |= 128;
                        if (corners[7] < surfaceCrossValue) cubeIndex |= 64;

                        /* Cube is entirely in/out of the surface */
                        if (Contouring3D.EdgeTableLookup[cubeIndex] == 0)
                            continue;

                        /* Find the vertices where the surface intersects the cube */
                        if ((Contouring3D.EdgeTableLookup[cubeIndex] & 1) > 0)
                        {
                            // For corners on opposite sides of the threshold, amnt runs from 0 at
                            // the first corner to 1 at the second; densities 0.2 and 0.8 with
                            // threshold 0.5 give 0.3 / 0.6 = 0.5, the edge midpoint.
                            float amnt = (surfaceCrossValue - corners[0]) / (corners[1] - corners[0]);
                            edgeVertices[0] = Vector3.Lerp(new Vector3(x, y, z), new Vector3(x + 1, y, z), amnt);
                        }
                        if ((Contouring3D.EdgeTableLookup[cubeIndex] & 2) > 0)
                        {
                            float amnt = (surfaceCrossValue - corners[1]) / (corners[3] - corners[1]);
                            edgeVertices[1] = Vector3.Lerp(new Vector3(x + 1, y, z), new Vector3(x + 1, y + 1, z), amnt);
                        }
                        if ((Contouring3D.EdgeTableLookup[cubeIndex] & 4) > 0)
                        {
                            float amnt = (surfaceCrossValue - corners[2]) / (corners[3] - corners[2]);
                            edgeVertices[2] = Vector3.Lerp(new Vector3(x, y + 1, z), new Vector3(x + 1, y + 1, z), amnt);
                        }
                        if ((Contouring3D.EdgeTableLookup[cubeIndex] & 8) > 0)
                        {
                            float amnt = (surfaceCrossValue - corners[0]) / (corners[2] - corners[0]);
                            edgeVertices[3] = Vector3.Lerp(new Vector3(x, y, z), new Vector3(x, y + 1, z), amnt);
                        }
                        if ((Contouring3D.EdgeTableLookup[cubeIndex] & 16) > 0)
                        {
                            float amnt = (surfaceCrossValue - corners[4]) / (corners[5] - corners[4]);
                            edgeVertices[4] = Vector3.Lerp(new Vector3(x, y, z + 1), new Vector3(x + 1, y, z + 1), amnt);
                        }
                        if ((Contouring3D.EdgeTableLookup[cubeIndex] & 32) > 0)
                        {
                            float amnt = (surfaceCrossValue - corners[5]) / (corners[7] - corners[5]);
                            edgeVertices[5] = Vector3.Lerp(new Vector3(x + 1, y, z + 1), new Vector3(x + 1, y + 1, z + 1), amnt);
                        }
                        if ((Contouring3D.EdgeTableLookup[cubeIndex] & 64) > 0)
                        {
                            float amnt = (surfaceCrossValue - corners[6]) / (corners[7] - corners[6]);
                            edgeVertices[6] = Vector3.Lerp(new Vector3(x, y + 1, z + 1), new Vector3(x + 1, y + 1, z + 1), amnt);
                        }
                        if ((Contouring3D.EdgeTableLookup[cubeIndex] & 128) > 0)
                        {
                            float amnt = (surfaceCrossValue - corners[4]) / (corners[6] - corners[4]);
                            edgeVertices[7] = Vector3.Lerp(new Vector3(x, y, z + 1), new Vector3(x, y + 1, z + 1), amnt);
                        }
                        // Edges 8 to 11 run along z, joining each front-face corner to its partner
                        // at z + 1; edges 4 to 7 repeat edges 0 to 3 on the z + 1 face.
                        if ((Contouring3D.EdgeTableLookup[cubeIndex] & 256) > 0)
                        {
                            float amnt = (surfaceCrossValue - corners[0]) / (corners[4] - corners[0]);
                            edgeVertices[8] = Vector3.Lerp(new Vector3(x, y, z), new Vector3(x, y, z + 1), amnt);
                        }
                        if ((Contouring3D.EdgeTableLookup[cubeIndex] & 512) > 0)
                        {
                            float amnt = (surfaceCrossValue - corners[1]) / (corners[5] - corners[1]);
                            edgeVertices[9] = Vector3.Lerp(new Vector3(x + 1, y, z), new Vector3(x + 1, y, z + 1), amnt);
                        }
                        if ((Contouring3D.EdgeTableLookup[cubeIndex] & 1024) > 0)
                        {
                            float amnt = (surfaceCrossValue - corners[3]) / (corners[7] - corners[3]);
                            edgeVertices[10] = Vector3.Lerp(new Vector3(x + 1, y + 1, z), new Vector3(x + 1, y + 1, z + 1), amnt);
                        }
                        if ((Contouring3D.EdgeTableLookup[cubeIndex] & 2048) > 0)
                        {
                            float amnt = (surfaceCrossValue - corners[2]) / (corners[6] - corners[2]);
                            edgeVertices[11] = Vector3.Lerp(new Vector3(x, y + 1, z), new Vector3(x, y + 1, z + 1), amnt);
                        }

                        // Each case owns a 16-entry row of the triangle table, so case 5 starts at
                        // 80; edge-number triples are read until the -1 marker.
                        cubeIndex <<= 4;
                        /* Add the built triangles (Triangle list terminates with -1) */
                        for (int t = 0; Contouring3D.TriangleLookupTable[cubeIndex + t] != -1; t += 3)
                        {
                            int i0 = Contouring3D.TriangleLookupTable[cubeIndex + t];
                            int i1 = Contouring3D.TriangleLookupTable[cubeIndex + t + 1];
                            int i2 = Contouring3D.TriangleLookupTable[cubeIndex + t + 2];
                            // Vertices are never shared between triangles, so RecalculateNormals
                            // gives each face a flat normal.
                            vertexList.Add(new Vector3(edgeVertices[i0].x, edgeVertices[i0].y, edgeVertices[i0].z) + offsetV);
                            vertexList.Add(new Vector3(edgeVertices[i1].x, edgeVertices[i1].y, edgeVertices[i1].z) + offsetV);
                            vertexList.Add(new Vector3(edgeVertices[i2].x, edgeVertices[i2].y, edgeVertices[i2].z) + offsetV);
                            triIndexList.Add(latestVertIndex);
                            triIndexList.Add(latestVertIndex + 1);
                            triIndexList.Add(latestVertIndex + 2);
                            latestVertIndex += 3;
                        }
                    }
                }
            }

            // One UV triple per triangle, matching the three vertices that each triangle added.
            List<Vector2> cot = new List<Vector2>();

            Vector2 v00 = new Vector2(0f, 0f);
            Vector2 v01 = new Vector2(0f, 1f);
            Vector2 v11 = new Vector2(1f, 1f);

            for(int i = 0; i < vertexList.Count; i+=3)
            {
                cot.Add(v01);
                cot.Add(v11);
                cot.Add(v00);
            }
            // Clearing first keeps the old triangle indices from referring past the end of the
            // new, possibly shorter vertex array.
            meshToUpdate.Clear();
            meshToUpdate.vertices = vertexList.ToArray();
            meshToUpdate.triangles = triIndexList.ToArray();
            meshToUpdate.uv = cot.ToArray();
            meshToUpdate.RecalculateNormals();
            meshToUpdate.RecalculateBounds();
        }
    }
}
