/*
 * Runs the local player in a block-building level. Init binds the main camera to the player and,
 * in edit mode, fills a ten-slot tool inventory from the start blocks. Each frame Update handles
 * menu and cursor input, snaps the player position to the grid and calls stepEditMode.
 * stepEditMode casts a camera ray to aim a translucent tool ghost, place blocks or blueprints,
 * heat blocks with the ray effect, or reshape TerraGen terrain. FixedUpdate eases the ghost toward
 * the helper transform toolPosTF and records velocity for the freeze rollback in rayCheckFooting.
 * Inside a vehicle's entry trigger the player can build the craft from the current chunk or hand
 * control to it; init must run first, since setEditMode creates toolPosTF and the ghost.
 */
using System.Collections.Generic;
using UnityEngine;
using Zalritor;
using UnityEngine.UI;

namespace Renvofen
{
	public class UniPlayer : MonoBehaviour
	{

		/// <summary>
		/// Passed to setEditMode by init; while false, Update skips stepEditMode entirely.
		/// </summary>
		public bool editMode = true;
		/// <summary>
		/// True only when init finds an active TerraGen singleton; gates the sculpt keys and the
		/// "Renvofen" tag test on aim hits.
		/// </summary>
		private bool renvofenMode;
		
		// camera that the player looks through:
		public bool lockCamToPlayer = true;

		// editing
		public float toolRadius = 2.0f;
		/// <summary>
		/// Multiplied by Time.deltaTime when sculpting, so this is an amount per second.
		/// </summary>
		public float toolStrength = 1.0f; // speed of terrain deformation
		/// <summary>
		/// At 2 the ghost is scaled 2x1x2, aim x/z snap to even cells and each click places four
		/// blocks.
		/// </summary>
		[Range(1,2)]
		public int quantizeGrid = 1; // snap block positions to grid of 1x1 or 2x2
		/// <summary>
		/// Shows the enter, build and menu prompts.
		/// </summary>
		public Text txtPressKey;

		/// <summary>
		/// Used only as the wrap bound for Ctrl+scroll slot cycling; toolInventory is always built
		/// with 10 slots.
		/// </summary>
		[HideInInspector]
		public int maxInventory = 10;
		/// <summary>
		/// Rebuilt from startInventoryBlocks by setEditMode.
		/// </summary>
		[HideInInspector]
		public BlockType[] startInventoryTypes;
		/// <summary>
		/// Slot number n (1 to 10, as hotkeys and icons use) lives at index n-1; a slot counts as
		/// empty when null or of type none.
		/// </summary>
		[HideInInspector]
		public UniTool[] toolInventory;
		/// <summary>
		/// When terrain sculpting is disabled, setEditMode drops the first entry before building
		/// the inventory.
		/// </summary>
		public List<BlockObj> startInventoryBlocks;
		private int curToolSlotNum = 1;

		// tool ghost:
		public Material toolGhostMat;
		/// <summary>
		/// Destroyed and rebuilt by updateToolGhost on every tool change.
		/// </summary>
		private GameObject toolGhost;
		private Renderer toolGhostRenderer;
		/// <summary>
		/// Kept whenever the ghost material's color is switched between white (can place) and red
		/// (cannot).
		/// </summary>
		private float toolGhostAlpha = 0.45f;
		/// <summary>
		/// Applied to the first child of a blueprint ghost after its chunks are collapsed into it.
		/// </summary>
		[HideInInspector]
		public Vector3 curToolGhostOffsetPos = Vector3.zero;

		[HideInInspector]
		public BlockType curBlockType;
		/// <summary>
		/// 0 means auto-align to the aimed face; 1 to RotationTypes.Length selects
		/// RotationTypes[n-1].
		/// </summary>
		[HideInInspector]
		public int curRotationNum;
		/// <summary>
		/// Last rotation applied; reused when aiming at a floor or ceiling face.
		/// </summary>
		private int prevRotationNum = 1;

		public int aimRayDist = 64;
		/// <summary>
		/// Changes to either this or prevHitNorm between frames reset curRotationNum to auto.
		/// </summary>
		private Vector3 prevToolPosition = Vector3.zero;
		private Vector3 prevHitNorm = Vector3.zero;

