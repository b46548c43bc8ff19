/*
 * Holds one 16×16×16 section of the block world: a local grid of Block references counted from the
 * chunk's integer origin, plus a dictionary for ground that spills one column past its x/z
 * borders. buildBlocks first takes over player-created blocks known to UniCraft. It then either
 * generates surface ground with wedge, corner and tridge shapes from the height map, or fills
 * every cell under the surface through buildEveryBlock. Blocks are added through addGroundBlock
 * and addBlockAt and removed through removeBlockAt, and the drawChunk coroutine turns the grid
 * into one mesh, kept to one run at a time by isDrawing and redrawQueued. init allocates the grid
 * lazily, so each entry point calls it before touching blocks or osBlocks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Renvofen
{
  /// <summary>
  /// Unity adds a MeshFilter and MeshRenderer when this component is attached; a MeshCollider is
  /// optional and only used when hasMeshCollider is set.
  /// </summary>
  [RequireComponent(typeof(MeshFilter))]
  [RequireComponent(typeof(MeshRenderer))]
  public class Chunk : MonoBehaviour
  {
    /// <summary>
    /// Edge length in cells of every chunk; grid indices run 0..15, and ChunkManager snaps world
    /// positions to multiples of it.
    /// </summary>
    public static readonly int size = 16;
    /// <summary>
    /// Width of the border ring that buildGround also covers: with 1 its loops run from -1 to 16,
    /// so columns just past each x/z face get ground too, stored in osBlocks.
    /// </summary>
    private static int os = 1; // overflow_scope
    /// <summary>
    /// Set from UniCraft.s at the start of buildBlocks; supplies heights and registers terrain
    /// blocks.
    /// </summary>
    private UniCraft uc;

    /// <summary>
    /// Both are fetched in init; setEnabled toggles them and touches the collider only when
    /// hasMeshCollider is set.
    /// </summary>
    private MeshRenderer rend;
    private MeshCollider col;

    /// <summary>
    /// Cached in Awake; parent of water prefabs and origin for the local positions in addBlockAt.
    /// </summary>
    [HideInInspector]
    public Transform tf;
    /// <summary>
    /// Set once a player-created block is added or any block is removed; removeChunk then leaves
    /// this chunk's blocks in uc.blocks, and buildBlocks skips ground generation and delayed
    /// drawing.
    /// </summary>
    public bool isPlayerInfluenced = false;
    /// <summary>
    /// When set, drawChunk also gives the new mesh to the MeshCollider and moves the object to the
    /// UniShape layer.
    /// </summary>
    public bool hasMeshCollider = false;
    /// <summary>
    /// Local grid indexed [x, y, z] from pos; null until init.
    /// </summary>
    public Block[,,] blocks = null;
    /// <summary>
    /// Marks a free-standing chunk made by buildChunkfabFromBlocks; addBlockAt then skips the
    /// player-influence handling and buildEveryBlock.
    /// </summary>
    public bool isChunkfab = false;
    /// <summary>
    /// Copied in buildBlocks; addGroundBlock also uses it to make blocks at world height 0
    /// invincible.
    /// </summary>
    private bool doBuildGround = false;

    /// <summary>
    /// Keyed by local position with x or z outside 0..15, for example (-1, y, 5) for the column
    /// just past x = 0; getBlock reads it so the shape rules can see neighbours across the border.
    /// </summary>
    public Dictionary<Vector3, Block> osBlocks = null; // overflow scope

    /// <summary>
    /// Count of non-null cells in blocks: raised by addBlockAt only when an empty cell is filled,
    /// lowered by removeBlockAt; osBlocks entries are not counted.
    /// </summary>
    public int numBlocks = 0;
    /// <summary>
    /// World corner of the chunk, taken from transform.position in buildBlocks.
    /// </summary>
    public int3 pos;
    /// <summary>
    /// True once buildEveryBlock has run; stops it repeating and lets the first edit trigger it.
    /// </summary>
    private bool everyBlockBuilt = false;
    private int chunkX, chunkZ;

    [HideInInspector]
    public bool isDrawing = false;
    private bool inited = false;
    /// <summary>
    /// Set by queueRedraw or by a draw request made while another draw runs; LateUpdate turns it
    /// into one drawChunk.
    /// </summary>
    private bool redrawQueued = false;
    private bool waitingForEndFrameToReDraw = false;
    [HideInInspector]
    public int highestY = -2147483647;

    void Awake()
    {
      tf = transform;
    }

    // toggle mesh rendering on / off
    public void setEnabled(bool _bool)
    {
      // rend is only assigned in init, so init must have run before this is called.
      rend.enabled = _bool;
      if (hasMeshCollider)
      {
        col.enabled = _bool;
      }
    }

    // Called from ChunkManager.generateChunk
    public void buildBlocks(bool doBuildGround, bool withDelay)
    {
      // Order matters: doBuildGround must be set before any addGroundBlock, and everyBlockBuilt is
      // reset so the first player-created block found below triggers buildEveryBlock through
      // addBlockAt.
      this.doBuildGround = doBuildGround;
      everyBlockBuilt = false;
      uc = UniCraft.s;

      var v3 = transform.position;
      // ChunkManager.generateChunk places chunks at integer corners, so the cast loses nothing.
      pos = new int3((int)v3.x, (int)v3.y, (int)v3.z);
      // Scans all 4096 cells for blocks UniCraft already knows; only player-created ones are taken
      // over, without redraw, and each one marks the chunk player influenced.
      for (int x = 0; x < size; x++)
      {
        for (int y = 0; y < size; y++)
        {
          for (int z = 0; z < size; z++)
          {
            Block block = uc.getBlockAt(new Vector3(x + pos.x, y + pos.y, z + pos.z));
            if (block != null)
            {
              if (block.isPlayerCreated)
              {
                isPlayerInfluenced = true;
                addBlockAt(block.pos, block, false);
              }
            }
          }
        }
      }
      // A player-influenced chunk has already run buildEveryBlock through addBlockAt, so the flag
      // stays true; otherwise it is false and a later edit still fills the ground.
      everyBlockBuilt = isPlayerInfluenced;
      // Generated surface ground is skipped for player-influenced chunks, whose content comes from
      // the stored blocks.
      if (doBuildGround && !isPlayerInfluenced)
      {
        buildGround();
      }

      if (UniCraft.s.buildMeshes)
      {
        // A delayed draw spreads the mesh build over frames; player-influenced chunks are drawn at
        // once.
        redrawBlocks(withDelay && !isPlayerInfluenced);
      }
      else if (!inited) // (the blocks just added stay)
      {
        // Without meshes nothing else would call init for a chunk with no blocks, so the grid is
        // allocated here.
        init();
      }

      // Unless only the surface is wanted, every cell under the height map is filled now.
      if (!UniCraft.s.buildSurfaceGroundOnly)
      {
        if (!inited)
        {
          init();
        }
        buildEveryBlock();
      }
    }

    public void buildEveryBlock()
    {
      if (everyBlockBuilt)
      {
        return;
      }

      // Fill in remaining ground to enable inter-chunk ray-picking
      for (int y = 0; y < size; y++)
      {
        // Layers at world y 0 and below are left out here. Example: pos.y 0 and column height 3
        // fill local y 1, 2 and 3 where they are empty.
        if (y + pos.y > 0)
        {
          for (int x = 0; x < size; x++)
          {
            for (int z = 0; z < size; z++)
            {
              int h = uc.getHeight(x + pos.x, z + pos.z);
              if (h >= pos.y + y)
              {
                if (blocks[x, y, z] == null)
                {
                  addGroundBlock(x, y, z);
                }
              }
            }
          }
        }
      }

      // Mark all blocks as built, and add any remaining player-created blocks
      // to the uc.blocks collection (necessary for correct ray picking behaviour).
      // For an analogy, imagine scaffolding as a placeholder before adding
      // the real materials (real player-created blocks).
      everyBlockBuilt = true;
      // Blocks already player created, such as those taken over in buildBlocks, are skipped, so
      // this loop hands each block to uc.insertIntoBlocks at most once.
      for (int y = 0; y < size; y++)
      {
        for (int x = 0; x < size; x++)
        {
          for (int z = 0; z < size; z++)
          {
            Block b = blocks[x, y, z];
            if (b != null)
            {
              if (!b.isPlayerCreated)
              {
                b.isPlayerCreated = true;
                uc.insertIntoBlocks(b.pos, b);
              }
            }
          }
        }
      }
    }

    // Called from buildGround()
    void raiseGround(Vector2 heightPos, int h)
    {
      // maxHeight prevents raising ground to clip with player-created building-work
      int maxHeight = uc.getHeight(heightPos);

      // heightPos is a world column (x, z); these are its local cell coordinates, which lie
      // outside 0..15 when the column belongs to the overflow ring.
      int x = (int)heightPos.x - pos.x;
      int y = h - pos.y;
      int z = (int)heightPos.y - pos.z;
      // maxHeight was read before the height map is changed, so the loop below fills down to the
      // old surface.
      uc.alterHeightAt(heightPos, h);

      // Add ground cubes below ground wedge to reduce cliffing
      while (y + pos.y > maxHeight)
      {
        // Fills from world height h down to one above the old height. Example: pos.y 0, h 5 and
        // old height 2 fill local y 5, 4 and 3. A cell up to size below this chunk goes to the
        // chunk underneath; anything deeper stops with a warning.
        if (y < -size)
        {
          print("WARNING: steepness limit exceeded!");
          break;
        }
        else if (y < 0)
        { // out of range: in one of the chunks below
          // The chunk below is created without delay if it is missing, and the cell maps to y +
          // size there: local y -1 becomes 15.
          var belowPos = new int3(pos.v() + Vector3.down * size);
          Chunk c = ChunkManager.s.getChunkAt(belowPos.v());
          if (c == null)
          {
            c = ChunkManager.s.generateChunk(belowPos, false);
          }
          c.addGroundBlock(x, y + size, z);
          if (UniCraft.s.buildMeshes)
          {
            c.redrawBlocks();
          }
        }
        else
        {
          addGroundBlock(x, y, z);
        }
        y--;
      }
    }


    /// <summary>
    /// Three passes over the x and z columns from -os to size + os - 1: surface cubes with wedges
    /// in lower neighbours, then inner corners, then tridges. Later passes read what earlier ones
    /// placed through getBlock, so the pass order and the x-then-z scan order decide which shapes
    /// appear.
    /// </summary>
    void buildGround()
    {
      // First:
      // create first layer of present height positions:
      for (int os_x = -os; os_x < size + os; os_x++)
      {
        for (int os_z = -os; os_z < size + os; os_z++)
        {
          Vector2 heightPos = new Vector2(os_x + pos.x, os_z + pos.z);
          int height = uc.getHeight(heightPos);
          // Only columns whose surface lies in this chunk's vertical range [pos.y, pos.y + size)
          // get a top cube here.
          if (height >= pos.y)
          {
            if (height < pos.y + size)
            {
              int y = height - pos.y;

              Block hasGround = addGroundBlock(os_x, y, os_z);

              // Neighbour heights are read before any raiseGround changes them. heightPos.y is the
              // world z, so Vector2.down and up step z by -1 and +1, while left and right step x.
              int downH = uc.getHeight(heightPos + Vector2.down);
              int upH = uc.getHeight(heightPos + Vector2.up);
              int leftH = uc.getHeight(heightPos + Vector2.left);
              int rightH = uc.getHeight(heightPos + Vector2.right);
              // Temp: turn off ramp blocks in WorldMap
              if (!uc.groundHasCubesOnly) {
                // if neighboar less high, place wedge facing to that neighbour
                if (leftH < height)
                {
                  // place a wedge above the next lower neighbour
                  addGroundBlock(os_x - 1, y, os_z, BlockType.wedge, 0);
                  // if the neighbour neighbour is lower than 1 below
                  if (leftH < height - 1)
                  {
                    // Example: height 6 and left height 3 put a wedge at 6 in the left column,
                    // raise that column to 5 and fill cubes at 5 and 4, so the step shrinks to
                    // one.
                    raiseGround(heightPos + Vector2.left, height - 1);
                  }
                }
                // Each lower neighbour gets a wedge at this column's top level, with rot 0 for x -
                // 1, 2 for x + 1, 1 for z + 1 and 3 for z - 1; addGroundBlock keeps any cube
                // already there.
                if (rightH < height)
                {
                  addGroundBlock(os_x + 1, y, os_z, BlockType.wedge, 2);
                  if (rightH < height - 1)
                  {
                    raiseGround(heightPos + Vector2.right, height - 1);
                  }
                }

                if (upH < height)
                {
                  addGroundBlock(os_x, y, os_z + 1, BlockType.wedge, 1);
                  if (upH < height - 1)
                  {
                    raiseGround(heightPos + Vector2.up, height - 1);
                  }
                }
                if (downH < height)
                {
                  addGroundBlock(os_x, y, os_z - 1, BlockType.wedge, 3);
                  if (downH < height - 1)
                  {
                    raiseGround(heightPos + Vector2.down, height - 1);
                  }
                }
              }
            }
          }
        }
      }
      // Second: inner corner
      if (numBlocks == 0)
      {
        // numBlocks counts only cells of the blocks grid; when it is zero, the corner and tridge
        // passes are skipped.
        return;
      }

      if (!uc.groundHasCubesOnly) { // Temp: Turn off ramp blocks in WorldMap
        for (int os_x = -os; os_x < size + os; os_x++)
        {
          for (int os_z = -os; os_z < size + os; os_z++)
          {
            // Corners sit one layer above the surface, where the first pass put wedges coming from
            // higher neighbours.
            int nextHeight = uc.getHeight(new Vector2(os_x + pos.x, os_z + pos.z)) + 1;
            if (nextHeight >= pos.y)
            {
              if (nextHeight < pos.y + size)
              {
                int y = nextHeight - pos.y;
                Block leftBlock, rightBlock;

                // RIGHT-DOWN
                leftBlock = getBlock(os_x - 1, y, os_z);
                rightBlock = getBlock(os_x, y, os_z + 1);
                // Each of the four checks looks at two side neighbours on this layer. Two
                // non-cubes with the listed rotations give a corner, two cubes give a corner with
                // another rotation, and a mixed pair gives nothing.
                if (leftBlock != null && rightBlock != null)
                {
                  if (leftBlock.type != BlockType.cube && rightBlock.type != BlockType.cube)
                  {
                    if (leftBlock.rot == 1 && rightBlock.rot == 0)
                    {
                      addGroundBlock(os_x, y, os_z, BlockType.corner, 0);
                    }
                  }
                  else if (leftBlock.type == BlockType.cube && rightBlock.type == BlockType.cube)
                  {
                    // Example: cubes at x - 1 and z + 1 give corner rot 2, while wedges there with
                    // rot 1 and 0 give corner rot 0.
                    addGroundBlock(os_x, y, os_z, BlockType.corner, 2);
                  }
                }
                leftBlock = getBlock(os_x - 1, y, os_z);
                rightBlock = getBlock(os_x, y, os_z - 1);
                if (leftBlock != null && rightBlock != null)
                {
                  if (leftBlock.type != BlockType.cube && rightBlock.type != BlockType.cube)
                  {
                    if (leftBlock.rot == 3 && rightBlock.rot == 0)
                    {
                      addGroundBlock(os_x, y, os_z, BlockType.corner, 3);
                    }
                  }
                  else if (leftBlock.type == BlockType.cube && rightBlock.type == BlockType.cube)
                  {
                    addGroundBlock(os_x, y, os_z, BlockType.corner, 1);
                  }
                }
                leftBlock = getBlock(os_x + 1, y, os_z);
                rightBlock = getBlock(os_x, y, os_z - 1);
                if (leftBlock != null && rightBlock != null)
                {
                  if (leftBlock.type != BlockType.cube && rightBlock.type != BlockType.cube)
                  {
                    if (leftBlock.rot == 3 && rightBlock.rot == 2)
                    {
                      addGroundBlock(os_x, y, os_z, BlockType.corner, 2);
                    }
                  }
                  else if (leftBlock.type == BlockType.cube && rightBlock.type == BlockType.cube)
                  {
                    addGroundBlock(os_x, y, os_z, BlockType.corner, 0);
                  }
                }
                leftBlock = getBlock(os_x, y, os_z + 1);
                rightBlock = getBlock(os_x + 1, y, os_z);
                if (leftBlock != null && rightBlock != null)
                {
                  if (leftBlock.type != BlockType.cube && rightBlock.type != BlockType.cube)
                  {
                    if (leftBlock.rot == 2 && rightBlock.rot == 1)
                    {
                      addGroundBlock(os_x, y, os_z, BlockType.corner, 1);
                    }
                  }
                  else if (leftBlock.type == BlockType.cube && rightBlock.type == BlockType.cube)
                  {
                    addGroundBlock(os_x, y, os_z, BlockType.corner, 3);
                  }
                }
              }
            }
          }
        }

        // Third: tridge
        for (int os_x = -os; os_x < size + os; os_x++)
        {
          for (int os_z = -os; os_z < size + os; os_z++)
          {
            int nextHeight = uc.getHeight(new Vector2(os_x + pos.x, os_z + pos.z)) + 1;
            // Tridges are tried on the two layers one and two above the surface, so nextHeight may
            // be one below pos.y; local y then starts at -1 and getBlock reads osBlocks.
            if (nextHeight >= pos.y - 1)
            {
              if (nextHeight < pos.y + size)
              {
                for (int y = nextHeight - pos.y; y <= nextHeight - pos.y + 1; y++)
                {
                  Block leftBlock = getBlock(os_x - 1, y, os_z);
                  Block rightBlock = getBlock(os_x, y, os_z + 1);
                  if (leftBlock != null && rightBlock != null &&
                      leftBlock.type != BlockType.cube && rightBlock.type != BlockType.cube)
                  {
                    // Example: a wedge with rot 3 or a corner with rot 2 at x - 1, together with a
                    // wedge or corner with rot 2 at z + 1, give a tridge with rot 2.
                    if ((leftBlock.type == BlockType.wedge && leftBlock.rot == 3 || leftBlock.type == BlockType.corner
                    && leftBlock.rot == 2) && (rightBlock.type == BlockType.wedge && rightBlock.rot == 2 ||
                    rightBlock.type == BlockType.corner && rightBlock.rot == 2))
                    {
                      addGroundBlock(os_x, y, os_z, BlockType.tridge, 2);
                    }
                  }
                  leftBlock = getBlock(os_x + 1, y, os_z);
                  rightBlock = getBlock(os_x, y, os_z + 1);
                  if (leftBlock != null && rightBlock != null &&
                      leftBlock.type != BlockType.cube && rightBlock.type != BlockType.cube)
                  {
                    if (leftBlock.type == BlockType.wedge && leftBlock.rot == 3 || leftBlock.type == BlockType.corner && leftBlock.rot == 3)
                    {
                      if (rightBlock.type == BlockType.wedge && rightBlock.rot == 0 || rightBlock.type == BlockType.corner && rightBlock.rot == 3)
                      {
                        addGroundBlock(os_x, y, os_z, BlockType.tridge, 3);
                      }
                    }
                  }
                  // Tridges placed earlier in this pass never match as neighbours: the other
                  // checks accept only wedges and corners, and this one excludes tridges.
                  leftBlock = getBlock(os_x - 1, y, os_z);
                  rightBlock = getBlock(os_x, y, os_z - 1);
                  if (leftBlock != null && rightBlock != null &&
                      leftBlock.type != BlockType.cube && rightBlock.type != BlockType.cube &&
                      leftBlock.type != BlockType.tridge && rightBlock.type != BlockType.tridge)
                  {
                    // Unlike the other checks, this one tests rotations only, so any non-cube,
                    // non-tridge type with rot 1 at x - 1 and rot 1 or 2 at z - 1 qualifies.
                    if (leftBlock.rot == 1)
                    {
                      if (rightBlock.rot == 2 || rightBlock.rot == 1)
                      {
                        addGroundBlock(os_x, y, os_z, BlockType.tridge, 1);
                      }
                    }
                  }
                  leftBlock = getBlock(os_x + 1, y, os_z);
                  rightBlock = getBlock(os_x, y, os_z - 1);
                  if (leftBlock != null && rightBlock != null &&
                      leftBlock.type != BlockType.cube && rightBlock.type != BlockType.cube)
                  {
                    if (leftBlock.type == BlockType.wedge && leftBlock.rot == 1 || leftBlock.type == BlockType.corner && leftBlock.rot == 0)
                    {
                      if (rightBlock.type == BlockType.wedge && rightBlock.rot == 0 || rightBlock.type == BlockType.corner && rightBlock.rot == 0)
                      {
                        addGroundBlock(os_x, y, os_z, BlockType.tridge, 0);
                      }
                    }
                  }
                }
              }
            }
          }
        }
      } // end-if not cubes only

    }

    // Gets a block within this chunk, or from the set of overflow-scope blocks
    Block getBlock(int x, int y, int z)
    {
      // Coordinates are local; outside 0..15 on any axis the lookup goes to osBlocks, which only
      // exists after init.
      if (x < 0 || y < 0 || z < 0 || x >= size || y >= size || z >= size)
      {
        var key = new Vector3(x, y, z);
        if (osBlocks.ContainsKey(key))
        {
          return osBlocks[key];
        }
        else
        {
          return null;
        }
      }
      return blocks[x, y, z];
    }

    public Block addGroundBlock(Vector3 localPos, BlockType type = BlockType.cube, int rot = 0)
    {
      // The (int) cast truncates toward zero, so -0.5 maps to 0 and not -1; pass whole-number
      // positions.
      return addGroundBlock((int)localPos.x, (int)localPos.y, (int)localPos.z, type, rot);
    }


    public Block addGroundBlock(int x, int y, int z, BlockType type = BlockType.cube, int rot = 0)
    {      
      if (!inited) { init(); }

      bool overflow = false;

      if (x < 0 || y < 0 || z < 0 || x >= size || y >= size || z >= size)
      {
        overflow = true;
      }

      // Adds nothing and returns null when the same type and rotation is already there, or when a
      // shape would replace a cube. A cube does replace a shape, and a shape replaces a different
      // shape.
      Block previousBlock = getBlock(x, y, z);
      if (previousBlock != null)
      {
        if (previousBlock.type == type && previousBlock.rot == rot)
        {
          return null; // identical block already exists at this location (can happen during chunk border merge)
        }
        else if (type != BlockType.cube && previousBlock.type == BlockType.cube)
        {
          return null;
        }
      }

      var block = new Block();
      block.type = type;
      Vector3 blockPos = new Vector3(x + pos.x, y + pos.y, z + pos.z);
      block.pos = blockPos;
      block.isSupport = true;

      // A block is surface when its world y equals the column height at the moment it is added.
      block.isSurface = (int)block.pos.y == uc.getHeight((int)block.pos.x, (int)block.pos.z);
      block.isAboveSurface = false; // Only for ground-fillers below overhang cap

      if (doBuildGround && y + pos.y == 0)
      {
        block.isInvincible = true;
      }

      // Only the overflow path sets rot on the block itself; in-grid blocks pass
      // Block.RotationTypes[rot] to uc.addTerrainBlock, so rot indexes that table.
      if (overflow)
      {
        // buffer to be picked up by neighboar chunk:
        block.rot = (byte)rot;
        // addBlockAt stores positions whose x or z lie outside the grid in osBlocks, where
        // getBlock finds them for the shape rules.
        addBlockAt(blockPos, block, false);
      }
      else
      {
        // will add to uc.blocks (and uc.blockVariantHost)
        uc.addTerrainBlock(blockPos, Block.RotationTypes[rot], block, this);

      }
      return block;
    }

    // called from: ChunkManager.removeBlockAt()
    public void removeBlockAt(Vector3 removeWorldPos, bool redraw)
    {
      // The ground under the surface is filled before the first removal, so removing a block
      // exposes filled cells instead of empty space.
      if (!everyBlockBuilt)
      {
        buildEveryBlock();
      }
      // Marks the chunk so that removeChunk keeps its blocks in uc.blocks.
      isPlayerInfluenced = true;

      // local position
      Vector3 localPos = removeWorldPos - pos.v();

      // pos.v() is the chunk origin; ChunkManager picks the chunk by flooring, so the result is in
      // 0..15 for positions inside this chunk.
      int x = (int)localPos.x;
      int y = (int)localPos.y;
      int z = (int)localPos.z;

      if (x < 0 || y < 0 || z < 0 || x >= size || y >= size || z >= size)
      {
        print("Out Of Range: " + x + "," + y + "," + z);
      }
      else {
        if (blocks[x, y, z] != null)
        {
          // a water block is shown by its prefab objects (addBlockAt, UniCraft.addBlock): they go with it
          if (blocks[x, y, z].type == BlockType.water)
            foreach (Transform child in tf)
              if (child.position == removeWorldPos && child.GetComponent<BlockObj>() != null && child.GetComponent<BlockObj>().type == BlockType.water) Destroy(child.gameObject);
          // numBlocks is lowered only when a block was present, which keeps it equal to the count
          // of non-null cells.
          blocks[x, y, z] = null;
          numBlocks--;

          if (UniCraft.s.buildMeshes)
          {
            if (redraw)
            {
              print("Chunk: removeBlockAt: redraw Blocks!");
              redrawBlocks();
            }
          }
        }
      }
    }

    void init()
    {
      rend = GetComponent<MeshRenderer>();
      col = GetComponent<MeshCollider>();

      // Allocating again would drop the grid's contents, which is why every caller tests inited
      // first.
      blocks = new Block[size, size, size];
      osBlocks = new Dictionary<Vector3, Block>();
      inited = true;
    }

    // called from: UniCraft.s.buildChunkfabFromBlocks
    public void addBlocks(List<Block> _blocks)
    {
      // Chunkfab blocks are added without a redraw; buildChunkfabFromBlocks draws once at the end.
      foreach (Block b in _blocks)
      {
        if (ChunkManager.s.isBuildingChunkfab) {
          print("isBuildingChunkfab: "+b.type);
        }
        addBlockAt(b.pos, b, false);
      }
    }

    // called from:
    // - Chunk.addGroundBlock
    // - Chunk.addBlocks
    public void addBlockAt(Vector3 _pos, Block block, bool redraw)
    {
      if (!inited)
      {
        init();
      }

      // Only player-created blocks can modify the terrain, not ground-fillers,
      // which have isPlayerCreated=false.
      if (!isChunkfab && block.isPlayerCreated)
      {
        // By adding a block, the chunk becomes player influenced (again no
        // longer biome-only). This prevents ChunkManager from removing it.
        isPlayerInfluenced = true;

        // The first player-created block fills the ground below the surface before it is stored.
        if (!everyBlockBuilt)
        {
          buildEveryBlock();
        }
      }

      // The local position comes from the transform rather than pos, because
      // buildChunkfabFromBlocks only places the transform.
      Vector3 localPos = _pos - tf.position;

      // check out-of-bounds:
      if (localPos.x < 0 || localPos.x >= size ||
          localPos.z < 0 || localPos.z >= size)
      {
        // A later block at the same overflow position replaces the earlier one.
        if (osBlocks.ContainsKey(localPos))
        {
          osBlocks[localPos] = block; // exists in another chunk already
        }
        else
        {
          osBlocks.Add(localPos, block);
        }
        return; // don't add pos to blocks,
        // because it's out of this chunk's range
      }
      else if (localPos.y < 0)
      {
        // Cells below the grid whose x and z lie inside it are dropped.
        return;
      }

      if (blocks[(int)localPos.x, (int)localPos.y, (int)localPos.z] == null)
      {
        numBlocks++;
      }
      blocks[(int)localPos.x, (int)localPos.y, (int)localPos.z] = block;

      // Immediate build, usually at Instantiate of chunkfab
      if (block.type == BlockType.water)
      {
        Instantiate(uc.blockPrefabs[7], _pos, Quaternion.identity).transform.parent = tf; // held by its chunk, as the other block objects
        uc.blockStateManager.addWater(block, 255f);
      }
      // Blocks that need to be built later when all other blocks are built
      else if (block.type == BlockType.driver ||
        block.type == BlockType.wheel ||
        block.type == BlockType.axel
      ) {}

      // Regular blocks
      else if (UniCraft.s.buildMeshes)
      {
        // Only regular blocks build their mesh here; drivers, wheels and axels are stored without
        // one, and water is shown by its prefab.
        block.buildMesh();
        if (redraw)
        {
          redrawBlocks();
        }
      }
    }

    /// <summary>
    /// Several calls within a frame lead to one drawChunk in the next LateUpdate.
    /// </summary>
    public void queueRedraw() {
      // Invoked at next LateUpdate to avoid multiple redraw calls
      redrawQueued = true;
    }

    void LateUpdate()
    {
      if (redrawQueued)
      {
        redrawQueued = false;
        StartCoroutine(drawChunk());
      }
    }

    /// <summary>
    /// Starts a draw at once; if one is already running, drawChunk sets redrawQueued instead.
    /// </summary>
    public void redrawBlocks(bool withDelay = false)
    {
      StartCoroutine(drawChunk(withDelay));
    }



    /// <summary>
    /// Builds one mesh from the grid: each block's buildMesh data is offset by its cell position
    /// and appended to a ChunkMeshData, which is then assigned to the MeshFilter and, when
    /// hasMeshCollider is set, to the MeshCollider.
    /// </summary>
    public IEnumerator drawChunk(bool withDelay = false)
    {
      // set mainMesh and mainCollider
      if (numBlocks == 0)
      {
        // Yielding a plain value pauses the coroutine for one frame and then continues, so an
        // empty grid reaches the no-vertex branch below, which turns rendering off.
        yield return false;
      }

      if (!inited)
      {
        init();
      }

      // isDrawing keeps a delayed draw from overlapping another one; both exit paths below reset
      // it.
      if (isDrawing == false)
      {
        isDrawing = true;

        Mesh mesh = new Mesh();
        var mdata = new ChunkMeshData();

        for (int y = size - 1; y >= 0; y--)
        {
          for (int x = 0; x < size; x++)
          {
            for (int z = 0; z < size; z++)
            {
              if (blocks[x, y, z] != null)
              {
                ChunkMeshData blockMeshData = blocks[x, y, z].buildMesh();
                if (blockMeshData != null) {
                  // Example: the data for cell (2, 5, 7) is shifted by (1.5, 4.5, 6.5).
                  blockMeshData.addPos(
                      new Vector3(x, y, z) - Vector3.one * 0.5f
                  );
                  mdata.Add(blockMeshData);
                
                // With delay, the coroutine waits for the end of the frame after each block with
                // mesh data in the x = 0 plane, so at most 256 waits.
                if (withDelay)
                {
                  if (x == 0)
                  {
                    yield return new WaitForEndOfFrame();
                  }
                }
                }
              }
            }
          }
        }

        // Assign to Mesh and Collider
        if (mdata.worldVertices.Count == 0)
        {
          Destroy(mesh); // unused
          // With no geometry, the renderer and collider are switched off, and the filter keeps its
          // previous mesh.
          setEnabled(false);
          isDrawing = false;
          yield break; // exit coroutine immediately
        }

        // Vertices are set before triangles because Unity checks triangle indices against the
        // current vertex count.
        mesh.vertices = mdata.worldVertices.ToArray();
        mesh.triangles = mdata.triangleVertIndicesList.ToArray();
        mesh.uv = mdata.uvs.ToArray();
        mesh.RecalculateBounds();
        mesh.RecalculateNormals();
        mesh.SetColors(mdata.colors);

        // Set Mesh (the previous draw's mesh goes):
        Destroy(GetComponent<MeshFilter>().sharedMesh);
        GetComponent<MeshFilter>().mesh = mesh;

        // Set collider for strongholds and inner-dungeon
        if (hasMeshCollider)
        {
          GetComponent<MeshCollider>().sharedMesh = mesh;
          // The collider uses the same mesh object as the filter.
          this.gameObject.layer = LayerMask.NameToLayer("UniShape");
        }

        setEnabled(true);

        isDrawing = false;
      }
      else
      {
        redrawQueued = true; // drawn again after the running draw (LateUpdate)
      }
    }
  }
}
