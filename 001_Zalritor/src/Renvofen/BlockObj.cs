using UnityEngine;

namespace Renvofen {
	public class BlockObj : MonoBehaviour {
		public bool isChunkMesh;
		public BlockType type = BlockType.cube;
		public string name = string.Empty;
	}
}