		/// <summary>
		/// Player position with x and z rounded and y floored, recomputed each Update; e.g. (3.6,
		/// 2.9, -1.4) becomes (4, 2, -1).
		/// </summary>
		[HideInInspector]
		public Vector3 playerGridPos = Vector3.zero;
		/// <summary>
		/// Updated only while not frozen, so a freeze rolls the player back to the last good
		/// position.
		/// </summary>
		private Vector3 prevPos;

		private Transform tf;
		private Rigidbody rb;

		/// <summary>
		/// Hidden helper named "ptf" holding the target pose that FixedUpdate eases the ghost
		/// toward.
		/// </summary>
		private Transform toolPosTF;

		private Transform camTF;
		/// <summary>
		/// Local camera offset applied in init.
		/// </summary>
		public Vector3 camPos;

		[HideInInspector]
		public bool isInCar;
		/// <summary>
		/// Its position picks the chunk whose SuperWheels buildBlueprint moves onto the car.
		/// </summary>
		[HideInInspector]
		public Transform curDriverBlock;
		
		/// <summary>
		/// Stored only while not frozen, so unfreezing restores the speed from before the freeze.
		/// </summary>
		private Vector3 prevVel = Vector3.zero;

		private bool uniMenuOpen;

		/// <summary>
		/// Reparented to the camera in edit mode; while active (right mouse held) aiming heats
		/// blocks instead of placing them.
		/// </summary>
		public GameObject rayFX;

		/// <summary>
		/// Bit for the single layer the aim and footing rays test: UniShape in edit mode, Ground
		/// otherwise.
		/// </summary>
		private int layerMask;
		private float halfColliderHeight;

		private bool isFrozen;
		/// <summary>
		/// True only in frames where a sculpt input fired; reset at the start of each stepEditMode.
		/// </summary>
		[HideInInspector]
		public bool isSculpting;

		private UniCraft uc;

		private UniCanvas uniCanvas;
		private TerraGen terraGen;

		/// <summary>
		/// Set while the player is inside a vehicle's EntrySphere trigger, cleared on exit.
		/// </summary>
		private PlayerEntity entryCar;

		private Game g;

		/// <summary>
		/// Removes this component outside play levels and caches the scene objects later methods
		/// rely on.
		/// </summary>
		void Awake ()
		{
			g = FindObjectOfType<Game>();

			if( !g.isPlayLevel ) {
				Destroy(this);
				return;
			} 

			uc = FindObjectOfType<UniCraft>();
			uniCanvas = FindObjectOfType<UniCanvas>();

			tf = transform;
			rb = GetComponent<Rigidbody>();
		
			camTF = Camera.main.transform;
		}

		/// <summary>
		/// Keeps the component only on the game's client Player, then detects terrain mode,
		/// attaches the camera and applies the initial edit mode.
		/// </summary>
		public void init ()
		{
			if( g.client != GetComponent<Player>() ) {
				Destroy(this);
				return;
			}

			terraGen = TerraGen.s;
			if( terraGen != null && terraGen.isActiveAndEnabled ) {
				renvofenMode = true;
			}

			if( lockCamToPlayer ) {
				camTF.parent = tf;
			}
			camTF.localPosition = camPos;
			camTF.localRotation = Quaternion.identity;

			setEditMode(editMode);
		}

		/// <summary>
		/// Must run with true before any frame uses toolGhost or toolPosTF, since both are created
		/// here.
		/// </summary>
		public void setEditMode (bool active)
		{
			editMode = active;
			if( uniCanvas != null ) {
				uniCanvas.gameObject.SetActive(active);
			}

			if( active ) {
				// Used by rayCheckFooting to start its ray near the collider's bottom.
				if( GetComponent<CapsuleCollider>() ) {
					halfColliderHeight = GetComponent<CapsuleCollider>().height * 0.5f;
				} else if( GetComponent<SphereCollider>() ) {
					halfColliderHeight = GetComponent<SphereCollider>().radius;
				}

				if( !uc.terraGenSculptEnabled ) {
					startInventoryBlocks.Remove(startInventoryBlocks[0]);
				}

				int i = 0;
				// Copies only the types, so startInventoryTypes has one entry per remaining start
				// block.
				startInventoryTypes = new BlockType[startInventoryBlocks.Count];
				foreach( BlockObj bo in startInventoryBlocks ) {
					startInventoryTypes[i] = bo.type;
					i++;
				}

				toolPosTF = new GameObject().transform;
				toolPosTF.name = "ptf";
				toolPosTF.rotation = Block.RotationTypes[0];

				// Keeps the effect's local offset while moving it under the camera.
				Vector3 rayDelta = rayFX.transform.localPosition;
				rayFX.transform.parent = camTF;
				rayFX.transform.localPosition = rayDelta;
				rayFX.transform.localRotation = Quaternion.identity;

				updateInventory();

				// Reset to none so selectTool(1) sets a real tool; if slot 1 is empty the type
				// stays none.
				curBlockType = BlockType.none;
				selectTool(1);

				prevPos = tf.position;

				layerMask = 1 << LayerMask.NameToLayer("UniShape");
			} else  {
				layerMask = 1 << LayerMask.NameToLayer("Ground");
				print("layerMask=Ground");
			}
		}

