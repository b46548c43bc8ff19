using UnityEngine;
using System;
using System.Collections.Generic;
using Renvofen;
using Random = UnityEngine.Random;

namespace Renvofen {
	class BlockState {
		
		public Block block; //Redundant but will be helpful
		public float celsius = BlockStateManager.ambientCelsius; //Might be redundant, but we need a way to keep track of blocks that have had the temperature change.
		public float water; //Water content  0 - 255
		public float stress; //Some value that rises and falls based on structural/ sudden movement

		// Constructor
		public BlockState(Block b){
			block = b;
		}
	}

	public class BlockStateManager : MonoBehaviour {

		public static float ambientCelsius = 20; //Temp of ambient air in Celcius
		public static float vaporCelsius = 200; //Point of vaporization

		//Debug
		public bool dbMode;

		Dictionary<Block,BlockState> blockStates;
		public GameObject vaporFX;
		private UniCraft uc;

		void Start () {
			blockStates = new Dictionary<Block, BlockState>();
			uc = UniCraft.s;
			InvokeRepeating("slowUpdate", 0.1f, 0.1f);
		}
			

		public void addBlock(Block b){
			blockStates.Add(b,new BlockState(b));
		}

		public void addTemperature(Block b,float amount){
			if(b == null || b.isInvincible){
				return;
			}
			if(b.type == BlockType.air){//This should not be necessary 
				Debug.LogError("OOPS!  Trying to addTemperature to an Air Block!  (ABORT)");
				return;
			}
			if (!blockStates.ContainsKey(b))
				addBlock(b);
			
			BlockState tempBlk = blockStates[b];
			tempBlk.celsius += amount;
			
			if(tempBlk.celsius >= vaporCelsius)
				setState(b,1);
		}

		public void addWater(Block b,float amount){
			if (!blockStates.ContainsKey(b)) {
				addBlock(b);
			}
			BlockState tempBlk = blockStates[b];
			tempBlk.water += amount;
			if (tempBlk.water > 255) {
				tempBlk.water = 255;
				print("block overflowed with water!");
			}
		}

		void setState(Block b,byte newState){
			b.state = newState; //Save the state in the block class also

			if(newState == 1){//vaporize
				Vector3 pos = b.pos;
				GameObject fx = Instantiate(vaporFX,b.pos,Quaternion.identity);
				removeBlock(b);
			}

		}

		public void removeBlock(Block removeB){
			blockStates.Remove(removeB);
			Block airBlock = new Block((byte) 2, BlockType.air);
			airBlock.isPlayerCreated = true;
			uc.addBlock (removeB.pos, Quaternion.identity, ref airBlock, true, true);
		}

		public void fall(Block b){
			if(b.state == 2){
				return;
			}
			if(b.state == 1){//Gassified
				return;
			}
			b.state = 2;
			spawnFallingBlock(b);
			removeBlock(b);
		}

		void spawnFallingBlock(Block copyBlock){
			GameObject fB = Instantiate(uc.blockPrefabs[(int)copyBlock.type - 1], copyBlock.pos, Block.RotationTypes[(int) copyBlock.rot]);
			fB.AddComponent<Rigidbody>();
			fB.GetComponent<Rigidbody>().mass = 10;
			FallingBlock fallB = fB.AddComponent<FallingBlock>();
			fallB.init(copyBlock.material, copyBlock.type, copyBlock.rot);
		}

		void slowUpdate(){
			foreach (BlockState blockState in blockStates.Values) {
				if(blockState.celsius > ambientCelsius){
				blockState.celsius = Mathf.Lerp(blockState.celsius,ambientCelsius,0.1f*4f); // invoked every 0.1 s (Start)
				}
			}
		}

	}
}
