/*
 * Pairs two neighbouring terrain tiles so their shared edge can be made seamless. Equality and
 * hashing ignore order, so (A,B) and (B,A) count as the same pair. stitch waits until both tiles'
 * chunks are unlocked and complete and their buildings are done. It then writes each tile's height
 * array into its terrain data, runs the shared stitcher and reads the blended heights back.
 * stitchSideToSide handles tiles whose edges are not axis-aligned by stitching A against a
 * temporary rotated copy of B.
 */
using UnityEngine;

namespace Zalritor{
public class TerrainPair{
    public TerrainManager A;
    public TerrainManager B;
    /// <summary>
    /// Called with this pair only after stitch has actually blended the two tiles.
    /// </summary>
    public MapManager.OnStitchComplete stitchCallback;
    public TerrainPair(TerrainManager A, TerrainManager B){
        this.A = A;
        this.B = B;
        if(A == null || B == null){
            Debug.LogError("CONSTRUCTOR: NULL PAIR cannot stitch: "+A+":"+B);
        }
    }
    public override bool Equals(object obj){
        if (obj == null)
            return false;

        TerrainPair objAsPart = obj as TerrainPair;
        if (objAsPart == null)
            return false;
        else
            return (objAsPart.A == A || objAsPart.A == B) && (objAsPart.B == A || objAsPart.B == B);
    }
    public bool Equals(TerrainPair terrainPair){
        return (object)terrainPair != null && (terrainPair.A == A || terrainPair.A == B) && (terrainPair.B == A || terrainPair.B == B);
    }
    
    public static bool operator == (TerrainPair a, TerrainPair b){
        // If both are null, or both are same instance, return true.
        if (ReferenceEquals(a, b)){
            return true;
        }

        // If one is null, but not both, return false.
        if (((object)a == null) || ((object)b == null)){
            return false;
        }
        // Return true if the fields match:
       return (a.A == b.A || a.A == b.B) && (a.B == b.A || a.B == b.B);
    }

    public static bool operator != (TerrainPair A, TerrainPair B){
        return !(A == B);
    }

    /// <summary>
    /// XOR is symmetric, so a swapped pair hashes the same as the original, matching the order-free
    /// Equals.
    /// </summary>
    public override int GetHashCode(){
       return A.GetHashCode() ^ B.GetHashCode();
    }

    public override string ToString(){
        return string.Format(A.tilePos + " <=> " + B.tilePos);
    }

    public  bool contains(TerrainManager tm){
        return tm == A || tm == B;
    }
    /// <summary>
    /// A null tile means the pair was cancelled; locked or incomplete chunks or unfinished
    /// buildings mean it should wait.
    /// </summary>
    bool canStitch(){
        if(A == null || B == null) {return false;} //happens when the pair gets cancelled 
        if(A.chunk.locked || !A.chunk.complete
            ||B.chunk.locked || !B.chunk.complete){
            return false;            
        } 
        if(!A.buildingCompleted || !B.buildingCompleted){
            Debug.Log("Cannot stitch because buildingCompleted is false:"+A+":"+B);
            return false;
        }
        return true;
    }
    //stitch using Axis aligned alignment
    public bool stitch(){
        // Returns true for a cancelled pair and false for a pair that is not ready yet, so the two
        // cases can be told apart.
        if(!canStitch()){
            if(A == null || B == null){
                Debug.Log("NULL PAIR cannot stitch: "+A+":"+B);
                return true;
            }
            return false;
        }
        // Heights go into the terrain data before stitching and are read back after it, so the
        // height arrays match the blended terrain.
        A.applyHeightsToTerrainData();
        B.applyHeightsToTerrainData();
        MapManager.s.terrainStitcher.StitchTerrain(new Terrain[]{A.terrain, B.terrain});
        A.applyTerrainDataToHeights();
        B.applyTerrainDataToHeights();

        if(stitchCallback != null){
            stitchCallback(this);
        }
        return true;                
    }
    //stitch using dummy terrain, for non-Axis aligned alignment
    public void stitchSideToSide(Vector3 sideA, Vector3 sideB){
        if(!canStitch()){
            return;
        }       
        int matRes = A.allHeights.GetLength(0)-1;
        int terrainSize = A.terrainSize;     
        
        string dummyName = "stitch A:"+A+"  to  B:"+B+"  :  sideA= "+sideA+"  :  sideB="+sideB;
        GameObject dummyGO = new GameObject(dummyName);
        Terrain dummy = dummyGO.AddComponent<Terrain>();
        TerrainCollider terrainCollider = dummyGO.AddComponent<TerrainCollider>();
        dummy.terrainData = new TerrainData();
        dummy.terrainData.heightmapResolution = A.terrain.terrainData.heightmapResolution;
        dummy.terrainData.size = A.terrain.terrainData.size;
        // The temporary terrain takes A's resolution and size but holds B's heights.
        dummy.terrainData.SetHeights(0,0,B.allHeights);

        int rotateDir = 0;
        Vector3 sideDir = Vector3.zero;
        Debug.Log("TODO:(this handled in wrong place!) .. Need to establish dummy position and rotateDir in caller");
        // Maps the two facing sides to quarter-turn steps and to the direction of the copy from A.
        // For example, sideA right and sideB down rotate the copy by 1 and place it right of A.
        // Any other combination keeps rotateDir 0 and sideDir zero.
        if(sideA == Vector3.right && sideB == Vector3.down){
            rotateDir = 1;
            sideDir = Vector3.right;
        }else if(sideA == Vector3.left && sideB == Vector3.down){
            rotateDir = -1;
            sideDir = Vector3.left;
        }else if(sideA == Vector3.forward && sideB == Vector3.left){
            rotateDir = -1;
            sideDir = Vector3.forward;
        }else if(sideA == Vector3.right && sideB == Vector3.forward){
            rotateDir = -1;
            sideDir = Vector3.right;
        }else if(sideA == Vector3.forward && sideB == Vector3.forward){
            rotateDir = 2;
            sideDir = Vector3.forward;
        }else if(sideA == Vector3.back && sideB == Vector3.back){
            rotateDir = 2;
            sideDir = Vector3.back;
        }else if(sideA == Vector3.left && sideB == Vector3.right){
            rotateDir = 0;
            sideDir = Vector3.left;

        }
       
        if(rotateDir != 0){
            TerrainManager.rotateTerrain(dummy, rotateDir);
        }
        // For example, with terrainSize 100 and sideDir right, the copy sits at A's position plus
        // (100,0,0), touching A's right edge.
        dummy.transform.position = A.transform.position+(sideDir*terrainSize);

        MapManager.s.terrainStitcher.StitchTerrain(new Terrain[]{A.terrain, dummy});
        A.applyTerrainDataToHeights();
        // Turning back by -rotateDir restores B's own orientation before its blended heights are
        // copied into B.
        TerrainManager.rotateTerrain(dummy, -rotateDir);
        B.copyHeightsFromTerrain(dummy);
        B.applyHeightsToTerrainData();

        // The temporary terrain and its data are only needed until its heights have been copied into B.
        GameObject.Destroy(dummy.terrainData);
        GameObject.Destroy(dummyGO);
    }
}}
