// Stand-in for MapMagic 1.x (the modified copy with (Terrain, Chunk) events): terrain tiles pinned or around the camera, heights from plain noise passed through the graph's generators.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MapMagic
{
    public enum InoutType { Map, Objects }

    public class Biome
    {
    }

    public struct Coord
    {
        public int x, z;

        public Coord(int x, int z) { this.x = x; this.z = z; }

        public override bool Equals(object o) { return o is Coord && ((Coord)o).x == x && ((Coord)o).z == z; }
        public override int GetHashCode() { return x * 73856093 ^ z * 19349663; }
        public override string ToString() { return "x:" + x + " z:" + z; }
    }

    public struct CoordRect
    {
        public Coord offset, size;

        public CoordRect(Coord offset, Coord size) { this.offset = offset; this.size = size; }
        public CoordRect(int offsetX, int offsetZ, int sizeX, int sizeZ) : this(new Coord(offsetX, offsetZ), new Coord(sizeX, sizeZ)) { }

        public Coord Min { get { return offset; } }
        public Coord Max { get { return new Coord(offset.x + size.x, offset.z + size.z); } }
    }

    public class Matrix
    {
        public CoordRect rect;
        public float[] array;

        public Matrix(CoordRect rect, float[] array = null)
        {
            this.rect = rect;
            this.array = array ?? new float[rect.size.x * rect.size.z];
        }

        public float this[int x, int z]
        {
            get { return array[(z - rect.offset.z) * rect.size.x + x - rect.offset.x]; }
            set { array[(z - rect.offset.z) * rect.size.x + x - rect.offset.x] = value; }
        }
    }

    // Editor node drawing: nothing is drawn here; Field keeps the value within its limits.
    public class Layout
    {
        public void Par(int height = 18, float margin = -1, float padding = -1) { }

        public void Field<T>(ref T src, string label = null, Rect rect = default(Rect), float min = -200000000, float max = 200000000, bool limit = true, float fieldSize = -1, bool disabled = false)
        {
            if (limit && src is float)
                src = (T)(object)Mathf.Clamp((float)(object)src, min, max);
        }
    }

    [Serializable]
    public abstract class Generator
    {
        public bool enabled = true;
        public Layout layout = new Layout();

        public virtual void Generate(Chunk chunk, Biome biome = null) { }
        public virtual IEnumerable<Input> Inputs() { yield break; }
        public virtual IEnumerable<Output> Outputs() { yield break; }
        public virtual void OnGUI() { }

        [Serializable]
        public class Input
        {
            public InoutType type;
            public Output link;

            public Input(InoutType type) { this.type = type; }

            public void DrawIcon(Layout layout, string label = null, bool mandatory = false, bool setRectOnly = false) { }

            // A linked input reads what its output produced for this chunk; an unlinked map input reads the chunk's heights.
            public object GetObject(Chunk chunk)
            {
                if (chunk == null) return null;
                if (link != null) { object o; return chunk.results.TryGetValue(link, out o) ? o : null; }
                return type == InoutType.Map ? chunk.heights : null;
            }
        }

        [Serializable]
        public class Output
        {
            public InoutType type;

            public Output(InoutType type) { this.type = type; }

            public void DrawIcon(Layout layout, string label = null, bool debug = false, bool setRectOnly = false, bool show = true) { }

            public void SetObject(Chunk chunk, object obj)
            {
                if (chunk == null) return;
                chunk.results[this] = obj;
                if (type == InoutType.Map && obj is Matrix) chunk.lastMap = (Matrix)obj;
            }
        }
    }

    public class GeneratorsAsset : ScriptableObject
    {
        public List<Generator> list = new List<Generator>();

        public T GetGenerator<T>() where T : Generator
        {
            foreach (Generator g in list) if (g is T) return (T)g;
            return null;
        }
    }

    public class Chunk
    {
        public Coord coord;
        public CoordRect rect;
        public Terrain terrain;
        public bool locked;
        public bool start;
        public bool stop;
        internal bool done, generated, pinned;
        internal Matrix heights, lastMap;
        internal readonly Dictionary<Generator.Output, object> results = new Dictionary<Generator.Output, object>();

        internal Chunk(Coord coord) { this.coord = coord; }

        public bool complete { get { return done; } }

        public override string ToString()
        {
            return "Chunk(" + coord.x + "," + coord.z + ")" + (locked ? " locked" : string.Empty) + (done ? " complete" : string.Empty);
        }
    }

    public class TerrainGrid
    {
        internal readonly Dictionary<Coord, Chunk> chunks = new Dictionary<Coord, Chunk>();

        public int Count { get { return chunks.Count; } }

        // Pins a terrain at this grid coord: it is generated and kept.
        public Chunk Nail(Coord coord)
        {
            Chunk c = get(coord);
            c.pinned = true;
            return c;
        }

        internal Chunk get(Coord coord)
        {
            Chunk c;
            if (!chunks.TryGetValue(coord, out c)) chunks[coord] = c = new Chunk(coord);
            return c;
        }
    }

    public static class Extensions
    {
        public static void RemoveChildren(this Transform tfm)
        {
            List<Transform> kids = new List<Transform>();
            for (int i = 0; i < tfm.childCount; i++) kids.Add(tfm.GetChild(i));
            foreach (Transform t in kids)
            {
                t.parent = null;
                UnityEngine.Object.Destroy(t.gameObject);
            }
        }

        public static void Resize(this Terrain terrain, int resolution, Vector3 size)
        {
            terrain.terrainData.heightmapResolution = resolution;
            terrain.terrainData.size = size;
        }
    }

    public class MapMagic : MonoBehaviour
    {
        public delegate void ChangeEvent(Terrain terrain, Chunk chunk);

        public static MapMagic instance;
        public static event ChangeEvent OnGenerateStarted;
        public static event ChangeEvent OnApplyCompleted;

        public int seed = 12345;
        public int terrainSize = 1000;
        public int terrainHeight = 200;
        public int resolution = 512;
        public bool generateInfinite = true;
        public int generateRange = 350;
        public GeneratorsAsset gens;
        public TerrainGrid terrains = new TerrainGrid();

        const int maxTilesFromCamera = 2;

        void Awake()
        {
            instance = this;
            if (gens == null) gens = new GeneratorsAsset();
        }

        void OnEnable() { instance = this; }

        void Update()
        {
            if (generateInfinite) deployAroundCamera();

            // Generated chunks are applied the frame after they started; at most one new generation starts per frame.
            foreach (Chunk c in new List<Chunk>(terrains.chunks.Values))
                if (c.generated && !c.done) apply(c);
            // Generation here runs to its end on the main thread inside this loop, whereas
            // MapMagic works out chunk data on worker threads and applies it on the main thread.
            foreach (Chunk c in new List<Chunk>(terrains.chunks.Values))
                if (!c.locked && (c.start || (!c.done && !c.generated))) { generate(c); break; }
        }

        void deployAroundCamera()
        {
            Camera cam = Camera.main;
            if (cam == null || terrainSize <= 0) return;
            Vector3 p = cam.transform.position - transform.position;
            int cx = Mathf.FloorToInt(p.x / terrainSize), cz = Mathf.FloorToInt(p.z / terrainSize);
            // The reach is capped at two tiles around the camera's tile in this stub, whatever
            // generateRange asks, and a tile is dropped beyond three tiles or 1.5 times the range;
            // in MapMagic the deployed area follows its range settings.
            int reach = Math.Min(maxTilesFromCamera, generateRange / terrainSize + 1);
            for (int x = cx - reach; x <= cx + reach; x++)
                for (int z = cz - reach; z <= cz + reach; z++)
                    if (distance(p, x, z) <= generateRange) terrains.get(new Coord(x, z));

            foreach (Chunk c in new List<Chunk>(terrains.chunks.Values))
            {
                if (c.pinned || c.locked) continue;
                if (Math.Abs(c.coord.x - cx) > maxTilesFromCamera + 1 || Math.Abs(c.coord.z - cz) > maxTilesFromCamera + 1 || distance(p, c.coord.x, c.coord.z) > generateRange * 1.5f)
                {
                    c.stop = true;
                    terrains.chunks.Remove(c.coord);
                    if (c.terrain != null) Destroy(c.terrain.gameObject);
                }
            }
        }

        // Distance on the ground plane from p to the tile's square.
        float distance(Vector3 p, int x, int z)
        {
            float dx = Math.Max(Math.Max(x * terrainSize - p.x, p.x - (x + 1) * terrainSize), 0f);
            float dz = Math.Max(Math.Max(z * terrainSize - p.z, p.z - (z + 1) * terrainSize), 0f);
            return Mathf.Sqrt(dx * dx + dz * dz);
        }

        void generate(Chunk c)
        {
            if (c.terrain == null)
            {
                GameObject go = Terrain.CreateTerrainGameObject(new TerrainData());
                go.name = "Terrain " + c.coord.x + "," + c.coord.z;
                go.transform.parent = transform;
                go.transform.localPosition = new Vector3(c.coord.x * terrainSize, 0f, c.coord.z * terrainSize);
                c.terrain = go.GetComponent<Terrain>();
            }
            TerrainData td = c.terrain.terrainData;
            if (td.heightmapResolution != resolution + 1) td.heightmapResolution = resolution + 1;
            td.size = new Vector3(terrainSize, terrainHeight, terrainSize);
            int res = td.heightmapResolution;

            c.locked = true;
            c.done = c.generated = c.start = c.stop = false;
            c.results.Clear();
            c.lastMap = null;
            raise(OnGenerateStarted, c.terrain, c);
            if (c.terrain == null) { c.locked = false; return; }

            c.rect = new CoordRect(c.coord.x * (res - 1), c.coord.z * (res - 1), res, res);
            c.heights = new Matrix(c.rect);
            float cell = terrainSize / (float)(res - 1);
            for (int z = 0; z < res; z++)
                for (int x = 0; x < res; x++)
                    c.heights[c.rect.offset.x + x, c.rect.offset.z + z] = noise((c.rect.offset.x + x) * cell, (c.rect.offset.z + z) * cell);

            if (gens != null)
                foreach (Generator g in new List<Generator>(gens.list))
                {
                    if (c.stop) break;
                    if (g == null) continue;
                    try { g.Generate(c, null); }
                    catch (Exception e) { Debug.LogError("Exception: " + e.GetType().FullName + ": " + e.Message + " at " + g.GetType().Name + ".Generate"); }
                }
            c.generated = true;
        }

        void apply(Chunk c)
        {
            c.generated = false;
            if (c.stop || c.terrain == null) { c.locked = false; return; }
            // The terrain takes the last map the graph output for this chunk, else the noise heights.
            Matrix src = c.lastMap != null && c.lastMap.rect.offset.Equals(c.rect.offset) && c.lastMap.rect.size.Equals(c.rect.size) ? c.lastMap : c.heights;
            int res = c.rect.size.x;
            float[,] h = new float[res, res];
            for (int z = 0; z < res; z++)
                for (int x = 0; x < res; x++) h[z, x] = src[c.rect.offset.x + x, c.rect.offset.z + z];
            c.terrain.terrainData.SetHeights(0, 0, h);
            c.locked = false;
            c.done = true;
            raise(OnApplyCompleted, c.terrain, c);
        }

        // Plain fractal noise (0.1..0.4 of the terrain height), seeded.
        float noise(float wx, float wz)
        {
            // These seeded base heights exist only in this stub; in MapMagic a terrain's heights
            // come from the graph's height output alone.
            float ox = (seed % 1009) * 7.31f, oz = (seed % 997) * 3.17f;
            float sum = 0f, amp = 0.5f, freq = 1f / 600f;
            for (int i = 0; i < 4; i++)
            {
                sum += amp * Mathf.PerlinNoise(wx * freq + ox, wz * freq + oz);
                amp *= 0.5f;
                freq *= 2f;
            }
            return 0.1f + 0.3f * Mathf.Clamp01(sum / 0.9375f);
        }

        static void raise(ChangeEvent ev, Terrain t, Chunk c)
        {
            if (ev == null) return;
            foreach (Delegate d in ev.GetInvocationList())
            {
                try { ((ChangeEvent)d)(t, c); }
                catch (Exception e) { Debug.LogError("Exception: " + e.GetType().FullName + ": " + e.Message + " at " + d.Method.DeclaringType.Name + "." + d.Method.Name); }
            }
        }
    }
}
