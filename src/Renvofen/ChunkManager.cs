/*
 * Creates, finds and removes the chunks around the player. chunks maps each chunk's origin, a
 * world position snapped down to a multiple of Chunk.size, to its Chunk, and lookups go through
 * chunkInt3v and getChunkAt. After init, updateChunks drops distant chunks whenever
 * uc.uniPlayer.inChunkPos changed and generates missing ones within a sphere of renderDist / 2
 * chunks; for infinite worlds chunkUpdater repeats this every 0.2 seconds. Block removal and
 * addition are passed to the owning Chunk, and a removal on a chunk face also rebuilds the
 * neighbouring chunk. buildChunkfabFromBlocks makes a separate chunk from a block list that is
 * never registered.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Zalritor;

namespace Renvofen
{
  public class ChunkManager : MonoBehaviour
  {
    /// <summary>
    /// Set in Awake; Chunk reaches the manager through it.
    /// </summary>
    public static ChunkManager s;
    public static Transform playerTF;
    /// <summary>
    /// Pooling is off; with it on, removed chunks are disabled and kept for generateChunk to reuse
    /// instead of being destroyed.
    /// </summary>
    private bool poolChunks = false;

    /// <summary>
    /// Receives the perlin settings below in init and on every updateChunks.
    /// </summary>
    public TerrainProto tp;
    public int seed;

    [RangeAttribute(4, 128)]
    public int renderDist = 8;
    /// <summary>
    /// Example: renderDist 8 gives halfRenderDist 4 and destroyDist 6, so chunks whose origin is
    /// more than 96 units from the player are removed, and new ones are built within 64 units.
    /// </summary>
    private int halfRenderDist;
    private float destroyDist;
    private int3 prevInChunkPos = new int3(0, 0, 0);

    public GameObject chunkPrefab;

    [HideInInspector]
    public bool isBuildingChunkfab;
    /// <summary>
    /// Keyed by chunk origin; Dictionary.Add in generateChunk throws on a duplicate key, so callers
    /// check getChunkAt first.
    /// </summary>
    private Dictionary<Vector3, Chunk> chunks;
    private Dictionary<Vector3, Chunk> chunkPool;
    private Transform tf;
    private UniCraft uc;
    public bool updateWithDelay = true;
    public bool buildGround = true;

    void Awake()
    {
      s = this;
    }

    public int perlinIterations = 32;
    public float altitudeCoef = 4f;
    public float perlinScale = 4f;
    public void init()
    {
      // Needs UniCraft.s to exist, and must run before updateChunks or any lookup because it
      // creates the chunks dictionary.
      uc = UniCraft.s;

      chunks = new Dictionary<Vector3, Chunk>();
      if (poolChunks)
      {
        chunkPool = new Dictionary<Vector3, Chunk>();
      }

      // In this setting:
      // - moving chunks outside of the viewing range destructs them
      // - reentering the new area builds new chunks
      // - rendering is optimized in every frame from world origin
      //   (no polygon clipping / far clip plane artifacts)
      if (!uc.worldIsInfinite && renderDist > uc.worldSizeLimit) {
        print("Clamping renderDist to uc.worldSizeLimit: "+uc.worldSizeLimit);
        renderDist = uc.worldSizeLimit;
      }
      
      halfRenderDist = Mathf.RoundToInt(renderDist / 2f);
      destroyDist = halfRenderDist + 2;

      tp.perlinIterations = perlinIterations;
      tp.altitudeCoef = altitudeCoef;
      tp.perlinScale = perlinScale;

      // (in case there is already an editor-level playerTF)
      GameObject go = GameObject.FindGameObjectWithTag("Player");
      if (go)
      {
        playerTF = go.transform;
      }

      tf = transform;
      if (playerTF == null)
      {
        // With no object tagged Player, an empty one is created at (0, 15, 0), and the main camera
        // becomes its child.
        playerTF = new GameObject("playerTF").transform;
        playerTF.tag = "Player";
        playerTF.gameObject.layer = LayerMask.NameToLayer("Player");
        playerTF.position = new Vector3(0, 15, 0);
        Camera.main.transform.position = playerTF.position;
        Camera.main.transform.parent = playerTF;
      }

      // update chunks after WorldEditor.createTerrain set playerTF
      updateChunks(false);

			
			// Finite worlds are built only by the call above.
			if (UniCraft.s.worldIsInfinite) {
				StartCoroutine(chunkUpdater());
			}
    }

    public void rebuildChunkContaining(Vector3 pos)
    {
      // Fills the chunk's ground below the surface and redraws it; does nothing where there is no
      // chunk.
      Chunk c = getChunkContaining(pos);
      if (c != null)
      {
        c.buildEveryBlock();
        if (UniCraft.s.buildMeshes)
        {
          c.redrawBlocks();
        }
      }
    }

    public void removeBlockAt(Vector3 pos, bool redraw)
    {
      Chunk c = getChunkContaining(pos);

      if (c)
      {
        // Example: removing (16, 5, 3) in chunk (16, 0, 0) gives local x 0, so the chunk at (0, 0,
        // 0) is rebuilt too.
        Vector3 localPos = pos - c.pos.v();
        c.removeBlockAt(pos, redraw);
        // Auto-redraw surrounding chunks in case pos lied at chunk boundaries
        // (else chunk meshes would be half off & rebuild required to fix)
        if (localPos.y == Chunk.size - 1)
        {
          rebuildChunkContaining(pos + Vector3.up);
        }
        if (localPos.y == 0)
        {
          rebuildChunkContaining(pos + Vector3.down);
        }
        if (localPos.x == 0)
        {
          rebuildChunkContaining(pos + Vector3.left);
        }
        if (localPos.x == Chunk.size - 1)
        {
          rebuildChunkContaining(pos + Vector3.right);
        }
        if (localPos.z == 0)
        {
          rebuildChunkContaining(pos + Vector3.back);
        }
        if (localPos.z == Chunk.size - 1)
        {
          rebuildChunkContaining(pos + Vector3.forward);
        }
      }
      else
      {
        print("WARNING: missing chunk at: " + pos);
      }
    }

    public void addBlockAt(Vector3 pos, Block newBlock, Chunk chunk, bool redraw)
    {
      if (chunk == null)
      {
        // Without a chunk, the block is shown as a loose instance of blockPrefabs[0] but is not
        // stored anywhere.
        Instantiate(UniCraft.s.blockPrefabs[0], pos, Quaternion.identity);
        print("WARNING: addBlockAt() no chunk: " + chunkInt3v(pos));
        return;
      }
      chunk.addBlockAt(pos, newBlock, redraw);
    }

    public Chunk getChunkContaining(Vector3 pos)
    {
      pos = chunkInt3v(pos);
      return getChunkAt(pos);
    }

    public Vector3 chunkInt3v(Vector3 pos)
    {
      // Example: (-1, 17, 31.5) becomes (-16, 16, 16); flooring puts negative coordinates into the
      // chunk below instead of rounding toward zero.
      pos.x = Mathf.FloorToInt(pos.x / Chunk.size) * Chunk.size;
      pos.y = Mathf.FloorToInt(pos.y / Chunk.size) * Chunk.size;
      pos.z = Mathf.FloorToInt(pos.z / Chunk.size) * Chunk.size;
      return pos;
    }

    public Chunk getChunkAt(Vector3 pos)
    {
      Chunk chunk;
      // Exact key match, so pos must already be a chunk origin; returns null when no chunk is
      // there.
      chunks.TryGetValue(pos, out chunk);
      return chunk;
    }

    // runs every 0.2 seconds, checking for updateChunks
    public IEnumerator chunkUpdater()
    {
      while (true)
      {
        // Runs until its GameObject is deactivated or destroyed.
        updateChunks(updateWithDelay);
        yield return new WaitForSeconds(0.2f);
      }
    }

    public void updateChunks(bool withDelay)
    {
      tp.perlinIterations = perlinIterations;
      tp.altitudeCoef = altitudeCoef;
      tp.perlinScale = perlinScale;

      int3 v = new int3(playerTF.position);

      // Removal is checked only when inChunkPos differs from the previous call; distance is
      // measured to each chunk's origin corner.
      if (uc.uniPlayer.inChunkPos != prevInChunkPos)
      {

        // distance-based removal:
        List<Chunk> removeThese = new List<Chunk>();
        // Remove old chunks that are outside the new scope:
        foreach (Chunk c in chunks.Values)
        {
          if (c != null)
          {
            if (Vector3.Distance(playerTF.position, c.tf.position) > (destroyDist * Chunk.size))
            {
              removeThese.Add(c);
            }
          }
        }
        // (cannot remove while iterating over collection)
        if (removeThese.Count > 0)
        {
          foreach (Chunk c in removeThese)
          {
            removeChunk(c);
          }
        }
      }
      prevInChunkPos = uc.uniPlayer.inChunkPos;

      // A one-chunk world builds only the chunk at the world origin, whatever the player's
      // position.
      if (uc.worldSizeLimit == 1) {
        buildChunkAtRelativePos(Vector3.zero, Vector3.zero, withDelay);
      }
      else {
        // y-first and coming from heighestY seems to reduce
        // fallthrough and should speedup average performance.
        for (int y = halfRenderDist; y > -halfRenderDist; y--)
        {
          // y runs from halfRenderDist down to -halfRenderDist + 1, for example 4 down to -3; the
          // scan ends at the first call that returns true.
          for (int x = -halfRenderDist; x <= halfRenderDist; x++)
          {
            for (int z = -halfRenderDist; z <= halfRenderDist; z++)
            {
              if (buildChunkAtRelativePos(
                  new Vector3(x, y, z), v.v(), withDelay
                )
              )
              {
                return;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Returns true only when a chunk was generated with delay in the player's layer (grid y 0) and
    /// its origin lies at or below the terrain height, which ends this update; other creations let
    /// the scan go on.
    /// </summary>
    private bool buildChunkAtRelativePos(Vector3 chunkGridPos, Vector3 relativePos, bool withDelay = false) {
      if (!uc.worldIsInfinite) {
        // The limit is tested on the grid offset, before the player's position is added.
        if (Mathf.Abs(chunkGridPos.x)>uc.worldSizeLimit
          || Mathf.Abs(chunkGridPos.z)>uc.worldSizeLimit
        ) {
          print("aborting chunkGridPos outside worldSizeLimit: "+chunkGridPos);
          return false;
        }
      }

      Vector3 pos = new Vector3(
          chunkGridPos.x * Chunk.size,
          chunkGridPos.y * Chunk.size,
          chunkGridPos.z * Chunk.size);
      float dist = pos.magnitude;

      // Example with renderDist 8: offset (3, 0, 3) lies about 67.9 units out, past the 64-unit
      // radius, and is skipped.
      if (dist < (Chunk.size * renderDist)*0.5f)
      {
        pos = pos + relativePos;
        // Player position plus offset is snapped to a chunk origin.
        pos = chunkInt3v(pos);

        Chunk chunk = getChunkAt(pos);
        if (chunk==null) {
          chunk = generateChunk(new int3(pos), withDelay);
          // stop after one chunk creation to keep performance stable
          // across different world settings:
          if (uc.getHeight((int)pos.x, (int)pos.z) >= pos.y) {
            if (withDelay) {
              if (chunkGridPos.y == 0) {
                return true;
              }
            }
          }
        }
      }
      return false;
    }

    public void removeChunk(Chunk _chunk)
    {
      // production: non-build chunks can get cleaned up:
      // (editor chunks will never be removed for now)
      if (!_chunk.isPlayerInfluenced && _chunk.blocks != null) {
        // Only chunks no player touched drop their blocks from uc.blocks; a player-influenced
        // chunk keeps them there, while the chunk object itself is still removed.
        Block block;
        Block[,,] blocks = _chunk.blocks;
        int xLen = blocks.GetLength(0);
        int yLen = blocks.GetLength(1);
        int zLen = blocks.GetLength(2);
        for (int x = 0; x < xLen; x++) {
          for (int y = 0; y < yLen; y++) {
            for (int z = 0; z < zLen; z++) {
              block = blocks[x,y,z];
              if (block!=null) {
                uc.blocks.Remove(block.pos);
              }
            }
          }
        }
      }
      chunks.Remove(_chunk.pos.v());

      if (poolChunks) {
        if (!chunkPool.ContainsKey(_chunk.pos.v()))
        {
          chunkPool.Add(_chunk.pos.v(), _chunk);
          _chunk.setEnabled(false);
        }
      }  else
      {
        Destroy(_chunk.GetComponent<MeshFilter>().sharedMesh); // its mesh goes with it
        Destroy(_chunk.gameObject);
        
      }
    }

    public Chunk generateChunk(int3 pos, bool withDelay)
    {
      Chunk chunk = null;
      Transform chunkTF = null;

      // reuse from pool, if possible
      if (poolChunks && chunkPool.Count >0 &&
        !chunkPool.TryGetValue(pos.v(), out chunk) &&
        chunk == null)
      {
        // With pooling, the first pooled chunk is reused whenever the pool holds none under this
        // exact position.
        chunk = chunkPool.Values.First();
        chunkPool.Remove(chunk.pos.v());
        chunkTF = chunk.transform;
        if (chunkTF==null) {
          print("WARNING chunkTF=="+chunkTF+":"+chunk.pos.v());
        }
      }

      // or generate:
      if (chunkTF == null)
      {
        var go = Instantiate(chunkPrefab, pos.v(),
          Quaternion.identity
        );
        chunkTF = go.transform;
        chunk = chunkTF.GetComponent<Chunk>();
      }

      chunkTF.name = pos.x + ":" + pos.y + ":" + pos.z + " Chunk";
      chunkTF.parent = uc.worldTF;
      // The position must be set before buildBlocks, which reads it from the transform.
      chunkTF.position = pos.v();

      // Registered before buildBlocks, so lookups made while its blocks are built already find it.
      chunks.Add(pos.v(), chunk);

      chunk.buildBlocks(buildGround, withDelay);
      return chunk;
    }


    public GameObject buildChunkfabFromBlocks(List<Block> connectedBlocks) {
      print("buildChunkfabFromBlocks: "+connectedBlocks.Count);

      // While this is set, Chunk.addBlocks logs each block's type.
      isBuildingChunkfab = true;
      // the chunkfab stands at its blocks' lowest corner: its cells hold the blocks from there
      Vector3 at = connectedBlocks.Select(b => b.pos).DefaultIfEmpty().Aggregate(Vector3.Min);
      // An empty list gives Vector3.zero through DefaultIfEmpty.
      var go = Instantiate(chunkPrefab, at, Quaternion.identity);
      var chunk = go.GetComponent<Chunk>();
      chunk.isChunkfab = true;
      go.name = "Chunkfab";
      go.transform.position = at;
      // The chunkfab is never added to chunks, so updateChunks never removes it.
      go.GetComponent<MeshCollider>().convex = true;

      chunk.addBlocks(connectedBlocks);
      chunk.redrawBlocks(); // without (withDelay = true)
      go.isStatic = false;
      isBuildingChunkfab = false;
      return go;
    }
  }
}
