// Stand-in for Unity's Terrain, TerrainData, SplatPrototype and TreePrototype (UnityEngine): heights and alphamaps kept and sampled.
using System;

namespace UnityEngine
{
    public sealed class SplatPrototype
    {
        public Texture2D texture { get; set; }
    }

    public sealed class TreePrototype
    {
        public GameObject prefab { get; set; }
    }

    public sealed class TerrainData : Object
    {
        int res = 33;
        Vector3 scale = new Vector3(1f, 1f, 1f);
        float[,] heights = new float[33, 33];
        int alphaRes = 512;
        float[,,] alpha;
        SplatPrototype[] splats = new SplatPrototype[0];
        TreePrototype[] trees = new TreePrototype[0];

        public TerrainData() { }

        public int heightmapResolution
        {
            get { return res; }
            set
            {
                int v = Math.Min(Math.Max(value, 33), 4097), p = 1;
                while (p * 2 <= v - 1) p *= 2;
                res = p + 1;
                heights = new float[res, res];
            }
        }

        public int heightmapWidth { get { return res; } }
        public int heightmapHeight { get { return res; } }

        public Vector3 size
        {
            get { return new Vector3(scale.x * (res - 1), scale.y, scale.z * (res - 1)); }
            set { scale = new Vector3(value.x / (res - 1), value.y, value.z / (res - 1)); }
        }

        public float[,] GetHeights(int xBase, int yBase, int width, int height)
        {
            if (xBase < 0 || yBase < 0 || width < 0 || height < 0 || xBase + width > res || yBase + height > res)
                throw new ArgumentException("Trying to access out-of-bounds terrain height information.");
            float[,] r = new float[height, width];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++) r[y, x] = heights[yBase + y, xBase + x];
            return r;
        }

