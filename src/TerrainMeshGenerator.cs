/*
 * Turns a chunk's density grid into a triangle mesh by marching cubes. Each cell of eight
 * neighbouring samples gets a corner bitmask, and Contouring3D's tables give its crossed edges and
 * triangles. Each crossed edge gets a vertex interpolated to where density equals
 * surfaceCrossValue. Every triangle has its own three vertices, so indices simply count up; UVs
 * repeat one pattern per triangle, and normals and bounds are recomputed after the mesh is
 * replaced.
 */
using UnityEngine;
using System.Collections.Generic;

public class TerrainMeshGenerator
{
    /// <summary>
    /// size and height are sample counts, so a 16 by 32 by 16 grid yields 15 by 31 by 15 cells.
    /// data must be at least that large.
    /// </summary>
    public static void FillMesh(ref Mesh meshToUpdate, float[,,] data, int size, int height, float surfaceCrossValue)
    {
        int indexVertexCounter = 0;
       
        // Reused across cells; only the entries for edges crossed in the current cell are
        // rewritten before the triangles read them.
        Vector3[] vertexList = new Vector3[12]; //12 is the max number of verticies a square can have
        
        List<Vector3> verticies = new List<Vector3>();
        List<int> indices = new List<int>();

        for (int x = 0; x < size - 1; x++)
        {
            for (int y = 0; y < height - 1; y++)
            {
                for (int z = 0; z < size - 1; z++)
                {
                    // Stops adding cells once past 64000 vertices, staying near the 65535 limit of
                    // 16-bit mesh indices. break leaves only the z loop, so later rows re-check
                    // and skip immediately.
                    if (verticies.Count > 64000)
                    {
                        break;
                    }
                    Vector3 current = new Vector3(x, y, z);
                    float pt1 = data[x, y, z];
                    float pt2 = data[x + 1, y, z];
                    float pt3 = data[x, y + 1, z];
                    float pt4 = data[x + 1, y + 1, z];
                    float pt5 = data[x, y, z + 1];
                    float pt6 = data[x + 1, y, z + 1];
                    float pt7 = data[x, y + 1, z + 1];
                    float pt8 = data[x + 1, y + 1, z + 1];

                    // Each corner below the threshold sets one bit. Corners 3 and 4, and 7 and 8,
                    // take swapped bits, following the corner order of the lookup tables; e.g.
                    // only pt1 and pt2 below gives index 3.
                    int edgeTableIndex = 0;
                    if (pt1 < surfaceCrossValue)
                    {
                        edgeTableIndex |= 1;
                    }
                    if (pt2 < surfaceCrossValue)
                    {
                        edgeTableIndex |= 2;
                    }
                    if (pt3 < surfaceCrossValue)
                    {
                        edgeTableIndex |= 8;
                    }
                    if (pt4 < surfaceCrossValue)
                    {
                        edgeTableIndex |= 4;
                    }
                    if (pt5 < surfaceCrossValue)
                    {
                        edgeTableIndex |= 16;
                    }
                    if (pt6 < surfaceCrossValue)
                    {
                        edgeTableIndex |= 32;
                    }
                    if (pt7 < surfaceCrossValue)
                    {
                        edgeTableIndex |= 128;
                    }
                    if (pt8 < surfaceCrossValue)
                    {
                        edgeTableIndex |= 64;
                    }

                    // Zero means all corners are on one side of the threshold, so the cell holds
                    // no surface.
                    int edge = Contouring3D.EdgeTableLookup[edgeTableIndex];
                    if (edge == 0)
                    {
                        continue;
                    }

                    // Each vertex sits where linear interpolation between the edge's end densities
                    // reaches the threshold. For example, pt1 = 0.6, pt2 = -0.2 and threshold 0
                    // give percent 0.75, so the vertex is at (x + 0.75, y, z).
                    float percent = 0;

                    if ((edge & 1) > 0)
                    {
                        {
                            percent = ((surfaceCrossValue - pt1) / (pt2 - pt1));
                            vertexList[0] = Vector3.Lerp(new Vector3(x, y, z), new Vector3(x + 1, y, z), percent);
                        }
                    }
                    if ((edge & 2) > 0)
                    {
                        percent = (surfaceCrossValue - pt2) / (pt4 - pt2);
                        vertexList[1] = Vector3.Lerp(new Vector3(x + 1, y, z), new Vector3(x + 1, y + 1, z), percent);
                    }
                    if ((edge & 4) > 0)
                    {
                        percent = (surfaceCrossValue - pt3) / (pt4 - pt3);
                        vertexList[2] = Vector3.Lerp(new Vector3(x, y + 1, z), new Vector3(x + 1, y + 1, z), percent);
                    }
                    if ((edge & 8) > 0)
                    {
                        percent = (surfaceCrossValue - pt1) / (pt3 - pt1);
                        vertexList[3] = Vector3.Lerp(new Vector3(x, y, z), new Vector3(x, y + 1, z), percent);
                    }
                    if ((edge & 16) > 0)
                    {
                        percent = (surfaceCrossValue - pt5) / (pt6 - pt5);
                        vertexList[4] = Vector3.Lerp(new Vector3(x, y, z + 1), new Vector3(x + 1, y, z + 1), percent);
                    }
                    if ((edge & 32) > 0)
                    {
                        percent = (surfaceCrossValue - pt6) / (pt8 - pt6);
                        vertexList[5] = Vector3.Lerp(new Vector3(x + 1, y, z + 1), new Vector3(x + 1, y + 1, z + 1), percent);
                    }
                    if ((edge & 64) > 0)
                    {
                        percent = (surfaceCrossValue - pt7) / (pt8 - pt7);
                        vertexList[6] = Vector3.Lerp(new Vector3(x, y + 1, z + 1), new Vector3(x + 1, y + 1, z + 1), percent);
                    }
                    if ((edge & 128) > 0)
                    {
                        percent = (surfaceCrossValue - pt5) / (pt7 - pt5);
                        vertexList[7] = Vector3.Lerp(new Vector3(x, y, z + 1), new Vector3(x, y + 1, z + 1), percent);
                    }
                    if ((edge & 256) > 0)
                    {
                        percent = (surfaceCrossValue - pt1) / (pt5 - pt1);
                        vertexList[8] = Vector3.Lerp(new Vector3(x, y, z), new Vector3(x, y, z + 1), percent);
                    }
                    if ((edge & 512) > 0)
                    {
                        percent = (surfaceCrossValue - pt2) / (pt6 - pt2);
                        vertexList[9] = Vector3.Lerp(new Vector3(x + 1, y, z), new Vector3(x + 1, y, z + 1), percent);
                    }
                    if ((edge & 1024) > 0)
                    {
                        percent = (surfaceCrossValue - pt4) / (pt8 - pt4);
                        vertexList[10] = Vector3.Lerp(new Vector3(x + 1, y + 1, z), new Vector3(x + 1, y + 1, z + 1), percent);
                    }
                    if ((edge & 2048) > 0)
                    {
                        percent = (surfaceCrossValue - pt3) / (pt7 - pt3);
                        vertexList[11] = Vector3.Lerp(new Vector3(x, y + 1, z), new Vector3(x, y + 1, z + 1), percent);
                    }
                    // Multiplying the case by 16 selects its row in TriangleLookupTable. The row
                    // lists edge numbers in threes and ends with -1.
                    edgeTableIndex <<= 4;
                    for (int vert = 0; Contouring3D.TriangleLookupTable[edgeTableIndex + vert] != -1; vert += 3)
                    {
                        int v1, v2, v3;
                        // Each index equals the position of the vertex added right after it, so
                        // the indices run 0, 1, 2, 3, and so on, in the table's winding order.
                        indices.Add(indexVertexCounter);
                        v1 = Contouring3D.TriangleLookupTable[edgeTableIndex + vert];
                        verticies.Add(new Vector3(vertexList[v1].x, vertexList[v1].y, vertexList[v1].z));
                        indexVertexCounter++;
                        indices.Add(indexVertexCounter);

                        v2 = Contouring3D.TriangleLookupTable[edgeTableIndex + vert + 1];
                        verticies.Add(new Vector3(vertexList[v2].x, vertexList[v2].y, vertexList[v2].z));
                        indexVertexCounter++;
                        indices.Add(indexVertexCounter);

                        v3 = Contouring3D.TriangleLookupTable[edgeTableIndex + vert + 2];
                        verticies.Add(new Vector3(vertexList[v3].x, vertexList[v3].y, vertexList[v3].z));
                        indexVertexCounter++;
                    }
                }
            }
        }

        // Now we do the UVs for the mesh

        List<Vector2> UVs = new List<Vector2>();
        Vector2 uv00 = new Vector2(0, 0);
        Vector2 uv01 = new Vector2(0, 1);
        Vector2 uv11 = new Vector2(1, 1);

        // verticies grows by whole triangles, so its count is a multiple of 3 and UVs stays the
        // same length.
        for (int i = 0; i < verticies.Count; i += 3)
        {
            UVs.Add(uv01);
            UVs.Add(uv11);
            UVs.Add(uv00);
        }

        //    Now we can finally tell the mesh to update itself.
        meshToUpdate.Clear();
        // Clear runs first, so the old triangle array cannot reference past the end of a shorter
        // new vertex array when vertices are assigned.
        meshToUpdate.vertices = verticies.ToArray();
        meshToUpdate.triangles = indices.ToArray();
        meshToUpdate.uv = UVs.ToArray();
        // Because no vertices are shared, each triangle gets its own flat normal.
        meshToUpdate.RecalculateNormals();
        meshToUpdate.RecalculateBounds();
    }
}