		/// <summary>
		/// Rebuilds every slot from the start types and reloads blueprints, which runs after each
		/// build so new blueprints can show up.
		/// </summary>
		public void updateInventory ()
		{
			uniCanvas.init();
			
			// Fixed at ten slots; start types beyond ten are dropped, because addToInventory
			// returns false when full.
			toolInventory = new UniTool[10];
			for( int i = 0; i < startInventoryTypes.Length; i++ ) {
				addToInventory( new UniTool(startInventoryTypes[i]) );
			}

			uc.blueprintManager.loadBlueprints();
		}

		/// <summary>
		/// Only a collider named "EntrySphere" counts; its parent carries the vehicle's
		/// PlayerEntity.
		/// </summary>
		void OnTriggerEnter (Collider col)
		{
			if( !isInCar ) {

				if( col.name == "EntrySphere" ) {
					entryCar = col.transform.parent.GetComponent<PlayerEntity>();

					if( entryCar.isBuilt ) {
						txtPressKey.text = "Press 'E' to Enter Vehicle";
					} else {
						txtPressKey.text = "Press 'B' to Build Vehicle";
					}
				}
			}

		}

		void OnTriggerExit (Collider col)
		{
			if( !isInCar ) {

				if( col.name == "EntrySphere" ) {
					txtPressKey.text = string.Empty;
					entryCar = null;
				}
			} 
		}

		/// <summary>
		/// Blueprint slots get a ghost assembled from the blueprint's chunk; other tools clone the
		/// block prefab, and the ghost is then made non-solid and translucent.
		/// </summary>
		void updateToolGhost ()
		{
			Destroy(toolGhost);

			if( curBlockType == BlockType.blueprint ) {

				int ID = toolInventory[curToolSlotNum-1].ID;

				toolGhost = new GameObject("blueprint-" + ID);

				// Passing false builds the blueprint without committing it, so it can be collapsed
				// into the ghost object.
				uc.blueprintManager.makeBlueprint( ID, Vector3.zero, uc, false );

				// combine chunks:
				uc.chunkCollapseToPrefab(inChunk, toolGhost.transform, UniCraft.ChunkfabType.ToolGhost, false);

				toolGhost.transform.GetChild(0).localPosition = curToolGhostOffsetPos;

			} else {

				// Block types map to prefabs one below their enum value: type 1 uses
				// blockPrefabs[0].
				print("updateToolGhost:  Instantiate Prefab: " + uc.blockPrefabs[(int)curBlockType-1].name);

				toolGhost = Instantiate(uc.blockPrefabs[(int)curBlockType-1], tf.position, Quaternion.identity);

				if( toolGhost.GetComponent<Collider>() ) {
					toolGhost.GetComponent<Collider>().enabled = false;
				}

				if( toolGhost.GetComponent<Rigidbody>() ) {
					toolGhost.GetComponent<Rigidbody>().isKinematic = true;
				}

			}

			toolGhostRenderer = toolGhost.GetComponent<Renderer>();

			if( toolGhostRenderer == null ) {
				toolGhostRenderer = toolGhost.GetComponentInChildren<Renderer>();
				if( toolGhostRenderer ) {
					toolGhostRenderer.material = toolGhostMat;
				}
			}

			// Every child renderer gets the shared ghost material, so one color change tints the
			// whole ghost.
			Renderer[] rends = toolGhost.GetComponentsInChildren<Renderer>();
			foreach( Renderer r in rends ) {
				r.material = toolGhostMat;
			}
			
			// Colliders are turned off so the ghost never blocks the aim ray or the player.
			Collider[] cols = toolGhost.GetComponentsInChildren<Collider>();
			foreach( Collider c in cols ) {
				c.enabled = false;
			}

			if( quantizeGrid > 1 ) {
				toolGhost.transform.localScale = new Vector3(quantizeGrid, 1, quantizeGrid);
			}
			
			toolPosTF.position = toolGhost.transform.localPosition;
			toolPosTF.localRotation = toolGhost.transform.localRotation;
		}

