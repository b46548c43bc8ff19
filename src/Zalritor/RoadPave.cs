/*
 * Builds road geometry on terrain tiles. buildRoadMesh sweeps a cross-section along sampled spline
 * points into a strip mesh. It runs twice as a widened collider that conformTerrain presses the
 * terrain against, then once as the tagged road surface. createRoad runs this sequence as a
 * coroutine with waits between steps, while createIsectRoad runs it in one call. Both recheck
 * after each step that the TerrainManager still matches its tile and otherwise stop through
 * failedToCreateRoad. createIntersection builds a square grid mesh for a junction whose heights
 * follow the road shape and which ramps are connected.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Zalritor;

/// <summary>
/// Pairs an id with a size and sorts by size. CompareTo scales both sizes by 1000 and truncates the
/// difference to int, so sizes under 0.001 apart compare as equal: 1.0004 against 1.0 gives
/// (int)0.4 = 0.
/// </summary>
public class Sizer : IComparable<Sizer>{
	public int id;
	public float size;
	public Sizer(int id, float size){
		this.id = id;
		this.size = size;
	}

    public int CompareTo(Sizer other){
        return (int)(size*1000.0f - other.size*1000.0f);
    }
}

namespace Zalritor{
public class RoadPave
{
	public Material roadMat;

	/// <summary>
	/// Shared frame reused by every buildRoadMesh call. Its position, LookAt and roll carry the
	/// current spline point and banking from one row to the next; both create methods make it on
	/// first use.
	/// </summary>
	public static Transform markerTF;
    /// <summary>
    /// Marks a banking angle as unset. buildRoadMesh uses a neighbour's edgeBankingAngles entry
    /// only when its absolute value differs from this.
    /// </summary>
    public static float notAssigned = 999;

	/// <summary>
	/// None builds the visible road from roadShape. Short and Wide build collider strips with a
	/// fixed vertex count and the width scaled by hardShoulderCoef or wideShoulderCoef.
	/// </summary>
	enum ColliderPaveLevel {None, Short, Wide};

	/// <summary>
	/// Vertices across the Short and Wide collider cross-sections, used in place of the roadShape
	/// key count.
	/// </summary>
	int shortShoulderVerts = 3;
	int wideShoulderVerts = 4;

	// ----------------------------------
	private void failedToCreateRoad(RoadPaveProps paveProps){
        Debug.Log("FAILED TO CREATE ROAD: paveProps.terrainManager="+paveProps.terrainManager);

		// check if TerrainManager has moved
		if (paveProps.terrainManager != null){
			TilePos curTilePos = MapManager.s.getTilePosFor(paveProps.terrainManager.transform);
			if (curTilePos != paveProps.terrainManager.tilePos){
				Debug.LogError("tilePos: "+curTilePos+" does not match: "+paveProps.terrainManager.tilePos);
			}
		}
	}

	// This is called from BakeRoad when we don't have time for 'createRoad()' Coroutine
	public GameObject createIsectRoad(RoadPaveProps paveProps){
		Debug.Log("createIsectRoad: "+paveProps.terrainManager);

		if (!markerTF){
			markerTF = new GameObject("RoadPaveMarkerTF").transform;
		}

		// Every step that follows rechecks the tile position and returns null on a mismatch, so a
		// caller gets either the final road object or null.
		TilePos curTilePos = MapManager.s.getTilePosFor(paveProps.terrainManager.transform);
		if (curTilePos != paveProps.terrainManager.tilePos){
			failedToCreateRoad(paveProps);
			return null;
		}

		// Create mesh colliders for wide shoulder
		MeshCollider meshColWide = buildRoadMesh(paveProps, ColliderPaveLevel.Wide);
		meshColWide.name = "meshCol-Wide "+paveProps.spline.name;

		// Make sure TerrainManager hasn't moved
		curTilePos = MapManager.s.getTilePosFor(paveProps.terrainManager.transform);
		if (curTilePos != paveProps.terrainManager.tilePos){
			failedToCreateRoad(paveProps);
			return null;
		}

        // Terrain is conformed to the wide collider first and to the narrower short collider
        // second, with different flag sets. The visible road mesh is built only after both passes.
        paveProps.terrainManager.conformTerrain(meshColWide, paveProps.spline, false, true, false);

		// Make sure TerrainManager hasn't moved
		curTilePos = MapManager.s.getTilePosFor(paveProps.terrainManager.transform);
		if (curTilePos != paveProps.terrainManager.tilePos){
			failedToCreateRoad(paveProps);
			return null;
		}

		// Create mesh colliders for hard shoulder
		MeshCollider meshColShort = buildRoadMesh(paveProps, ColliderPaveLevel.Short);
		meshColShort.name = "meshCol-Short "+paveProps.spline.name;

		// Make sure TerrainManager hasn't moved
		curTilePos = MapManager.s.getTilePosFor(paveProps.terrainManager.transform);
		if (curTilePos != paveProps.terrainManager.tilePos){
			failedToCreateRoad(paveProps);
			return null;
		}

        paveProps.terrainManager.conformTerrain(meshColShort, paveProps.spline, true, false, true);

		// Make sure TerrainManager hasn't moved
		curTilePos = MapManager.s.getTilePosFor(paveProps.terrainManager.transform);
		if (curTilePos != paveProps.terrainManager.tilePos){
			failedToCreateRoad(paveProps);
			return null;
		}

		// Make sure TerrainManager hasn't moved
		curTilePos = MapManager.s.getTilePosFor(paveProps.terrainManager.transform);
		if (curTilePos != paveProps.terrainManager.tilePos){
			failedToCreateRoad(paveProps);
			return null;
		}

		// Create final road asphalt/concrete collider
		MeshCollider meshColRoad = buildRoadMesh(paveProps, ColliderPaveLevel.None);
		// Only the final None pass gets the road layer, the Concrete tag and the static flag, and
		// is stored as roadObj; the collider strips keep default names' objects otherwise.
		meshColRoad.gameObject.layer = LayerMask.NameToLayer("Collider_Road");
		meshColRoad.gameObject.tag = "Concrete";
		meshColRoad.gameObject.isStatic = true;

        paveProps.terrainManager.roadObj = meshColRoad.gameObject;

		return meshColRoad.gameObject;
	}

	// Create mesh colliders & meshes for roads
	// This is called from TerrainManager co-routine once all mesh chunks are built
	public IEnumerator createRoad(RoadPaveProps paveProps){

        // Every step waits this many seconds, spreading the work over several frames.
        float wait = 0.1f;
		if (!markerTF){
			markerTF = new GameObject("RoadPaveMarkerTF").transform;
		}

        // Re-enables the Terrain component each round and keeps polling for as long as it or the
        // TerrainManager object stays inactive.
        while (!paveProps.terrainManager.terrain.isActiveAndEnabled || !paveProps.terrainManager.gameObject.activeInHierarchy){
        	Debug.Log("Not yet enabled: "+paveProps.terrainManager.terrain);
        	paveProps.terrainManager.terrain.enabled = true;
        	yield return new WaitForSeconds(wait);
        }

        // Wait for chunks to finish building
		while (paveProps.terrainManager.chunk.locked || !paveProps.terrainManager.chunk.complete) {
			Debug.Log(paveProps.terrainManager.name+" Waiting for chunk to finish...");
			yield return new WaitForSeconds(wait);
		}
        yield return new WaitForSeconds(wait);

        // After each yield the TerrainManager is tested for null and then for its tile, since
        // during the wait it may have been destroyed or moved.
        if (paveProps.terrainManager == null){
			failedToCreateRoad (paveProps);
			yield break;
		}

		// Make sure TerrainManager hasn't moved
		TilePos curTilePos = MapManager.s.getTilePosFor(paveProps.terrainManager.transform);
		if (curTilePos != paveProps.terrainManager.tilePos) {
			failedToCreateRoad(paveProps);
			yield break;
		}

		// Create mesh colliders for wide shoulder
		MeshCollider meshColWide = buildRoadMesh(paveProps, ColliderPaveLevel.Wide);
		meshColWide.name = "meshCol-Wide "+paveProps.spline.name;
        yield return new WaitForSeconds(wait);

        if (paveProps.terrainManager == null){
			failedToCreateRoad (paveProps);
			yield break;
		}

		// Make sure TerrainManager hasn't moved
		curTilePos = MapManager.s.getTilePosFor(paveProps.terrainManager.transform);
		if (curTilePos != paveProps.terrainManager.tilePos){
			failedToCreateRoad(paveProps);
			yield break;
		}

        paveProps.terrainManager.conformTerrain(meshColWide, paveProps.spline, false, true, false);
		yield return new WaitForSeconds(wait);

        if (paveProps.terrainManager == null){
			failedToCreateRoad (paveProps);
			yield break;
		}

		// Make sure TerrainManager hasn't moved
		curTilePos = MapManager.s.getTilePosFor(paveProps.terrainManager.transform);
		if (curTilePos != paveProps.terrainManager.tilePos){
			failedToCreateRoad(paveProps);
			yield break;
		}

		// Create mesh colliders for hard shoulder
		MeshCollider meshColShort = buildRoadMesh(paveProps, ColliderPaveLevel.Short);
		meshColShort.name = "meshCol-Short "+paveProps.spline.name;
		yield return new WaitForSeconds(wait);

        if (paveProps.terrainManager == null){
			failedToCreateRoad (paveProps);
			yield break;
		}

        // Make sure TerrainManager hasn't moved
		curTilePos = MapManager.s.getTilePosFor(paveProps.terrainManager.transform);
		if (curTilePos != paveProps.terrainManager.tilePos){
			failedToCreateRoad(paveProps);
			yield break;
		}

		paveProps.terrainManager.conformTerrain(meshColShort, paveProps.spline, true, false, true);
		yield return new WaitForSeconds(wait);

		if (paveProps.terrainManager == null){
			failedToCreateRoad (paveProps);
			yield break;
		}

		// Make sure TerrainManager hasn't moved
		curTilePos = MapManager.s.getTilePosFor(paveProps.terrainManager.transform);
		if (curTilePos != paveProps.terrainManager.tilePos){
			failedToCreateRoad(paveProps);
			yield break;
		}

		// Make sure TerrainManager hasn't moved
		curTilePos = MapManager.s.getTilePosFor(paveProps.terrainManager.transform);
		if (curTilePos != paveProps.terrainManager.tilePos){
			failedToCreateRoad(paveProps);
			yield break;
		}

		// Create final road asphalt/concrete collider
		MeshCollider meshColRoad = buildRoadMesh(paveProps, ColliderPaveLevel.None);
		meshColRoad.gameObject.layer = LayerMask.NameToLayer("Collider_Road");
		meshColRoad.gameObject.tag = "Concrete";
		meshColRoad.gameObject.isStatic = true;

        // roadObj is set before finishedPavingRoads is called, so that call can already see the
        // finished road.
        paveProps.terrainManager.roadObj = meshColRoad.gameObject;

		// Delay until all roads are paved
		while (paveProps.terrainManager.chunk.locked || !paveProps.terrainManager.chunk.complete) {
			Debug.LogError(paveProps.terrainManager.name+" Waiting for chunk to finish... (Chunk should NOT be busy right now!)");
			yield return new WaitForSeconds(0.3f);
		}

		// Reached only when every step succeeded; the early exits through failedToCreateRoad never
		// call finishedPavingRoads.
		paveProps.terrainManager.finishedPavingRoads();
	}

	/// <summary>
	/// Replaces isect.meshObj with a new object under the terrain, placed at isect.pos and
	/// optionally turned toward lookAtPos. The object holds a cnt by cnt vertex grid, where cnt is
	/// the number of roadShape keys. Returns the grid's MeshCollider, while a scaled child quad
	/// collider conforms the terrain once and is then disabled.
	/// </summary>
	public MeshCollider createIntersection(Intersection isect){
       
		Terrain terrain = isect.terrainManager.terrain;
		TerrainData terrainData = terrain.terrainData;
		GameObject go = new GameObject();
		// Destroying the previous mesh object keeps a rebuilt intersection from leaving a second
		// copy under the terrain.
		if (isect.meshObj != null){
			GameObject.Destroy(isect.meshObj);
		}
		isect.meshObj = go;
		go.name = "Road-Intersection";
		go.transform.parent = terrain.transform;
		go.transform.position = isect.pos;
		go.layer = LayerMask.NameToLayer("Collider_Road");
		go.tag = "Concrete";
		go.isStatic = true;

		if (isect.lookAtPos != null){
			go.transform.LookAt(isect.lookAtPos.Value);
		}

		MeshRenderer meshRen = go.AddComponent<MeshRenderer>();
		meshRen.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		MeshCollider coll = go.AddComponent<MeshCollider>();
		MeshFilter meshFilter = go.AddComponent<MeshFilter>();
		Mesh mesh = meshFilter.mesh;

		List<Vector3> verts = new List<Vector3>();
		List<Vector2> uvs = new List<Vector2>();
		List<int> trisList = new List<int>();
		List<Color32> colorsList = new List<Color32>();

		// Store original positions
		float halfSize = isect.size/2.0f;
		// With key times running 0..1, the grid spans 0..size in x and z; adding posOrg later
		// centres it on the object's origin.
		Vector3 posOrg = new Vector3(-halfSize, 0.0f, -halfSize);
		
		AnimationCurve roadShape = isect.roadShape;

		float size = isect.size;

		int cnt = roadShape.keys.Length;
		int midPt = cnt/2;
		
		float y = roadShape.keys[midPt].value*isect.roadShapeYcoef;

		// Index 0 is up, 1 down, 2 left and 3 right, as the ramp flags below read them.
		bool isLeftRampConnected = !(isect.connectedSects[2] == null);
		bool isRightRampConnected = !(isect.connectedSects[3] == null);
		bool isUpRampConnected = !(isect.connectedSects[0] == null);
		bool isDownRampConnected = !(isect.connectedSects[1] == null);


		int vertCnt = 0;
		float xPos = 0;
		float zPos = 0;
		int v = 0, p = 0;
		for (v=0; v<cnt; v++){
			xPos = roadShape.keys[v].time*size;
			for (p=0; p<cnt; p++){
				zPos = roadShape.keys[p].time*size;
				y=0;
				// Blue marks vertices where the environment is painted. Red with blue cleared
				// marks vertices that get the decal.
				Color32 vertColor = new Color32(0,0,255,0); // valid ramp, paint environment

				// Rows more than one step from the middle row form the side ramps. Connected ramps
				// take their height from the column key p. Unconnected ones take it from the row
				// key v and are coloured red. With cnt 7 and midPt 3, rows 0 to 1 are the left
				// ramp, 5 to 6 the right, and 2 to 4 the centre band.
				if (v < midPt-1){
					if (isLeftRampConnected){
						// Support ramps from misaligned od-nodes
						y = roadShape.keys[p].value*isect.roadShapeYcoef;
					} else {
						y = roadShape.keys[v].value*isect.roadShapeYcoef;
						vertColor.r = 255; vertColor.b = 0; // Non-Valid ramp, decal texture
					}
				} else if (v > midPt+1){
					if (isRightRampConnected){
						// Support ramps from misaligned od-nodes
						y = roadShape.keys[p].value*isect.roadShapeYcoef;
					} else {
						y = roadShape.keys[v].value*isect.roadShapeYcoef;
						vertColor.r = 255; vertColor.b = 0; // Non-Valid ramp, decal texture
					}
				}

				// Interior vertices whose height is still 0 take their height from the up ramp
				// when p is at least midPt, otherwise from the down ramp. The stricter p > midPt
				// and p < midPt checks leave the middle column uncoloured so it blends.
				if (v > 0 && v < cnt-1 && p > 0 && p < cnt-1){
					if (y == 0 || p == 0 || p == cnt-1){
						if (p > midPt-1){
							if (isUpRampConnected){
								// Support ramps from misaligned od-nodes
								y = roadShape.keys[v].value*isect.roadShapeYcoef; // match vertical height
								if (p > midPt){ // don't color the shared vertex (blending between)
									vertColor.r = 255; vertColor.b = 0; // Non-Valid ramp, decal texture
								}
							} else {
								y = roadShape.keys[p].value*isect.roadShapeYcoef;
							}
						} else if (p < midPt+1){
							if (isDownRampConnected){
								// Support ramps from misaligned od-nodes
								y = roadShape.keys[v].value*isect.roadShapeYcoef; // match vertical height
								if (p < midPt){ // don't color the shared vertex (blending between)
									vertColor.r = 255; vertColor.b = 0; // Non-Valid ramp, decal texture
								}
							} else {
								y = roadShape.keys[p].value*isect.roadShapeYcoef;
							}
						}
					}
				}

				verts.Add(new Vector3(xPos, y, zPos));
				colorsList.Add(vertColor);
			}
		}

		// A grid cell with corner index k gets triangles (k, k+1, k+cnt) and (k+cnt, k+1,
		// k+cnt+1). The extra increment after each row skips the row's last vertex, so with cnt 3
		// the cells start at 0, 1, 3 and 4.
		for (v=0; v<cnt-1; v++){
			for (p=0; p<cnt-1; p++){
				trisList.Add(vertCnt);
				trisList.Add(vertCnt+1);
				trisList.Add(vertCnt+cnt);

				trisList.Add(vertCnt+cnt);
				trisList.Add(vertCnt+1);
				trisList.Add(vertCnt+cnt+1);

				vertCnt++;
			}
			vertCnt++;
		}

		// Set UVs & adjust vertex positions
		for (v=0; v<verts.Count; v++){
			
			// Set UVs
			uvs.Add(new Vector2(verts[v].x/size, verts[v].z/size));
			// Adjust vertices
			verts[v] += posOrg;

        }
        // UVs were computed from the unshifted x and z divided by size, so they span 0..1 across
        // the grid.
        mesh.vertices = verts.ToArray();
        mesh.triangles = trisList.ToArray();
        mesh.RecalculateNormals();
		mesh.colors32 = colorsList.ToArray();
        coll.sharedMesh = mesh;
        mesh.uv = uvs.ToArray();

		// TangentSolver reads vertices, normals, uv and triangles back from the mesh, so it must
		// run after all four are assigned.
		TangentSolver(mesh);
		meshRen.material = isect.mat;

        // Create Volume mesh collider for AI navigation
        float volScale = 1.5f;
		GameObject volumeGo = new GameObject();
		volumeGo.transform.parent = go.transform;
		volumeGo.transform.localPosition = Vector3.zero;
		volumeGo.transform.localRotation = Quaternion.identity;
		volumeGo.transform.localScale = Vector3.one*volScale;
		MeshCollider coll2 = volumeGo.AddComponent<MeshCollider>();
        Mesh mesh2 = Zalritor.RoadPave.getQuad(halfSize*1.2f, 0);
		coll2.sharedMesh = mesh2;

		// terrainConformed lets the terrain be conformed once per intersection even when
		// createIntersection rebuilds it. Afterwards the quad stays only as a disabled collider.
		if (isect.terrainConformed == false){	
			Debug.Log("RoadPave:isect>conformTerrain()");
			isect.terrainManager.conformTerrain(coll2, true, false);
			isect.terrainConformed = true;
		}
		coll2.GetComponent<MeshCollider>().enabled = false;

		return coll;

	}


	/// <summary>
	/// Builds a flat square from -size to size in x and z at height y, with two triangles and no
	/// normals or UVs. The winding a, c, b and b, c, d is clockwise seen from above, so the faces
	/// point up under Unity's front-face rule.
	/// </summary>
	public static Mesh getQuad(float size, float y=0){
		int a = 0;
		int b = 1;
		int c = 2;
		int d = 3;

		Vector3[] cornerVertices = new Vector3[4];
		int[] cornerTriangles = new int[6];
		cornerVertices[0] = new Vector3(-size, y, -size);
		cornerVertices[1] = new Vector3(size, y, -size);
		cornerVertices[2] = new Vector3(-size, y, size);
		cornerVertices[3] = new Vector3(size, y, size);

		cornerTriangles[0] = a;
		cornerTriangles[1] = c;
		cornerTriangles[2] = b;
		cornerTriangles[3] = b;
		cornerTriangles[4] = c;
		cornerTriangles[5] = d;

		Mesh mesh = new Mesh();
        mesh.vertices = cornerVertices;
		mesh.triangles = cornerTriangles;
		return mesh;
	}

    /// <summary>
    /// Sweeps a cross-section along splineSteps evenly spaced spline parameters. Each row of
    /// shapeVerts vertices is laid along markerTF.right at a spline point, rolled about the travel
    /// direction for banking, and joined to the next row by quads. It also writes this tile's
    /// edgeBankingAngles and spline.atanPoints[0]. The MeshCollider returned sits under the
    /// terrain; with None the object also gets a renderer, UVs and roadMat.
    /// </summary>
    private MeshCollider buildRoadMesh(RoadPaveProps paveProps, ColliderPaveLevel colliderPaveLevel){

		// Create mesh colliders for roads
		AnimationCurve roadShape = paveProps.roadShape;
		BezierSpline spline = paveProps.spline;

		if (roadShape != null && roadShape.keys.Length == 0){
			Debug.LogError("roadShape must contain at least two points!");
			return null;
		}

		// At least two samples let step = 1/(splineSteps-1) put the first at t=0 and the last at
		// t=1. For example, 5 steps sample t = 0, 0.25, 0.5, 0.75 and 1.
		if (paveProps.splineSteps < 2){
			paveProps.splineSteps = 2;
		}

		TerrainManager tm = paveProps.terrainManager;
		TerrainData terrainData = tm.terrain.terrainData;

		tm.paveDir = paveProps.paveDir;

		float pathWidth = paveProps.width;
		int shapeVerts = roadShape.keys.Length;


		bool isCollider = !(colliderPaveLevel == ColliderPaveLevel.None);
		if (colliderPaveLevel == ColliderPaveLevel.Short){
			pathWidth = pathWidth*paveProps.hardShoulderCoef;
			shapeVerts = shortShoulderVerts;
		} else if (colliderPaveLevel == ColliderPaveLevel.Wide){
			pathWidth = pathWidth*paveProps.wideShoulderCoef;
			shapeVerts = wideShoulderVerts;
		}
		float step;
        
		if (paveProps.splineSteps == 1) {
			step = 1f / paveProps.splineSteps;
		}
		else {
			step = 1f / (paveProps.splineSteps - 1);
		}
		
        Vector3[] points = new Vector3[paveProps.splineSteps];
		for (int p=0; p<paveProps.splineSteps; p++){
			points[p] = spline.GetPoint(p * step);
		}

        float lengthTotal = 0;
        float lengthForLamps = 0;

        GameObject go = new GameObject();
		go.transform.parent = tm.terrain.transform;

		MeshRenderer meshRen = null;
		
		if (!isCollider){
			go.name = "Road";
			meshRen = go.AddComponent<MeshRenderer>();
			meshRen.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		}

		MeshCollider coll = go.AddComponent<MeshCollider>();
		MeshFilter meshFilter = go.AddComponent<MeshFilter>();
		Mesh mesh = meshFilter.mesh;
        
		int isectVertCount = points.Length/paveProps.spline.keyPoints.Length;

		// Each of the points.Length-1 gaps between rows holds shapeVerts-1 quads of two triangles.
		// With 5 points and 4 shape vertices that gives 4*3*2 = 24 triangles and 72 indices.
		int tris = (points.Length-1)*((shapeVerts-1)*2);
		int[] meshTris = new int[tris*3];

		Vector3[] verts = new Vector3[shapeVerts*points.Length];
		Vector2[] uvs = new Vector2[verts.Length];
		
		float posX = 0;
		int shapeKeyPt = 0;

		Vector3 ptMain = points[0];
		// Collider strips start one direction vector before the first point, and further down end
		// one past the last, so they reach beyond the visible road's ends.
		if (isCollider){
			ptMain -= spline.GetDirection(0);
		}

		markerTF.position = ptMain;
		Vector3 lookAtPos = ptMain+spline.GetDirection(0);
		markerTF.LookAt(lookAtPos);

		// Right after LookAt the target lies on the marker's forward axis, so Atan2(x, z)/PI is 0
		// here. Angles are in half-turn units, so 0.5 means 90 degrees.
		Vector3 lookAtPos2 = markerTF.InverseTransformPoint(lookAtPos);
		float dir = notAssigned;
        float bankingAngleAbove = notAssigned;
        float bankingAngleBelow = notAssigned;

		TerrainManager terrainAbove = null;
		TerrainManager terrainBelow = null;
		if (paveProps.connectedTerrains != null){
			terrainAbove = paveProps.connectedTerrains[0];
			terrainBelow = paveProps.connectedTerrains[1];
		}

		// A neighbour's stored edge angle is used only when it has been set, multiplied by that
		// tile's paveDir; otherwise the local heading term is used.
		if (terrainAbove != null && Mathf.Abs(terrainAbove.edgeBankingAngles[1]) != notAssigned){
				bankingAngleAbove = terrainAbove.edgeBankingAngles[1]*terrainAbove.paveDir;
		}else{
            if (terrainAbove != null){
                Debug.Log("WARNING: "+tm.name+" bankingAngleAbove not available for "+terrainAbove.name);
            }
			bankingAngleAbove = Mathf.Atan2(lookAtPos2.x, lookAtPos2.z)/Mathf.PI;
		}

		if (terrainBelow != null && Mathf.Abs(terrainBelow.edgeBankingAngles[0]) != notAssigned){
				bankingAngleBelow = terrainBelow.edgeBankingAngles[0]*terrainBelow.paveDir;
				dir = bankingAngleBelow;
		}else{
            if (terrainBelow != null){
                Debug.Log("WARNING: "+tm.name+" bankingAngleBelow not available for "+terrainBelow.name);
            }
			bankingAngleBelow = Mathf.Atan2(lookAtPos2.x, lookAtPos2.z)/Mathf.PI;
		}
        
		// The starting bank comes from the neighbour at the start side for this pave direction. It
		// is recorded at index 1 for paveDir 1 and at index 0 otherwise, and the end bank goes to
		// the other index after the sweep.
		if (paveProps.paveDir == 1){
			dir = bankingAngleBelow*paveProps.paveDir;
            tm.edgeBankingAngles[1] = dir;
		}else{
			dir = bankingAngleAbove*paveProps.paveDir;
            tm.edgeBankingAngles[0] = dir;
		}

		// Rolls the frame about its forward axis by -dir*bankingCoef degrees. This is redone after
		// every LookAt, because LookAt sets the whole rotation.
		markerTF.Rotate(0, 0, -dir*paveProps.bankingCoef);
		paveProps.spline.atanPoints[shapeKeyPt] = dir;

        // Saved so that on a looping spline the final row can reuse the first row's frame and
        // close the strip.
        Quaternion origRot = markerTF.transform.rotation;

		//bakeLamps
		float dist = 0f;
		int prevShapeKeyPt = 0;
		float currentY = 0;
		// Vertices are placed from 0 to distBtwn along markerTF.right, then shifted back by half
		// of it, which centres each row on the spline point.
		float distBtwn = pathWidth;

		//----
		for (int v=0; v<verts.Length; v++){

			// vNext is 1 on the first vertex of a row and 0 on the last. The 0 case advances the
			// marker to the next spline point.
			int vNext = (v+1)%shapeVerts;
			float height = 0;
			if (isCollider){
				
				// Create very long middle vert chains to conform to collider indent
				if (vNext == 1){
					// Collider rows are spaced evenly. A Wide row of 4 vertices and width W sits
					// at 0, W/3, 2W/3 and W, then shifts to -W/2..W/2.
					dist = 0;
				}else{
					dist += distBtwn/(shapeVerts-1);
				}

			}else{
				
				int shapeKey = v%shapeVerts; // the vertex's place across the road; shapeKeyPt stays the row's spline point
				dist = roadShape.keys[shapeKey].time * pathWidth;
				// u is the key time and v is the distance so far times uvTile, both multiplied by
				// paveDir, so they turn negative when paving runs the other way.
				uvs[v] = new Vector2(roadShape.keys[shapeKey].time, lengthTotal*paveProps.uvTile)*paveProps.paveDir;
				height = roadShape.keys[shapeKey].value*paveProps.roadShapeYcoef;
			}
			
			// Copy marker position after each loop on closed loops
			if (spline.Loop && v >= verts.Length-shapeVerts){
				ptMain = points[0];
				markerTF.transform.rotation = origRot;
			}
				
			verts[v] = ptMain+(dist*markerTF.right);
            verts[v] += markerTF.up*height;
			verts[v] -= markerTF.right*distBtwn/2.0f;
			
			if (vNext == 0){
				shapeKeyPt++;
				
				if (shapeKeyPt < points.Length){
					float percAlongPath = (float)shapeKeyPt/(float)points.Length;
					ptMain = points[shapeKeyPt];

                    // Calculate distance and add to total
                    posX = Vector3.Distance(ptMain, points[shapeKeyPt-1]);
                    float distAdded = posX;
					lengthTotal += distAdded;
					lengthForLamps += distAdded;

					if (isCollider && shapeKeyPt == points.Length-1){
						// Extends the last collider row one direction vector past the end,
						// matching the offset at the start.
						ptMain += spline.GetDirection(shapeKeyPt * step);
					}
						
					markerTF.position = ptMain;

					// lookAtPos2 is taken before LookAt, in the previous row's rolled frame.
					// Atan2(x, z)/PI therefore measures roughly how far the path turns from the
					// previous heading; a 90 degree right turn gives about 0.5.
					lookAtPos = ptMain+spline.GetDirection(shapeKeyPt * step);
					lookAtPos2 = markerTF.InverseTransformPoint(lookAtPos);
					markerTF.LookAt(lookAtPos);

					dir += Mathf.Atan2(lookAtPos2.x, lookAtPos2.z)/Mathf.PI;

                    // Banking accumulates the turn and is damped by 0.8 each row, so it follows
                    // recent curvature and fades on straights. For example, dir 0.5 with no
                    // further turn becomes 0.4, then 0.32.
                    dir *= 0.8f;
					markerTF.Rotate(0, 0, -dir*paveProps.bankingCoef);

                    // Create light posts (on the visible road's pass only, not on the two collider passes)
                    if (!isCollider && MapManager.s.zones.Length > 0 && MapManager.s.zones[paveProps.zoneID].lamps.Length > 0 && lengthForLamps > paveProps.lampDist){
						
						// lengthForLamps counts the distance since the last lamp. Past lampDist,
						// the zone's first lamp prefab is placed 1.1 road widths to the paveDir
						// side, faced toward the road, rotated -90 degrees and grounded.
						float lampSide = 1.1f;
                        GameObject lampPost = GameObject.Instantiate(MapManager.s.zones[paveProps.zoneID].lamps[0], markerTF.position+(markerTF.right*(float)paveProps.paveDir*paveProps.width*lampSide), Quaternion.identity);
                        lampPost.transform.LookAt(markerTF.position);
                        lampPost.transform.Rotate(0, -90, 0);
                        lampPost.transform.parent = paveProps.terrainManager.transform;
                        lengthForLamps = 0;
                        tm.setMeOnGround(lampPost);

					}
						
                    // Create races points
                    if (!isCollider && Game.playMode == PlayMode.Race){
						// Race waypoints are added only on the visible pass and only in Race mode,
						// one per spline point.
						Game.s.paths.addPoint(markerTF.position, Quaternion.LookRotation(markerTF.forward));
					}
				}else{
					// Add left over dist from last point
					lengthTotal += posX;
				}
			}
				
		}
		//---


		if (paveProps.paveDir == 1){
			// Records the final bank at the edge opposite the one written before the sweep, where
			// the next tile along can read it.
			tm.edgeBankingAngles[0] = dir;
		}else{
			tm.edgeBankingAngles[1] = dir;
		}

        // Assign triangles
        int quadIndexZ = -1;
		int quadIndexX = 0;

		int triID = 0;
		int vert = 0;

		int triQuad = 0;

		int v2 = 1;
		int v3 = shapeVerts;
		int v4 = shapeVerts+1;
		int i=0;
		for (i=0; i<meshTris.Length; i++){
				
			int modTri = i%3;
			// modQuad is read after the previous triangle's triID increment, so each triangle's
			// second and third indices use its own parity.
			int modQuad = (triID%2);
				
			if (modTri == 0){

				if (triID%((shapeVerts-1)*2) == 0){
					quadIndexZ++;
					quadIndexX = 0;
				}else{
					if (modQuad == 0){
						quadIndexX++;
					}
				}
				triID++;
				triQuad = quadIndexZ*shapeVerts+quadIndexX;
				v3 = triQuad+shapeVerts;
				v2 = triQuad+1;
				v4 = v3+1;
					
				meshTris[i] = triQuad;
					
			}else if (modTri == 1){
				if (modQuad == 0){
					meshTris[i] = v3;
				}else{
					meshTris[i] = v4;
				}
			}else if (modTri == 2){
				if (modQuad == 0){
					meshTris[i] = v4;
				}else{
					meshTris[i] = v2;
				}
			}
		}

		mesh.vertices = verts;
		mesh.triangles = meshTris;
        mesh.RecalculateNormals();
		coll.sharedMesh = mesh;
		Color32[] vertColorsArray = new Color32[mesh.vertexCount];
        for(int v = 0; v < vertColorsArray.Length; v++){
        	// Every road vertex is coloured red, the same colour createIntersection gives its
        	// decal vertices.
        	vertColorsArray[v] = new Color32(255, 0, 0, 0);
        }
        mesh.colors32 = vertColorsArray;

		if (!isCollider){
			// Assign uvs
            mesh.uv = uvs;
			TangentSolver(mesh);

            meshRen.material = roadMat;
			meshRen.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			MeshRenderer meshColHide = go.GetComponent<MeshRenderer>();
			meshColHide.enabled = false;
		}

        return coll;
	}

	/// <summary>
	/// Computes per-vertex tangents from UV gradients. For each triangle it solves the edge vectors
	/// against their UV differences for the directions of rising u (sdir) and rising v (tdir), then
	/// adds these to all three vertices. Each summed u direction is then orthonormalized against
	/// the normal. w is set to -1 or 1 depending on whether normal × tangent points against or
	/// along the summed v direction.
	/// </summary>
	void TangentSolver(Mesh _mesh)
	{
		int vertexCount = _mesh.vertexCount;
		Vector3[] vertices = _mesh.vertices;
		Vector3[] normals = _mesh.normals;
		Vector2[] texcoords = _mesh.uv;
		int[] triangles = _mesh.triangles;
		int triangleCount = triangles.Length / 3;
		Vector4[] tangents = new Vector4[vertexCount];
		Vector3[] tan1 = new Vector3[vertexCount];
		Vector3[] tan2 = new Vector3[vertexCount];
		int tri = 0;
		for (int i = 0; i < triangleCount; i++)
		{
			int i1 = triangles[tri];
			int i2 = triangles[tri + 1];
			int i3 = triangles[tri + 2];

			Vector3 v1 = vertices[i1];
			Vector3 v2 = vertices[i2];
			Vector3 v3 = vertices[i3];

			// The Vector2 UVs convert to Vector3 with z = 0; only x and y are read.
			Vector3 w1 = texcoords[i1];
			Vector3 w2 = texcoords[i2];
			Vector3 w3 = texcoords[i3];

			float x1 = v2.x - v1.x;
			float x2 = v3.x - v1.x;
			float y1 = v2.y - v1.y;
			float y2 = v3.y - v1.y;
			float z1 = v2.z - v1.z;
			float z2 = v3.z - v1.z;

			float s1 = w2.x - w1.x;
			float s2 = w3.x - w1.x;
			float t1 = w2.y - w1.y;
			float t2 = w3.y - w1.y;

			// r is the reciprocal of the UV determinant. A triangle with zero UV area makes it
			// infinite.
			float r = 1.0f / (s1 * t2 - s2 * t1);

			Vector3 sdir = new Vector3((t2 * x1 - t1 * x2) * r, (t2 * y1 - t1 * y2) * r, (t2 * z1 - t1 * z2) * r);
			Vector3 tdir = new Vector3((s1 * x2 - s2 * x1) * r, (s1 * y2 - s2 * y1) * r, (s1 * z2 - s2 * z1) * r);

			tan1[i1] += sdir;
			tan1[i2] += sdir;
			tan1[i3] += sdir;

			tan2[i1] += tdir;
			tan2[i2] += tdir;
			tan2[i3] += tdir;

			tri += 3;
		}

		for (int i = 0; i < vertexCount; ++i)
		{
			Vector3 n = normals[i];
			Vector3 t = tan1[i];
			// OrthoNormalize normalizes n and removes from t its component along n, leaving a unit
			// tangent in the surface plane.
			Vector3.OrthoNormalize(ref n, ref t);

			tangents[i].x = t.x;
            tangents[i].y = t.y;
            tangents[i].z = t.z;

			tangents[i].w = (Vector3.Dot(Vector3.Cross(n, t), tan2[i]) < 0.0f) ? -1.0f : 1.0f;
		}

		_mesh.tangents = tangents;
	}
}
}
