/*
 * Keeps the block world as a map from position to Block, with height overrides per column and a
 * map of marching densities. addBlock and removeBlock keep these maps in step with each other,
 * with the surface and support flags of blocks and with the current blueprint. They then pass the
 * change on to the chunk manager and, when sculpting is on, to TerraGen's densities.
 * chunkCollapseToPrefab gathers a set of blocks into one built object and takes them out of the
 * world. Awake creates every container and sets the static instance. Start then builds bounding
 * walls for a finite world before it initialises the player and the chunk manager.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace Renvofen {
    /// <summary>
    /// Scene component that owns block placement, removal and the support checks.
    /// </summary>
    public class UniCraft : MonoBehaviour {

        /// <summary>
        /// chunkCollapseToPrefab branches only on Car and ToolGhost; None and Blueprint both take
        /// the blueprint path.
        /// </summary>
        public enum ChunkfabType { None, Blueprint, Car, ToolGhost }

        /// <summary>
        /// Counted in chunks: 0 makes Start treat the world as infinite, and any other value sets
        /// the wall length to worldSizeLimit * Chunk.size.
        /// </summary>
        public int worldSizeLimit;
        [HideInInspector]
        public bool worldIsInfinite;
        /// <summary>
        /// Start forces this off when TerraGen is disabled. While it is on, adding a block raises
        /// the density at its position by 2 and removing one lowers it by 2.
        /// </summary>
        public bool terraGenSculptEnabled;
        public bool groundHasCubesOnly;
        [Tooltip("Generate landscape out of structural blocks?")]
        public bool generateBlockscape;
        [Space]
        [Tooltip("UI Canvas to activate on Awake()")]
        public GameObject canvas;
        public Text[] dbTxts;

        /// <summary>
        /// addBlock picks a prefab with (int)type - 1, so the array order must follow BlockType
        /// shifted by one; wheels always use element 3.
        /// </summary>
        public GameObject[] blockPrefabs;


        public bool buildMeshes = true;
        /// <summary>
        /// When this is off, addBlock skips the self-support test and removeBlock leaves support
        /// links alone.
        /// </summary>
        public bool computeStructuralIntegrity = true;

        [Header("_Optimizations_")]
        [Tooltip("Optimize: build ground blocks only on top surface?")]
        public bool buildSurfaceGroundOnly = true;
        /// <summary>
        /// Values above 1 snap column coordinates to multiples of this value before noise is
        /// sampled, so neighbouring columns share one height.
        /// </summary>
        public int heightResUnderSample = 2;

        [HideInInspector]
        public Transform worldTF;
        [HideInInspector]
        public UniPlayer uniPlayer;
        int cBlock;

        [HideInInspector]
        public Blueprint curBlueprint;
        [HideInInspector]
        public Blueprint nonPhysicalBlueprint;
        [HideInInspector]
        public BlueprintManager blueprintManager;
        [HideInInspector]
        public BlockStateManager blockStateManager;
        /// <summary>
        /// While this is true, physical blocks are placed without being recorded in curBlueprint.
        /// </summary>
        [HideInInspector]
        public bool isGeneratingWorld;
        /// <summary>
        /// Set by each physical add outside generation and by every removeBlock;
        /// chunkCollapseToPrefab saves a blueprint only while it is true.
        /// </summary>
        [HideInInspector]
        public bool blueprintIsChangedFromOriginal;

        /// <summary>
        /// Dictionary lookup compares float components exactly, so a block is found only at the
        /// very coordinates it was inserted with.
        /// </summary>
        [HideInInspector]
        public Dictionary<Vector3,Block> blocks;

        /// <summary>
        /// Positions with no entry read back as -999999 through getMarchingDensityAt.
        /// </summary>
        [HideInInspector]
        public Dictionary<Vector3,float> marchingDensities;
        /// <summary>
        /// Set to this instance in Awake.
        /// </summary>
        public static UniCraft s;

        [HideInInspector]
        public ChunkManager chunkManager;
        /// <summary>
        /// Per (x, z) column height that takes precedence over the noise height in getHeight;
        /// addBlock and removeBlock write it.
        /// </summary>
        Dictionary<Vector2,int> alteredHeights;
        /// <summary>
        /// A block above the surface stays up only while a grounded block within four support hops
        /// lies horizontally closer than this.
        /// </summary>
        readonly float maxSupportHorizontalDist = 17f;
        /// <summary>
        /// Working list shared by updateAllConnectedBlocks and chunkCollapseToPrefab; on the
        /// ToolGhost path it refers to nonPhysicalBlueprint's own list.
        /// </summary>
        public List<Block> allConnectedBlocks;
        /// <summary>
        /// Stays null in an infinite world because buildWalls is never called.
        /// </summary>
        Transform wallsParent;

        /// <summary>
        /// Creates the containers here, before any Start runs; Start needs uniPlayer to have been
        /// found.
        /// </summary>
        void Awake () {
            s = this;
            chunkManager = ChunkManager.s;
            blocks = new Dictionary<Vector3,Block> ();
            marchingDensities = new Dictionary<Vector3,float> ();
            alteredHeights = new Dictionary<Vector2,int> ();
            blueprintManager = new BlueprintManager (this);
            blockStateManager = gameObject.GetComponent<BlockStateManager> ();
            curBlueprint = new Blueprint ();
            nonPhysicalBlueprint = new Blueprint ();
            uniPlayer = FindObjectOfType<UniPlayer> ();
            allConnectedBlocks = new List<Block> ();
            if (canvas) {
                canvas.SetActive (true);
            }
        }

        /// <summary>
        /// worldTF must exist before buildWalls, which parents the bounds to it; walls come before
        /// the player and chunk manager are initialised.
        /// </summary>
        void Start () {
            worldTF = new GameObject ("worldTF").transform;
            if (!TerraGen.s.enabled) {
                terraGenSculptEnabled = false;
            }
            if (worldSizeLimit == 0) {
                worldIsInfinite = true;
            } else {
                worldIsInfinite = false;
            }
            print("worldIsInfinite=" + worldIsInfinite);
            if (!worldIsInfinite) {
                buildWalls ();
            }
            uniPlayer.init ();
            chunkManager.init ();
        }

        /// <summary>
        /// uniGround is deactivated on every call, whatever the flag.
        /// </summary>
        public void enableWalls (bool _bool) {
            if (wallsParent != null) wallsParent.gameObject.SetActive (_bool); // an infinite world has no walls
            GameObject.Find ("uniGround").SetActive (false);
        }

        /// <summary>
        /// Builds four cube colliders with their renderers hidden, forming a square of side
        /// worldSizeLimit * Chunk.size around the origin. For example, 4 chunks of size 16 give
        /// wallSize 64 with walls at ±32. After the half-chunk shift, the bounds span -24 to 40 on
        /// x and z.
        /// </summary>
        void buildWalls () {
            bool wallsVisible = false;
            wallsParent = new GameObject ("Bounds").transform;
            float wallSize = worldSizeLimit * Chunk.size;
            // Two units taller than a chunk column, so the walls also cover the highest blocks.
            float wallHeight = TerraGen.s.chunkHeight + 2f;

            GameObject wall = GameObject.CreatePrimitive (PrimitiveType.Cube);
            wall.name = "wall-F";
            wall.transform.localScale = new Vector3 (wallSize, wallHeight, 1);
            wall.transform.position = new Vector3 (0, wallHeight / 2f, wallSize / 2f);
            wall.GetComponent<Renderer> ().enabled = wallsVisible;
            wall.transform.parent = wallsParent;

            wall = GameObject.CreatePrimitive (PrimitiveType.Cube);
            wall.name = "wall-L";
            wall.transform.localScale = new Vector3 (1, wallHeight, wallSize);
            wall.transform.position = new Vector3 (-wallSize / 2f, wallHeight / 2f, 0);
            wall.GetComponent<Renderer> ().enabled = wallsVisible;
            wall.transform.parent = wallsParent;

            wall = GameObject.CreatePrimitive (PrimitiveType.Cube);
            wall.name = "wall-R";
            wall.transform.localScale = new Vector3 (1, wallHeight, wallSize);
            wall.transform.position = new Vector3 (wallSize / 2f, wallHeight / 2f, 0);
            wall.GetComponent<Renderer> ().enabled = wallsVisible;
            wall.transform.parent = wallsParent;

            wall = GameObject.CreatePrimitive (PrimitiveType.Cube);
            wall.name = "wall-B";
            wall.transform.localScale = new Vector3 (wallSize, wallHeight, 1);
            wall.transform.position = new Vector3 (0, wallHeight / 2f, -wallSize / 2f);
            wall.GetComponent<Renderer> ().enabled = wallsVisible;
            wall.transform.parent = wallsParent;

            // Shifts the whole square by half a chunk on x and z together.
            wallsParent.Translate (Chunk.size / 2f, 0, Chunk.size / 2f);
            wallsParent.parent = worldTF;
        }
        public void startTestMode () {
            enableWalls (false);
            GameObject.Find ("testTerrain").SetActive (true);
        }

        /// <summary>
        /// Returns -999999 for positions that have no stored density.
        /// </summary>
        public float getMarchingDensityAt (Vector3 pos) {
            float density;
            if (marchingDensities.TryGetValue (pos, out density)) {
                return density;
            }
            return -999999;
        }

        public void addMarchingDensity (Vector3 pos, float d) {
            if (marchingDensities.ContainsKey (pos)) {
                marchingDensities[pos] = d;
            } else {
                marchingDensities.Add (pos, d);
            }
        }
  

        /////////////////////////////////////////////////////////////////////////////////


        public Block getBlockAt (Vector3 pos) {
            Block block = null;
            blocks.TryGetValue (pos, out block);
            return block;
        }

        /// <summary>
        /// Treats air entries as empty space.
        /// </summary>
        public Block getSolidBlock (Vector3 pos) {
            Block block = getBlockAt (pos);
            if (block != null && block.type != BlockType.air) {
                return block;
            }
            return null;
        }

        /// <summary>
        /// A position is editable only when the chunk manager has a chunk containing it.
        /// </summary>
        public bool canEditBlockAt (Vector3 pos) {
            if (chunkManager.getChunkContaining (pos) != null) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Cubes attach anywhere. A wheel needs a solid block two units back along the hit normal
        /// and a yaw of exactly 0 or 180; for example, pos (5,1,3) with normal (0,0,1) checks
        /// (5,1,1). Only one driver seat may exist. Other types need a solid block below or a block
        /// that was hit.
        /// </summary>
        public bool canAttach (Vector3 pos, BlockType blockType, Vector3 hitNorm, Vector3 eulerAng, Block hitBlock = null) {
            if (blockType == BlockType.cube) {
                return true;
            }
            if (blockType == BlockType.wheel) {
                return getSolidBlock (pos - (hitNorm * 2)) != null && (eulerAng.y == 0 || eulerAng.y == 180);
            }
            if (blockType == BlockType.driver) {
                return uniPlayer.curDriverBlock == null;
            }
            //DEFAULT:
            return getSolidBlockBelow (pos) != null || hitBlock != null;
        }

        /// <summary>
        /// Requires a driver seat for a car. It puts a Body transform under toTrans and picks the
        /// block set, then builds one chunkfab mesh from it under Body. It may save a blueprint.
        /// Except for a ghost, it then takes every gathered block out of the world and clears both
        /// blueprints.
        /// </summary>
        public void chunkCollapseToPrefab (Chunk chunk, Transform toTrans, ChunkfabType type, bool saveAsNew) {

            if (type == ChunkfabType.Car && uniPlayer.curDriverBlock == null) {
                print ("Cannot create Car without Driver Seat!");
                db.warn("Cannot build Car without Driver Seat!");
                return;
            }
            Transform basesTrans = new GameObject ().transform;
            if (type == ChunkfabType.Car) {
                toTrans.name = "Car";
                basesTrans.name = "Body";
            } else {
                basesTrans.name = toTrans.name + " Body";
            }
            // Layer 0 and non-static, so the built object can move.
            toTrans.gameObject.layer = 0;
            basesTrans.parent = toTrans;
            toTrans.gameObject.isStatic = false;
            basesTrans.gameObject.isStatic = false;

            if (type == ChunkfabType.Car) {
                // A car takes only player-created blocks at or above the surface that are
                // reachable face to face from the driver seat.
                updateAllConnectedBlocks (uniPlayer.curDriverBlock.localPosition, true, true, true);
            } else if (type == ChunkfabType.ToolGhost) {
                allConnectedBlocks = nonPhysicalBlueprint.blocks;
            } else { // BLUEPRINT

                print("Connecting ALL blocks in curBlueprint: "+curBlueprint+"" );

                allConnectedBlocks = new List<Block> (curBlueprint.blocks); // for taking ALL blocks in curBlueprint (a copy: removeBlock below takes them out of curBlueprint)
            }

            Transform newTrans = chunkManager.buildChunkfabFromBlocks (allConnectedBlocks).transform;
            newTrans.parent = basesTrans;
            if (type == ChunkfabType.Car) {
                // Marks the car's PlayerEntity as built.
                toTrans.GetComponent<Zalritor.PlayerEntity> ().isBuilt = true;
            }

            if (saveAsNew && blueprintIsChangedFromOriginal) {
                if (type == ChunkfabType.Car) {
                    // The blueprint's root is the block stored at the driver seat's world
                    // position.
                    blueprintManager.saveNewBlueprint (curBlueprint, getBlockAt (uniPlayer.curDriverBlock.position));
                } else {
                    print ("saveAsNew>TODO: need some way to establish rootBlock?");
                    blueprintManager.saveNewBlueprint (curBlueprint, null);
                }
            }
            if (type == ChunkfabType.ToolGhost) return; // a preview touches no block of the world
            // Integrity is ignored, so removing these blocks never makes their dependants fall,
            // and chunks are not redrawn once per block.
            foreach (Block subblock in allConnectedBlocks) {
                removeBlock (subblock, false, true, true); // (their chunks are drawn without them: not only the player's chunk holds them)
            }
            if (chunk != null) chunk.redrawBlocks (false); // (the player may stand where no chunk is)
            curBlueprint.clear ();
            nonPhysicalBlueprint.clear ();
        }

        /// <summary>
        /// Depth-first flood fill over face neighbours. The Contains check stops revisits, and
        /// invincible blocks are neither added nor followed. The start block joins the list only
        /// when it is reached back from a neighbour that passes the filters. Recursion depth grows
        /// with the length of a chain of blocks.
        /// </summary>
        public void updateAllConnectedBlocks (Vector3 blockLocalPos, bool playerCreatedOnly, bool atOrAboveSurfaceOnly, bool resetAllConnectedBlocks) {
            // Only the outermost call resets the list; recursive calls pass false so that results
            // accumulate.
            if (resetAllConnectedBlocks) {
                allConnectedBlocks = new List<Block> ();
            }
            List<Block> connectedBlocks = getNeighborSolidBlocks (blockLocalPos, playerCreatedOnly, atOrAboveSurfaceOnly);
            foreach (Block ablock in connectedBlocks) {
                if (ablock.isInvincible) {
                    continue;
                }
                if (!allConnectedBlocks.Contains (ablock)) {
                    allConnectedBlocks.Add (ablock);
                    updateAllConnectedBlocks (ablock.pos, playerCreatedOnly, atOrAboveSurfaceOnly, false);
                }
            }
        }

        /// <summary>
        /// Checks the six face directions of Block.directionVs. playerCreatedOnly keeps player-made
        /// blocks only. The surface filter applies only when the chunk manager builds ground and
        /// atOrAboveSurfaceOnly is set; it then keeps surface or above-surface blocks.
        /// </summary>
        public List<Block> getNeighborSolidBlocks (Vector3 blockPos, bool playerCreatedOnly, bool atOrAboveSurfaceOnly) {
            List<Block> nbors = new List<Block> ();
            for (int i = 0; i < 6; i++) {
                Vector3 newpos = blockPos + Block.directionVs[i];
                Block nborBlock = getSolidBlock (newpos);
                if (nborBlock != null) {
                    if (!playerCreatedOnly || nborBlock.isPlayerCreated) {
                        if (!chunkManager.buildGround || !atOrAboveSurfaceOnly || nborBlock.isSurface || nborBlock.isAboveSurface) {
                            nbors.Add (nborBlock);
                        } else {
                            db.cube (nborBlock.pos, Color.red, 1.02f);
                        }
                    }
                }
            }
            return nbors;
        }

        /// <summary>
        /// Same lookup as above over the four horizontal directions, with no filtering.
        /// </summary>
        public List<Block> getSidewaysNeighborSolidBlocks (Vector3 blockPos) {
            List<Block> nbors = new List<Block> ();
            for (int i = 0; i < 4; i++) {
                Vector3 newpos = blockPos + Block.flatDirectionVs[i];
                Block nborBlock = getSolidBlock (newpos);
                if (nborBlock != null) {
                    nbors.Add (nborBlock);
                }
            }
            return nbors;
        }

        public Block getSolidBlockBelow (Vector3 blockPos) {
            return getSolidBlock (blockPos + Vector3.down);
        }
        public Block getSolidBlockAbove (Vector3 blockPos) {
            return getSolidBlock (blockPos + Vector3.up);
        }

        /// <summary>
        /// Only one driver seat exists: the old one is removed from the map and destroyed first.
        /// The new one takes its name from its BlockObj and is kinematic so it stays put. It needs
        /// a child named EntrySphere that has a SphereCollider.
        /// </summary>
        void buildDriver (GameObject newObj) {
            if (uniPlayer.curDriverBlock != null) {
                print ("REMOVING existing uniPlayer.curDriverBlock:" + uniPlayer.curDriverBlock.transform.name);
                removeBlockObj (uniPlayer.curDriverBlock.transform);
            }
            newObj.transform.name = newObj.GetComponent<BlockObj> ().name;
            if (newObj.GetComponent<Rigidbody> ()) {
                newObj.GetComponent<Rigidbody> ().isKinematic = true;
            }
            newObj.transform.Find ("EntrySphere").GetComponent<SphereCollider> ().enabled = true;
            uniPlayer.curDriverBlock = newObj.transform;
            newObj.GetComponent<Zalritor.mgCar> ().isUniCar = true;
        }

        /// <summary>
        /// Overwrites without undoing the old block's links or height; addBlock calls removeBlock
        /// first for that reason.
        /// </summary>
        public void insertIntoBlocks (Vector3 pos, Block newBlock) {
            if (blocks.ContainsKey (pos)) {
                blocks[pos] = newBlock;
            } else {
                blocks.Add (pos, newBlock);
            }
        }
        /// <summary>
        /// Rounds each component, so (3.6, 2.4, -1.2) sets column (4, -1) to height 2.
        /// </summary>
        public void alterHeightToTouch (Vector3 pos) {
            alterHeightAt (new Vector2 (Mathf.RoundToInt (pos.x), Mathf.RoundToInt (pos.z)), Mathf.RoundToInt (pos.y));
        }
        public void alterHeightAt (Vector2 newHeightPos, int newY) {
            if (!alteredHeights.ContainsKey (newHeightPos)) {
                alteredHeights.Add (newHeightPos, newY);
            } else {
                alteredHeights[newHeightPos] = newY;
            }
        }
        /// <summary>
        /// Generation path: stores the block and hands it to the chunk without a redraw, with no
        /// height, support, blueprint or prefab handling.
        /// </summary>
        public void addTerrainBlock (Vector3 pos, Quaternion rot, Block newBlock, Chunk _chunk) {
            newBlock.pos = pos;
            newBlock.rot = Block.getRotationNum (rot);
            insertIntoBlocks (pos, newBlock);

            chunkManager.addBlockAt (pos, newBlock, _chunk, false);
            if (terraGenSculptEnabled) {
                TerraGen.s.modDensityAt (pos, 2);
            }
        }
        /// <summary>
        /// Main placement path. In order, it handles a wheel's instance, replaces any block already
        /// at pos and inserts the new one into the map and chunk. Next it updates height and
        /// surface flags and runs the support test, then adjusts density and records the block in a
        /// blueprint. Finally it instantiates a prefab, whose components are switched off when the
        /// block is not physical.
        /// </summary>
        public void addBlock (Vector3 pos, Quaternion rot, ref Block newBlock, bool isPhysical, bool redrawChunk) {

            // Read before the wheel branch, which turns prefab creation off for wheels.
            bool makePrefab = newBlock.isPrefab;
            GameObject newInst = null;
            Chunk nearChunk = chunkManager.getChunkContaining (pos);
            // A wheel is always instantiated from blockPrefabs[3] and marked invisible and
            // player-created; the map key is read back from the instance's position.
            if (newBlock.type == BlockType.wheel) {
                newBlock.isPlayerCreated = true;
                newBlock.isInvisible = true;
                newInst = Instantiate (blockPrefabs[3], pos, rot);
                makePrefab = false;
                if (isPhysical) {
                    newInst.transform.parent = nearChunk != null ? nearChunk.tf : worldTF; // (as a prefab block where no chunk is)
                    newInst.transform.name = newInst.GetComponent<BlockObj> ().name;
                }
                pos = newInst.transform.position;
            }

            newBlock.pos = pos;
            newBlock.rot = Block.getRotationNum (rot);

            // Removes the old block with integrity checks so that its height, links and blueprint
            // entry are undone before it is overwritten.
            if (blocks.ContainsKey (pos)) {
                removeBlock (getBlockAt (pos), false, false, false);
            }
            insertIntoBlocks (pos, newBlock);
            chunkManager.addBlockAt (pos, newBlock, nearChunk, redrawChunk);

            // Air blocks skip height and support handling and lower the density instead.
            if (newBlock.type != BlockType.air) {
                Vector2 newBlockHPos = new Vector2 (pos.x, pos.z);
                int newFlatY = (int) (pos.y);

                int heightAtPos = getHeight (newBlockHPos);

                // A column height of y-1 means the block sits directly on top. For example, height
                // 4 and a block at y=5 set the height to 5. If solid blocks also sit at y=6 and
                // y=7, they become support, the one at y=7 becomes the surface and the height
                // becomes 7. A block at or below the column height gets none of these flags
                // changed.
                if (heightAtPos == newFlatY - 1) { //newBlock is at surface
                    alterHeightAt (newBlockHPos, newFlatY);
                    newBlock.isSupport = true;
                    newBlock.isSurface = true;
                    int i = 0;
                    Block blockAbove;
                    Block topBlock = null;
                    while (true) { // mark any blocks above as support
                        i++;
                        blockAbove = getSolidBlock (newBlock.pos + Vector3.up * i);
                        if (blockAbove != null) {
                            blockAbove.isSupport = true;
                            topBlock = blockAbove;
                        } else {
                            break;
                        }
                    }
                    if (topBlock != null) {
                        newBlock.isSurface = false;
                        topBlock.isSurface = true;

                        print ("TEMP: assuming block above me is highest block at: " + newBlockHPos);
                        alterHeightAt (newBlockHPos, (int) topBlock.pos.y);
                    }
                } else if (heightAtPos < newFlatY - 1) { //newBlock is above surface
                    newBlock.isAboveSurface = true;
                    newBlock.isSurface = false;
                    newBlock.isSupport = false;
                }

                // On failure the block is already in the map and chunk and has been passed to
                // blockStateManager.fall; returning skips density, blueprint and prefab steps.
                if (computeStructuralIntegrity && !assignNeighborSupportBlocks (newBlock)) {
                    print ("Block cannot support itself, so we will not add it!");
                    return;
                }

                if (terraGenSculptEnabled && TerraGen.s.enabled) {
                    TerraGen.s.modDensityAt (pos, 2);
                }
            } else {

                if (terraGenSculptEnabled && TerraGen.s.enabled) TerraGen.s.modDensityAt (pos, -2);

            }

            // Non-physical blocks go into the ghost preview blueprint; physical ones join
            // curBlueprint outside of generation.
            if (!isPhysical) {
                nonPhysicalBlueprint.addBlock (newBlock);
            } else {
                if (!isGeneratingWorld) {
                    curBlueprint.addBlock (newBlock);
                    blueprintIsChangedFromOriginal = true;
                }
            }

            // The prefab is kept for its other components; its mesh renderer and filter are
            // destroyed. It is parented to the nearby chunk, or to worldTF when pos lies outside
            // every chunk.
            if (makePrefab) {
                Transform nearHolder = nearChunk != null ? nearChunk.transform : null;
                if (nearHolder == null) {
                    nearHolder = worldTF;
                }
                print ("Instantiate: " + blockPrefabs[((int) newBlock.type) - 1].name);
                newInst = Instantiate (blockPrefabs[((int) newBlock.type) - 1], pos, rot);
                Destroy (newInst.GetComponent<MeshRenderer> ());
                Destroy (newInst.GetComponent<MeshFilter> ());
                newInst.isStatic = true;
                // A physical driver seat goes to buildDriver instead of being parented to a chunk.
                if (isPhysical && newBlock.type == BlockType.driver) {
                    newBlock.isInvisible = true;
                    buildDriver (newInst);
                } else {
                    newInst.transform.parent = nearHolder;
                }
            }
            // A preview instance has its Behaviours disabled and its rigidbody made kinematic, so
            // it neither acts nor moves.
            if (newInst != null) {
                if (!isPhysical) {
                    foreach (Behaviour behave in newInst.GetComponents<Behaviour> ()) {
                        if (behave.GetType () != typeof (Renderer)) {
                            behave.enabled = false;
                        }
                    }
                    if (newInst.GetComponent<Rigidbody> () != null) {
                        newInst.GetComponent<Rigidbody> ().isKinematic = true;
                    }
                }
            }
        }

        /// <summary>
        /// In order, it lowers the column height, marks blocks stacked above as hanging and
        /// re-tests them, and detaches and re-tests dependants. It then drops support links,
        /// removes the block from the blueprint, map and chunk, and adjusts densities.
        /// </summary>
        public void removeBlock (Block removeBlock, bool adjustHeight, bool redrawChunk, bool ignoreStructuralIntegrity) {
            Vector2 rgHPos = new Vector2 (removeBlock.pos.x, removeBlock.pos.z);

            // For example, a column of height 6 with a block removed at y=4 drops to height 3, and
            // any blocks still at 5 and 6 are marked above the surface by the loop below.
            if (getHeight (rgHPos) >= removeBlock.pos.y) {
                alterHeightAt (rgHPos, (int) removeBlock.pos.y - 1);
            }
            if (!removeBlock.isAboveSurface) {
                int i = 0;
                while (true) {
                    i++;
                    Block blockAbove = getSolidBlock (removeBlock.pos + Vector3.up * i);
                    if (blockAbove != null) {
                        blockAbove.isAboveSurface = true;
                        blockAbove.isSurface = false;
                        if (computeStructuralIntegrity) {
                            assignNeighborSupportBlocks (blockAbove);
                        }
                    } else {
                        break;
                    }
                }
            }
            // The block is first taken out of every dependant's supports and only then are they
            // tested, so no grounding path passes through it.
            if (computeStructuralIntegrity && !ignoreStructuralIntegrity) {
                if (removeBlock.dependants != null) {
                    for (int i = 0; i < removeBlock.dependants.Count; i++) {
                        Block dni = removeBlock.dependants[i];
                        dni.supportBlocks.Remove (removeBlock);
                    }
                    for (int i = 0; i < removeBlock.dependants.Count; i++) {
                        Block dni = removeBlock.dependants[i];
                        if (!isGroundedBlockInRange (dni, maxSupportHorizontalDist)) {
                            blockStateManager.fall (dni);
                        }
                    }
                }
                // supportBlocks and dependants are the two sides of each link, so the supports
                // also forget this block.
                if (removeBlock.supportBlocks != null) {
                    for (int i = 0; i < removeBlock.supportBlocks.Count; i++) {
                        Block dni = removeBlock.supportBlocks[i];
                        dni.dependants.Remove (removeBlock);
                    }
                }
            }

            curBlueprint.removeBlock (removeBlock);
            blueprintIsChangedFromOriginal = true;

            blocks.Remove (removeBlock.pos);
            chunkManager.removeBlockAt (removeBlock.pos, redrawChunk);
            if (terraGenSculptEnabled) {
                TerraGen.s.modDensityAt (removeBlock.pos, -2);
                // flatDirection9Vs covers the 3x3 horizontal ring; its centre is skipped, and each
                // solid neighbour gets +2 after the emptied cell got -2.
                foreach (Vector3 flatVector in Block.flatDirection9Vs) {
                    if (flatVector == Vector3.zero) {
                        continue;
                    }
                    Block block = getSolidBlock (removeBlock.pos + flatVector);
                    if (block != null) {
                        TerraGen.s.modDensityAt (block.pos, 2);
                    }
                }
            }

        }

        //////////////////////////////

        public bool assignNeighborSupportBlocks (Block newBlock) {
            List<Block> surrBlocks = getNeighborSolidBlocks (newBlock.pos, false, false);
            foreach (Block subBlock in surrBlocks) {
                subBlock.addSupportBlock (newBlock);
                newBlock.addSupportBlock (subBlock);
            }

            if (!isGroundedBlockInRange (newBlock, maxSupportHorizontalDist)) {
                blockStateManager.fall (newBlock);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Blocks not above the surface count as grounded. Otherwise it follows supportBlocks up to
        /// four hops for a block not above the surface. That block must lie horizontally closer
        /// than maxDist to fromBlock itself, not to the previous hop. For example, a hanging block
        /// whose support rests on ground 10 units away passes at hop two; one exactly 17 away
        /// fails.
        /// </summary>
        bool isGroundedBlockInRange (Block fromBlock, float maxDist) {
            if (!fromBlock.isAboveSurface) {
                return true;
            }
            if (fromBlock.supportBlocks != null) {
                foreach (Block supportBlock in fromBlock.supportBlocks) {
                    if (!supportBlock.isAboveSurface) {
                        if (fromBlock.getHorizontalDistanceTo (supportBlock) < maxDist) {
                            return true;
                        }
                    } else if (supportBlock.supportBlocks != null) {
                        foreach (Block supportBlock2 in supportBlock.supportBlocks) {
                            if (!supportBlock2.isAboveSurface) {
                                if (fromBlock.getHorizontalDistanceTo (supportBlock2) < maxDist) {
                                    return true;
                                }
                            } else if (supportBlock2.supportBlocks != null) {
                                foreach (Block supportBlock3 in supportBlock2.supportBlocks) {
                                    if (!supportBlock3.isAboveSurface) {
                                        if (fromBlock.getHorizontalDistanceTo (supportBlock3) < maxDist) {
                                            return true;
                                        }
                                    } else if (supportBlock3.supportBlocks != null) {
                                        foreach (Block supportBlock4 in supportBlock3.supportBlocks) {
                                            if (!supportBlock4.isAboveSurface) {
                                                if (fromBlock.getHorizontalDistanceTo (supportBlock4) < maxDist) {
                                                    return true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;

        }

        /// <summary>
        /// The transform's world position must match the block's map key exactly; integrity is
        /// ignored before the object is destroyed.
        /// </summary>
        public void removeBlockObj (Transform objTF) {
            Vector3 objPos = objTF.position;
            removeBlock (getBlockAt (objPos), false, false, true);
            Destroy (objTF.gameObject);
        }

        /// <summary>
        /// Casting truncates toward zero, so x = -0.5 reads column 0.
        /// </summary>
        public int getHeight (Vector3 v3) {
            return getHeight ((int) v3.x, (int) v3.z);
        }

        /// <summary>
        /// The vector's y component is used as the z coordinate.
        /// </summary>
        public int getHeight (Vector2 v2) {
            return getHeight ((int) v2.x, (int) v2.y);
        }
        /// <summary>
        /// An override from alteredHeights wins; otherwise the height is built from Perlin noise,
        /// or is 0 when generateBlockscape is off.
        /// </summary>
        public int getHeight (int x, int z) {
            Vector2 heightPos = new Vector2 (x, z);
            if (alteredHeights.ContainsKey (heightPos)) {
                return alteredHeights[heightPos];
            }
            float y = 0f;
            if (generateBlockscape) {
                float res = chunkManager.tp.perlinScale;
                if (heightResUnderSample > 1) {
                    // Integer division truncates toward zero: with 2, x=5 becomes 4 and x=-5
                    // becomes -4.
                    x = (x / heightResUnderSample) * heightResUnderSample;
                    z = (z / heightResUnderSample) * heightResUnderSample;
                }
                for (int i = 1; i <= chunkManager.tp.perlinIterations; i++) {
                    // Detail noise at scale res/i is masked by broad noise at 0.005 and weighted
                    // i*i/2, so later iterations weigh most.
                    y += Mathf.PerlinNoise (x * res / i, z * res / i) * Mathf.PerlinNoise (x * 0.005f, z * 0.005f) * (i * i * 0.5f);
                    // During the first half of the iterations, the difference of two more noise
                    // samples is added, scaled by res squared; it can be negative.
                    if (i < chunkManager.tp.perlinIterations * 0.5f) {
                        y += Mathf.PerlinNoise (z * res * 0.32f, x * res * 0.34f) * res * res;
                        y -= Mathf.PerlinNoise (z * res * 0.43f, x * res * 0.46f) * res * res;
                    }
                }
                // Divides by the iteration count twice and then by altitudeCoef; for example, 4
                // iterations divide the sum by 16 before altitudeCoef.
                y /= chunkManager.tp.perlinIterations;
                y /= chunkManager.tp.perlinIterations;
                y /= chunkManager.tp.altitudeCoef;
            }

            return Mathf.RoundToInt (y);
        }

    }
}
