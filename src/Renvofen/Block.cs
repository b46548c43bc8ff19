using UnityEngine;
using System.Collections.Generic;

namespace Renvofen
{
	[System.Serializable]
	public class Block
	{
		public Vector3 pos;
		public ChunkMeshData meshData;
		public bool isSupport = true;
		public byte rot;
		public byte material;
		public byte brightness = 128;
		public bool isInvincible;
		public bool isPlayerCreated;
		public bool isPrefab;
		public List<Block> supportBlocks; //blocks this one rests upon
		public List<Block> dependants; //blocks that count on this block, as supports
		public byte state; //some 8bit data. 1st bit= in construction, 2nd bit= just opened in construction

		private BlockType _type = BlockType.cube;

		/// <summary>
		/// Gets or sets the type.
		/// </summary>
		/// <value>The type. isPrefabType calculated on assignment.</value>
		public BlockType type {
			get { return this._type; }
			set {
				this._type = value;
				this.isPrefab = isPrefabType(this.type);
			}
		}

		private bool _isTransparent;

		public bool isTransparent { //lighttransparent
			get { return this._isTransparent; }
			set {
				this._isTransparent = value;
			}
		}

		private bool _isInvisible;
		/// <summary>
		/// Gets or sets whether the block is rendered invisible; setting it also sets isTransparent.
		/// </summary>
		/// <value><c>true</c> if isinvisible; otherwise, <c>false</c>.</value>
		public bool isInvisible { //render invsible
			get { return this._isInvisible; }
			set {
				this._isInvisible = value;
				this.isTransparent = value; //invisible is also transparent
			}
		}
			
		public bool isSurface;
		public bool isAboveSurface;


		/// <summary>
		/// Adds the support block and also add self as dependant to the new support.
		/// </summary>
		/// <param name="newBlock">New block.</param>
		public void addSupportBlock (Block newBlock)
		{
			if (this.supportBlocks == null) {
				this.supportBlocks = new List<Block> ();
			}
			if (!this.supportBlocks.Contains (newBlock)) {
				this.supportBlocks.Add (newBlock);
				newBlock.addDependant (this);
			}
		}

		public void addDependant (Block dependantBlock)
		{
			if (this.dependants == null) {
				this.dependants = new List<Block> ();
			}
			if (!this.dependants.Contains (dependantBlock)) {
				this.dependants.Add (dependantBlock);
			} 
		}

		public float getHorizontalDistanceTo (Block otherBlock)
		{
			return Vector2.SqrMagnitude (new Vector2 (otherBlock.pos.x, otherBlock.pos.z) - new Vector2 (this.pos.x, this.pos.z));
		}

		public static int uvTileSize = 8; //used to cal where y f texture to pick on each y axis level

		public static byte darkestLight = 30; //minimum brightness

		public Block (byte _material, BlockType _type)
		{
			this.type = _type;
			this.material = _material;
			this.isTransparent = false;
			if (!this.isPrefab) {
				if (this.material == 2) {
					this.isTransparent = true;
					this.isInvisible = true;
				} else if (this.material == 3) {
					this.isTransparent = true;
				}
			}
		}

		public Block () : this ((byte)1, BlockType.cube)
		{
			
		}

		public Block (BlockType type) : this ((byte)1, type)
		{
			
		}

		public ChunkMeshData buildMesh ()
		{
			//if block is an air block, it is null and there is no mesh
			if (this.isInvisible) {
				return null;
			}

			if (this.isPrefab) {
				Debug.Log ("Instantiate Prefab for: " + this.type);
				return null;
			} else {
				this.meshData = MeshGen.getData (this, ChunkManager.s.getChunkContaining (pos));
			}
			return this.meshData;
		}

		public static string[] names = { "Cube", "Wedge", "Axel", "Wheel", "Driver", "Tridge", "Corner", "Water", "Air", "Terra" };
		//these are BlockTypes starting with 1 (cube) LESS 1

		public static byte[] bitPow = { 1, 2, 4, 8, 16, 32, 64, 128 };

		public static bool isRotatable (BlockType blockNum)
		{ 
			return (blockNum == BlockType.wedge || blockNum == BlockType.tridge || blockNum == BlockType.corner);
		}

		public static bool isPrefabType (BlockType t)
		{
			return (t == BlockType.axel || t == BlockType.wheel || t == BlockType.driver || t == BlockType.water);
		}

		public static readonly Quaternion[] RotationTypes = new [] {
			Quaternion.Euler (0f, 0f, 0f),		//0=none or cube
			Quaternion.Euler (0f, 90f, 0f),		//1
			Quaternion.Euler (0f, 180f, 0f),	//2
			Quaternion.Euler (0f, 270f, 0f),		//3
			Quaternion.Euler (180f, 90f, 0f),	//4
			Quaternion.Euler (180f, 180f, 0f),	//5
			Quaternion.Euler (180f, 270f, 0f),	//6
			Quaternion.Euler (180f, 0f, 0f)		   //7
		}; 

		public static class CullSides
		{
			public const byte empty = 63;
		}

		public static readonly Vector3[] directionVs = {
			Vector3.down, 	//BlockFace.Bottom,
			Vector3.up, 	//BlockFace.Top,
			Vector3.back, 	//BlockFace.Back,
			Vector3.forward, //BlockFace.Front,
			Vector3.left, 	//BlockFace.Left,
			Vector3.right, 	//BlockFace.Right,
		};

		public static readonly Vector3[] flatDirectionVs = {
			Vector3.back, 	//BlockFace.Back,
			Vector3.forward, //BlockFace.Front,
			Vector3.left, 	//BlockFace.Left,
			Vector3.right, 	//BlockFace.Right,
		};

		public static readonly Vector3[] flatDirection9Vs = {
			Vector3.zero,	//center
			Vector3.back, 	//BlockFace.Back,
			Vector3.forward, //BlockFace.Front,
			Vector3.left, 	//BlockFace.Left,
			Vector3.right, 	//BlockFace.Right,
			Vector3.back + Vector3.left,
			Vector3.back + Vector3.right,
			Vector3.forward + Vector3.left,
			Vector3.forward + Vector3.right,
		};

		public static readonly Vector3[] flatDirectionSquare4Vs = {
			Vector3.zero,	//center
			Vector3.forward, //BlockFace.Front,
			Vector3.right, 	//BlockFace.Right,
			Vector3.forward + Vector3.right,
		};

		public static byte getRotationNum (Quaternion rot)
		{
			for (byte i = 0; i < Block.RotationTypes.Length; i++) {
				if (Block.RotationTypes [i] == rot) {
					return i;
				}
			}
			return 0;
		}

		public static bool getBit (byte b, int bitNum)
		{
			return (b & (1 << bitNum - 1)) != 0;
		}

		public static void setBit (ref byte b, int bitNum, bool value)
		{
			bitNum--;
			if (value) {
				b = (byte)(b | bitPow [bitNum]);
			} else {
				b = (byte)(b & ~bitPow [bitNum]);
			}
		}

		public static int countBits (byte b)
		{
			int i = 0;
			for (int bit = 0; bit < 8; ++bit) {
				i += ((b >> bit) & 1);
			}
			return i;
		}
	}
}