		/// <summary>
		/// Beside an unbuilt vehicle it collapses the current chunk into the car, moves the wheels
		/// over and starts the car; elsewhere it saves the chunk as a new blueprint.
		/// </summary>
		void buildBlueprint ()
		{
			if( entryCar ) {
				if( entryCar.isBuilt ) return; // a built craft is not built again

				print("buildBlueprint:entryCar: " + entryCar.transform);
				uc.chunkCollapseToPrefab(inChunk, entryCar.tf, UniCraft.ChunkfabType.Car, true);

				// get SuperWheels from the driver's chunk tf, parent them to the car tf
				Chunk targetChunk = uc.chunkManager.getChunkContaining(curDriverBlock.position);
				// (a wheel block's SuperWheel waits inactive until it is on its car: it finds the car when it wakes)
				SuperWheel[] wheels = targetChunk.tf.GetComponentsInChildren<SuperWheel>(true);
				// the car's controller counts, drives and steers these wheels (those ahead of the seat steer)
				List<Offroad_Wheel> offroadWheels = new List<Offroad_Wheel>();
				// Each wheel is moved under the car and woken there; one more than 0.5 ahead along
				// the car's local z is flagged to steer.
				foreach( SuperWheel sw in wheels ) {
					sw.transform.parent = entryCar.tf;
					sw.gameObject.SetActive(true);
					offroadWheels.Add(new Offroad_Wheel { wheelCollider = sw.GetComponent<WheelCollider>(), Steering = sw.transform.localPosition.z > 0.5f });
				}
				OffroadCarController controller = entryCar.GetComponent<OffroadCarController>();
				if( controller != null ) controller.Wheels = offroadWheels.ToArray();

				entryCar.init();

				// Lifts the finished car 3 units so it does not start inside the ground.
				entryCar.transform.Translate(0, 3, 0);
				txtPressKey.text = "Press 'E' to Enter Vehicle";

			} else {

				Transform BPTF = new GameObject("Blueprint").transform;
				BPTF.parent = inChunk != null ? inChunk.transform : uc.worldTF; // (the player may stand where no chunk is)
				BPTF.transform.localPosition = Vector3.zero;

				uc.chunkCollapseToPrefab(inChunk, BPTF, UniCraft.ChunkfabType.Blueprint, true);
			}

			updateInventory();
		}

		/// <summary>
		/// Hands control to the built vehicle: this player object is switched off and a new Player
		/// on the car becomes the game's client.
		/// </summary>
		void enterCar ()
		{
			Destroy(toolGhost);

			isInCar = true;
			txtPressKey.text = string.Empty;

			// off before Player.init looks for the scene's PlayerEntity, so that it finds the car, not this one
			Camera.main.transform.parent = null;
			gameObject.SetActive(false);

			g.client = entryCar.gameObject.AddComponent<Player>();
			g.client.init(true, 0, 0, Game.chosenCarNum, false);
			uniCanvas.enterCar();

			entryCar.tf.GetComponent<CarCam>().enabled = true;
			g.cam.startCam(); // the chase camera (Player.init made it g.cam) opens its view and follows, as GameManager.startClient does
			
			uc.startTestMode();
		}

