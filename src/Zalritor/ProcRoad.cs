/*
 * Builds procedural roads on terrain tiles in one of three layouts chosen by MapManager.roadType:
 * a single strip per tile that joins the tiles above and below (infinite), a closed loop around
 * the tile centre (circuit), or a grid of connected intersections (city). paveRoads starts a
 * coroutine that waits for the tile's terrain to become active and then dispatches to the matching
 * pave method. In every layout, a BezierSpline's key points are computed in terrain-local space
 * and handed with the inspector settings to RoadPave through a RoadPaveProps bundle. City building
 * chains intersections through the shared prevIsect field, and RoadEditor reuses that chain so
 * each mouse click links a new intersection to the last one. Awake must set the ProcRoad.s
 * singleton, and Start must find MapManager.s and create roadPave, before any paving runs.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Zalritor
{
	/// <summary>
	/// Singleton road builder whose inspector fields are copied into RoadPaveProps by
	/// getRoadPaveProps for every road it paves.
	/// </summary>
	[RequireComponent(typeof(MapManager))]
	public class ProcRoad : MonoBehaviour
	{
		public bool debugMode;
        public bool useExperimentalRoadProxyRaycasting;
		public Material debugMat;

        /// <summary>
        /// paveCircuit uses 1 - curviness as the lower bound of each random anchor radius and 0.9
        /// as the upper bound, so 0.6 gives radii between 0.4 and 0.9 of half the tile size.
        /// </summary>
        [Range(0f, 0.9f)]
        public float curviness = 0.6f;
        public float roadProxyCastingPrecision = 0.02f;
        public float roadShapeYcoef = 10;
		public float width = 100; // width of the road
		public float minimumHeightAboveWater = 10;
		public float softShoulderWidthCoef = 8;
		public float hardShoulderWidthCoef = 1.5f;
		public float bankingCoef = 100;
		public float uvTile = 0.04f;
		public float lampDist = 128;
		public int isectSteps = 32;
		public int   splineMeshSteps = 16;
		/// <summary>
		/// connectIntersections adds four keys by hand, so this value sets the key spacing
		/// (distance / (n - 1)), the sample parameters for building heights and the number of path
		/// nodes.
		/// </summary>
		int totalSplineKeys = 4;
		[Space(20)]
		[HideInInspector]
		public bool editMode;
		public Material roadMat;
		public Material roadMatIntersect;
		[HideInInspector]
		public Dictionary<Vector3, Intersection> intersections = new Dictionary<Vector3, Intersection>();
		public AnimationCurve roadShape;
		public AnimationCurve softShoulderBlend;
		public AnimationCurve roadTextureBlend;
		public static ProcRoad s;
		RoadPave roadPave;
		MapManager mapManager;
		int hres;
		int worldSize;
		float ratio;
		Vector3 finalGoal;
		int cSeg;
		/// <summary>
		/// Base point count for circuits; paveCircuit rounds a local copy up to a multiple of three
		/// and adds one closing point.
		/// </summary>
		int circuit_TotalSplinePoints = 24;
		float splineKeyDist;
		[HideInInspector]
		public	bool hasSetCarPos;
		/// <summary>
		/// The most recently placed intersection; placeIsectAt connects each new intersection to
		/// it, and paveCity resets it at the start of each column.
		/// </summary>
		Intersection prevIsect;
		#region MonoBehaviour
		/// <summary>
		/// Flags the tile as holding a road and as busy before the coroutine starts, because the
		/// paving itself waits for the terrain.
		/// </summary>
		public void paveRoads(TerrainManager terrainManager) {
			terrainManager.containsRoad = true;
			terrainManager.isBusyBuilding = true;
			StartCoroutine (buildRoadsWhenReady(terrainManager));
		}

		/// <summary>
		/// Polls every 0.1 s until the terrain GameObject is active, then runs the pave method for
		/// the current road type; any other road type paves nothing.
		/// </summary>
		IEnumerator buildRoadsWhenReady(TerrainManager terrainManager) {
			if(terrainManager == null) {
				Debug.LogError("OOPS! buildRoadsWhenReady: terrainManager is null");
			}

			while (!terrainManager.terrain.gameObject.GetActive()) {
				yield return new WaitForSeconds (0.1f);
				if (terrainManager == null) { //this happens when the map is rebuilt
					print("No chance to build roads on terrain!");
					yield break;
				}
			}

			switch (mapManager.roadType) {
				case RoadType.Infinite: 
				{
					print("RoadType.Infinite: paveInfiniteRoadSeg");
					paveInfiniteRoadSeg (terrainManager);
					break;
				}
				case RoadType.Circuit:  
				{	
					print("RoadType.Circuit: paveCircuit()");
					paveCircuit (terrainManager);
					break;
				}
				case RoadType.City:  
				{
					print("RoadType.City: paveCity");
					paveCity (terrainManager);
					break;
				}
			}
		}

		/// <summary>
		/// Registers the singleton in Awake so that other components' Start methods can already
		/// reach ProcRoad.s.
		/// </summary>
		public void Awake() {
			s = this;
			
        }

        /// <summary>
        /// Disables this component when there is no MapManager singleton, so none of the paving
        /// state is created.
        /// </summary>
        public void Start() {
			mapManager = MapManager.s;
			if(!mapManager) { this.enabled = false; return; }

			splineKeyDist = mapManager.gridSize;
			roadPave = new RoadPave ();
			roadPave.roadMat = roadMat;

			//fix roadShape: mirror end of road and smooth out middle?
			List<Keyframe> newKeysSafe = new List<Keyframe>();
			foreach (Keyframe roadKey in roadShape.keys) {
				if (roadKey.time < 0.5f) {
					newKeysSafe.Add (roadKey);
					newKeysSafe.Add (new Keyframe(1f - roadKey.time, roadKey.value));
				}
			}
			// Evaluated before the keys are replaced, so the middle key takes the height of the
			// original curve at 0.5.
			newKeysSafe.Add (new Keyframe(0.5f, roadShape.Evaluate(0.5f)));
			roadShape.keys = newKeysSafe.ToArray();

			RoadEditor re = GetComponent<RoadEditor>();
			// Edit mode is on only when a RoadEditor is attached and its static isActive flag is
			// already true.
			if(re!=null && RoadEditor.isActive) {
				editMode = true;
			}
		}

		/// <summary>
		/// Called only by RoadType.city which generates roads by intersections.
		/// </summary>
		public void paveCity(TerrainManager terrainManager) {
			Vector3 center = terrainManager.terrain.GetPosition() + terrainManager.terrain.terrainData.size * 0.5f;
			// The grid starts two grid cells in from the terrain corner; y is replaced with the
			// terrain height for each point.
			Vector3 startPos = terrainManager.terrain.GetPosition() + Vector3.one * MapManager.s.gridSize * 2;
            Vector3 pos = startPos;
			int isectStepX = isectSteps;
			int isectStepZ = isectSteps;
			Intersection firstInRow = null;
			// Intersections are two grid cells apart, so isectSteps 32 tries 32 x 32 = 1024
			// points.
			float skipCheckSize = MapManager.s.gridSize * 2 * 1f;

			//default:build from corner of every tilePos
			for(int px=0; px < isectStepX; px ++) {
				for(int pz=0; pz < isectStepZ; pz ++) {
					pos = startPos + new Vector3(px, 0, pz) * skipCheckSize;
					pos.y = terrainManager.getHeightAt(pos);

					// At the start of each new column, prevIsect goes back to the first
					// intersection of the previous column. The column's first point therefore
					// links sideways along x, and the later points chain along z: (1,0) joins
					// (0,0), then (1,1) joins (1,0).
					if(px > 0 && pz == 0) {
						prevIsect = firstInRow;
					}
                    
					// Points that already hold a map node are skipped and do not change the chain.
					if(!MapManager.s.nodeExistsAt(pos)) {
						placeIsectAt(pos, terrainManager, false); 
                        // placeIsectAt has just set prevIsect to the new intersection, which
                        // becomes the anchor for the next column.
                        if (pz == 0) { firstInRow = prevIsect; }

					}

					pos.y = terrainManager.getHeightAt(pos);
				}
			}

			// Buildings queued by connectIntersections are built once, after every road on the
			// tile; terrain heights and paint are then applied in a single pass.
			if (MapManager.s.buildingsEnabled) terrainManager.constructQueuedBuildings();
			updateTerrain(terrainManager);

            MonoBehaviour.print("CITY is ready to be visible!");
			terrainManager.finishedPavingRoads();
			
			// The car is placed only for the first city built, on the first intersection in the
			// dictionary's enumeration order.
			if(!hasSetCarPos) {
				if(intersections.Count > 0) {
					MonoBehaviour.print("Placing Player Car on Intersection [0]");
					Game.s.client.drivingCar.tf.position = intersections.ElementAt(0).Value.pos + Vector3.up*5;
					Game.s.client.drivingCar.rb.constraints = RigidbodyConstraints.None;
				}
				hasSetCarPos = true;
			}
		}

		/// <summary>
		/// Rejects a link to a point that differs from prevIsect in both x and z, returning null
		/// and leaving prevIsect unchanged. The editor passes doUpdateTerrain true for each click,
		/// while paveCity passes false and updates the terrain once at the end.
		/// </summary>
		public Intersection placeIsectAt(Vector3 pos, TerrainManager terrainManager, bool doUpdateTerrain) {
			if(prevIsect != null && prevIsect.pos.x != pos.x && prevIsect.pos.z != pos.z) {
				MonoBehaviour.print("TODO: DIAGONAL-MESH-PROC NOT YET SUPPORTED: " + prevIsect.pos + " cannot connect to: " + pos);
				return null;
			}

            Intersection isect = buildNewIntersection(pos, terrainManager, prevIsect);
            if (isect != null) {
                if (doUpdateTerrain) {
                    updateTerrain(isect.terrainManager);
                }
                prevIsect = isect;
                return isect;
            }

            return null;
        }

        /// <summary>
        /// Order matters: heights are fixed, written into the terrain data, and only then are the
        /// road painted and trees planted.
        /// </summary>
        void updateTerrain(TerrainManager tm) {
            tm.applySolidHeights(false);
            tm.applyHeightsToTerrainData();
            tm.paintRoadAndPlantTrees();
        }

        /// <summary>
        /// Reuses an existing intersection at the same x and z instead of creating a duplicate, and
        /// returns null when that intersection is connectFrom itself. A new intersection is
        /// registered and its mesh created before any connection is made.
        /// </summary>
        public Intersection buildNewIntersection(Vector3 isectPos, TerrainManager terrainManager, Intersection connectFrom = null) {
			Intersection shared = null;
			if(isectExistsAt(isectPos)) {

				shared = intersections [isectPos.ClampY0()];

				if(shared == connectFrom) { 
					MonoBehaviour.print("Cannot connect new intersection to itself!");
					return null; 
				}
			} else {
				shared = new Intersection (isectPos, terrainManager, width, roadShape, roadShapeYcoef, roadMatIntersect);

				addIntersection (shared);
				roadPave.createIntersection(shared);
			}

			if(connectFrom != null) {
				connectIntersections (shared, connectFrom);
			}

			return shared;
		}

		/// <summary>
		/// Connects the intersections.  Builds spline from pivot to pivot (actual pos's) but snaps the ends 
		/// </summary>
		/// <param name="A">A.</param>
		/// <param name="B">B.</param>
		public void connectIntersections(Intersection A, Intersection B) {
			// Each addConnection returns the side on which the other intersection lies; these
			// sides are used below to attach the finished road mesh.
			MapNode.Dir A_dir = A.addConnection (B);
			MapNode.Dir B_dir = B.addConnection (A);
			roadPave.roadMat = roadMat;
			roadPave.createIntersection(A);
			roadPave.createIntersection(B);
			TerrainManager terrainManager = A.terrainManager;
			// Spline keys are in terrain-local space, so the terrain position is subtracted from
			// both ends.
			Vector3 tPos = terrainManager.terrain.GetPosition();
			BezierSpline spline = terrainManager.terrain.gameObject.AddComponent<BezierSpline> ();
			spline.init (totalSplineKeys, totalSplineKeys, BezierControlPointMode.Free);

			List<Vector3> keys = new List<Vector3>();
			Vector3 fromPos = A.pos - tPos;
			Vector3 toPos = B.pos - tPos;
			// Ends are pulled in by half the road width along the horizontal A-to-B axis, so the
			// road runs between the intersections' edges. Example: local A.x 0, B.x 400 and width
			// 100 give ends at 50 and 350, offset 100, and keys at 50, 150, 250 and 350.
			Vector3 axis = (toPos.ClampY0() - fromPos.ClampY0()).normalized;
			toPos = toPos - axis * this.width * 0.5f;
			fromPos = fromPos + axis * this.width * 0.5f;
			Vector3 splineAxis = (toPos - fromPos).normalized;
			Vector3 splineKey = fromPos;
			float distBetwnIsect = Vector3.Distance(fromPos, toPos);
			float offset = distBetwnIsect / (totalSplineKeys - 1);
			splineKey = fromPos;
			keys.Add (splineKey);
			splineKey += splineAxis * offset;
			// The inner keys copy the height of their nearest end, so the road leaves each
			// intersection level.
			splineKey.y = fromPos.y;
			keys.Add (splineKey);
			splineKey = toPos - splineAxis * offset;
			splineKey.y = toPos.y;
			keys.Add (splineKey);
			splineKey = toPos;
			keys.Add (toPos);
			spline.keyPoints = keys.ToArray ();


			// Adds one path node every grid cell from A's centre along the axis, starting with p =
			// 0 at A itself.
			for(int p =0; p<totalSplineKeys; p++) {
				Vector3 isectPos = A.pos + axis * (MapManager.s.gridSize*p);
				MapManager.s.addMapNode (
					new MapRoadPath(isectPos)
				);


				if(p > 0) {
					Vector3 perpAxis = Vector3.zero;
					// Buildings go on a random side perpendicular to the road: left or right for
					// roads along z, forward or back for roads along x.
					if(splineAxis.z!=0) {
						perpAxis = (Random.value>0.5)?Vector3.left:Vector3.right;
					} else if(splineAxis.x!=0) {
						perpAxis = (Random.value>0.5)?Vector3.forward:Vector3.back;
					}
					Vector3 buildPos = isectPos + perpAxis * MapManager.s.gridSize;
					// Samples the spline at p / totalSplineKeys (0.25, 0.5 and 0.75 for four
					// keys), so the building and its path node sit at road height.
					Vector3 splineKeyPos = spline.GetPoint(1f/totalSplineKeys * p);
					buildPos.y = splineKeyPos.y;
					Vector3 pathPos = isectPos;
					pathPos.y = buildPos.y;

					// A building is queued only if its cell has no node, using a random building
					// index from the tile zone's list.
					if (!MapManager.s.nodeExistsAt (buildPos)) {
						int idNum = Random.Range(0, terrainManager.tp.zone.buildings.Length);
						MapBuilding building = new MapBuilding (buildPos, pathPos, idNum, terrainManager);
						terrainManager.queueConstructBuilding (building);
					}
				}
			}

			RoadPaveProps roadPaveProps = getRoadPaveProps (terrainManager, spline);
			GameObject roadObj = roadPave.createIsectRoad (roadPaveProps);
			// The same road object is registered on the matching side of both intersections.
			A.replaceConnectedRoad(A_dir, roadObj);
			B.replaceConnectedRoad(B_dir, roadObj);
			roadObj.GetComponent<MeshRenderer> ().enabled = true;
		}

		/// <summary>
		/// Copies the inspector settings into a fresh bundle; connectedTerrains starts as null, and
		/// callers set it and the other per-road fields afterwards.
		/// </summary>
		RoadPaveProps getRoadPaveProps(TerrainManager terrainManager, BezierSpline spline) {
			RoadPaveProps rp = new RoadPaveProps ();
			rp.terrainManager = terrainManager;
			rp.spline = spline;
			rp.splineSteps = splineMeshSteps;
			rp.width = width;
			rp.wideShoulderCoef = softShoulderWidthCoef;
			rp.hardShoulderCoef = hardShoulderWidthCoef;
			rp.roadShape = roadShape;
			rp.bankingCoef = bankingCoef;
			rp.uvTile = uvTile;
			rp.roadShapeYcoef = roadShapeYcoef;
			rp.lampDist = lampDist;
			rp.connectedTerrains = null;
			return rp;
		}

		public bool isectExistsAt (Vector3 pos) {
			return intersections.ContainsKey (pos.ClampY0()); //roads only exist on zero-plane
		}

		/// <summary>
		/// A duplicate position only prints a message, and nothing is connected in that case;
		/// otherwise the intersection is registered here and in MapManager before any connection is
		/// made.
		/// </summary>
		public void addIntersection(Intersection isect, Intersection connectFrom = null) {
			if(isectExistsAt (isect.pos)) {
				MonoBehaviour.print ("Already added:" + isect.pos);
				if(connectFrom != null) {
					MonoBehaviour.print("Still need to connect intersections?");
				}
				return;
			}

			intersections.Add (isect.pos.ClampY0(), isect);
			MapManager.s.addMapNode (isect);

			if(connectFrom != null) {
				connectIntersections (isect, connectFrom);
			}
		}

		/// <summary>
		/// Paves one road per tile running along z from the bottom edge to the top edge, matched to
		/// its neighbours above and below.
		/// </summary>
		public void paveInfiniteRoadSeg(TerrainManager terrainManager) {
			if(terrainManager == null) {
				Debug.LogError("paveInfiniteRoadSeg: terrainManager is NULL!");
				return;
			}

			Vector3 centerPoint = new Vector3();
			Vector3 topPoint = terrainManager.lowestTopPoint; //use lowest points to conform to floor
			Vector3 botPoint = terrainManager.lowestBottomPoint;
			// Despite its name, this is a third of the tile depth and serves as the z offset of
			// the inner control points; a 900-deep tile gives 300.
			float  roadWidth = terrainManager.terrain.terrainData.size.z/3f;
            int paveDir = 1;

			TerrainManager topNbr = mapManager.getTerrainManagerAtTilePos(new TilePos(terrainManager.tilePos.x, terrainManager.tilePos.z+1));
            TerrainManager botNbr = mapManager.getTerrainManagerAtTilePos(new TilePos(terrainManager.tilePos.x, terrainManager.tilePos.z-1));

            //Fill gaps between infinite mapbuilder rds.  By default new rds will pave inwards to an empty neighbour
			if(botNbr != null) { //if road exists on botNbr, start here...
				terrainManager.bottomRoadPos = botNbr.topRoadPos;
				terrainManager.bottomRoadPos.z = 0;
			}
			if(topNbr != null) {
				terrainManager.topRoadPos = topNbr.bottomRoadPos;
				terrainManager.topRoadPos.z = terrainManager.terrain.terrainData.size.z;
			} else {
				terrainManager.topRoadPos = topPoint;
			}

            // Paving runs top-down only when the tile above has a road and the one below does not.
            if (botNbr == null && topNbr != null) {
                paveDir = -1;
            }

            TerrainManager[] nbrs = new TerrainManager[MapNode.ConnectionDirs.Length];
			nbrs [0] = topNbr;
			nbrs [1] = botNbr;

			//Calc road geometry
			BezierSpline spline = terrainManager.gameObject.AddComponent<BezierSpline> ();
			spline.init(4, splineMeshSteps, BezierControlPointMode.Free);
            // A zero vector counts as unset, so the lowest edge point is used instead.
            if (paveDir == 1) {
				if(terrainManager.bottomRoadPos.magnitude>0) {
					centerPoint = terrainManager.bottomRoadPos;
				} else {
					centerPoint = botPoint;
				}
			} else { //paveDir == -1
				roadWidth *= -1;
				if(terrainManager.topRoadPos.magnitude>0) {
					centerPoint = terrainManager.topRoadPos;
				} else {
					centerPoint = topPoint;
				}
			}
			// Four keys are built: the start, the start moved roadWidth along z, the end moved
			// back by roadWidth, and the end. For paveDir 1 on a 900-deep tile, the z values are
			// 0, 300, 600 and 900; for paveDir -1, roadWidth is negative and the inner keys move
			// the other way.
			List<Vector3> keys = new List<Vector3>();
			keys.Add (centerPoint);
			centerPoint.z+=roadWidth;
			keys.Add (centerPoint);

            if (paveDir == 1) {
                centerPoint = terrainManager.topRoadPos;
            } else {
                centerPoint = terrainManager.bottomRoadPos;
            }
            centerPoint.z-=roadWidth;
			keys.Add (centerPoint);
			centerPoint.z+=roadWidth;
			keys.Add (centerPoint);

			// Keeps every key at least minimumHeightAboveWater above the water level and no higher
			// than the terrain's height range.
			if(minimumHeightAboveWater>0) {
				for(int ctrl=0; ctrl<keys.Count; ctrl++) {
					Vector3 v3 = keys[ctrl];
					float newY = Mathf.Clamp(v3.y, Game.s.waterY + minimumHeightAboveWater, terrainManager.terrain.terrainData.size.y);
					keys[ctrl] = new Vector3(keys[ctrl].x, newY, keys[ctrl].z);
				}
			}

			spline.keyPoints = keys.ToArray();
			RoadPaveProps roadPaveProps = getRoadPaveProps(terrainManager, spline);
			roadPaveProps.stretchWidthInfluence = 0.2f;
			roadPaveProps.connectedTerrains = nbrs;
            roadPaveProps.paveDir = paveDir;
			// RoadPave builds the mesh as a coroutine, so it is not finished when this method
			// returns.
			StartCoroutine(roadPave.createRoad(roadPaveProps));

		}

		/// <summary>
		/// Builds a closed loop around the tile centre, with random anchor radii and
		/// terrain-following heights.
		/// </summary>
		public void paveCircuit(TerrainManager terrainManager) {
			Vector3 center = terrainManager.terrain.terrainData.size / 2f; // in the tile's own space, as the spline's points
			float verticesPerUnit = 0.9f; //greatest "depth" of road into another terrain
			float smoothness = 0.95f; //smoothness of height transitions
			float minAlt = 10f;
			float roundness = 1f - this.curviness; //round off segments

			BezierControlPointMode cpm = BezierControlPointMode.Aligned;
			GameObject go = terrainManager.terrain.gameObject;
			roadPave.roadMat = roadMat;
			//setup spline

			BezierSpline spline = go.AddComponent<BezierSpline> ();
			int circuit_TotalSplinePoints = this.circuit_TotalSplinePoints; // counted afresh for each circuit, so every tile's circuit gets as many points
			// Rounds up to a multiple of three and then adds a closing point: 24 becomes 25, and
			// 25 becomes 28.
			while(circuit_TotalSplinePoints % 3 != 0) {//ceil to modulo3
				circuit_TotalSplinePoints++;
			}
			circuit_TotalSplinePoints++; //ceil to closed loop

			Vector3 ctrl = Vector3.zero;
			List<Vector3> cVerts = new List<Vector3> ();

			// With a terrainSize of 1024, dist is 460.8 and the spline has 230 mesh steps.
			float dist = (mapManager.terrainSize / 2f) * verticesPerUnit;
			int spSteps = ((int)dist) / 2;
			spline.init(circuit_TotalSplinePoints, spSteps, cpm);
			spline.Loop = true;
			float minH = 0;
			float maxH = 0;
			float distMod = 0;
			float prevDistMod = 0;
			for (int p = 0; p < (circuit_TotalSplinePoints-1); p++) {
				// Points lie on a circle of radius dist around half the tile size (dist / 0.9 is
				// half the terrainSize), and p sets the angle.
				float spPct = ((((float)p)*Mathf.PI*2f)/((float)circuit_TotalSplinePoints-1f));
				float xPos = ((dist/verticesPerUnit)-(Mathf.Sin(spPct)*dist));
				float yPos = ((dist/verticesPerUnit)-(Mathf.Cos(spPct)*dist));
				ctrl = new Vector3(xPos, maxH, yPos);
				// Each third point is an anchor: it is moved to a random radius that is smoothed
				// toward the previous one, and its height is sampled from the terrain. Handle
				// points keep the previous anchor's height through maxH.
				if(p%3 == 0) {//pts for "straight aways"
					Vector3 dir = ctrl - center;
					Vector3 dirNorm = dir.normalized;
					distMod = Random.Range(roundness, verticesPerUnit);
					if(prevDistMod == 0) { prevDistMod = distMod; }
					// Moves 60% of the way to the new radius: a previous 0.5 and a new 0.8 give
					// 0.68.
					distMod = Mathf.Lerp(prevDistMod, distMod, 0.6f);
					prevDistMod = distMod;
					ctrl = center + dirNorm * distMod * mapManager.terrainSize/2f;
					maxH = terrainManager.getHeightAt(ctrl + terrainManager.terrain.GetPosition());
					if(minH == 0) { minH = maxH; }
					// Keeps 95% of the new height and 5% of the previous anchor's height, with a
					// floor of minAlt.
					maxH = Mathf.Lerp(minH, maxH, smoothness);
					if(maxH < minAlt) { maxH = minAlt; }
					minH = maxH;
					ctrl.y = maxH;
				}
				cVerts.Add (ctrl);
			}
			// The last point repeats the first, which closes the loop.
			cVerts.Add(cVerts[0]);
			// Each handle keeps its angle but takes its anchor's radius and height: v % 3 == 1
			// follows the anchor before it, and v % 3 == 2 the one after it.
			for(int v=1; v<cVerts.Count-1; v++) {
				if(v%3==1) {
					cVerts[v] = (cVerts[v] - center).normalized * (cVerts[v-1] - center).magnitude;
					cVerts[v] += center;
					cVerts[v] = new Vector3(cVerts[v].x, cVerts[v-1].y, cVerts[v].z);
				} else if(v%3==2) {
					cVerts[v] = (cVerts[v] - center).normalized * (cVerts[v+1] - center).magnitude;
					cVerts[v] += center;
					cVerts[v] = new Vector3(cVerts[v].x, cVerts[v+1].y, cVerts[v].z);
				}
			}

			if(minimumHeightAboveWater>0) {
				for(int v=0; v<cVerts.Count; v++) {
					float newY = Mathf.Clamp(cVerts[v].y, Game.s.waterY + minimumHeightAboveWater, terrainManager.terrain.terrainData.size.y);
					cVerts[v] = new Vector3(cVerts[v].x, newY, cVerts[v].z);
				}
			}
			
			spline.keyPoints = cVerts.ToArray();
			if(cpm != BezierControlPointMode.Free) {
				// Each anchor (an index that is a multiple of three) is set again through
				// SetControlPoint when the control mode is not Free.
				for(int c=0; c<circuit_TotalSplinePoints; c++) {
					if (c%3==0) {
						spline.SetControlPoint(c, cVerts[c]);
					}
				}
			}

			RoadPaveProps roadPaveProps = getRoadPaveProps(terrainManager, spline);
			roadPaveProps.stretchWidthInfluence = 0.2f;
			StartCoroutine(roadPave.createRoad(roadPaveProps));
			// The tile is shown as soon as the road coroutine starts.
			terrainManager.setVisible (true);
		}

		#endregion MonoBehaviour
	}

	/// <summary>
	/// Top-down edit tool: it snaps the mouse hit to the grid, and each left click places an
	/// intersection chained to the last one through ProcRoad.placeIsectAt.
	/// </summary>
	[RequireComponent(typeof(MapManager))]
	public class RoadEditor : MonoBehaviour {

		/// <summary>
		/// Static so that ProcRoad.Start can read it without a reference to this component.
		/// </summary>
		public static bool isActive;
		public float camDist = 512;
		ProcRoad procRoad;
		GameObject toolObj;
		Renderer toolRenderer;
		Intersection prevIsect;
		float gridSize;

		void Start(){
			if(!MapManager.s) { enabled = false; return; }

			isActive = MapManager.s.startInEditMode;
			procRoad = GetComponent<ProcRoad>();
			gridSize = MapManager.s.gridSize;
			if(isActive) {
				MonoBehaviour.print("EDIT MODE!  (Set camera)");
			} else {
				// Removes itself when the map does not start in edit mode.
				Destroy(this);
				return;
			}
			 
			// The cursor cube is one grid cell wide and an eighth of a cell tall, and sits on
			// Ignore Raycast so the mouse ray passes through it.
			toolObj = GameObject.CreatePrimitive(PrimitiveType.Cube);
			float s = MapManager.s.gridSize;
			toolObj.transform.localScale = new Vector3(s, s/8f, s);
			toolObj.layer = LayerMask.NameToLayer("Ignore Raycast");
			toolRenderer = toolObj.GetComponent<Renderer>();
		}

		void Update() {
			if(!isActive) {
				return;
			}
			// Each frame the camera is placed at (camDist, 2 * camDist, camDist) and turned 90
			// degrees about x to look straight down.
			Camera.main.transform.position = new Vector3(camDist, camDist * 2, camDist);
			Camera.main.transform.localRotation = Quaternion.identity;
			Camera.main.transform.Rotate(90,0,0);

			RaycastHit hit;
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			if(Physics.Raycast(ray, out hit, Mathf.Infinity)) {

				if(toolRenderer.enabled == false) { toolRenderer.enabled = true; }
				// Rounds to the nearest grid corner: with gridSize 64, a hit at x 100 becomes 132
				// - 4 = 128.
				Vector3 p = hit.point + new Vector3 (gridSize / 2, 0, gridSize / 2);
				p -= new Vector3 (p.x%gridSize, 0, p.z%gridSize);

				if(Input.GetMouseButtonDown(0)) {
					TerrainManager terrainManager = MapManager.s.getTerrainManagerAtWorldPos(p);
					if(terrainManager) {
						// The height is sampled only on a click, when the point is about to become
						// an intersection.
						p.y = terrainManager.getHeightAt(p);
						toolObj.transform.position = p;
                        procRoad.placeIsectAt(p, terrainManager, true);
					} else {
						MonoBehaviour.print("OOPS! no terrainManager exists at: " + p + " tilePos: " + MapManager.s.getTilePosAtWorldPos(p).v()); 
					}
				}
			} else {
				toolRenderer.enabled = false;
			}

		}
	}

	/// <summary>
	/// Settings bundle passed to RoadPave. getRoadPaveProps overwrites most defaults, while
	/// worldPos, zoneID, paveDir, stretchWidthInfluence and connectedTerrains keep theirs unless
	/// the caller sets them.
	/// </summary>
	public class RoadPaveProps {
		public TerrainManager terrainManager;
		public Vector3 worldPos = Vector3.zero;
		public float width = 10;
		public float hardShoulderCoef = 1.5f;
		public float wideShoulderCoef = 2f;
		public int splineSteps = 2;
		public AnimationCurve roadShape;
		public BezierSpline spline;
        public int paveDir = 1;
		public float bankingCoef = 100;
		public float uvTile = 0.04f;
		public float roadShapeYcoef = 10;
		public float lampDist = 128;
		public int zoneID; //desired building to construct on shoulder (if any)
		public float stretchWidthInfluence;
		public TerrainManager[] connectedTerrains;
	}
}
