// The voxel building scene "UniCraft" (first-person building on marching-cubes terrain) and the block prefabs it instantiates.
using System;
using System.Collections.Generic;
using Renvofen;
using UnityEngine;
using UnityEngine.UI;
using Zalritor;

namespace Zalritor.Host {
	public static partial class Scenes {
		// UniCraft.blockPrefabs, indexed by (int)BlockType - 1
		static readonly string[] uniBlockNames = { "Cube", "Wedge", "Axel", "Wheel", "Driver", "Tridge", "Corner", "Water", "Air", "Terra" };

		public static void registerVoxel() {
			EngineHost.registerScene("UniCraft", buildUniCraft);
			EngineHost.prefab("UniChunk", g => {
				g.AddComponent<MeshFilter>();
				g.AddComponent<MeshRenderer>();
				g.AddComponent<MeshCollider>();
				g.AddComponent<Chunk>().hasMeshCollider = true;
			});
			EngineHost.prefab("UniVapor", g => { });
			// the craft's shell: it digs a crater of damage * 0.1 m where it lands (mgProjectile.impact)
			EngineHost.prefab("UniShell", g => {
				mgProjectile p = put<mgProjectile>(g);
				p.speed = 100;
				p.life = 3;
				p.damage = 30;
				projectileFX(p, EngineHost.prefabs["HitBlast"], new[] { EngineHost.prefabs["DamageBlastBlue"], EngineHost.prefabs["DamageBlastRed"] });
				// it stops on colliders whose tag names one of its impactObjects: the terrain's, in edit mode and out
				p.impactObjects.Add(EngineHost.prefab("Renvofen", m => put<DeadTime>(m).LifeTime = 2));
				p.impactObjects.Add(EngineHost.prefab("Mud", m => put<DeadTime>(m).LifeTime = 2));
			});
			for (int i = 0; i < uniBlockNames.Length; i++) {
				BlockType type = (BlockType)(i + 1);
				EngineHost.prefab("Uni" + uniBlockNames[i], g => uniBlock(g, type));
			}
		}

		static void uniBlock(GameObject g, BlockType type) {
			g.AddComponent<MeshFilter>();
			g.AddComponent<MeshRenderer>();
			BlockObj bo = g.AddComponent<BlockObj>();
			bo.type = type;
			bo.name = Block.names[(int)type - 1];
			// a block's own body when it falls (BlockStateManager.fall); off on the tool ghost
			if (type == BlockType.cube || type == BlockType.wedge || type == BlockType.corner || type == BlockType.tridge || type == BlockType.water) g.AddComponent<BoxCollider>();
			if (type == BlockType.wheel) {
				// the wheel's physics part stays off until the craft is built around it (SuperWheel needs its car when it wakes)
				GameObject w = obj("SuperWheel", g.transform);
				WheelCollider wc = w.AddComponent<WheelCollider>();
				wc.radius = 0.5f;
				wc.suspensionDistance = 0.3f;
				w.AddComponent<SuperWheel>().pushTerrain = true; // a hard landing digs the marching terrain
				obj("Tire", w.transform).AddComponent<MeshRenderer>();
				w.SetActive(false);
			} else if (type == BlockType.driver) {
				// the driver seat is the craft's body: the blocks around it become its chunkfab, the wheels its SuperWheels
				g.AddComponent<Rigidbody>().mass = 1000f;
				mgCar car = put<mgCar>(g);
				car.throttleCoef = 0.4f;
				car.turboThrottleCoef = 0.3f;
				car.rotSpeedToVelCoef = 0.005f;
				car.groundFrict = 0.98f;
				put<CarSound>(g);
				put<OffroadCarController>(g).Wheels = new Offroad_Wheel[0]; // given the craft's wheels when it is built
				put<CarCam>(g).enabled = false;
				// its gun (left button when driving) fires shells where the mouse points
				GameObject gunObj = obj("Gun", g.transform);
				gunObj.transform.localPosition = new Vector3(0, 1, 0);
				WeaponLauncher launcher = put<WeaponLauncher>(gunObj);
				launcher.projectilePrefab = EngineHost.prefabs["UniShell"];
				launcher.InfinityAmmo = true;
				mgGun gun = put<mgGun>(gunObj);
				gun.weapons = new[] { launcher };
				gun.firePoint = obj("GunTip", gunObj.transform).transform;
				SphereCollider entry = obj("EntrySphere", g.transform).AddComponent<SphereCollider>();
				entry.isTrigger = true;
				entry.radius = 5f;
				entry.enabled = false;
			}
		}

