/*
 * Keeps a dictionary of TerrainManager tiles in step with MapMagic's terrain generation. Start
 * sets the terrain size, the random seed and the terrain height, then nails the first tiles.
 * MapMagic's generate-started and apply-completed events drop managers whose terrain moved to a
 * new tile, then attach a TerrainManager and send it down a road path. A repeating slowUpdate
 * recenters the world on the player, stitches one queued terrain pair per tick and damages a
 * player who leaves a single extended terrain. Map nodes share the manager for spacing checks, and
 * other code reaches the tile data through the static s.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using MapMagic;
using TerrainStitch;


namespace Zalritor{
  public class MapManager : MonoBehaviour{
    public bool isEnabled = true;
    public GameObject groundPlaneDB;

    public bool startInEditMode;
    public bool logBenchmarks;
    [HideInInspector]
    public bool inEditMode;
    /// <summary>
    /// Passed to TerrainManager.fillPaintSplat when each extension terrain built around the first
    /// applied terrain is painted.
    /// </summary>
    public int fillPaintSplatNum;

    [HideInInspector]
    public float terrainSize;
    /// <summary>
    /// In planet mode Start nails six tiles, neighbour stitching is skipped, and every completed
    /// tile is handed to one PlanetManager stored under Vector3.zero.
    /// </summary>
    [Space(10)]
    public bool planetMode;

    // Terrain
    [Space(25)]
    public bool extendSingleTerrain = true;

    // MapMagic
    public int terrainHeight = 300;
    public int terrainHeightRange = 150;
    public float baseTerrainSize = 2400;
    public bool increaseTerrainSizeByMapID = true;
    public int gridSize = 64;
    public float buildingMinElbowRoom = 50;
    /// <summary>
    /// Zero turns recentering off; otherwise slowUpdate recenters once the player's XZ distance
    /// from the origin exceeds this value.
    /// </summary>
    public float centerOnPlayerDist = 0;
    public RoadType roadType = RoadType.Infinite;
    public bool buildingsEnabled = true;
    /// <summary>
    /// Zero means a seed from 0 to 99999 is picked at random in Start; any other value seeds
    /// Unity's Random directly.
    /// </summary>
    public int randomSeed;
    [HideInInspector]
    public ProcRoad procRoad;
    [HideInInspector]
    public TerrainStitcher terrainStitcher;
    public Texture2D heightBrush;

    [HideInInspector]
    public Zone[] zones;
    [HideInInspector]
    public Transform worldTF;
    /// <summary>
    /// Centre plus the eight surrounding unit offsets; buildTerrainExtensions skips the zero entry
    /// and places one terrain per remaining offset.
    /// </summary>
    Vector3[] flatDirection9Vs = new Vector3[]{ Vector3.zero,Vector3.back,Vector3.forward,Vector3.left,Vector3.right,
                                              Vector3.back+Vector3.left,Vector3.back+Vector3.right,
                                              Vector3.forward+Vector3.left,Vector3.forward+Vector3.right };
    [HideInInspector]
    public int terrainResolution;
    Vector3 camposXZ;
    TilePos curTilePos;
    TilePos prevTilePos;

    /// <summary>
    /// Keyed by tilePos.v(), so each tile holds at most one manager; addTerrainManager replaces an
    /// existing entry instead of calling Dictionary.Add twice on the same key.
    /// </summary>
    public Dictionary<Vector3,TerrainManager> terrains;
    public Dictionary<Vector3,PlanetManager> planets;

    /// <summary>
    /// Keys are positions passed through ClampY0, and every lookup applies the same call, so
    /// callers may pass raw positions.
    /// </summary>
    public Dictionary<Vector3,MapNode> mapNodes;

    public delegate void OnStitchComplete(TerrainPair terrainPair);
    /// <summary>
    /// Processed from the front, one pair per slowUpdate tick; a pair stays at the head until its
    /// stitch() returns true.
    /// </summary>
    public List<TerrainPair> queueStitchTerrainPairs;
    public static MapManager s;
    Game g;

    /// <summary>
    /// Set as the extension is built, so only the first applied terrain gets the surrounding eight
    /// terrains.
    /// </summary>
    bool hasBuiltTerrainExtensions;
    /// <summary>
    /// Guards startGame so it fires only for the first tile at (0,0) that becomes visible.
    /// </summary>
    bool hasStartedGame;

    /* Current code:  For now we can only create one Infinite terrain */
    private void OnEnable(){
      // Handlers are paired with the removals in OnDisable, so a disabled manager receives no
      // MapMagic events.
      MapMagic.MapMagic.OnGenerateStarted += mapMagicGenerateStarted;
      MapMagic.MapMagic.OnApplyCompleted += mapMagicApplyCompleted;
    }
    private void OnDisable(){
      MapMagic.MapMagic.OnGenerateStarted -= mapMagicGenerateStarted;
      MapMagic.MapMagic.OnApplyCompleted -= mapMagicApplyCompleted;
    }

    void Awake(){
      // With enabled false, Unity skips OnEnable, Start and FixedUpdate. The static s stays unset
      // and only the ground plane is shown.
      enabled = isEnabled;
      if (!enabled){
        if (groundPlaneDB){ groundPlaneDB.SetActive(true); }
        print("MapManager disabled, therfore enabing groundPlaneDB");
        return;
      }

      s = this;
      worldTF = transform.root;

      inEditMode = startInEditMode;
    }

    // Start is called before the first frame update
    void Start(){
      g = Game.s;

      if (ClientData.s != null && MapMagic.MapMagic.instance != null){
        // Example: baseTerrainSize 2400 and chosenMapID 2 give 2400 + 100*6 = 3000.
        terrainSize = baseTerrainSize;
        if (increaseTerrainSizeByMapID){
          terrainSize += 100 * (ClientData.chosenMapID*3);
        }
        MapMagic.MapMagic.instance.terrainSize = Mathf.RoundToInt(terrainSize);
        print("terrainSize="+MapMagic.MapMagic.instance.terrainSize);
      }


      int randInt;
      // The chosen seed is printed, so a generated map can be reproduced by entering that value in
      // randomSeed.
      if (randomSeed == 0){
        randInt = UnityEngine.Random.Range(0,100000);
        UnityEngine.Random.InitState(randInt);
        print("Random seed="+randInt);
      }else{
        UnityEngine.Random.InitState(randomSeed);
        print("Random seed="+randomSeed);
      }

      curTilePos = new TilePos();
      prevTilePos = curTilePos.clone();

      // Returning here leaves the dictionaries and the stitch queue null and never schedules
      // slowUpdate.
      if (MapMagic.MapMagic.instance == null){ return; }
      // Set terrainSizeDynamic so that real terrain sizes match as best they can
      terrainSize = MapMagic.MapMagic.instance.terrainSize;
      terrainResolution = MapMagic.MapMagic.instance.resolution;
      procRoad = GetComponent<ProcRoad>();

      terrainStitcher = new TerrainStitcher();

      mapNodes = new Dictionary<Vector3, MapNode>();
      terrains = new Dictionary<Vector3, TerrainManager>();
      planets = new Dictionary<Vector3, PlanetManager>();
      queueStitchTerrainPairs = new List<TerrainPair>();
      zones = transform.GetComponentsInChildren<Zone>();
      // First tick after 0.5 s, then every 0.5 s. The string must match the method name.
      InvokeRepeating("slowUpdate", 0.5f,0.5f);

      if (MapMagic.MapMagic.instance == null){ return; }


      MapMagic.MapMagic map = MapMagic.MapMagic.instance;
      // MapMagic takes its seed from Unity's Random state set above, so one randomSeed fixes both.
      map.seed = UnityEngine.Random.seed;
      print("MapMagic.MapMagic.instance.seed: "+MapMagic.MapMagic.instance.seed);

      // Random.value is in 0..1, so heights run from 300 to 450 with the defaults; a value of 0.5
      // gives 375.
      map.terrainHeight = terrainHeight + Mathf.RoundToInt(UnityEngine.Random.value*terrainHeightRange);
      print("mapMagic.terrainHeight="+map.terrainHeight);

      if (planetMode){
        print("LET'S TRY CREATE PLANET:");

        TerrainGrid grid = map.terrains;

        // Nail around player
        grid.Nail(new Coord(-1, 0));
        // The nailed tiles are x from -1 to 2 on row z=0, plus (0,1) and (0,-1).
        grid.Nail(new Coord(0, 0));
        grid.Nail(new Coord(1, 0));
        grid.Nail(new Coord(2, 0));

        // North
        grid.Nail(new Coord(0, 1));

        // South
        grid.Nail(new Coord(0, -1));


        // Try to generate earth
        map.generateRange = 100000;

      }else{
        // Normal Update Terrains
        if (roadType != RoadType.Infinite || !map.generateInfinite){
          // With infinite generation off or another road type, the centre tile is nailed only if
          // MapMagic has no terrains yet.
          if (map.terrains.Count == 0){
            // Add 1 terrain at startup if there are none (InfiniteRoad disabled)
            map.terrains.Nail(new Coord(0,0));
          }
        }

      }

    }


    // MapMagic Events: its important to know the order of events
    // @PreTerrain - This order of events happens each time we terrain.Remove(gameObj) by updating coords:
    // 1) mapMagicGenerateStarted(): either
    //    A: DestroyImmediate(gameObj, false)    //gameObj = terrain.gameObject
    //    or
    //    B: gameObj.SetActive(false)
    // 2) mapMagicApplyCompleted(): either
    //      A: Destroy(gameObj)   //gameObj = terrain.gameObject
    //      or
    //      B: Object.Destroy(gameObj),  because the gameObject is null
    // And we manually get rid of the TerrainManager with MapManager.removeTerrainAt(tilePos);
    //
    public void mapMagicGenerateStarted(Terrain terrain, Chunk chunk){
      print(">>>> mapMagicGenerateStarted: "+ terrain.name +":"+ chunk.ToString());
      // A manager whose stored tile differs from the terrain's current tile belongs to a terrain
      // object MapMagic reused at a new position, so the old tile entry and component are dropped.
      TilePos tPos = getTilePosFor(terrain.transform);
      TerrainManager tm = terrain.gameObject.GetComponent<TerrainManager>();
      if (tm != null && tPos != tm.tilePos){
        removeTerrainAt(tm.tilePos);
        Destroy(tm);
      }

    }
    // Do not use this .Apply the chunk because the texturing is skipped in NatureManager
    public void mapMagicApplyCompleted(Terrain terrain, Chunk chunk){
      print(">>>> mapMagicApplyCompleted: "+ terrain.name +":"+ chunk.ToString());

      // Runs before the manager checks, so the extensions are built around whatever terrain
      // finishes first.
      if (!hasBuiltTerrainExtensions && extendSingleTerrain){
        buildTerrainExtensions(terrain);
      }

      TerrainManager tm = terrain.gameObject.GetComponent<TerrainManager>();

      // A busy manager only logs an error, and a mismatched tile skips this block. Both then fall
      // through to removing and destroying the old manager below.
      if (tm != null){
        if (tm.isBusyBuilding){
          Debug.LogError("OOPS: Attempting to replace a terrain Obj WHILE it is still building!  This should not be possible!");
        }else{
          TilePos tilePos = getTilePosFor(terrain.transform);
          if (tm.tilePos == tilePos){

            // A second apply after completion changes nothing. A road tile is finished here only
            // after paveRoads has set hasPavedRoads.
            if (tm.buildingCompleted){
              print("finished building: "+tilePos);
              return;
            }else if(tm.containsRoad){
              if (!tm.hasPavedRoads){
                Debug.LogError("OOPS! terrain containsRoad but not hasPavedRoads yet!");
                return;
              }
              tm.applySolidHeights(true);
              // Stitching needs at least one neighbour in the dictionary.
              if (!planetMode && terrains.Count>1){
                tm.stitchTerrainWithNeighbors();
              }
              tm.paintRoadAndPlantTrees();
            }


            // PLANET
            if (planetMode){
              if (planets.Count ==0){
                print("TEMP: Adding one single planet for now!");
                planets.Add(Vector3.zero, new GameObject("Planet 0,0").AddComponent<PlanetManager>());
              }
              planets[Vector3.zero].addTerrainManager(tm);
            }

            // Runs once per game: the car goes on the first tile that reaches this point with a
            // road spline.
            if (!ProcRoad.s.hasSetCarPos){
              print("Placing Player Car on Terrain: "+ tm.name);
              float t = UnityEngine.Random.value;
              if (Game.playMode == PlayMode.Race){
                // Start at beginning of spline for Race Mode
                t = 0;
              }

              mgCar c = Game.s.client.drivingCar;
              // t picks a point on the tile's spline: random from 0 to 1, or 0 in Race mode. The
              // car is raised by its heightFromGround.
              c.tf.position = tm.GetComponent<BezierSpline>().GetPoint(t) + Vector3.up*c.heightFromGround;
              // Get normal, angle of the ground
              Vector3 normal = Vector3.up;
              // Casts up to 100 units down from the car's new position. If nothing is hit the car
              // is aligned to world up.
              if( Physics.Raycast (c.tf.position, Vector3.down, out RaycastHit hit, 100)){ // under the car, not under the MapManager
                normal = hit.normal;
              }
              c.tf.LookAt( c.tf.position + tm.GetComponent<BezierSpline>().GetDirection(t), normal);
              // Clears every rigidbody constraint, so physics acts on the car once it is placed.
              c.rb.constraints = RigidbodyConstraints.None;

              ProcRoad.s.hasSetCarPos = true;
              print("set Car position="+c.tf.position);
            }

            // Start building time:
            tm.buildingCompleted = true;
            // Road tiles become visible only here, after paving, stitching and painting.
            terrainIsReadyToBeVisible(tm);


            return;
          }
        }

        removeTerrainAt(tm.tilePos);
        Destroy(tm);
      }

      TilePos tilePos2 = getTilePosFor(terrain.transform);
      TerrainManager tm2 = getTerrainManagerAtTilePos(tilePos2);
      // A different manager already registered for this tile is replaced. Without one, leftover
      // child objects on the terrain are cleared instead, since they carry heights pushed onto the
      // terrain.
      if (tm2 != null){
        print("REPLACING: (removing existing terrainManager at): "+ tilePos2);
        removeTerrainAt(tm2.tilePos);
        Destroy(tm2);

      }else if (terrain.transform.childCount>0){
        // Children are not null, they have height pushed apon them, must remove the children!
        print(terrain.transform.childCount +" children found on : " + terrain);
        terrain.transform.RemoveChildren();
      }

      // Add TM component
      tm2 = terrain.gameObject.AddComponent<TerrainManager>();
      tm2.init(terrain, chunk);
      tm2.gameObject.name = string.Empty+tm2.tilePos;
      tm2.applyTerrainDataToHeights();
      addTerrainManager(tm2);


      // ==========  Auto choose Rode or Terrain Git:
      if (inEditMode){
        print("inEditMode!");

      }else if (roadType != RoadType.None){

        if (roadType == RoadType.Infinite){
          // Infinite roads are disabled EXCEPT at every 3rd tile along x
          if (tm2.tilePos.x % 3 == 0){
            procRoad.paveRoads(tm2);
          }else{
            // Set for instability prevention - No roads, so call terrainIsReadyToBeVisible now
            tm2.buildingCompleted = true;
            // Roadless tiles skip paving, so they are marked complete and shown straight away.
            terrainIsReadyToBeVisible(tm2);
          }

        }else{
          procRoad.paveRoads(tm2);
        }

      }else{

        // NORMAL: USE MAPMAGIC stock road:
        RoadGenerator rGen = MapMagic.MapMagic.instance.gens.GetGenerator<RoadGenerator>();
        if (rGen != null){
          rGen.Generate(tm2.chunk, null);
          tm2.chunk.start = true;
        }
      }

    }


    void terrainIsReadyToBeVisible(TerrainManager tm){
      // Trees are placed only if the zone defines some and a tree grid exists.
      if (tm.tp.zone.trees.Length > 0 && tm.treeGrid != null){ // a tile without roads was never painted, so it has no tree grid
        tm.placeTrees();
      }
      tm.applySetMeOnGroundObjs();

      tm.setVisible(true);
      // tilePos.v() of the centre tile equals Vector2.zero, so other tiles never start the game.
      if (!hasStartedGame && tm.tilePos.v() == Vector2.zero){ // once, when the centre tile (0,0) is ready, not once per tile
        hasStartedGame = true;
        Game.s.gameManager.startGame();
      }

    }

    public void buildTerrainExtensions(Terrain centerTerrain){
      hasBuiltTerrainExtensions = true;
      // This local list shadows the terrains dictionary field; the centre terrain goes first and
      // the eight new ones follow in flatDirection9Vs order.
      List<Terrain> terrains = new List<Terrain>();

      // Add center terrain
      terrains.Add(centerTerrain);

      // Extend to a 3x3 terrain grid
      foreach (Vector3 v in flatDirection9Vs){
        if (v == Vector3.zero){
          continue;
        }
        Terrain newTerrain = Terrain.CreateTerrainGameObject( new TerrainData() ).GetComponent<Terrain>();

        // Resize Terrain
        newTerrain.Resize(centerTerrain.terrainData.heightmapResolution,centerTerrain.terrainData.size);

        // Duplicate terrainCenter params
        newTerrain.tag = centerTerrain.gameObject.tag;
        newTerrain.gameObject.layer = centerTerrain.gameObject.gameObject.layer;
        // Positions are measured from the world origin, not from the centre terrain. Example:
        // size.x 2400 and offset back+left gives (-2400, 0, -2400).
        newTerrain.transform.position = v * centerTerrain.terrainData.size.x;
        newTerrain.terrainData.splatPrototypes = centerTerrain.terrainData.splatPrototypes;
        TerrainManager.fillPaintSplat(newTerrain, fillPaintSplatNum);

        newTerrain.heightmapPixelError = centerTerrain.heightmapPixelError;

        terrains.Add(newTerrain);
      }
      // Stitching all nine terrains together removes seams along their shared edges.
      s.terrainStitcher.StitchTerrain(terrains.ToArray());
    }


    public void queueTerrainPairToStitch(TerrainPair terrainPair,MapManager.OnStitchComplete callback = null){
      // A pair already in the queue, judged by List.Contains, is ignored, and its callback is not
      // replaced.
      if (!queueStitchTerrainPairs.Contains(terrainPair)){
        terrainPair.stitchCallback = callback;
        queueStitchTerrainPairs.Add(terrainPair);
      }
    }

    public float[,] getHeightsFor(TilePos tilePos){
      TerrainManager tm = getTerrainManagerAtTilePos(tilePos);
      if (tm != null){
        // Null when no manager is registered for the tile.
        return terrains[tilePos.v()].allHeights;
      }
      return null;
    }

    public TilePos getTilePosFor(Transform terrainTF){
      // Subtracting worldTF.position keeps tiles stable after centerWorldOnPlayer shifts the
      // world. Rounding maps a terrain at x=2400 with size 2400 to tile 1.
      Vector3 intPos = terrainTF.position - worldTF.position;
      return (new TilePos(Mathf.RoundToInt(intPos.x/terrainSize), Mathf.RoundToInt(intPos.z/terrainSize)));
    }

    public TilePos getTilePosAtWorldPos(Vector3 worldPos){
      // Uses raw world coordinates and flooring, unlike getTilePosFor: x=3500 with size 2400 gives
      // floor(1.46) = 1, and x=-10 gives -1.
      return new TilePos(Mathf.FloorToInt(worldPos.x/terrainSize), Mathf.FloorToInt(worldPos.z/terrainSize)); // the tile whose square holds the point
    }


    public TerrainManager getTerrainManagerAtWorldPos(Vector3 worldPos){
      return getTerrainManagerAtTilePos(getTilePosAtWorldPos(worldPos));
    }

    public bool nodeExistsAt(Vector3 pos){
      return mapNodes.ContainsKey(pos.ClampY0());
    }

    public bool nodeExistsWithinRange(Vector3 pos, float size, float minDist){
      foreach(KeyValuePair<Vector3,MapNode> kvp in mapNodes){

        // Linear scan over every node. Example: node sizes 10 and 20 with minDist 50 count as too
        // close under 80 units apart.
        if ((pos-kvp.Value.pos).magnitude < (size + kvp.Value.size +minDist)){
          // This Node is within minDist of some other node
          return true;
        }
      }
      return false;

    }

    public void addMapNode(MapNode mapNode){
      if (nodeExistsAt(mapNode.pos)){
        return;
      }
      // A node at an existing key is ignored, not replaced.
      mapNodes.Add(mapNode.pos.ClampY0(), mapNode);
    }

    public MapNode getNodeAtPos(Vector3 pos){
      if (nodeExistsAt(pos)){
        return mapNodes[pos.ClampY0()];
      }
      return null;
    }
    private void removeFromStitchQueueTerrainPairsContaining(TerrainManager removeTerrainManager){
      // Raode remore all pairs in queue that include this terrainManager
      List<TerrainPair> remList = new List<TerrainPair>();
      // Matches are collected first because removing from a List inside its own foreach throws
      // InvalidOperationException.
      foreach(TerrainPair terrainPair in queueStitchTerrainPairs){
        if (terrainPair.contains(removeTerrainManager)){
          remList.Add(terrainPair);
        }
      }
      foreach (TerrainPair terrainPair in remList){
        queueStitchTerrainPairs.Remove(terrainPair);
      }
    }

    public void removeTerrainAt(TilePos tilePos){
      TerrainManager tm = getTerrainManagerAtTilePos(tilePos);
      if (tm != null){

        tm.removeChildren();
        removeFromStitchQueueTerrainPairsContaining(tm);
      }else{
        Debug.Log("WARNING: TerrainManager not found at :"+tilePos);
      }
      // The key is removed even when no manager was found; Remove on a missing key does nothing.
      terrains.Remove(tilePos.v());
    }
    public bool terrainExistsAt(TilePos tilePos){
      return terrains.ContainsKey(tilePos.v());
    }

    public void addTerrainManager(TerrainManager tm){
      // The old manager is cleaned up through removeTerrainAt, and its component is destroyed
      // before the new entry is added.
      if (terrainExistsAt(tm.tilePos)){
        // Something is wrong, this shouldnt happed
        TerrainManager existentTM = getTerrainManagerAtTilePos(tm.tilePos);
        removeTerrainAt(existentTM.tilePos);
        Destroy(existentTM);
      }
      terrains.Add(tm.tilePos.v(), tm);
    }

    public TerrainManager getTerrainManagerAtTilePos(TilePos tilePos){
      if (terrainExistsAt(tilePos)){
        return terrains[tilePos.v()];
      }
      return null;
    }

    void slowUpdate(){
      // Distance is measured in XZ from the origin, since centering moves the player back to x=0,
      // z=0.
      if (centerOnPlayerDist > 0){
        Vector3 dist;
        dist = new Vector3(g.client.tf.position.x,0, g.client.tf.position.z);
        if (dist.magnitude > centerOnPlayerDist){
          centerWorldOnPlayer();
        }
      }

      // Only the head pair is tried each tick, so one pair that keeps failing holds up every pair
      // behind it.
      if (queueStitchTerrainPairs != null && queueStitchTerrainPairs.Count>0){
        // true if pair was stitched
        if (queueStitchTerrainPairs.ElementAt(0).stitch()){
          // Stich succeeded, remove
          queueStitchTerrainPairs.Remove(queueStitchTerrainPairs.ElementAt(0));
        }
      }

      // Update Out of bounds
      if (terrains.Count == 1 && extendSingleTerrain){
        // Runs only while the single terrain at tile (0,0) exists, as with an extended single
        // terrain.
        Terrain terrainCenter = terrains[Vector3.zero].terrain;
        Player cp = Game.s.client;
        float terrainVisRadius = terrainCenter.terrainData.size.x/2;
        Vector3 terrainStar = terrainCenter.terrainData.size.ClampY0()/2;
        float playerDistFromStar = (Game.s.client.tf.position.ClampY0() - terrainStar).magnitude;

        // Somewhat better way to mesure being out of bounds, this also works for the mini map
        float farTowardsBorderAmt = playerDistFromStar - Mathf.Sqrt((terrainVisRadius*terrainVisRadius)+(terrainVisRadius*terrainVisRadius));
        float headingTowardsBorder = Vector3.Dot(cp.tf.forward, (terrainStar - cp.tf.position).normalized);
        // Past the limit, damage applies when the forward-to-centre dot is under 0.2 or when more
        // than 512 units past. Each hit is 5 health per 0.5 s tick.
        if ( farTowardsBorderAmt > 0 && ( headingTowardsBorder < 0.2f || farTowardsBorderAmt > 512 )) {
          cp.curEntity.addHealth(-5,PlayerEntity.InjuryCause.None);
          cp.isOutOfBounds = true;
        }else{
          cp.isOutOfBounds = false;
        }
      }
    }

    void centerWorldOnPlayer(){
      // The camera offset from the player is saved so the camera can be restored at the same
      // offset after both move.
      Vector3 camPos = Camera.main.transform.position - g.client.tf.position;
      Vector3 center = Vector3.zero;

      // Center player
      if (!g.planet){
        // Flat mode keeps the player's height and shifts the world only in XZ. Planet mode moves
        // the player fully to the origin and shifts the world by the whole position, Y included.
        center = g.client.tf.position;
        center = new Vector3(center.x, 0, g.client.tf.position.z);
        g.client.tf.position = new Vector3(0, g.client.tf.position.y, 0);
      }else{
        // Orbital Center
        center = g.client.tf.position;

        // Center without worring about the Y axis for now @Temp (because ground detection for spawnPlayer() doesnt work yet)
        g.client.tf.position = Vector3.zero;
      }


      // Orbital Center (VERY LAGGY for some reason....)
      worldTF.Translate(-center);

      // Fix Camera
      Camera.main.transform.position = g.client.tf.position + camPos;
    }

    void updateCurTilePos(){
      // Warning: Use only the worldTF coord system.  The terrain have posioition offsets from zero, so using them makes a mess!!!
      camposXZ = -worldTF.position + new Vector3(Camera.main.transform.position.x,0,Camera.main.transform.position.z);
      // Measured relative to worldTF and rounded, so the tile whose centre lies nearest the camera
      // is chosen.
      curTilePos.z = Mathf.RoundToInt(camposXZ.z / terrainSize);
      curTilePos.x = Mathf.RoundToInt(camposXZ.x / terrainSize);
    }

    public static float[] convertToSingleDimensionalArray(float[,] array2D)
    {
      // Both loops use dimension 0 minus one. For a 513x513 heightmap that gives 512x512 = 262144
      // entries, with [x,z] stored at x*512+z.
      int size = array2D.GetLength(0)-1;
      float[] terrainTex = new float[(size)*(size)];
      for (int x = 0; x < size; x++)
      {
        for (int z = 0; z < size; z++)
        {
          terrainTex[x*size + z] = array2D[x,z];
        }
      }
      return terrainTex;
    }
    void FixedUpdate(){
      // Refreshes curTilePos every physics step.
      updateCurTilePos();
    }

  }
}
