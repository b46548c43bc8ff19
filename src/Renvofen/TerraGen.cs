/*
 * Builds a density-based terrain as a square viewDist by viewDist grid of DynamicChunk objects
 * around the main camera. Density comes from UniCraft's value where it gives one, otherwise from
 * the selected biome formula. In infinite worlds, Update slides the grid by one chunk column or
 * row when the camera's snapped position changes, creating chunks on one edge and disposing them
 * on the other. Meshing is spread out: chunksToUpdate feeds one chunk per FixedUpdate, edited
 * chunks in chunksToUpdateImmediately are all remeshed on the next Update, and chunksToUpdateAO is
 * drained one chunk per FixedUpdate. Sculpting calls map world coordinates to a chunk and local
 * offset through worldStartPosition.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace Renvofen
{
    public class TerraGen : MonoBehaviour
    {
        public bool generateOnStart = true;
        public Biome biome;
        public bool ambientOcclusionEnabled = true;
        /// <summary>
        /// Threshold passed to every GenerateNewMesh call. Generated densities are +1 at the floor
        /// and -1 near the top, so positive values lie below the surface and 0 sits between solid
        /// and empty.
        /// </summary>
        float surfaceCrossValue = 0f;
        /// <summary>
        /// FlatLand returns plus this value up to flatlandHeight and minus it above, so it sets how
        /// strongly the two sides differ from the threshold.
        /// </summary>
        public float flatlandSoftness = 0.05f; // could be set to whatever ex. 0.05f
        public int flatlandHeight = 2;
        public Material terrainMaterial;
        public PhysicMaterial chunkPhysMat;
        // Terrace
        public float terraceFreq = 0.4f;
        public float terraceMag = 0.2f;
        public float terraceNoiseScale = 12f;
        public float terraceSoftness = 0.5f;
        // END Terrace

        public float chunkUpdateDelay = 0.05f;
        /// <summary>
        /// Grid edge length in chunks, so the grid spans viewDist * chunkSize units per side, e.g.
        /// 16 * 16 = 256. Start may lower it to a positive uc.worldSizeLimit.
        /// </summary>
        public int viewDist = 16;

        public int chunkSize = 16;
        /// <summary>
        /// Vertical sample count per chunk. generateDensityAt forces y 0 to +1 and the top two
        /// layers to -1, which closes the surface at both ends.
        /// </summary>
        public int chunkHeight = 32;
        /// <summary>
        /// Radius in world units, compared squared, within which a chunk that scrolled into the
        /// grid unmeshed is queued. It is measured around the camera or around a point viewAhead
        /// chunks ahead of it.
        /// </summary>
        public int viewArea = 160; // distance from cammera center for checking for updates
        public int viewAhead = 7;

        /// <summary>
        /// Slow queue: slowUpdateChunks meshes one entry per FixedUpdate.
        /// </summary>
        private List<DynamicChunk> chunksToUpdate = new List<DynamicChunk>();
        /// <summary>
        /// Chunks touched by modDensityAt; all are remeshed at the end of the next Update.
        /// </summary>
        private List<DynamicChunk> chunksToUpdateImmediately = new List<DynamicChunk>();
        /// <summary>
        /// Edited chunks waiting for ambient occlusion, rebuilt one per FixedUpdate once no player
        /// exists or sculpting has finished.
        /// </summary>
        private List<DynamicChunk> chunksToUpdateAO = new List<DynamicChunk>();

        /// <summary>
        /// Element [i, j] sits at worldStartPosition + (i * chunkSize, 0, j * chunkSize). Stays
        /// null when Start returns early, which Update and FixedUpdate check.
        /// </summary>
        DynamicChunk[,] worldChunks;

        /// <summary>
        /// World corner of chunk [0, 0]. Every world-to-chunk conversion subtracts it, so the Move
        /// methods change it in step with shifting the array.
        /// </summary>
        public Vector3 worldStartPosition;

        /// <summary>
        /// Assigned in Awake, so it is already set when any Start runs.
        /// </summary>
        public static TerraGen s; // Shared INSTANCE

        /// <summary>
        /// isSculpting mirrors the player's flag. finishedSculpting turns true on the frame
        /// sculpting stops and stays true until slowUpdateChunks has emptied the AO queue.
        /// </summary>
        bool isSculpting;
        bool finishedSculpting;

        void Awake()
        {
            s = this;
        }

        Transform camTF;
        UniCraft uc;

        // Start is called before the first frame update
        void Start()
        {
            // UniCraft's shared instance and Camera.main are read here and relied on by Update,
            // chunk creation and density lookup.
            uc = UniCraft.s;
            camTF = Camera.main.transform;

            // Without generation, the grid is never built. The component is disabled for limited
            // worlds and stays enabled otherwise, with worldChunks left null.
            if (!generateOnStart)
            {
                if (!uc.worldIsInfinite)
                {
                    print("DISABLING TerraGen because apparently no use for it");
                    this.enabled = false;
                }
                return;
            }


            // A positive limit smaller than viewDist shrinks the grid; e.g. a limit of 8 with
            // viewDist 16 gives an 8 by 8 grid.
            if (uc.worldSizeLimit > 0 && uc.worldSizeLimit < viewDist)
            {
                viewDist = uc.worldSizeLimit;
                print("Restraining TerrGen viewDist to uc.worldSizeLimit: " + viewDist);
            }

            // Density data and GameObjects for every chunk are created before any mesh is built in
            // the next pass.
            worldChunks = new DynamicChunk[viewDist, viewDist];
            worldStartPosition = GetPotentialStartPosition();
            // This to do once at start, them moving chunks, not recreating all game objects
            for (int x = 0; x < viewDist; x++)
            {
                for (int z = 0; z < viewDist; z++)
                {
                    float posX = worldStartPosition.x + x * chunkSize;
                    float posZ = worldStartPosition.z + z * chunkSize;

                    worldChunks[x, z] = generateMarchingChunk(posX, 0, posZ);
                }
            }
            // Generating actual meshes goes separatelly
            for (int x = 0; x < viewDist; x++)
            {
                for (int z = 0; z < viewDist; z++)
                {
                    Vector3 camPos = Camera.main.transform.position;
                    // Copying the chunk's height into the camera position makes the distance test
                    // horizontal only.
                    camPos.y = worldChunks[x, z].transform.position.y;

                    // Limited worlds mesh every chunk. Otherwise only chunks within half the grid
                    // width are meshed, e.g. 16 * 16 * 0.5 = 128 units; the rest stay unmeshed
                    // until a grid shift queues them in Update.
                    if (uc.worldSizeLimit > 0 || Vector3.Distance(camPos, worldChunks[x, z].transform.position) < chunkSize * viewDist * .5f)
                    {
                        worldChunks[x, z].GenerateNewMesh(surfaceCrossValue);
                    }
                }
            }

            // Runs after every selected chunk has its mesh, so occlusion is built on finished
            // meshes.
            if (ambientOcclusionEnabled)
            {
                for (int x = 0; x < viewDist; x++)
                {
                    for (int z = 0; z < viewDist; z++)
                    {
                        worldChunks[x, z].GenerateAmbientOcculsion();
                    }
                }
            }
        }


        /// <summary>
        /// worldChunks is null when Start returned before building the grid, so queued work is
        /// skipped then.
        /// </summary>
        void FixedUpdate()
        {
            if (worldChunks != null) {
                slowUpdateChunks();
            }
        }


        /// <summary>
        /// Snaps the camera's x and z to the nearest multiple of chunkSize and drops y, so the
        /// result only changes when the camera crosses half a chunk.
        /// </summary>
        Vector3 ConvertCameraPosition()
        {
            Vector3 posCam = Camera.main.transform.position;
            return new Vector3(Mathf.Round(posCam.x / chunkSize) * chunkSize, 0, Mathf.Round(posCam.z / chunkSize) * chunkSize);
        }

        Vector3 GetPotentialStartPosition()
        {
            Vector3 tmpPos = ConvertCameraPosition();
            // Centres the grid on the snapped camera. With the camera at (100, y, 37), chunkSize
            // 16 and viewDist 16, the snap gives (96, 0, 32) and the start (-32, 0, -96), so chunk
            // [2, 3] lands at (0, 0, -48).
            return new Vector3(tmpPos.x - viewDist * chunkSize / 2, 0, tmpPos.z - viewDist * chunkSize / 2);
        }

        public DynamicChunk generateMarchingChunk(Vector3 pos)
        {
            return generateMarchingChunk(pos.x, pos.y, pos.z);
        }

        /// <summary>
        /// Fills a chunkSize by chunkHeight by chunkSize density array, creates a GameObject with
        /// mesh filter, renderer and collider, places it at (x, y, z) under this transform and
        /// passes the data to Initialize. No mesh is generated here.
        /// </summary>
        public DynamicChunk generateMarchingChunk(float x, float y, float z)
        {
            float[,,] data = new float[chunkSize, chunkHeight, chunkSize];
            // Offsets are rounded so samples fall on integer world coordinates, matching what
            // getDensity and generateDensityAt use.
            FillData(ref data, Mathf.RoundToInt(x), Mathf.RoundToInt(y), Mathf.RoundToInt(z));

            GameObject obj = new GameObject("Chunk" + x + "," + y + "," + z, typeof(DynamicChunk), typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider));

            // Layer and tag follow the player's edit mode at creation time, so chunks created by a
            // later grid shift take the mode current at that moment.
            if (uc.uniPlayer != null && uc.uniPlayer.editMode)
            {
                obj.layer = LayerMask.NameToLayer("UniShape");
                obj.tag = "Renvofen";
            }
            else
            {
                obj.layer = LayerMask.NameToLayer("Ground");
                obj.tag = "Mud";
            }

            obj.isStatic = true;
            obj.transform.position = new Vector3(x, y, z);
            obj.transform.parent = transform;

            DynamicChunk chunk = obj.GetComponent<DynamicChunk>();

            obj.GetComponent<MeshCollider>().sharedMaterial = chunkPhysMat;

            chunk.Initialize(data, chunkSize, chunkHeight, terrainMaterial, this);
            return chunk;
        }

        public float getDensity(int x, int y, int z)
        {
            // Example with start x -32 and chunkSize 16: x = 5 gives worldX 37, chunk index 2 and
            // local offset 37 % 16 = 5. Positions outside the grid or outside 0..chunkHeight - 1
            // return the procedural value instead of stored data.
            int worldX = Mathf.RoundToInt(x - worldStartPosition.x);
            int worldZ = Mathf.RoundToInt(z - worldStartPosition.z);
            int chunkX = Mathf.FloorToInt(worldX / (float)chunkSize);
            int chunkZ = Mathf.FloorToInt(worldZ / (float)chunkSize);

            if (chunkX >= 0 && chunkX < viewDist && y >= 0 && y < chunkHeight && chunkZ >= 0 && chunkZ < viewDist)
            {
                // Inside world chunks array borders
                return worldChunks[chunkX, chunkZ].
                    getDensity(
                        Mathf.RoundToInt(x - worldStartPosition.x) % chunkSize,
                        y,
                        Mathf.RoundToInt(z - worldStartPosition.z) % chunkSize);
            }
            // Proc Gen outside arrays
            return generateDensityAt(x, y, z);
        }

        /// <summary>
        /// Uses the same mapping as getDensity; writes outside the grid or the height range are
        /// silently dropped.
        /// </summary>
        public void setDensity(int x, int y, int z, float value)
        {
            int worldX = Mathf.RoundToInt(x - worldStartPosition.x);
            int worldZ = Mathf.RoundToInt(z - worldStartPosition.z);
            int chunkX = Mathf.FloorToInt(worldX / (float)chunkSize);
            int chunkZ = Mathf.FloorToInt(worldZ / (float)chunkSize);

            if (chunkX >= 0 && chunkX < viewDist && y >= 0 && y < chunkHeight && chunkZ >= 0 && chunkZ < viewDist)
            {
                worldChunks[chunkX, chunkZ].setDensity(Mathf.RoundToInt(x - worldStartPosition.x) % chunkSize, y,
                    Mathf.RoundToInt(z - worldStartPosition.z) % chunkSize, value, false);
            }
        }

        void Update()
        {
            if (uc.uniPlayer != null)
            {
                // A change of the player's flag from true to false marks sculpting as finished,
                // which lets slowUpdateChunks start rebuilding ambient occlusion.
                if (!uc.uniPlayer.isSculpting && isSculpting)
                {
                    isSculpting = false;
                    finishedSculpting = true;
                }
                else if (uc.uniPlayer.isSculpting)
                {
                    isSculpting = true;

                }
            }

            // Only infinite worlds scroll the grid.
            if (uc.worldSizeLimit == 0 && worldChunks != null) // no movement of chunks if we have world limits (or no chunks)
            {
                Vector3 posStart = GetPotentialStartPosition();

                bool moved = false;

                // At most one shift per axis per frame, each moving worldStartPosition by
                // chunkSize. A camera jump of several chunks therefore catches up over several
                // frames.
                if (worldStartPosition.x < posStart.x)
                {
                    MoveXPlus();
                    moved = true;
                }
                else if (worldStartPosition.x > posStart.x)
                {
                    MoveXMinus();
                    moved = true;
                }

                if (worldStartPosition.z < posStart.z)
                {
                    MoveZPlus();
                    moved = true;
                }
                else if (worldStartPosition.z > posStart.z)
                {
                    MoveZMinus();
                    moved = true;
                }

                if (moved)
                {
                    // Newly exposed unmeshed chunks are queued if within viewArea of the camera or
                    // of a point viewAhead chunks along its forward vector; e.g. viewAhead 7 and
                    // chunkSize 16 put that point 112 units ahead.
                    foreach (DynamicChunk c in worldChunks)
                    {
                        if (c != null && c.isDrawn == false && !chunksToUpdate.Contains(c))
                        {

                            // check if chunk is too far away
                            Vector3 camPos = camTF.position;
                            camPos.y = c.transform.position.y;

                            if (Vector3.SqrMagnitude(c.transform.position - camPos) <= viewArea * viewArea ||
                                Vector3.SqrMagnitude(c.transform.position - (camPos + camTF.forward * chunkSize * viewAhead)) <= viewArea * viewArea)
                            {
                                chunksToUpdate.Add(c);
                            }
                        }
                    }
                }
            }

            // Every edited chunk is remeshed in this one frame, so sculpting shows without waiting
            // for the slow queue.
            if (chunksToUpdateImmediately.Count > 0)
            {
                foreach (DynamicChunk c in chunksToUpdateImmediately)
                {
                    if (c != null)
                    {
                        c.GenerateNewMesh(surfaceCrossValue);
                    }
                }
                chunksToUpdateImmediately.Clear();
            }
        }

        // Slow Update, so far just to add chunks
        void slowUpdateChunks()
        {
            // Meshes one non-null chunk and returns at once, which limits the cost to one mesh per
            // call and leaves the loop before the list it iterates is used again.
            if (chunksToUpdate.Count > 0)
            {
                foreach (DynamicChunk c in chunksToUpdate)
                {
                    if (c != null)
                    {
                        c.GenerateNewMesh(surfaceCrossValue);
                        chunksToUpdate.Remove(c);
                        return;
                    }
                }
            }

            // Reached only when no chunk was meshed in this call. With a player present, ambient
            // occlusion waits until sculpting has finished, rebuilds one chunk per call, and
            // clears finishedSculpting once the queue is empty.
            if (uc.uniPlayer == null || finishedSculpting)
            {
                if (ambientOcclusionEnabled && chunksToUpdateAO.Count > 0)
                {
                    DynamicChunk c = chunksToUpdateAO[0];
                    if (c != null)
                    {
                        c.GenerateAmbientOcculsion();
                    }
                    chunksToUpdateAO.Remove(c);
                }
                else
                {
                    finishedSculpting = false;
                }
            }
        }

        /// <summary>
        /// The offsets are the chunk's world origin, so data[x, y, z] holds the density at world (x
        /// + xOffset, y + yOffset, z + zOffset).
        /// </summary>
        void FillData(ref float[,,] data, int xOffset, int yOffset, int zOffset)
        {
            for (int x = 0; x < chunkSize; x++)
            {
                for (int y = 0; y < chunkHeight; y++)
                {
                    for (int z = 0; z < chunkSize; z++)
                    {
                        data[x, y, z] = generateDensityAt(x + xOffset, y + yOffset, z + zOffset);
                    }
                }
            }
        }

        /// <summary>
        /// UniCraft's value is used whenever it differs from -999999. Otherwise, with chunkHeight
        /// 32, y 30 and 31 return -1 (empty), y 0 returns +1 (solid), and the biome decides the
        /// rest.
        /// </summary>
        float generateDensityAt(int x, int y, int z)
        {
            float height = UniCraft.s.getMarchingDensityAt(new Vector3(x, y, z));
            if (height != -999999)
            {
                return height;
            }

            if (y >= chunkHeight - 2)
            {
                return -1.0f;
            }
            if (y == 0)
            {
                return 1f;
            }

            // can be set later as it is 1f -1f anyway
            float baseHeight = 1.0f;
            // The Hills and IcyTerrace cases fill baseHeight themselves; freq only affects
            // IcyTerrace.
            float freq = 1.0f;

            switch (biome)
            {
                case Biome.FlatLand:
                    // A hard step: the surface lies between flatlandHeight and the next layer,
                    // e.g. between y 2 and y 3.
                    baseHeight = (y > flatlandHeight) ? -flatlandSoftness : flatlandSoftness; //make higher positive value for softer/higher terrain, and negative for lower/softer terrain
                    break;
                case Biome.IcyTerrace:
                    {
                        float fx = x / terraceNoiseScale;
                        float fy = y / terraceNoiseScale;
                        float fz = z / terraceNoiseScale;

                        // Four 2D Perlin samples over scaled coordinates, two of them at 0.789
                        // times the frequency, mixed into one 3D-looking value.
                        baseHeight = (Mathf.PerlinNoise(fy, fx + fz) - Mathf.PerlinNoise(fx, fz));
                        freq = 0.789f;
                        baseHeight += Mathf.PerlinNoise(fy * freq, (fx + fz) * freq) + Mathf.PerlinNoise(fx * freq, fz * freq);

                        // cs rounds baseHeight toward zero to a multiple of terraceFreq, e.g. 0.93
                        // with 0.4 gives 0.8.
                        float cs = baseHeight - (baseHeight % terraceFreq);
                        // The pull toward the stepped value weakens with height: the weight is 1
                        // at y 0 and terraceMag at y = chunkHeight, e.g. 0.2.
                        baseHeight = Mathf.Lerp(baseHeight, cs, 1 - y / (float)chunkHeight * (1 - terraceMag));
                        // Density falls with height. With chunkSize 16 this adds +0.5 at y 0, 0 at
                        // y 8 and -0.5 at y 16.
                        baseHeight -= y / (float)chunkSize - .5f;

                        baseHeight *= terraceSoftness;
                        // Only the lower end is clamped, so densities above +1 can come from this
                        // biome.
                        if (baseHeight < -1)
                        {
                            baseHeight = -1;
                        }
                    }
                    break;
                case Biome.Hills:
                    {
                        // Two low-frequency noise layers in x and z only, averaged into 0..1, then
                        // the same height falloff. With chunkSize 16 and an average of 0.5, the
                        // density crosses 0 at y 16.
                        baseHeight = (Mathf.PerlinNoise(z * 0.023f, x * 0.026f) + Mathf.PerlinNoise(z * 0.015f, x * 0.012f)) * .5f;
                        baseHeight -= y / (float)chunkSize - .5f;
                    }
                    break;
            }
            return baseHeight;
        }


        /// <summary>
        /// Shifts the grid one chunk toward +x. Column 0 is disposed, each column takes its +1
        /// neighbour, and the last column gets a new chunk at the updated start. Ascending x reads
        /// each source before it is overwritten.
        /// </summary>
        void MoveXPlus()
        {
            worldStartPosition.x += chunkSize;

            for (int x = 0; x < viewDist; x++)
            {
                for (int z = 0; z < viewDist; z++)
                {
                    if (x == (viewDist - 1))
                    {
                        worldChunks[x, z] = generateMarchingChunk(worldStartPosition.x + x * chunkSize, 0, worldStartPosition.z + z * chunkSize);
                        continue;
                    }
                    if (x == 0)
                    {
                        worldChunks[x, z].Dispose();
                    }
                    worldChunks[x, z] = worldChunks[x + 1, z];
                }
            }
        }

        /// <summary>
        /// The same as MoveXPlus along z: row 0 is disposed, rows move down by one, and the last
        /// row is regenerated.
        /// </summary>
        void MoveZPlus()
        {
            worldStartPosition.z += chunkSize;

            for (int x = 0; x < viewDist; x++)
            {
                for (int z = 0; z < viewDist; z++)
                {
                    if (z == (viewDist - 1))
                    {
                        worldChunks[x, z] = generateMarchingChunk(worldStartPosition.x + x * chunkSize, 0, worldStartPosition.z + z * chunkSize);
                        continue;
                    }
                    if (z == 0)
                    {
                        worldChunks[x, z].Dispose();
                    }
                    worldChunks[x, z] = worldChunks[x, z + 1];
                }
            }
        }

        /// <summary>
        /// Mirror of MoveXPlus. x runs downward so column x - 1 still holds its old chunk when
        /// copied; the last column is disposed and column 0 regenerated.
        /// </summary>
        void MoveXMinus()
        {
            worldStartPosition.x -= chunkSize;

            for (int x = viewDist - 1; x >= 0; x--)
            {
                for (int z = 0; z < viewDist; z++)
                {
                    if (x == 0)
                    {
                        worldChunks[x, z] = generateMarchingChunk(worldStartPosition.x + x * chunkSize, 0, worldStartPosition.z + z * chunkSize);
                        continue;
                    }
                    if (x == viewDist - 1)
                    {
                        worldChunks[x, z].Dispose();
                    }
                    worldChunks[x, z] = worldChunks[x - 1, z];
                }
            }
        }

        /// <summary>
        /// Mirror of MoveZPlus. z runs downward, the last row is disposed and row 0 regenerated.
        /// </summary>
        void MoveZMinus()
        {
            worldStartPosition.z -= chunkSize;

            for (int x = 0; x < viewDist; x++)
            {
                for (int z = viewDist - 1; z >= 0; z--)
                {
                    if (z == 0)
                    {
                        worldChunks[x, z] = generateMarchingChunk(worldStartPosition.x + x * chunkSize, 0, worldStartPosition.z + z * chunkSize);
                        continue;
                    }
                    if (z == viewDist - 1)
                    {
                        worldChunks[x, z].Dispose();
                    }
                    worldChunks[x, z] = worldChunks[x, z - 1];
                }
            }
        }

        /// <summary>
        /// Visits integer points in the bounding cube and, inside the sphere, adds modAmt times the
        /// log of distance / radius. That log is negative inside, so a positive modAmt lowers
        /// density, most strongly near the centre.
        /// </summary>
        public void digCrater(Vector3 center, float radius, float modAmt)
        {
            Vector3 currentPos = new Vector3();
            for (int x = Mathf.FloorToInt(center.x - radius); x < Mathf.CeilToInt(center.x + radius); x++)
            {
                for (int y = Mathf.FloorToInt(center.y - radius); y < Mathf.CeilToInt(center.y + radius); y++)
                {
                    for (int z = Mathf.FloorToInt(center.z - radius); z < Mathf.CeilToInt(center.z + radius); z++)
                    {
                        currentPos.Set(x, y, z);
                        float distance = Vector3.Distance(center, currentPos);

                        // Below the centre, 0.1 is added inside the log, which softens the floor.
                        // For example, at half the radius this gives ln 0.6 ≈ -0.51 instead of ln
                        // 0.5 ≈ -0.69.
                        if (y < center.y)
                        {
                            if (distance < radius)
                            {
                                modDensityAt(x, y, z, modAmt * Mathf.Log((distance / radius) + .1f));
                            }
                            continue;
                        }
                        if (distance < radius)
                        {
                            modDensityAt(x, y, z, modAmt * Mathf.Log(distance / radius));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Within the bounding cube, adds 0.01 below center.y and subtracts 0.01 at or above it.
        /// Repeated calls therefore push the surface toward center.y.
        /// </summary>
        public void flatten(Vector3 center, float radius, float modAmt)
        {
            Vector3 currentPos = new Vector3();
            for (int x = Mathf.FloorToInt(center.x - radius); x < Mathf.CeilToInt(center.x + radius); x++)
            {
                for (int y = Mathf.FloorToInt(center.y - radius); y < Mathf.CeilToInt(center.y + radius); y++)
                {
                    for (int z = Mathf.FloorToInt(center.z - radius); z < Mathf.CeilToInt(center.z + radius); z++)
                    {
                        currentPos.Set(x, y, z);

                        if (y < center.y)
                        {
                            modDensityAt(x, y, z, 0.01f);
                        }
                        else
                        {
                            modDensityAt(x, y, z, -0.01f);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Bounds are rounded and inclusive, and modAmt is added to each integer point within the
        /// closed ball. For example, centre (0, 0, 0) with radius 1 touches 7 points.
        /// </summary>
        public void setDensityAtRadius(Vector3 center, float radius, float modAmt)
        {
            Vector3 currentPos = new Vector3();
            for (int x = Mathf.RoundToInt(center.x - radius); x <= Mathf.RoundToInt(center.x + radius); x++)
            {
                for (int y = Mathf.RoundToInt(center.y - radius); y <= Mathf.RoundToInt(center.y + radius); y++)
                {
                    for (int z = Mathf.RoundToInt(center.z - radius); z <= Mathf.RoundToInt(center.z + radius); z++)
                    {
                        currentPos.Set(x, y, z);
                        float distance = Vector3.Distance(center, currentPos);

                        if (distance <= radius)
                        {

                            modDensityAt(x, y, z, modAmt);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A positive strength raises density, moving points toward solid.
        /// </summary>
        public void addDensity(Vector3 center, float radius, float strength)
        {
            setDensityAtRadius(center, radius, strength);
        }

        /// <summary>
        /// Negates strength, so a positive value lowers density toward empty.
        /// </summary>
        public void subtractDensity(Vector3 center, float radius, float strength)
        {
            setDensityAtRadius(center, radius, -strength);
        }

        public void modDensityAt(Vector3 pos, float density)
        {
            modDensityAt(Mathf.RoundToInt(pos.x), Mathf.RoundToInt(pos.y), Mathf.RoundToInt(pos.z), density);
        }


        /// <summary>
        /// Sets density within the range of -1 and +1. Up needs to be a negative value, down a positive value.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        /// <param name="density"></param>
        public void modDensityAt(int x, int y, int z, float density)
        {
            // Adds density to the stored sample and clamps the sum to [-1, 1], e.g. 0.8 + 0.5
            // stores 1. Layers y 0 and chunkHeight - 1 are never edited, which keeps the floor and
            // cap intact.
            int worldX = Mathf.RoundToInt(x - worldStartPosition.x);
            int worldZ = Mathf.RoundToInt(z - worldStartPosition.z);
            var chunk = getChunkContaining(x, z);
            if (chunk != null)
            {
                int offX = Mathf.RoundToInt(x - worldStartPosition.x) % chunkSize;
                int offZ = Mathf.RoundToInt(z - worldStartPosition.z) % chunkSize;
                // The range check rejects a point just before the grid start. getChunkContaining
                // maps it to chunk 0, but its offset comes out negative.
                if (offX >= 0 && offX < chunkSize && y > 0 && y < chunkHeight - 1 && offZ >= 0 && offZ < chunkSize)
                {
                    float oldDens = chunk.getDensity(offX, y, offZ);
                    chunk.setDensity(offX, y, offZ, Mathf.Max(-1.0f, Mathf.Min(oldDens + density, 1.0f)), true);
                    addChunkToUpdateImmediately(chunk);
                    // Updates chunks neighboor to fix seams
                    if (offX == 0)
                    {
                        // Each neighbour lookup may return null at the grid edge;
                        // addChunkToUpdateImmediately ignores null.
                        var neightChunk = getChunkContaining(x - chunkSize, z);
                        addChunkToUpdateImmediately(neightChunk);
                    }
                    if (offZ == 0)
                    {
                        var neightChunk = getChunkContaining(x, z - chunkSize);
                        addChunkToUpdateImmediately(neightChunk);
                    }
                    if (offX == chunkSize)
                    {
                        var neightChunk = getChunkContaining(x + chunkSize, z);
                        addChunkToUpdateImmediately(neightChunk);
                    }
                    if (offZ == chunkSize)
                    {
                        var neightChunk = getChunkContaining(x, z + chunkSize);
                        addChunkToUpdateImmediately(neightChunk);
                    }
                }
            }
        }

        /// <summary>
        /// Null and already-queued chunks are ignored. The chunk is also queued for ambient
        /// occlusion and removed from the slow queue, since it will be meshed on the next Update.
        /// </summary>
        void addChunkToUpdateImmediately(DynamicChunk chunk)
        {
            if (chunk != null && !chunksToUpdateImmediately.Contains(chunk))
            {
                if (!chunksToUpdateAO.Contains(chunk))
                {
                    chunksToUpdateAO.Add(chunk);
                }

                chunksToUpdateImmediately.Add(chunk);
                if (chunksToUpdate.Contains(chunk))
                {
                    chunksToUpdate.Remove(chunk);
                }
            }
        }

        DynamicChunk getChunkContaining(int x, int z)
        {
            int worldX = Mathf.RoundToInt(x - worldStartPosition.x);
            int worldZ = Mathf.RoundToInt(z - worldStartPosition.z);
            // Integer division happens before rounding, so worldX 37 with chunkSize 16 gives index
            // 2. Values from -15 to -1 truncate to 0, the same as 0 to 15.
            int chunkX = Mathf.RoundToInt((worldX) / chunkSize);
            int chunkZ = Mathf.RoundToInt((worldZ) / chunkSize);
            if (chunkX < viewDist && chunkX >= 0 && chunkZ < viewDist && chunkZ >= 0)
            {
                return worldChunks[chunkX, chunkZ];
            }
            return null;
        }

    }
}
