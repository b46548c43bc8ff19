/*
 * Saves blueprints in PlayerPrefs and rebuilds them. A counter under "numBluePrints" holds how
 * many were saved, and each block goes under keys made of the blueprint number, a dash, its
 * 1-based block index and x, y, z, rot or type. loadBlueprints turns each stored number into an
 * inventory tool, and makeBlueprint reads one blueprint back into the world or into a preview
 * blueprint.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Renvofen
{
	public class BlueprintManager
	{
		public List<Blueprint> blueprints;

		UniCraft uc;

		public BlueprintManager (UniCraft _uc)
		{
			uc = _uc;
		}

		public void eraseAllBlueprints ()
		{
			// DeleteAll clears every PlayerPrefs key, not only blueprint keys, so the counter then
			// reads back as 0.
			PlayerPrefs.DeleteAll ();
			uc.uniPlayer.updateInventory ();
		}

		public void saveNewBlueprint (Blueprint curBlueprint, Block rootBlock)
		{
			if (rootBlock != null) {
				Debug.Log ("saveNewBlueprint > rootBlock=" + rootBlock.pos + ":" + Block.names [(int)rootBlock.type - 1]);
			}
			// The counter is raised before any block is written, so with two blueprints saved the
			// new one is number 3 and its first key is "3-1x".
			int numBluePrintsSaved = PlayerPrefs.GetInt ("numBluePrints", 0);
			int newBluePrintNum = numBluePrintsSaved + 1;
			PlayerPrefs.SetInt ("numBluePrints", newBluePrintNum);

			List<Block> saveBlocks = curBlueprint.blocks;
			// With a root block, the saved set is every block connected to it, as gathered by uc,
			// instead of curBlueprint.blocks.
			if (rootBlock != null) {
				uc.updateAllConnectedBlocks (rootBlock.pos, true, true, true);
				saveBlocks = uc.allConnectedBlocks;
			}
				
			int num = 0;
			foreach (Block _Block in saveBlocks) {
				num++;
				PlayerPrefs.SetInt (newBluePrintNum + "-" + num + "x", (int)_Block.pos.x);
				PlayerPrefs.SetInt (newBluePrintNum + "-" + num + "y", (int)_Block.pos.y);
				PlayerPrefs.SetInt (newBluePrintNum + "-" + num + "z", (int)_Block.pos.z);
				PlayerPrefs.SetInt (newBluePrintNum + "-" + num + "rot", (int)_Block.rot);
				PlayerPrefs.SetInt (newBluePrintNum + "-" + num + "type", (int)_Block.type);
			}
		}

		public void loadBlueprints ()
		{
			blueprints = new List<Blueprint> ();

			int numBlueprintsStored = PlayerPrefs.GetInt ("numBluePrints", 0);
			for (int i = 1; i <= numBlueprintsStored; i++) {
				Blueprint blueprint = new Blueprint ();
				blueprint.ID = i;
				blueprints.Add (blueprint);
				UniTool uniTool = new UniTool ();
				uniTool.blockType = BlockType.blueprint;
				uniTool.ID = blueprint.ID;
				// Loading halts at the first tool the inventory refuses, so later blueprints are
				// left out of the list.
				if (uc.uniPlayer.addToInventory (uniTool)) {
					Debug.Log ("ADDED: _uniTool " + uniTool.blockType);
				} else {
					Debug.Log ("FINISHED: blueprint #" + i);
					break;
				}
			}
		}

		public void makeBlueprint (int blueprintNum, Vector3 pos, UniCraft uc, bool isPhysical)
		{
			Debug.Log ("makeBlueprint: " + blueprintNum + "  isFunctional=" + isPhysical);
			// Blueprint numbers above the saved count are rejected before any block key is read.
			if (PlayerPrefs.GetInt ("numBluePrints", 0) < blueprintNum) {
				Debug.Log ("makeBlueprint: ABORT >> numBluePrints==" + PlayerPrefs.GetInt ("numBluePrints", 0));
				return;
			}
			int blockNum = 0;
			Vector3 calculatedPos = Vector3.zero;
			Vector3 zeroedPos = Vector3.zero;
			Vector3 firstBlockPos = Vector3.zero;
			if (!isPhysical) {
				uc.nonPhysicalBlueprint = new Blueprint ();
			}

			//find amount to fix - to prevent placing the blocks below ground or 0< x or z
			//get first block and calculate its offset
			while (true) {
				blockNum++;
				Block block = new Block ();
				block.type = (BlockType)PlayerPrefs.GetInt (blueprintNum + "-" + blockNum + "type");
				if (block.type == BlockType.none) {
					block = null;
					break;
				} else {
					block.pos.x = PlayerPrefs.GetInt (blueprintNum + "-" + blockNum + "x");
					block.pos.y = PlayerPrefs.GetInt (blueprintNum + "-" + blockNum + "y");
					block.pos.z = PlayerPrefs.GetInt (blueprintNum + "-" + blockNum + "z");
					if (blockNum == 1) {
						//this is the root block of the craft
						firstBlockPos = block.pos;
						// The offset first moves the stored first block onto pos; reading stops at
						// the first index whose type reads as BlockType.none.
						calculatedPos = pos - firstBlockPos;
						zeroedPos = calculatedPos;
					}
					block.pos += calculatedPos;  //move it to aligned space 
					// The offset grows on any axis where a shifted block lands below zero.
					// Example: pos (5,0,5), first block (0,0,0), a later block at y -2 gives
					// offset y 2.
					if (block.pos.x < 0) {
						calculatedPos.x = calculatedPos.x - block.pos.x;
					}
					if (block.pos.y < 0) {
						calculatedPos.y = calculatedPos.y - block.pos.y;
					}
					if (block.pos.z < 0) {
						calculatedPos.z = calculatedPos.z - block.pos.z;
					}
				}
			}
			//new blueprint should place the first block at the ghostblock location.

			blockNum = 0;
			// Tells the ghost how far the lift moved the build; in the example this is (0,-2,0).
			uc.uniPlayer.curToolGhostOffsetPos = zeroedPos - calculatedPos;
			while (true) {
				blockNum++;
				BlockType bType = (BlockType)PlayerPrefs.GetInt (blueprintNum + "-" + blockNum + "type");
				if (bType == BlockType.none) {
					break;
				}
				Block block = new Block ();
				block.type = bType;
				Debug.Log ("makeBlueprint : set type: " + block.type);
				Debug.Log ("b.type: " + block.type);

				block.pos.x = PlayerPrefs.GetInt (blueprintNum + "-" + blockNum + "x");
				block.pos.y = PlayerPrefs.GetInt (blueprintNum + "-" + blockNum + "y");
				block.pos.z = PlayerPrefs.GetInt (blueprintNum + "-" + blockNum + "z");

				block.rot = (byte)PlayerPrefs.GetInt (blueprintNum + "-" + blockNum + "rot");
				// Every block uses the final offset from the first pass.
				block.pos += calculatedPos;  //move it to aligned space 

				// Physical placement goes through uc.addBlock with the stored rotation index;
				// otherwise the block only joins the preview blueprint.
				if (isPhysical) {
					uc.addBlock (block.pos, Block.RotationTypes [block.rot], ref block, isPhysical, true);
				} else {
					uc.nonPhysicalBlueprint.addBlock (block); // a preview touches no block of the world
				}

				block.isPlayerCreated = true;
			}

			if (uc.transform.root.GetComponent<Zalritor.PlayerEntity>() != null) {
				uc.transform.root.GetComponent<Zalritor.PlayerEntity>().isBuilt = true;
				Debug.Log ("uc.transform.root.GetComponent<mgCar>().isbuilt=" + uc.transform.root.GetComponent<Zalritor.PlayerEntity>().isBuilt);
			}
			uc.blueprintIsChangedFromOriginal = false;
		}

	}
}