		// UniCraft: a single-player building level (Game.Start sees UniCraft and the "Player" tag), an infinite world
		// of block chunks over TerraGen's flat marching-cubes land, the first-person UniPlayer and its tool bar.
		public static void buildUniCraft() {
			Vector3 start = new Vector3(8, 2.2f, 2);
			camera(start);
			if (GameData.s == null) obj("GameData").AddComponent<GameData>().settings = settings;

			GameObject gameObj = obj("Game");
			Game game = gameObj.AddComponent<Game>();
			game.isPlayLevel = true;
			game.cursorReticle = new Texture2D(32, 32); // with a reticle, Game.setCursor(false) keeps the mouse-look lock
			put<GameManager>(gameObj);
			put<BotManager>(gameObj).totalBots = 0; // none here; a shell looks through its bots for enemies
			DebriManager debri = put<DebriManager>(gameObj); // a shell's blast throws debris
			debri.skidChunkPrefab = EngineHost.prefabs["SkidChunk"];
			debri.totalSkidChunks = 16;
			mgChat chat = gameObj.AddComponent<mgChat>();
			GameObject chatRoot = obj("ChatCanvas");
			chatRoot.AddComponent<Canvas>();
			chat.chatText = text("chatText", chatRoot.transform);
			chat.scrollRect = obj("chatScroll", chatRoot.transform).AddComponent<ScrollRect>();
			chat.scrollRect.verticalScrollbar = obj("chatScrollbar", chat.scrollRect.transform).AddComponent<Scrollbar>();
			chat.inputField = obj("chatInput", chatRoot.transform).AddComponent<InputField>();

			ChunkManager cm = obj("ChunkManager").AddComponent<ChunkManager>();
			cm.tp = new TerrainProto();
			cm.renderDist = 4;
			cm.buildGround = false;
			cm.chunkPrefab = EngineHost.prefabs["UniChunk"];

			TerraGen tg = obj("TerraGen").AddComponent<TerraGen>();
			tg.biome = Biome.FlatLand;
			tg.flatlandHeight = 0;
			tg.viewDist = 6;

			GameObject ucObj = obj("UniCraft");
			UniCraft uc = ucObj.AddComponent<UniCraft>();
			uc.worldSizeLimit = 0;
			uc.terraGenSculptEnabled = false; // blocks stay blocks (sculpting wraps them in terrain); T, G and F still shape the land
			uc.blockPrefabs = new GameObject[uniBlockNames.Length];
			for (int i = 0; i < uniBlockNames.Length; i++) uc.blockPrefabs[i] = EngineHost.prefabs["Uni" + uniBlockNames[i]];
			ucObj.AddComponent<BlockStateManager>().vaporFX = EngineHost.prefabs["UniVapor"];

			// the tool bar: one slot text and image a tool (hotkeys 1..9, 0)
			GameObject uiCanvas = obj("UniCanvas");
			uiCanvas.AddComponent<Canvas>();
			UniCanvas ui = uiCanvas.AddComponent<UniCanvas>();
			ui.slotTexts = new Text[10];
			ui.slotImages = new Image[10];
			for (int i = 0; i < 10; i++) {
				GameObject slot = obj("slot" + (i + 1), uiCanvas.transform);
				ui.slotImages[i] = slot.AddComponent<Image>();
				ui.slotTexts[i] = text("tool" + (i + 1), slot.transform);
			}
			uc.canvas = uiCanvas;
			GameObject hud = obj("Canvas");
			hud.AddComponent<Canvas>();
			Text pressKey = text("txtPressKey", hud.transform);

			obj("uniGround");
			obj("testTerrain");

			GameObject p = obj("UniPlayer");
			p.tag = "Player";
			p.transform.position = start;
			Rigidbody prb = p.AddComponent<Rigidbody>();
			prb.mass = 1f;
			prb.constraints = RigidbodyConstraints.FreezeRotation;
			CapsuleCollider capsule = p.AddComponent<CapsuleCollider>();
			capsule.height = 2f;
			capsule.radius = 0.4f;
			p.AddComponent<mgRigidbodyFirstPersonController>();
			put<PlayerEntity>(p); // on foot: Game.Start gives it to the client Player
			put<CarCam>(p); // (without an mgCar it is the on-foot camera that GameManager.startClient starts)
			UniPlayer up = p.AddComponent<UniPlayer>();
			up.txtPressKey = pressKey;
			up.camPos = new Vector3(0, 0.7f, 0);
			up.toolGhostMat = new Material((Shader)null);
			up.rayFX = obj("rayFX", p.transform);
			up.rayFX.SetActive(false);
			up.startInventoryBlocks = new List<BlockObj>();
			foreach (string n in new[] { "Terra", "Wedge", "Cube", "Corner", "Driver", "Wheel", "Water" })
				up.startInventoryBlocks.Add(EngineHost.prefabs["Uni" + n].GetComponent<BlockObj>());
		}
	}
}
