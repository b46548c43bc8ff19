/*
 * Holds one terrain piece's density grid and drives its mesh, collider, tag and vertex shading.
 * Initialize must run first to cache the components, the grid and the TerraGen. GenerateNewMesh
 * then builds geometry from TerraGen's world densities. GenerateAmbientOcculsion shades that
 * mesh's vertices and returns early until the mesh has vertices. Flagged setDensity calls mark the
 * chunk and forward the edit, in world coordinates, to UniCraft.s.
 */
using UnityEngine;

namespace Renvofen
{
    public class DynamicChunk : MonoBehaviour
    {
        public int3 pos;
        int size;
        int height;
        
        public bool isDrawn;
        public bool isPlayerInfluenced;

        public MeshFilter meshFilter;
        MeshCollider meshCollider;

        TerraGen terraGen;
        float[,,] densities;

        Color32[] colors;

        Vector3[] rayz = new Vector3[] { Vector3.up, Vector3.left, Vector3.right, Vector3.forward, Vector3.back, Vector3.down };
        public float amboRayCellDist = 8f;

        public void Initialize(float[,,] data, int XZSize, int YSize, Material material, TerraGen terraGen)
        {
            pos = new int3((int)transform.position.x, (int)transform.position.y, (int)transform.position.z);
            isPlayerInfluenced = false;
            meshFilter = GetComponent<MeshFilter>();
            meshCollider = GetComponent<MeshCollider>();
            GetComponent<MeshRenderer>().material = material;

            densities = data;
            size = XZSize;
            height = YSize;
            this.terraGen = terraGen;

            isDrawn = false;
        }

        public void GenerateNewMesh(float surfaceCrossValue)
        {
            isDrawn = true;
            Mesh mesh = new Mesh();

            // Geometry is sampled from terraGen starting at this chunk's world origin, not from
            // the local densities array.
            WorldMeshGenerator.FillMesh(ref mesh, (int)transform.position.x, (int)transform.position.y, (int)transform.position.z, terraGen, size, height, surfaceCrossValue);

            Destroy(meshFilter.sharedMesh); // the previous build's
            meshFilter.mesh = mesh;
            // The collider shares the rendered mesh, so collision matches each rebuild.
            meshCollider.sharedMesh = meshFilter.mesh;

            if(UniCraft.s.uniPlayer != null && UniCraft.s.uniPlayer.editMode)
            {
                tag = "Renvofen";
            }
            else
            {
                tag = "Mud";
            }
        }
        public float getDensity(int x, int y, int z)
        {
            // Negative indices clamp to 0; indices past the upper bounds are not clamped.
            if (x < 0)
                x = 0;
            if (y < 0)
                y = 0;
            if (z < 0)
                z = 0;
            return densities[x, y, z];
        }

        public void setDensity(int x, int y, int z, float density, bool assignIsPlayerInfluenced = false) {
            // Flagged edits mark the chunk and forward the value at pos plus the local index;
            // plain writes only change the grid.
            if (assignIsPlayerInfluenced)
            {
                isPlayerInfluenced = true;
                UniCraft.s.addMarchingDensity(new Vector3(x + pos.x, y + pos.y, z + pos.z), density);
            }
            densities[x, y, z] = density;
        }

        public void Dispose()
        {
            Destroy(meshFilter.sharedMesh);
            Destroy(gameObject);
        }

        public void GenerateAmbientOcculsion()
        {
            int iter = rayz.Length;
            float amntRecip = 1 / (float)iter;
            Mesh mesh = meshFilter.mesh;
            Vector3[] vertices = mesh.vertices;
            if(vertices.Length == 0)
            {
                return;
            }
            // With amboRayCellDist 8: cells = 8, step = 6 / 8 = 0 by integer division, raised to
            // the minimum of 4, and t = 0.125, so each ray below advances 8 × 0.125 = 1 unit per
            // sample.
            int cells = Mathf.FloorToInt(amboRayCellDist);
            int step = rayz.Length / cells;
            step = step >= 4 ? step : 4;
            float t = 1f/cells;

            if(this.colors == null || this.colors.Length != vertices.Length)
            {
                this.colors = new Color32[vertices.Length];
            }

            for (int i = 0; i < colors.Length; i++)
            {
                float amb = 0f;
                for (int r = 0; r < iter; r++)
                {
                    Vector3 ray = rayz[r];
                    Vector3 vertex = vertices[i];
                    Vector3 start = vertex + ray;
                    Vector3 rayf = ray * amboRayCellDist;
                    float ret = 1f;
                    rayf *= t;
                    // Each pass reads the occlusion_amt entry after s as a weight, and every
                    // clamped density pulls ret toward 0 by density times that weight, so solid
                    // ground near the vertex darkens the ray.
                    for (int s = 0; s < MCTables.occlusion_amt.Length - 3; s+=step)
                    {
                        start += rayf;
                        float density = sampleWorld(densities, start);
                        ret = Mathf.Lerp(ret, 0, Mathf.Clamp01(density) * MCTables.occlusion_amt[s + 1]);
                    }
                    amb += ret;
                }
                // For example, four open rays at 1 and two blocked rays at 0 average to 4 / 6 ≈
                // 0.67, stored as alpha over white.
                amb *= amntRecip;
                colors[i] = new Color(1f, 1f, 1f, amb);
            }
            mesh.colors32 = colors;
        }


        float sampleWorld(float[,,] data, Vector3 _pos)
        {
            // Shifts the point to world space by pos and reads the y cell one unit higher after
            // rounding.
            _pos += pos.v();

            return terraGen.getDensity(Mathf.RoundToInt(_pos.x), Mathf.RoundToInt(_pos.y + 1), Mathf.RoundToInt(_pos.z));
        }
    }
}
