using UnityEngine;

namespace Renvofen {
	public class BlockObj : MonoBehaviour {
		public bool isChunkMesh;
		public BlockType type = BlockType.cube;
		public new string name = string.Empty; // the block's display name (e.g. "Driver"), given to the objects placed from it
	}
}