        public void SetHeights(int xBase, int yBase, float[,] heights)
        {
            if (heights == null) throw new NullReferenceException();
            int h = heights.GetLength(0), w = heights.GetLength(1);
            if (xBase < 0 || yBase < 0 || xBase + w > res || yBase + h > res)
                throw new ArgumentException("X or Y base out of bounds. Setting up to " + (xBase + w) + "x" + (yBase + h) + " while map size is " + res + "x" + res);
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++) this.heights[yBase + y, xBase + x] = Math.Min(Math.Max(heights[y, x], 0f), 1f);
        }

        public float GetHeight(int x, int y)
        {
            x = Math.Min(Math.Max(x, 0), res - 1);
            y = Math.Min(Math.Max(y, 0), res - 1);
            return heights[y, x] * scale.y;
        }

        public float GetInterpolatedHeight(float x, float y)
        {
            float fx = Math.Min(Math.Max(x, 0f), 1f) * (res - 1), fy = Math.Min(Math.Max(y, 0f), 1f) * (res - 1);
            int x0 = Math.Min((int)fx, res - 2), y0 = Math.Min((int)fy, res - 2);
            float tx = fx - x0, ty = fy - y0;
            float a = heights[y0, x0] + (heights[y0, x0 + 1] - heights[y0, x0]) * tx;
            float b = heights[y0 + 1, x0] + (heights[y0 + 1, x0 + 1] - heights[y0 + 1, x0]) * tx;
            return (a + (b - a) * ty) * scale.y;
        }

        public float GetSteepness(float x, float y)
        {
            float e = 1f / (res - 1);
            Vector3 s = size;
            float dx = (GetInterpolatedHeight(x + e, y) - GetInterpolatedHeight(x - e, y)) / (2f * e * s.x);
            float dz = (GetInterpolatedHeight(x, y + e) - GetInterpolatedHeight(x, y - e)) / (2f * e * s.z);
            return (float)(Math.Atan(Math.Sqrt(dx * dx + dz * dz)) * 180.0 / Math.PI);
        }

        public int alphamapResolution
        {
            get { return alphaRes; }
            set { alphaRes = Math.Min(Math.Max(value, 16), 2048); alpha = null; }
        }

        public int alphamapWidth { get { return alphaRes; } }
        public int alphamapHeight { get { return alphaRes; } }
        public int alphamapLayers { get { return splats.Length; } }

        float[,,] alphamaps()
        {
            int layers = splats.Length;
            if (alpha != null && alpha.GetLength(2) == layers) return alpha;
            float[,,] a = new float[alphaRes, alphaRes, layers];
            int old = alpha == null ? 0 : alpha.GetLength(2);
            for (int y = 0; y < alphaRes; y++)
                for (int x = 0; x < alphaRes; x++)
                    for (int l = 0; l < layers; l++)
                        a[y, x, l] = l < old ? alpha[y, x, l] : (old == 0 && l == 0 ? 1f : 0f);
            alpha = a;
            return a;
        }

        public float[,,] GetAlphamaps(int x, int y, int width, int height)
        {
            if (x < 0 || y < 0 || width < 0 || height < 0 || x + width > alphaRes || y + height > alphaRes)
                throw new ArgumentException("Trying to access out-of-bounds terrain alphamap information.");
            float[,,] a = alphamaps();
            int layers = a.GetLength(2);
            float[,,] r = new float[height, width, layers];
            for (int j = 0; j < height; j++)
                for (int i = 0; i < width; i++)
                    for (int l = 0; l < layers; l++) r[j, i, l] = a[y + j, x + i, l];
            return r;
        }

        public void SetAlphamaps(int x, int y, float[,,] map)
        {
            float[,,] a = alphamaps();
            int h = map.GetLength(0), w = map.GetLength(1), layers = map.GetLength(2);
            if (layers != a.GetLength(2)) throw new ArgumentException("Float array size wrong (layers should be " + a.GetLength(2) + ")");
            if (x < 0 || y < 0 || x + w > alphaRes || y + h > alphaRes)
                throw new ArgumentException("Trying to access out-of-bounds terrain alphamap information.");
            for (int j = 0; j < h; j++)
                for (int i = 0; i < w; i++)
                    for (int l = 0; l < layers; l++) a[y + j, x + i, l] = map[j, i, l];
        }

        public SplatPrototype[] splatPrototypes
        {
            get { return (SplatPrototype[])splats.Clone(); }
            set { alphamaps(); splats = value == null ? new SplatPrototype[0] : (SplatPrototype[])value.Clone(); alphamaps(); }
        }

        public TreePrototype[] treePrototypes
        {
            get { return (TreePrototype[])trees.Clone(); }
            set { trees = value == null ? new TreePrototype[0] : (TreePrototype[])value.Clone(); }
        }

        /// <summary>
        /// Empty here, since prototypes are read straight from the held arrays, unlike Unity, which
        /// reloads the prototype data kept in the TerrainData.
        /// </summary>
        public void RefreshPrototypes() { }
    }

    public sealed class Terrain : Behaviour
    {
        public static Terrain activeTerrain
        {
            get
            {
                foreach (Terrain t in FindObjectsOfType<Terrain>()) if (t.isActiveAndEnabled) return t;
                return null;
            }
        }

        public TerrainData terrainData { get; set; }
        public Material materialTemplate { get; set; }
        public float basemapDistance { get; set; } = 1000f;
        public bool castShadows { get; set; } = true;
        public float detailObjectDensity { get; set; } = 1f;
        public float detailObjectDistance { get; set; } = 80f;
        public bool drawTreesAndFoliage { get; set; } = true;
        public float heightmapPixelError { get; set; } = 5f;
        public float treeBillboardDistance { get; set; } = 50f;
        public float treeDistance { get; set; } = 5000f;

        public Vector3 GetPosition() { return transform.position; }

        public float SampleHeight(Vector3 worldPosition)
        {
            if (terrainData == null) return 0f;
            Vector3 p = worldPosition - GetPosition(), s = terrainData.size;
            return terrainData.GetInterpolatedHeight(s.x > 0f ? p.x / s.x : 0f, s.z > 0f ? p.z / s.z : 0f);
        }

        public static GameObject CreateTerrainGameObject(TerrainData assignTerrain)
        {
            GameObject go = new GameObject("Terrain");
            go.AddComponent<Terrain>().terrainData = assignTerrain;
            // The collider is added without being given assignTerrain, unlike Unity, which assigns
            // the terrain data to the TerrainCollider as well.
            go.AddComponent<TerrainCollider>();
            return go;
        }
    }
}
