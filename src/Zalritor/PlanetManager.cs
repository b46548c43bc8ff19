// One planet, gathering its terrain tiles and bending each onto it.
using System.Collections.Generic;
using UnityEngine;

namespace Zalritor {
    public class PlanetManager : MonoBehaviour {
        public List<TerrainManager> terrainManagers = new List<TerrainManager>();

        public void addTerrainManager(TerrainManager tm) {
            if (terrainManagers.Contains(tm)) return;
            terrainManagers.Add(tm);
            tm.convertToPlanetTile(transform);
        }
    }
}
