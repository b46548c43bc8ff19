/*
 * Keeps an in-memory copy of one Unity terrain tile's heightmap (allHeights), edits it, and writes
 * it back to TerrainData in a single call. Roads and buildings reshape the ground through
 * conformTerrain, which casts a ray straight down at every heightmap sample through a collider.
 * That pass also records flattened samples and distances to the road, and paintRoadAndPlantTrees
 * later reads them to blend the road texture and mark tree cells. After paving,
 * finishedPavingRoads places buildings and roadside objects along the tile's BezierSpline, pushes
 * the edited heights to the terrain and starts the road generator. init must run first: it sets
 * the resolution, the sample-to-world ratio and the edge road points that the sampling methods
 * use.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using MapMagic;

namespace Zalritor
{
public class TerrainManager : MonoBehaviour
{
    public TerrainProto tp;
    public Chunk chunk;
    public Terrain terrain;
    private TerrainCollider tc;
    private TerrainData td;
    public string roadProxyName = "TrackWall";
    /// <summary>
    /// Heightmap samples per world unit, (heightmapResolution - 1) / terrain width: 513 samples
    /// over 512 units gives 1, over 1024 units gives 0.5. A terrain-local position times tratio is
    /// a sample index, and an index divided by it is a local position.
    /// </summary>
    [HideInInspector] public float tratio = 1;
    [HideInInspector] public int paveDir;
    public Vector3 topRoadPos = Vector3.zero;
    public Vector3 bottomRoadPos = Vector3.zero;
    /// <summary>
    /// One entry per MapNode.ConnectionDirs, each set to RoadPave.notAssigned by init.
    /// </summary>
    public float[] edgeBankingAngles;
    public int buildQueue;
    [HideInInspector] public int terrainSize;
    [HideInInspector] public bool hasPavedRoads;
    [HideInInspector] public bool isBusyBuilding;
    [HideInInspector] public bool containsRoad;
    [HideInInspector] public List<GameObject> waitingForterrains;
    [HideInInspector] public bool buildingCompleted;

    /// <summary>
    /// Buildings handed in by queueConstructBuilding; emptied either by constructQueuedBuildings or
    /// at the end of placeBuildings.
    /// </summary>
    List<MapBuilding> queueConstructBuildings;
    Transform tf;
    GameObject dbSphere;
    /// <summary>
    /// Terrain height in world units (terrainData.size.y); normalized samples are multiplied by it,
    /// and world heights are divided by it before they are stored.
    /// </summary>
    [HideInInspector] public float maxHeight;
    private float[,] heights;
    private float[,] sampleHeights;
    private bool terrainMatIsATS;


// height data
    [HideInInspector] public float[,] allHeights;
    /// <summary>
    /// Each entry is (row, normalized height, column), written by conformTerrain when
    /// recordSolidHeights is set, so applySolidHeights can stamp it back into allHeights.
    /// </summary>
    [HideInInspector] public List<Vector3> solidHeights;
    /// <summary>
    /// Indexed [row, column]; marks samples flattened by a recorded conform, and
    /// paintRoadAndPlantTrees plants no tree there.
    /// </summary>
    [HideInInspector] public bool[,] conformedPoints;
    /// <summary>
    /// Indexed [column, row]; written only by spline conforms, so every sample those conforms never
    /// hit stays 0.
    /// </summary>
    [HideInInspector] public float[,] distancesToRoad;
    /// <summary>
    /// Indexed [column, row]; 0 means no tree, any other value is 1 + an index into tp.zone.trees.
    /// </summary>
    [HideInInspector] public int[,] treeGrid;
    public MapManager mapManager;
    /// <summary>
    /// Objects that applySetMeOnGroundObjs snaps onto the ground; the list is replaced after each
    /// pass.
    /// </summary>
    List<GameObject> setMeOnGroundObjs;
    public Vector3 lowestTopPoint;
    public Vector3 lowestBottomPoint;

    int cPushNum;
    Texture2D splat;
    public TilePos tilePos;
    /// <summary>
    /// Scratch transform that is set on the spline and turned along it to work out building and
    /// roadside object placements; cleanUp destroys it.
    /// </summary>
    private Transform markerTF;
    int hres;
    int hresMinus1;
    [HideInInspector]public GameObject roadObj;
    float splatTileSize = 64;
    /// <summary>
    /// Recomputed on each conformTerrain call from the road width times softShoulderWidthCoef;
    /// paintRoadAndPlantTrees also uses it to scale the road texture fade.
    /// </summary>
    int softShoulderWidth;
    int halfSoftShoulderWidth;
    /// <summary>
    /// Number of samples the edge searches keep clear of the tile border, and also the width of
    /// their averaging window.
    /// </summary>
    int safeDist = 32; // safe distance from edge


//=================================// <<<<<<< OnDestroy
    void OnDestroy()
    {
        cleanUp();
    }

    /// <summary>
    /// Destroys the marker object, stops running coroutines such as push, and removes every
    /// BezierSpline component on the terrain object.
    /// </summary>
    void cleanUp()
    {
        if (markerTF != null)
        {
            Destroy(markerTF.gameObject);
        }

        StopAllCoroutines();
        BezierSpline[] splines = terrain.gameObject.GetComponents<BezierSpline>();
        foreach (BezierSpline s in splines)
        {
            Destroy(s);
        }
    }

//======================================================= <<<<<<< INIT
    public void init(Terrain terrain, Chunk chunk)
    {
        edgeBankingAngles = new float[MapNode.ConnectionDirs.Length];

        for (int i = 0; i < edgeBankingAngles.Length; i++)
        {
            edgeBankingAngles[i] = RoadPave.notAssigned;
        }

        this.chunk = chunk;
        this.terrain = terrain;
        // tf must be set before setVisible, which walks its children.
        tf = transform;

        mapManager = MapManager.s;
        tilePos = mapManager.getTilePosFor(tf);
        setVisible(mapManager.inEditMode);
        markerTF = new GameObject("TerrainManager_markerTF").transform;
        waitingForterrains = new List<GameObject>();

        solidHeights = new List<Vector3>();
        setMeOnGroundObjs = new List<GameObject>();
        queueConstructBuildings = new List<MapBuilding>();

        td = terrain.terrainData;
        terrainSize = (int)terrain.terrainData.size.x;
        maxHeight = terrain.terrainData.size.y;

        // Example: a 513 heightmap on a 512-unit terrain gives tratio 1.
        tratio = (terrain.terrainData.heightmapResolution - 1) / (float)terrainSize;

        hres = td.heightmapResolution;
        hresMinus1 = hres - 1;
        distancesToRoad = new float[hres, hres];
        conformedPoints = new bool[hres, hres];

        // allHeights must be filled before the two edge searches below, because both scan it.
        applyTerrainDataToHeights();

        // The road's starting endpoints on the top and bottom edges are the lowest points found
        // along those edges.
        lowestTopPoint = getLowestTopPoint();
        lowestBottomPoint = getLowestBottomPoint();
        topRoadPos = lowestTopPoint;
        bottomRoadPos = lowestBottomPoint;

        // With no zones, tp is not created here, yet the building, tree and roadside object
        // methods all read tp.zone.
        if (mapManager.zones.Length > 0)
        {
            tp = new TerrainProto();
            tp.zone = mapManager.zones[0];
        }
    }

//=============================//@ SetAllOtherterrains
    void setAllOtherterrains(bool b)
    {
        // Toggles the active state of every other registered terrain's GameObject and leaves this
        // one as it is.
        foreach (TerrainManager terrainManager in mapManager.terrains.Values)
        {
            if (terrainManager == this)
            {
                continue;
            }

            terrainManager.gameObject.SetActive(b);
        }
    }

//==================================================== <<<<<<< QueueConstructBuilding
// this will be built in the next construction cycle when collection of terrains settles down to a single one
    public void queueConstructBuilding(MapBuilding building)
    {
        queueConstructBuildings.Add(building);
    }

    // city mode paves no spline road, so nothing else builds its queue: ProcRoad.paveCity calls this once the
    // tile's roads are in, and a spot a later road or another building took is left empty
    public void constructQueuedBuildings()
    {
        foreach (MapBuilding b in queueConstructBuildings)
        {
            if (mapManager.nodeExistsAt(b.pos)) continue;
            mapManager.addMapNode(b);
            addMapBuilding(b.pos, b.lookAtPos, b.idNum, BuildingType.Standard);
        }
        queueConstructBuildings.Clear();
    }

//========================================================= <<<<<<< ApplySolidHeights
    public void applySolidHeights(bool alsoUpdateTerrain = false)
    {
        // Entries were stored with whole-number indices, so the casts recover the exact [row,
        // column] sample.
        foreach (Vector3 v in solidHeights)
        {
            allHeights[(int)v.x, (int)v.z] = v.y;
        }

        if (alsoUpdateTerrain)
        {
            applyHeightsToTerrainData();
        }
    }

//=================================================================== <<<<<<< RelaxEdges
    void relaxEdges(float influence, float forceDown = 0)
    {
        float len = allHeights.GetLength(0);

        for (int y = 0; y < len; y++)
        {
            for (int x = 0; x < len; x++)
            {
                float offset = 2f;
                // Fades heights toward zero near the border. The coefficient is twice the distance
                // from the grid centre divided by the grid size, so the centre keeps its height,
                // the middle of each edge reaches 0, and the corners (coefficient above 1) are
                // clamped to 0 by Lerp. With len 513, a sample 128 samples from the centre gets
                // about 0.5, which halves it.
                float centerDist = offset * new Vector2(Mathf.Abs(y - len / 2f), Mathf.Abs(x - len / 2f)).magnitude / len;
                allHeights[x, y] = Mathf.Lerp(allHeights[x, y], 0, centerDist);
            }
        }
    }

//=========================================================== <<<<<<< applyHeightBrush
    // takes height data from hBrush and as it applies it normalizes it
    public void applyHeightBrush(Texture2D hBrush, float influence, bool normalize)
    {
// 1 convert to float array
        int res = allHeights.GetLength(0);
        // Maps a heightmap index to a texel index, so a 1024-pixel brush on 513 samples steps
        // about 2 texels per sample. The texel x follows the heightmap column and the texel y the
        // row, and only alpha becomes the normalized height.
        float widthRatio = hBrush.width / (float)res;

        for (int y = 0; y < res; y++)
        {
            for (int x = 0; x < res; x++)
            {
                Color c = hBrush.GetPixel((int)(y * widthRatio), (int)(x * widthRatio));
                allHeights[x, y] = c.a;
            }
        }

        if (normalize)
        {
            print("normalize");
            normalizeHeights();
        }
    }

//================================================================= <<<<<<< normalizeHeights
    public void normalizeHeights()
    {
        // The first pass finds the minimum and maximum, and the second remaps every sample
        // linearly between them. If all samples are equal, Mathf.InverseLerp returns 0 for each.
        // Starting highest at 0 works because samples lie in 0..1.
        float highest = 0;
        float lowest = 999999;
        for (int y = 0; y < allHeights.GetLength(0); y++)
        {
            for (int x = 0; x < allHeights.GetLength(1); x++)
            {
                if (allHeights[x, y] > highest)
                {
                    highest = allHeights[x, y];
                }
                if (allHeights[x, y] < lowest)
                {
                    lowest = allHeights[x, y];
                }
            }
        }

        for (int y = 0; y < allHeights.GetLength(0); y++)
        {
            for (int x = 0; x < allHeights.GetLength(1); x++)
            {
                allHeights[x, y] = Mathf.InverseLerp(lowest, highest, allHeights[x, y]); // lowest to 0, highest to 1
            }
        }
    }

//=================================================================== <<<<<<< applyHeightsToTerrainData
    public void applyHeightsToTerrainData()
    {
        // A locked or incomplete chunk only produces a log entry; the heights are written anyway.
        if (chunk != null)
        {
            if (chunk.locked || !chunk.complete)
            {
                Debug.LogError("OOPS: chunk is locked: " + tilePos.v());
            }
        }

        // Writes the whole array from the origin, so allHeights must have the heightmap's
        // dimensions.
        terrain.terrainData.SetHeights(0, 0, allHeights);
    }

//=================================================================== <<<<<<< ApplyTerrainDataToHeights
    public void applyTerrainDataToHeights()
    {
        if (chunk != null)
        {
            if (chunk.locked || !chunk.complete)
            {
                Debug.LogError("OOPS: chunk is locked: " + tilePos.v());
            }
        }

        // Unity returns normalized 0..1 heights indexed [row (z), column (x)]; allHeights keeps
        // that order, which is why the lookups read allHeights[z, x].
        allHeights = terrain.terrainData.GetHeights(0, 0, terrain.terrainData.heightmapWidth, terrain.terrainData.heightmapHeight);
    }

//=================================================================== <<<<<<< GetHeightAt
    public float getHeightAt(Vector3 worldPos)
    {
        // Converts to sample indices by truncation and returns 0 outside the grid. The result is a
        // terrain-local height, without the terrain's y position. Example: with tratio 1, local
        // (10.7, _, 3.2) reads allHeights[3, 10]. Truncation is toward zero, so a point less than
        // one sample past the low edge still reads row or column 0.
        worldPos = worldPos - tf.position;
        int x = (int)(worldPos.x * tratio);
        int y = (int)(worldPos.z * tratio);

        if (x < 0 || y < 0 || x >= allHeights.GetLength(0) || y >= allHeights.GetLength(1))
        {
            return 0;
        }

        return allHeights[y, x] * maxHeight;
    }

//========================================================= <<<<<<< GetClosestGroundPosAt
// get value at exact spot or nearest one
    public Vector3 getClosestGroundPosAt(Vector3 worldPos)
    {
        // Snaps to the sample at or below the point's truncated indices and returns that sample's
        // world position with its ground height. Points outside the grid give Vector3.zero, so
        // callers then place things at the origin.
        worldPos = worldPos - tf.position;
        int x = (int)(worldPos.x * tratio);
        int y = (int)(worldPos.z * tratio);
        if (x < 0 || y < 0 || x >= allHeights.GetLength(0) || y >= allHeights.GetLength(1))
        {
            return Vector3.zero;
        }

        return tf.position + new Vector3(x / tratio, allHeights[y, x] * maxHeight, y / tratio);
    }

//=================================================================== <<<<<<< GetHighestPos
    public Vector3 getHighestPos()
    {
        // Skips a 4-sample border and returns a terrain-local (column / tratio, height, row /
        // tratio); the result stays Vector3.zero if no sample is above 0.
        float h = 0;
        Vector3 highestPos = Vector3.zero;
        for (int y = 4; y < hres - 4; y++)
        {
            for (int x = 4; x < hres - 4; x++)
            {
                float height = allHeights[x, y];
                if (height > h)
                {
                    h = height;
                    highestPos = new Vector3(y / tratio, height * td.size.y, x / tratio);
                }
            }
        }

        return highestPos;
    }

//==================================================== <<<<<<< GetLowestTopPoint
    Vector3 getLowestTopPoint()
    {
        // Scans the row safeDist samples inside the top edge, from column safeDist to hres -
        // safeDist, for the lowest sample. x comes from its column and z is the full terrain
        // depth. y is then replaced by the mean of safeDist samples around that column (safeDist /
        // 2 is the integer 16), in world units. Example: hres 513, lowest at column 200, averages
        // columns 184 to 215.
        float h = 999999;
        Vector3 lowestPos = Vector3.zero;
        int startX = hres - safeDist;
        for (int y = safeDist; y < hres - safeDist; y++)
        {
            float height = allHeights[startX, y];
            if (height < h)
            {
                h = height;
                lowestPos = new Vector3(y / tratio, height * td.size.y, td.size.z);
            }
        }

// get avergage height
        float avgHeight = 0;
        int startY = Mathf.FloorToInt(lowestPos.x * tratio - safeDist / 2);
        for (int y = startY; y < startY + safeDist; y++)
        {
            avgHeight += allHeights[startX, y];
        }

        avgHeight /= safeDist;
        avgHeight *= td.size.y;
        lowestPos.y = avgHeight;

        return lowestPos;
    }

//================================================== <<<<<<< GetLowestBottomPoint
    Vector3 getLowestBottomPoint()
    {
        // Same search as getLowestTopPoint, but on the row safeDist samples inside the bottom
        // edge, with z = 0.
        float h = 999999;
        int x = safeDist;
        Vector3 lowestPos = Vector3.zero;
        for (int y = safeDist; y < hres - safeDist; y++)
        {
            float height = allHeights[safeDist, y];
            if (height < h)
            {
                h = height;
                lowestPos = new Vector3(y / tratio, height * td.size.y, 0);
            }
        }

// get avergage height
        float avgHeight = 0;
        int startY = Mathf.FloorToInt(lowestPos.x * tratio - safeDist / 2);
        for (int y = startY; y < startY + safeDist; y++)
        {
            avgHeight += allHeights[x, y];
        }

        avgHeight /= safeDist;
        avgHeight *= td.size.y;
        lowestPos.y = avgHeight;

        return lowestPos;
    }

//===================================================== <<<<<<< CopyHeightsFromTerrain
    public void copyHeightsFromTerrain(Terrain t)
    {
        // Reads hres by hres samples, so the source terrain needs at least this tile's resolution.
        allHeights = t.terrainData.GetHeights(0, 0, hres, hres);
    }

//===================================================== <<<<<<< Rotate90
    public void rotate90(int direction)
    {
        // Rotates only the in-memory heights: 1 and -1 are quarter turns, 2 and -2 a half turn,
        // and any other value leaves them unchanged.
        allHeights = getRotatedHeights(allHeights, direction);
    }

//===================================================== <<<<<<< RotateTerrain
    public static void rotateTerrain(Terrain t, int direction)
    {
        // Reads, rotates and writes back another terrain's heightmap directly, without touching
        // any allHeights.
        int hres = t.terrainData.heightmapResolution;
        t.terrainData.SetHeights(0, 0, getRotatedHeights(t.terrainData.GetHeights(0, 0, hres, hres), direction));
    }

//==================================================== <<<<<<< GetRotatedHeights
    private static float[,] getRotatedHeights(float[,] heights, int direction)
    {
        // Only dimension 0 is read, so the array must be square. The clone is what an unmatched
        // direction returns unchanged; for the handled directions every cell is overwritten.
        // Example for direction 1 with hres 3: heights[0, 2] lands in tempHeights[0, 0].
        int hres = heights.GetLength(0);
        float[,] tempHeights = heights.Clone() as float[,];

        if (direction == 1)
        {
            for (int x = 0; x < hres; x++)
            {
                for (int z = 0; z < hres; z++)
                {
                    tempHeights[hres - x - 1, z] = heights[z, x];
                }
            }
        }
        else if (direction == -1)
        {
            for (int x = 0; x < hres; x++)
            {
                for (int z = 0; z < hres; z++)
                {
                    tempHeights[x, hres - z - 1] = heights[z, x];
                }
            }
        }
        else if (direction == 2 || direction == -2)
        {
            for (int x = 0; x < hres; x++)
            {
                for (int z = 0; z < hres; z++)
                {
                    tempHeights[hres - x - 1, z] = heights[x, hres - z - 1];
                }
            }
        }

        return tempHeights;
    }

//============================================================ <<<<<<< GetRoadProxyCube
    public GameObject getRoadProxyCube(Vector3 pos)
    {
        // An invisible cube on the roadProxyName layer and tag. raycastDistToRoad masks on the
        // layer, and conformTerrain finds the cubes by the tag to destroy them; Unity throws if
        // the tag is not defined in the project.
        GameObject _obj = GameObject.CreatePrimitive(PrimitiveType.Cube);
        _obj.transform.position = pos;
        _obj.layer = LayerMask.NameToLayer(roadProxyName);
        _obj.tag = roadProxyName;
        _obj.name = "Road Proxy Cube";
        _obj.GetComponent<Renderer>().enabled = false;
        return _obj;
    }

    public void conformTerrain(Collider col, bool recordSolidHeights = false, bool applySoftShoulderBlend = false)
    {
        // Calling with bool arguments picks this overload, which passes no spline, so blending is
        // measured from the collider's centre.
        conformTerrain(col, null, recordSolidHeights, applySoftShoulderBlend);
    }

//========================================================== <<<<<<< ConformTerrain
// dig a hole in terrain with collider shape that intersects
    public void conformTerrain(Collider col, BezierSpline _spline = null, bool recordSolidHeights = false, bool applySoftShoulderBlend = false, bool recordTexturePoints = false)
    {
        // Stamps the collider's top surface into allHeights: each sample where the downward ray
        // hits col takes the hit's world y divided by the terrain height. Samples the ray misses
        // are untouched, so repeated calls build on each other. Nothing reaches TerrainData until
        // applyHeightsToTerrainData.
        if (mapManager.logBenchmarks)
        {
            db.benchStart();
        }

        // An inactive collider aborts the conform with an error and changes nothing.
        if (!col.gameObject.activeInHierarchy)
        {
            Debug.LogError("OOPS! " + col.gameObject.name + " is disabled!  (ABORT confromTerrain)");
            return;
        }

        // if colider is disabled
        if (!col.enabled || col.gameObject.layer != 0)
        {
            // The collider is switched on and moved to Default before sampling. This is also what
            // lets addMapBuilding conform twice in a row, since each call ends by disabling the
            // collider.
            col.enabled = true;
            col.gameObject.layer = LayerMask.NameToLayer("Default");
        }

        Vector3 terrainPosWS = terrain.transform.position;
        RaycastHit raycastHit;
        Vector3 v;
        Ray ray;
        ProcRoad procRoad = MapManager.s.procRoad;
        // Example: road width 10 with coefficient 1.6 gives a shoulder of 16 and a half width of
        // 8.
        softShoulderWidth = (int)(procRoad.width * procRoad.softShoulderWidthCoef);
        halfSoftShoulderWidth = softShoulderWidth / 2;
        Vector3 colliderPos = Vector3.zero;

        float shortestDistToRoad = 0;
        if (procRoad.useExperimentalRoadProxyRaycasting && _spline != null)
        {
            // create rayhit proxies
            float p = 0f;
            // Lays proxy cubes end to end along the spline, each 5 wide and 1000 tall, long enough
            // to reach the next point plus 1 unit of overlap, and turned only around y.
            // roadProxyCastingPrecision is the step in spline t and must be positive for the loop
            // to end; 0.02 gives 50 cubes.
            while (p < 1f)
            {
                GameObject g = getRoadProxyCube(_spline.GetPoint(p));
                Vector3 gDir = _spline.GetPoint(p + procRoad.roadProxyCastingPrecision);
                g.transform.LookAt(gDir);
                Vector3 s = new Vector3(5, 1000, 5);
                s.z = Vector3.Distance(g.transform.position, gDir) + 1; // plus 1 for a little overlap;
                g.transform.localScale = s;
                // zero the rotations on x and z axis
                g.transform.localEulerAngles = new Vector3(0, g.transform.localEulerAngles.y, 0);

                p += procRoad.roadProxyCastingPrecision;
            }
        }

        for (int z = 0; z < hres; z++)
        {
            for (int x = 0; x < hres; x++)
            {
                raycastHit = new RaycastHit();
                // Sample (x, z) sits at local (x / tratio, z / tratio), and the ray starts at
                // twice the terrain height, above any possible ground.
                v = terrainPosWS + new Vector3(x / tratio, td.size.y * 2, z / tratio);
                ray = new Ray(v, Vector3.down);

                if (col.Raycast(ray, out raycastHit, Mathf.Infinity))
                {
                    Vector3 raycastHitPoint = raycastHit.point;
                    Vector3 raycastHitPointInverse = transform.InverseTransformPoint(raycastHitPoint);

                    float height = raycastHitPoint.y / td.size.y;
                    float distFromCenter = 0;
                    float distFromCenterCoef = 0;

                    // Spline conforms store each hit sample's distance to the nearest proxy,
                    // capped at half the shoulder width; without proxy raycasting the distance is
                    // fixed at 10.
                    if (_spline != null)
                    {
                        if (procRoad.useExperimentalRoadProxyRaycasting)
                        {
                            // cast ray to all 4 sides, find the shortest distance to a road
                            shortestDistToRoad = getShortestDistToRoad(raycastHitPoint, halfSoftShoulderWidth);
                        }
                        else
                        {
                            // not using raycasting; just assigning distFromCenter to some arbitrary Value
                            shortestDistToRoad = 10;
                        }

                        // Example with half width 8: a proxy 4 units away gives 0.5, and no proxy
                        // within reach gives 1.
                        distFromCenterCoef = (shortestDistToRoad) / halfSoftShoulderWidth;

                        distancesToRoad[x, z] = shortestDistToRoad;
                    }
                    else
                    {
                        // Without a spline, the coefficient is the larger of the x and z offsets
                        // from the collider centre, divided by the bounds' x extent. Extent 10
                        // with a hit 5 off in x and 8 off in z gives 0.8, so the rim of a square
                        // footprint reaches 1.
                        colliderPos = col.transform.position;
                        float extents = col.bounds.extents.x;
                        distFromCenter = Mathf.Max(Mathf.Abs(raycastHitPoint.x - colliderPos.x), Mathf.Abs(raycastHitPoint.z - colliderPos.z));
                        distFromCenterCoef = distFromCenter / extents;
                    }

                    if (applySoftShoulderBlend)
                    {
                        // The curve turns the coefficient into a blend weight: 0 keeps the
                        // collider's height, 1 keeps the existing ground, and values in between
                        // mix them into a sloped skirt.
                        distFromCenterCoef = procRoad.softShoulderBlend.Evaluate(distFromCenterCoef);
                        height = Mathf.Lerp(height, allHeights[z, x], distFromCenterCoef);
                    }

                    allHeights[z, x] = height;

                    // Recorded samples let applySolidHeights restore the shape later, and their
                    // conformed flag keeps trees off them.
                    if (recordSolidHeights)
                    {
                        solidHeights.Add(new Vector3(z, height, x));
                        conformedPoints[z, x] = true;
                    }
                }
            }
        }

        // Destroys every object carrying the proxy tag, not only those made in this call; Destroy
        // takes effect at the end of the frame.
        if (procRoad.useExperimentalRoadProxyRaycasting)
        {
            // delete rayhit road proxies
            GameObject[] trackProxies = GameObject.FindGameObjectsWithTag(roadProxyName);
            foreach (GameObject g in trackProxies)
            {
                Destroy(g);
            }
        }

        // turn off collider cuz it's done now
        if (!ProcRoad.s.debugMode)
        {
            col.enabled = false;
        }
        else
        {
            col.enabled = false;
            if (col.gameObject.GetComponent<MeshRenderer>() == null)
            {
                MeshRenderer mr = col.gameObject.AddComponent<MeshRenderer>();
                mr.material = procRoad.debugMat;
            }
        }

        if (mapManager.logBenchmarks)
        {
            db.benchStop("conformTerrain " + col.name);
        }
    }

//========================================== <<<<<<< GetShortestDistToRoad
    float getShortestDistToRoad(Vector3 pos, float maxDist = 512)
    {
        // Casts only along the four world axes and keeps the smallest hit distance. Because it
        // starts from maxDist, the result never exceeds it. A road running diagonally is measured
        // along these axis rays, not perpendicular to the road.
        float shortestDistToRoad = maxDist;
        float distance = raycastDistToRoad(pos, Vector3.right); // check right side for road proxy
        if (shortestDistToRoad > distance)
        {
            shortestDistToRoad = distance;
        }

        distance = raycastDistToRoad(pos, Vector3.left); // check left side for road proxy
        if (shortestDistToRoad > distance)
        {
            shortestDistToRoad = distance;
        }

        distance = raycastDistToRoad(pos, Vector3.forward); // check front side for road proxy
        if (shortestDistToRoad > distance)
        {
            shortestDistToRoad = distance;
        }

        distance = raycastDistToRoad(pos, Vector3.back); // check back side for road proxy
        if (shortestDistToRoad > distance)
        {
            shortestDistToRoad = distance;
        }

        return shortestDistToRoad;
    }

//========================================== <<<<<<< RaycastDistToRoad
    float raycastDistToRoad(Vector3 rayPos, Vector3 dir, float maxDist = 256)
    {
        // Only colliders on the roadProxyName layer count. A miss returns maxDist, 256 by default
        // because getShortestDistToRoad passes none, and the caller then caps it.
        LayerMask mask = 1 << LayerMask.NameToLayer(roadProxyName);

        RaycastHit raycastHit;
        raycastHit = new RaycastHit();
        Ray ray = new Ray(rayPos, dir);
        if (Physics.Raycast(ray, out raycastHit, maxDist, mask))
        {
            return raycastHit.distance;
        }

        return maxDist;
    }

//====================================================== <<<<<<< PaintRoadAndPlantTrees
// paint a meandering road with Bezier curve
    public void paintRoadAndPlantTrees()
    {
        // Uses distancesToRoad from earlier spline conforms to blend the last splat layer in as
        // the road texture, and marks tree cells where the shoulder did not reach. Rows and
        // columns up to hres - 2 are visited, and the alphamap is indexed with heightmap
        // coordinates.
        print("paintRoadTexture");
        BezierSpline spline = GetComponent<BezierSpline>();

        // to store new splatmap values
        float[,,] splatmap = td.GetAlphamaps(0, 0, td.alphamapWidth, td.alphamapHeight);
        // The number of splat textures on this terrain
        int layerNum = td.alphamapLayers;
        int roadLayer = layerNum - 1;

        treeGrid = new int[td.heightmapWidth, td.heightmapHeight];
        for (int z = 0; z < hresMinus1; z++) // row
        {
            for (int x = 0; x < hresMinus1; x++) // col
            {
                // Any sample no spline conform touched has distance 0, so fadeCoef is 0 there.
                // Example: shoulder 16 and distance 5.6 give 5.6 / 11.2 = 0.5.
                float fadeCoef = distancesToRoad[x, z] / (softShoulderWidth * .7f);

                if (fadeCoef <= 0)
                {
                    // A tree cell needs ground above the water level, with waterY converted to a
                    // normalized height, and must not be a sample flattened with
                    // recordSolidHeights.
                    if (allHeights[z, x] > Game.s.waterY / maxHeight && !conformedPoints[z, x])
                    {
                        // plant some trees
                        treeGrid[x, z] = 1 + UnityEngine.Random.Range(0, tp.zone.trees.Length);
                    }
                }
                else
                {
                    float layerCoef = ProcRoad.s.roadTextureBlend.Evaluate(fadeCoef);
                    if (layerCoef <= 0)
                    {
                        continue;
                    }

                    // The road weight is taken from the other layers in order until it is used up,
                    // so the layer weights keep their sum. Example: layers 0.6 and 0.4, road 0,
                    // layerCoef 0.7: layer 0 drops to 0, layer 1 to 0.3, and the road layer gets
                    // 0.7.
                    float remainingTextureCoef = layerCoef;
                    for (int layer = 0; layer < layerNum; layer++)
                    {
                        // A sample whose road layer already exceeds 0.1 is left as it is, so
                        // overlapping road passes do not repaint it.
                        if (splatmap[z, x, roadLayer] > 0.1f)
                        {
                            break;
                        }

                        if (layer == roadLayer)
                        {
                            splatmap[z, x, layer] = layerCoef;
                            continue;
                        }
                        else if (splatmap[z, x, layer] > 0 && remainingTextureCoef > 0)
                        {
                            float newCoef = Mathf.Clamp(remainingTextureCoef, 0, splatmap[z, x, layer]);
                            splatmap[z, x, layer] -= newCoef;
                            remainingTextureCoef -= newCoef;
                        }
                    }
                }
            }
        }

        terrain.terrainData.SetAlphamaps(0, 0, splatmap);
    }

//====================================================== <<<<<<< FillPaintSplat
    public static void fillPaintSplat(Terrain t, int splatNum)
    {
        // Gives one layer full weight and every other layer zero over the whole alphamap; a
        // splatNum outside the layer range leaves every layer at 0.
        TerrainData td = t.terrainData;

        // to store new splatmap values
        float[,,] splatmap = td.GetAlphamaps(0, 0, td.alphamapWidth, td.alphamapHeight);

        int res = td.alphamapResolution;
        for (int z = 0; z < res; z++) // row
        {
            for (int x = 0; x < res; x++) // col
            {
                for (int layer = 0; layer < td.alphamapLayers; layer++)
                {
                    if (layer == splatNum)
                    {
                        splatmap[z, x, splatNum] = 1;
                    }
                    else
                    {
                        splatmap[z, x, layer] = 0;
                    }
                }
            }
        }

        td.SetAlphamaps(0, 0, splatmap);
    }

//================================================= <<<<<<< SetVisible
    public void setVisible(bool _bool)
    {
        // In edit mode the terrain goes to Ground and its children to Default; otherwise they all
        // go to Invisible. roadObj keeps its layer and only has its renderer toggled.
        if (_bool)
        {
            terrain.gameObject.layer = LayerMask.NameToLayer("Ground");
        }
        else
        {
            terrain.gameObject.layer = LayerMask.NameToLayer("Invisible");
        }

// go through all terrain gameObjects
        for (int i = 0; i < tf.childCount; i++)
        {
            Transform child = terrain.transform.GetChild(i);
            if (roadObj != null && child == roadObj.transform)
            {
                // dont do anything to the roadObj
                continue;
            }

            if (_bool)
            {
                setToLayer(child.gameObject, "Default");
            }
            else
            {
                setToLayer(child.gameObject, "Invisible");
            }
        }

        if (roadObj != null)
        {
            roadObj.GetComponent<Renderer>().enabled = _bool;
        }
    }

//=================================================== <<<<<<< StitchTerrainWithNeighbors
    public void stitchTerrainWithNeighbors()
    {
        // Queues a pair with each of the up to eight surrounding tiles that has a manager;
        // MapManager does the stitching.
        for (int xx = tilePos.x - 1; xx <= tilePos.x + 1; xx++)
        {
            for (int zz = tilePos.z - 1; zz <= tilePos.z + 1; zz++)
            {
                TilePos t = new TilePos(xx, zz);
                if (t.v() == tilePos.v())
                {
                    // skip itself
                    continue;
                }

                TerrainManager neighbor = mapManager.getTerrainManagerAtTilePos(t);
                if (neighbor != null)
                {
                    mapManager.queueTerrainPairToStitch(new TerrainPair(this, neighbor));
                }
            }
        }
    }

//========================================================== <<<<<<< Push
    // this is basically deformer
    public IEnumerator push(Vector3 pos, float force, int area)
    {
        yield return new WaitForEndOfFrame (); //needed for the game object to exist

        // Raises or lowers a square patch, area units wide and converted to samples, with its
        // corner at pos, by force world units. Force 2 on a 600-high terrain adds about 0.0033 per
        // sample. It writes TerrainData directly and leaves allHeights unchanged.
        pos -= tf.position;
        pos = pos * tratio;
        area = (int)(area * tratio);

        try
        {
            // GetHeights throws when the patch leaves the heightmap; the coroutine then ends with
            // nothing changed.
            heights = td.GetHeights((int)pos.x, (int)pos.z, area, area);
        }
        catch
        {
            if (Application.isEditor)
            {
                print("WARNING: TerrainDeform out-of-bounds: " + pos);
            }

            cPushNum = 0;
            yield break;
        }

        for (int a = 0; a < heights.GetLength(0); a++)
        {
            for (int b = 0; b < heights.GetLength(1); b++)
            {
                heights[a, b] += force / maxHeight;
            }
        }

        td.SetHeights((int)pos.x, (int)pos.z, heights);
    }

//================================================== <<<<<<< FinishedPavingRoads
    public void finishedPavingRoads()
    {
        BezierSpline spline;
        // Buildings are placed only when enabled and the road type is not City. Victim homes come
        // first, at density 0.1 with t offset by 0.05, then standard buildings, the centre
        // building and roadside objects. Each building conform edits allHeights, so the write to
        // TerrainData must come after them.
        if (mapManager.buildingsEnabled && mapManager.roadType != RoadType.City)
        {
            spline = GetComponent<BezierSpline>();
            placeBuildings(spline, tp.zone.victimHomes, .1f, BuildingType.VictimHome, .05f); // the middle 90% of terrain
            placeBuildings(spline, tp.zone.buildings, tp.zone.buildingDensity, BuildingType.Standard);
            if (tp.zone.centerBuildings.Length > 0)
            {
                // placeCenterBuilding replaces this point's y with the ground height.
                placeCenterBuilding(0, tf.position + (Vector3.one * terrainSize) / 2); // the tile's centre in world space
            }

            placeSideRoadObjs(spline); // this has to happen after the road pave so they are ready to be on ground
        }

        applyHeightsToTerrainData();

        hasPavedRoads = true;
        isBusyBuilding = false;

        // generate the road objects...
        RoadGenerator roadGenerator = MapMagic.MapMagic.instance.gens.GetGenerator<RoadGenerator>();
        if (roadGenerator != null)
        {
            roadGenerator.Generate(chunk, null);

            // force PreBuild to wait for buildingobjects to be added
            chunk.start = true;
        }
    }

    /// <summary>
    /// Building components anywhere under the tile go back to the zone's pool before the children
    /// are removed.
    /// </summary>
    public void removeChildren()
    {
        // return to pool
        foreach (Building b in transform.GetComponentsInChildren<Building>())
        {
            tp.zone.returnToPool(b.gameObject);
        }

        transform.RemoveChildren();
    }

//============================================= <<<<<<< PlaceSideRoadObjs
    void placeSideRoadObjs(BezierSpline spline)
    {
        if (tp.zone.sideRoadObjs.Length == 0)
        {
            return;
        }

        // Candidate count is terrainSize times buildingDensity times 0.05, for example 512 x 1 x
        // 0.05 = 25, spread evenly in spline t from 0. A point is used only where the road is
        // nearly level (normalized vertical velocity at most 0.04) and nearly straight (GetAtan at
        // most 0.04).
        int num = (int)(terrainSize * tp.zone.buildingDensity * .05f);
        for (int i = 0; i < num; i++)
        {
            float t = (i / (float)num);
            Vector3 velocity = spline.GetVelocity(t);
            Vector3 velocityNorm = velocity.normalized;

            if (Mathf.Abs(velocityNorm.y) > 0.04f)
            {
                continue;
            }

            if (Mathf.Abs(spline.GetAtan(t)) > 0.04f)
            {
                continue;
            }

            // The marker stands on the road facing along it, so a Translate along its local x
            // moves sideways off the road.
            markerTF.position = spline.GetPoint(t);
            markerTF.LookAt(markerTF.position + spline.GetDirection(t));

            int idNum = UnityEngine.Random.Range(0, tp.zone.sideRoadObjs.Length);

            GameObject roadObjGO = Instantiate(tp.zone.sideRoadObjs[idNum]);
            var originalRot = roadObjGO.transform.localRotation.eulerAngles;

            roadObjGO.transform.parent = mapManager.worldTF;
            roadObjGO.transform.position = markerTF.position;
            roadObjGO.transform.rotation = markerTF.rotation;

            float offsetDist = tp.zone.sideRoadObjsDist;
            // Even candidates go to the opposite side, so objects alternate left and right.
            if (i % 2 == 0)
            {
                offsetDist = -offsetDist;
                t = (i / (float)num);
            }

            // After the sideways move, the object keeps only the marker's yaw and then gets the
            // prefab's own rotation on top. It is parented to worldTF, not to this tile.
            roadObjGO.transform.Translate(offsetDist, 0, 0);

            // The prefab's x scale times the zone's buildingScale is applied to all three axes.
            var scale = roadObjGO.transform.localScale.x * tp.zone.buildingScale;
            roadObjGO.transform.localScale = new Vector3(scale, scale, scale);
            roadObjGO.transform.localRotation = Quaternion.Euler(0, markerTF.localRotation.eulerAngles.y, 0);
            roadObjGO.transform.Rotate(originalRot);

            // colliders conform terrain
            setMeOnGroundObjs.Add(roadObjGO);
        }
    }

//========================================== <<<<<<< PlaceCenterBuilding
    void placeCenterBuilding(int idNum, Vector3 terrainPos)
    {
        // The height comes from allHeights, so the building stands on the ground as conformed so
        // far.
        terrainPos.y = getHeightAt(terrainPos);
        addMapBuilding(terrainPos, null, 0, BuildingType.CenterTerrain);
    }

    void placeBuildings(BezierSpline spline, GameObject[] buildings, float buildingDensity, BuildingType buildingType, float offset = 0)
    {
        if (buildings.Length == 0)
        {
            return;
        }

        // Same spacing as roadside objects, but shifted by offset and limited to t between 0.05
        // and 0.95, with a looser slope limit (0.3) and a stricter curve limit (0.01).
        int num = (int)(terrainSize * buildingDensity * .05f);
        for (int i = 0; i < num; i++)
        {
            float t = offset + (i / (float)num);
            if (t < 0.05f || t > 0.95f)
            {
                continue;
            }

            Vector3 velocity = spline.GetVelocity(t);
            Vector3 velocityNorm = velocity.normalized;

            if (Mathf.Abs(velocityNorm.y) > 0.3f)
            {
                print(Mathf.Abs(spline.GetVelocity(t).normalized.y) + ": ROAD TOO STEEP!");
                continue;
            }

            if (Mathf.Abs(spline.GetAtan(t)) > 0.01f)
            {
                print(Mathf.Abs(spline.GetAtan(t)) + ": ROAD TOO CURVY");
                continue;
            }

            markerTF.position = spline.GetPoint(t);
            Vector3 lookAtPos = markerTF.position;

            markerTF.LookAt(markerTF.position + spline.GetDirection(t));
            int idNum = UnityEngine.Random.Range(0, buildings.Length);
            Building building = buildings[idNum].GetComponent<Building>();
            // The distance from the road is distFromRoad plus up to 30% more at random; even
            // candidates go to the other side.
            float offsetDist = building.distFromRoad + UnityEngine.Random.Range(0, building.distFromRoad * .3f);
            if (i % 2 == 0)
            {
                offsetDist = -offsetDist;
                t = ((i - 1) / (float)num);
            }

            markerTF.Translate(offsetDist, 0, 0);
            Vector3 p = markerTF.position;
            p.y = getHeightAt(p);
            // Skips a lot whose ground differs by more than 30 units from the road point, such as
            // a spot on a cliff above or below the road.
            if (Mathf.Abs(p.y - markerTF.position.y) > 30)
            {
                continue;
            }

            // lookAtPos becomes the road point at the lot's ground height, so the building turns
            // to face the road without tilting.
            lookAtPos.y = p.y;

            // Existing map nodes are checked against the building's size and buildingMinElbowRoom;
            // an occupied spot is skipped.
            bool exists = MapManager.s.nodeExistsWithinRange(p, building.size, mapManager.buildingMinElbowRoom);
            if (!exists)
            {
                addMapBuilding(p, lookAtPos, idNum, buildingType);
            }
        }

        // The queue is emptied by whichever placeBuildings call first gets past the empty-array
        // check, and queued buildings are added without the range check.
        if (queueConstructBuildings.Count > 0)
        {
            // do this the next construct cycle

            foreach (MapBuilding b in queueConstructBuildings)
            {
                addMapBuilding(b.pos, b.lookAtPos, b.idNum, BuildingType.Standard); // queued by ProcRoad with an id of zone.buildings
            }

            queueConstructBuildings = new List<MapBuilding>();
        }
    }

//======================================== <<<<<<< AddMapBuilding
    public void addMapBuilding(Vector3 pos, Vector3? lookAtPos, int idNum, BuildingType buildingType)
    {
        // The building is fetched from the zone by type; in Defend mode victim homes are also
        // registered with GameManagerDefend. It is then positioned, turned to lookAtPos if one is
        // given, rotated by rotateY and scaled.
        MapBuilding mb = new MapBuilding(pos, lookAtPos, idNum, this);
        Building building;

        if (buildingType == BuildingType.CenterTerrain)
        {
            building = tp.zone.getCenterBuilding(idNum);
        }
        else if (buildingType == BuildingType.VictimHome)
        {
            building = tp.zone.getVictimHome(idNum);
            if (Game.playMode == PlayMode.Defend)
            {
                GameManagerDefend.s.addVictimHome(building);
            }
        }
        else
        {
            building = tp.zone.getBuilding(idNum);
        }

        // Hides the building and its direct children until setVisible or other code changes their
        // layer.
        setToLayer(building.gameObject, "Invisible");

        building.transform.position = pos;

        if (mb.lookAtPos != null)
        {
            building.transform.LookAt(mb.lookAtPos.Value);
        }

        building.transform.Rotate(0, building.rotateY, 0);

        var scale = tp.zone.buildingScale;
        building.transform.localScale = new Vector3(scale, scale, scale);

        // colliders conform terrain
        setMeOnGroundObjs.Add(building.gameObject);

        // Only a MeshCollider on the first child shapes the ground; without one, the building sits
        // at pos until applySetMeOnGroundObjs snaps it.
        MeshCollider mbs = null;
        if (building.transform.childCount > 0)
        {
            mbs = building.transform.GetChild(0).GetComponent<MeshCollider>();
        }

        if (mbs)
        {
            // The first pass, at double scale, flattens and records a pad. The second pass,
            // skipped for centre buildings, uses three times the scale and blends a skirt from the
            // pad into the existing ground. It works because conformTerrain re-enables the
            // collider the first pass disabled. Each scale change is undone right after its pass.
            mbs.transform.localScale *= 2;
            conformTerrain(mbs, true);
            mbs.transform.localScale /= 2;
            if (buildingType != BuildingType.CenterTerrain)
            {
                mbs.transform.localScale *= 3;
                conformTerrain(mbs, false, true);
                mbs.transform.localScale /= 3;
            }

            mbs.enabled = false;
        }

        // parent to this terrain
        building.transform.parent = transform;
    }

//===================================================== <<<<<<< SetToLayer
    public static void setToLayer(GameObject obj, string layerName)
    {
        // Only the object and its direct children change layer; deeper descendants keep theirs.
        obj.layer = LayerMask.NameToLayer(layerName);

        for (int i = 0; i < obj.transform.childCount; i++)
        {
            obj.transform.GetChild(i).gameObject.layer = LayerMask.NameToLayer(layerName);
        }
    }

//================================================== <<<<<<< FlattenGround
    // worldPos, size
    void flattenGround(Vector3 pos, float area)
    {
        // Sets every sample in a square of half-size area around pos to pos.y. No tile position is
        // subtracted before scaling by tratio, and row and column 0 are never written. Example:
        // tratio 1, pos (100, 30, 50), area 4, maxHeight 600 sets columns 96 to 103 and rows 46 to
        // 53 to 0.05.
        for (int x = (int)((pos.x - area) * tratio); x < (pos.x + area) * tratio; x++)
        {
            for (int z = (int)((pos.z - area) * tratio); z < (pos.z + area) * tratio; z++)
            {
                if (x > 0 && z > 0 && x < allHeights.GetLength(0) && z < allHeights.GetLength(1))
                {
                    allHeights[z, x] = pos.y / maxHeight;
                }
            }
        }
    }

//=========================================================== <<<<<<< SetMeOnGround
    public void setMeOnGround(GameObject obj)
    {
        setMeOnGroundObjs.Add(obj);
    }

//============================================== <<<<<<< ApplySetMeOnGroundObjs
    public void applySetMeOnGroundObjs()
    {
        // Each object's rounded position snaps to the sample at its truncated x and z and takes
        // that ground height; an object off this tile is moved to Vector3.zero. The list is then
        // replaced, so each object is moved only once.
        foreach (GameObject _obj in setMeOnGroundObjs)
        {
            _obj.transform.position = getClosestGroundPosAt(_obj.transform.position.RoundToInts());
        }

        setMeOnGroundObjs = new List<GameObject>();
    }

//============================================ <<<<<<< ConvertToPlanetTile
    public void convertToPlanetTile(Transform planetTF)
    {
        // This default basis, the same as CubeBack's, applies when tilePos matches none of the
        // cube faces.
        Vector3 up = Vector3.back;
        Vector3 right = Vector3.right;
        Vector3 forward = Vector3.up;

        if (tilePos == TilePos.CubeRight)
        {
            up = Vector3.left;
            right = Vector3.back;
            forward = Vector3.up;
        }
        else if (tilePos == TilePos.CubeForward)
        {
            up = Vector3.forward;
            right = Vector3.left;
            forward = Vector3.up;
        }
        else if (tilePos == TilePos.CubeLeft)
        {
            up = Vector3.right;
            right = Vector3.forward;
            forward = Vector3.up;
        }
        else if (tilePos == TilePos.CubeBack)
        {
            up = Vector3.back;
            right = Vector3.right;
            forward = Vector3.up;
        }
        else if (tilePos == TilePos.CubeUp)
        {
            up = Vector3.up;
            right = Vector3.left;
            forward = Vector3.back;
        }
        else if (tilePos == TilePos.CubeDown)
        {
            up = Vector3.down;
            right = Vector3.left;
            forward = Vector3.forward;
        }

        // The Mesher builds the face mesh from the terrain with the chosen basis; it sits at the
        // planet's origin and shares the terrain's material template.
        Mesher m = new Mesher();
        GameObject meshGO = m.createPlanetFromTerrain(terrain, up, right, forward);
        meshGO.transform.parent = planetTF;
        meshGO.transform.localPosition = Vector3.zero;

        MeshRenderer mr = meshGO.GetComponent<MeshRenderer>();
        mr.sharedMaterial = terrain.materialTemplate;
    }

//=================================================== <<<<<<< PlaceTrees
    public void placeTrees()
    {
        // One prototype per zone tree is registered on TerrainData, but the trees themselves are
        // spawned as separate GameObjects without a parent.
        List<TreePrototype> proto = new List<TreePrototype>();

        for (int i = 0; i < tp.zone.trees.Length; i++)
        {
            var newTreePrototype = new TreePrototype();
            newTreePrototype.prefab = tp.zone.trees[i];
            proto.Add(newTreePrototype);
        }

        td.treePrototypes = proto.ToArray();
        td.RefreshPrototypes();

        for (int z = 0; z < treeGrid.GetLength(0); z++)
        {
            for (int x = 0; x < treeGrid.GetLength(1); x++)
            {
                if (treeGrid[z, x] == 0)
                {
                    continue;
                }

                // The keep chance is treeDensity / MapManager.s.terrainSize; density 50 on 512
                // keeps about 1 marked cell in 10.
                if (UnityEngine.Random.value > tp.zone.treeDensity / MapManager.s.terrainSize)
                {
                    continue;
                }

                // treeGrid's first index is the column, so it becomes the normalized x;
                // GetSteepness takes normalized coordinates and returns degrees.
                Vector3 treePos = new Vector3((float)z / td.heightmapWidth, 0, (float)x / td.heightmapHeight);
                float steepness = td.GetSteepness(treePos.x, treePos.z);

                // A value drawn from 0 to steepness exceeds 4 with chance (steepness - 4) /
                // steepness, so ground under 4 degrees always passes and a 40-degree slope keeps
                // about 10%.
                if (UnityEngine.Random.Range(0, steepness) > 4)
                {
                    continue;
                }

                // Stored values are 1-based, hence the minus 1.
                GameObject tree = Instantiate(tp.zone.trees[treeGrid[z, x] - 1]);
                // Normalized position times terrainSize plus the terrain's position gives a world
                // point, which is then snapped to the ground sample.
                tree.transform.position = getClosestGroundPosAt((treePos * terrainSize + terrain.GetPosition()).RoundToInts());
                // Scale ends between 1 and 2 times the prefab scale, times treeScale.
                tree.transform.localScale *= (1 + UnityEngine.Random.value) * tp.zone.treeScale;
                tree.transform.Rotate(0, UnityEngine.Random.value * 360, 0);
            }
        }

        terrain.treeBillboardDistance = tp.zone.treeBillboardDistance;
    }
}
}
