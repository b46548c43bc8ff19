// Stand-in for the project's TerrainStitch.TerrainStitcher: neighbouring terrains get the average of their shared edge heights.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TerrainStitch
{
    public class TerrainStitcher
    {
        // Edge samples of different terrains that fall on the same world point are set to their mean world height.
        public void StitchTerrain(Terrain[] terrains)
        {
            if (terrains == null) return;
            List<Terrain> ts = new List<Terrain>();
            List<float[,]> maps = new List<float[,]>();
            foreach (Terrain t in terrains)
            {
                if (t == null || t.terrainData == null || ts.Contains(t)) continue;
                TerrainData d = t.terrainData;
                ts.Add(t);
                maps.Add(d.GetHeights(0, 0, d.heightmapResolution, d.heightmapResolution));
            }
            if (ts.Count < 2) return;

            Dictionary<long, float> sum = new Dictionary<long, float>();
            Dictionary<long, int> count = new Dictionary<long, int>();
            for (int i = 0; i < ts.Count; i++)
                foreach (int[] s in edge(ts[i]))
                {
                    long k = key(ts[i], s[0], s[1]);
                    float h;
                    sum.TryGetValue(k, out h);
                    sum[k] = h + world(ts[i], maps[i][s[1], s[0]]);
                    int n;
                    count.TryGetValue(k, out n);
                    count[k] = n + 1;
                }

            for (int i = 0; i < ts.Count; i++)
            {
                bool changed = false;
                foreach (int[] s in edge(ts[i]))
                {
                    long k = key(ts[i], s[0], s[1]);
                    if (count[k] < 2) continue;
                    TerrainData d = ts[i].terrainData;
                    float y = d.size.y > 0f ? (sum[k] / count[k] - ts[i].GetPosition().y) / d.size.y : 0f;
                    maps[i][s[1], s[0]] = Mathf.Clamp01(y);
                    changed = true;
                }
                if (changed) ts[i].terrainData.SetHeights(0, 0, maps[i]);
            }
        }

        static IEnumerable<int[]> edge(Terrain t)
        {
            int r = t.terrainData.heightmapResolution;
            for (int i = 0; i < r; i++)
            {
                yield return new[] { i, 0 };
                yield return new[] { i, r - 1 };
                if (i > 0 && i < r - 1)
                {
                    yield return new[] { 0, i };
                    yield return new[] { r - 1, i };
                }
            }
        }

        static float world(Terrain t, float h) { return t.GetPosition().y + h * t.terrainData.size.y; }

        // World point of sample (x, z), rounded to centimetres.
        static long key(Terrain t, int x, int z)
        {
            TerrainData d = t.terrainData;
            int r = d.heightmapResolution;
            Vector3 p = t.GetPosition(), s = d.size;
            long wx = (long)Math.Round((p.x + s.x * x / (r - 1)) * 100.0);
            long wz = (long)Math.Round((p.z + s.z * z / (r - 1)) * 100.0);
            return wx * 4000000007L + wz;
        }
    }
}