		/// <summary>
		/// Fills the first empty slot and reports its 1-based number to the canvas; returns false
		/// when all slots are full.
		/// </summary>
		public bool addToInventory (UniTool _uniTool)
		{
			for( int i = 0; i < toolInventory.Length; i++ ) {
				if( toolInventory[i] == null || toolInventory[i].blockType == BlockType.none ) {
					toolInventory[i] = _uniTool;
					uniCanvas.insertToolIcon(i+1, _uniTool);
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// keynum is 1-based; an empty slot leaves the current tool, rotation and ghost untouched.
		/// </summary>
		void selectTool (int keynum)
		{
			UniTool ut = toolInventory[keynum-1];
			if( ut == null || ut.blockType == BlockType.none ) {
				print("Tool not available!");
				return;
			}

			// A new tool always starts in auto-aligned rotation.
			curRotationNum = 0;

			uniCanvas.selectTool(keynum);
			
			curToolSlotNum = keynum;

			curBlockType = ut.blockType;
			updateToolGhost();
		}

		/// <summary>
		/// After terrain is raised this checks the player still has ground below; if ground exists
		/// only higher up the player is lifted, and with no ground at all the player is frozen at
		/// prevPos.
		/// </summary>
		void rayCheckFooting ()
		{
			// Starts one unit above the collider's bottom, so terrain grown just over the feet is
			// still caught.
			Ray r = new Ray(tf.position + Vector3.down * halfColliderHeight + Vector3.up, Vector3.down);
			RaycastHit hit = new RaycastHit();
			bool didHit = Physics.Raycast(r, out hit, Mathf.Infinity, layerMask);

			// check if no ground collision detected:
			if( !didHit ) {

				// check from distance above if ground is available:
				Ray r2 = new Ray(camTF.position + Vector3.up * 999999, Vector3.down);
				RaycastHit hit2 = new RaycastHit();
				bool didHit2 = Physics.Raycast(r2, out hit2, Mathf.Infinity, layerMask);

				if( didHit2 ) {
					// Moves up one unit per call; repeated sculpt frames keep lifting until the
					// footing ray hits again.
					tf.Translate(Vector3.up);

					if( isFrozen ) {
						isFrozen = false;
						print("UN-FREEZE 1");
						rb.velocity = prevVel;
					}

				} else {
					print("no geometry to place player!");
					rb.velocity = Vector3.zero;
					tf.position = prevPos;
					rb.position = prevPos;
					isFrozen = true;
					print("FREEZE");
				}
			} else if( isFrozen ) {
				isFrozen = false;
				print("UN-FREEZE 2");
			}
		}

		void FixedUpdate ()
		{
			if( uc == null ) {
				return;
			}

			if( editMode ) {
				// In FixedUpdate Time.deltaTime is the fixed step, so with 0.02 the ghost covers
				// 24% of the remaining gap each step.
				toolGhost.transform.position = Vector3.Lerp(toolGhost.transform.position, toolPosTF.position, Time.deltaTime * 12);
				toolGhost.transform.localRotation = Quaternion.Slerp(toolGhost.transform.localRotation, toolPosTF.localRotation, Time.deltaTime * 12);
			}

			if( !isFrozen ) {
				prevVel = rb.velocity;
			}
		}

		void Update ()
		{
			// Mouse buttons also count for Input.anyKey, so a click relocks the cursor unless the
			// menu is open.
			if( Input.anyKey && !isInCar ) {

				if( Input.GetMouseButtonDown(0) && !uniMenuOpen ) {
					Cursor.lockState = CursorLockMode.Locked;
					Game.setCursor(false);
				}

				if( uniCanvas != null ) {
					// Tab or backquote toggles the menu, freeing the cursor while it is open.
					if( Input.GetKeyDown(KeyCode.Tab) || Input.GetKeyDown(KeyCode.BackQuote) ) {
						uniMenuOpen = !uniMenuOpen;

						if( uniMenuOpen ) {
							Cursor.lockState = CursorLockMode.None;
							txtPressKey.text = "Press TAB to continue";
						} else {
							Cursor.lockState = CursorLockMode.Locked;
							txtPressKey.text = string.Empty;
						}
						
						Game.setCursor(uniMenuOpen);
					}
				}


			}

			if( uc == null ) {
				return;
			}

			if( Game.optionsMenuVisible ) {
				return;
			}

			if( uniMenuOpen ) {
				return;
			}

			// Editor only: Left Shift+C erases all blueprints.
			if( Application.isEditor ) {

				if( Input.GetKey(KeyCode.LeftShift) ) {

					if( Input.GetKeyDown(KeyCode.C) ) {
						uc.blueprintManager.eraseAllBlueprints();
					}
				}
			}

			playerGridPos = tf.position;
			playerGridPos.x = Mathf.RoundToInt(playerGridPos.x);
			playerGridPos.y = Mathf.FloorToInt(playerGridPos.y);
			playerGridPos.z = Mathf.RoundToInt(playerGridPos.z);

			if( editMode ) {
				stepEditMode();
			}

			if( !isFrozen ) {
				prevPos = tf.position;
			}

		}

		Chunk inChunk;
		public int3 inChunkPos = new int3(0,0,0);
		
		/// <summary>
		/// Runs once per frame in edit mode: terrain sculpting, tool hotkeys, vehicle keys, then
		/// the aim ray that places, rotates or heats.
		/// </summary>
		void stepEditMode ()
		{
			inChunk = uc.chunkManager.getChunkContaining(tf.position);
			// inChunkPos keeps its last value when the player is outside every chunk.
			if( inChunk != null ) {
				inChunkPos = inChunk.pos;
			}
			
			// With the terraform tool, each scroll notch changes the radius by 0.25, kept within
			// 0.75 to 12.
			if( renvofenMode && curBlockType == BlockType.terraform ) {
				if( Mathf.Abs(Input.mouseScrollDelta.y) != 0 ) {
					toolRadius += Input.mouseScrollDelta.y * 0.25f;
					toolRadius = Mathf.Clamp(toolRadius, 0.75f, 12);
				}
			}
			
			isSculpting = false;

			if( Input.anyKey ) {

				// Holding T sculpts with any tool selected.
				bool forceTerramorph = Input.GetKey(KeyCode.T);

				if( renvofenMode ) {
					if( forceTerramorph || curBlockType == BlockType.terraform ) {
						if( Input.GetMouseButton(0) ) {
							isSculpting = true;
							Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
							RaycastHit hit;
							if( Physics.Raycast(ray, out hit) ) {
								// Hit points are shifted by the mesh offset into the terrain
								// generator's coordinates.
								Vector3 wpos = hit.point - WorldMeshGenerator.offsetV;
								terraGen.addDensity(wpos, toolRadius, toolStrength * Time.deltaTime);
								// Raising terrain can bury the player, so footing is rechecked at
								// once.
								rayCheckFooting();
							}
						}
					}

					if( forceTerramorph || curBlockType == BlockType.terraform ) {
						if( Input.GetMouseButton(1) ) {
							isSculpting = true;
							Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
							RaycastHit hit;
							if( Physics.Raycast(ray, out hit) ) {
								Vector3 wpos = hit.point - WorldMeshGenerator.offsetV;
								terraGen.subtractDensity(wpos, toolRadius, toolStrength * Time.deltaTime);
							}
						}
					}

					if( Input.GetKeyDown(KeyCode.G) ) {
						isSculpting = true;
						Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
						RaycastHit hit;
						if( Physics.Raycast(ray, out hit) ) {
							Vector3 wpos = hit.point - WorldMeshGenerator.offsetV;
							terraGen.digCrater(wpos, toolRadius, 10);
						}
					}


					if( Input.GetKey(KeyCode.F) ) {
						isSculpting = true;
						Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
						RaycastHit hit;
						if( Physics.Raycast(ray, out hit) ) {
							Vector3 wpos = hit.point - WorldMeshGenerator.offsetV;
							terraGen.flatten(wpos, toolRadius, 10);
						}
					}
				}
	


				// Keys 1 to 9 pick slots 1 to 9, and 0 picks slot 10.
				for( int i = 1; i <= 10; i++ ) {
					string keyStr = "" + i;
					if( i == 10 ) keyStr = "0"; // do hotkey "0" next (tenth key over)
					if( Input.GetKeyDown(keyStr) ) {
						selectTool(i);
					}
				}

				if( entryCar && !isInCar ) {
					if( Input.GetKeyDown("e") ) {
						if( entryCar.isBuilt ) {
							enterCar();
						}
					}
				}

				if( !isInCar && Input.GetKeyDown("b") ) {
					buildBlueprint();
				}

				if( Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) ) {
					if( Mathf.Abs(Input.mouseScrollDelta.y) > 0 ) {
						// Wraps at both ends: from slot 10 one notch up gives 1, from slot 1 one
						// notch down gives maxInventory; from 9 a jump of +2 gives 11, so 1.
						int slotNum = curToolSlotNum + Mathf.RoundToInt(Input.mouseScrollDelta.y);
						if( slotNum > maxInventory ) {
							slotNum = 1;
						} else if( slotNum < 1 ) {
							slotNum = maxInventory;
						}
						
						selectTool(slotNum);
					}
				}

			}

			if( Input.GetMouseButtonDown(1) ) {
				rayFX.SetActive(true);
			} else if( Input.GetMouseButtonUp(1) ) {
				rayFX.SetActive(false);
			}

			// Hidden each frame and shown again only when the aim ray finds a valid target.
			toolGhost.SetActive(false);
	

			Ray ray2 = new Ray(camTF.position, camTF.forward);
			RaycastHit hit2 = new RaycastHit();

			// Tested only against layerMask, unlike the sculpt rays, which hit every layer.
			if( Physics.Raycast(ray2, out hit2, aimRayDist, layerMask) ) {

				if( curBlockType == BlockType.terraform ) {
					toolPosTF.localPosition = hit2.point;
					toolGhost.SetActive(true);
					// The terraform ghost grows with the brush: radius 2 gives a cube of side 3.
					float cubeScale = toolRadius + 1;
					toolGhost.transform.localScale = new Vector3(cubeScale, cubeScale, cubeScale);

				} else {

					// Half a unit out along the face normal lands in the empty cell beside the hit
					// face; e.g. hit (3.2, 1.0, 4.7) on an upward face gives (3, 2, 5) after
					// rounding.
					Vector3 blockPos = hit2.point + (hit2.normal * 0.5f);

					// quantize building grid:
					if( quantizeGrid > 1 ) {
						// With grid 2, x of 3.2 becomes round(1.6) * 2 = 4.
						blockPos.x = (Mathf.RoundToInt(blockPos.x / quantizeGrid) * quantizeGrid);
						blockPos.z = (Mathf.RoundToInt(blockPos.z / quantizeGrid) * quantizeGrid);
					}
					blockPos.x = Mathf.RoundToInt(blockPos.x);
					blockPos.y = Mathf.RoundToInt(blockPos.y);
					blockPos.z = Mathf.RoundToInt(blockPos.z);

					if( curBlockType == BlockType.wheel ) {
						// Wheels sit one more cell out from the face they attach to.
						blockPos += hit2.normal;
					}

					Vector3 hitNorm = hit2.normal;
					Vector3 ghostOffset = Vector3.zero;
					bool hitRenvofen = false;

					Vector3 tempBlockPos = Vector3.zero;
					Block tempBlock = null;

					if( renvofenMode ) {
						if( hit2.collider.tag == "Renvofen" ) {
							hitRenvofen = true;
						}
					} 
					
					if( !hitRenvofen ) {
						// Pushing 0.2 into the surface finds the block that was hit, passed to
						// canAttach and heated by the ray.
						ghostOffset = -hitNorm * 0.2f;

						tempBlockPos = new int3(hit2.point + ghostOffset).v();

						tempBlock = uc.getSolidBlock(tempBlockPos);
					}

					if( rayFX.GetActive() )  {

						if( hit2.collider.tag != "Invincible" ) {

							if( hitRenvofen ) {

								bool hitRayCheck = false;
								// Probes half a unit down, 0.2 into the surface and 0.2 further
								// along the ray, then tests nine flat offsets around that point.
								Vector3 tempRayPos = hit2.point + ((Vector3.down * 0.5f) + (-hitNorm * 0.2f) + (ray2.direction * 0.2f));

								foreach( Vector3 v in Block.flatDirection9Vs ) {
									Vector3 tempV = tempRayPos + v;
									tempV = new int3(tempV).v();

									tempBlock = uc.getSolidBlock(tempV);
									if( tempBlock != null ) {
										hitRayCheck = true;
										// Heating scales with frame time, i.e. 1000 per second for
										// each block found.
										uc.blockStateManager.addTemperature(tempBlock, 1000 * Time.deltaTime);
									} 

								}

								// If no block is found at that height the nine probes are repeated
								// one unit higher.
								if( !hitRayCheck ) {
									tempRayPos += Vector3.up; // check up one
									foreach( Vector3 v in Block.flatDirection9Vs ) {
										Vector3 tempV = tempRayPos + v;
										tempV = new int3(tempV).v();

										tempBlock = uc.getSolidBlock(tempV);
										if( tempBlock != null ) {
											hitRayCheck = true;
											uc.blockStateManager.addTemperature(tempBlock, 1000 * Time.deltaTime);
										} 

									}
								}
								
							} else if( tempBlock != null ) {
								uc.blockStateManager.addTemperature(tempBlock, 1000 * Time.deltaTime);
							}
						}

					} else if( uc.getSolidBlock(blockPos) == null ) {

						// rotate to align with ray aim:
						if( blockPos != prevToolPosition || prevHitNorm != hit2.normal ) {
							curRotationNum = 0;
						}

						if( Block.isRotatable(curBlockType) ) {
							if( Mathf.Abs(Input.mouseScrollDelta.y) > 0 ) {
								curRotationNum += Mathf.RoundToInt(Input.mouseScrollDelta.y);
								// Scrolling wraps within 1 to RotationTypes.Length, skipping the
								// auto value 0.
								if( curRotationNum > Block.RotationTypes.Length) {
									curRotationNum = 1;
								} else if( curRotationNum < 1 ) {
									curRotationNum = Block.RotationTypes.Length;
								}
							}
						}

						
						if( curBlockType == BlockType.wheel ) {
							// Faces the ghost along the hit normal, turned 90 degrees about y.
							toolPosTF.LookAt(toolPosTF.position + hit2.normal);
							toolPosTF.Rotate(0, 90, 0);
						} else if( Block.isRotatable(curBlockType) ) {
							toolPosTF.LookAt(toolPosTF.position + hit2.normal);
							toolPosTF.Rotate(0, 90, 0);

							if( curRotationNum == 0 ) {
								// if hitnorm is on floor or ceiling, use the previous rotation, else align to the hit normal:
								
								if( hit2.normal.y != 0 )  {
									curRotationNum = prevRotationNum;
								} else {
									curRotationNum = Block.getRotationNum(toolPosTF.localRotation) + 1;
								}

							}

							if( curRotationNum > 0 ) {
								toolPosTF.localRotation = Block.RotationTypes[curRotationNum-1];
								prevRotationNum = curRotationNum;
							}
						} else {
							toolPosTF.localRotation = Quaternion.identity;
						}

						// move tool ghost object
						toolGhost.SetActive(true);
						toolPosTF.localPosition = blockPos;

						// When attachment fails the ghost turns red and the frame ends early, so
						// neither prevHitNorm nor prevToolPosition is updated.
						if( uc.canAttach(blockPos, curBlockType, hit2.normal, toolPosTF.transform.localRotation.eulerAngles, tempBlock) ) {
							toolGhostMat.color = new Color(1, 1, 1, toolGhostAlpha);
						} else  {
							toolGhostMat.color = new Color(1, 0, 0, toolGhostAlpha);
							return;
						}

						if( Input.GetMouseButtonDown( 0 ) ) {
								if( curBlockType == BlockType.blueprint ) {
									// Passing true places the blueprint at the aimed cell.
									uc.blueprintManager.makeBlueprint( toolInventory[curToolSlotNum-1].ID, blockPos, uc, true );
								} else if( uc.canEditBlockAt(blockPos) ) {

									bool updateMesh = true;
									bool doStats = true;

									// Driver and wheel blocks are placed without stats.
									if( curBlockType == BlockType.driver || curBlockType == BlockType.wheel ) {
										doStats = false;
									}

									if( quantizeGrid == 1 ) {
										Block b = new Block(1, curBlockType);
										b.isPlayerCreated = true;
										uc.addBlock( blockPos, toolPosTF.rotation, ref b, updateMesh, doStats );
									} else {
										foreach( Vector3 v in Block.flatDirectionSquare4Vs ) {
											Block b = new Block(1, curBlockType);
											b.isPlayerCreated = true;
											uc.addBlock(blockPos + v, toolPosTF.rotation, ref b, updateMesh, doStats);
										}
									}

									// Placing within 2 units of the player shifts the player one
									// unit along the face normal and pushes with force mass times
									// 5.
									if( (playerGridPos - blockPos).magnitude < 2 ) {
										Vector3 forceV = hit2.normal * rb.mass * 5;
										tf.Translate(hit2.normal, tf.root.parent);
										mgRigidbodyFirstPersonController mrfp = GetComponent<mgRigidbodyFirstPersonController>();
										if( mrfp ) {
											mrfp.push(forceV);
										}
									}


								} else {
									toolGhostMat.color = new Color(1, 0, 0, toolGhostAlpha);
									return; // dont set prevHitNorm
								}
						}
					}
					prevHitNorm = hit2.normal;
				}

			}

			// Compared next frame; a change in aimed cell resets rotation to auto.
			prevToolPosition = toolPosTF.localPosition;

		} // end stepEditMode

	} // end class

	/// <summary>
	/// An inventory entry: a block type, plus an ID that blueprint slots use to pick which
	/// blueprint to build.
	/// </summary>
	public class UniTool
	{
		public BlockType blockType;
		public int ID;

		public UniTool() {}

		public UniTool(BlockType _blockType) 
		{
			blockType = _blockType;
		}
		
		public UniTool(BlockType _blockType, int _ID) 
		{
			blockType = _blockType;
			ID = _ID;
		}
	}
}
