/*
 * Spawns a random burst of debris chunks around this object once at Start, handing each chunk to
 * the game's debris manager with a size and launch velocity.
 */
using UnityEngine;

namespace Zalritor {
	public class DebriBurst : MonoBehaviour {

		public int minChunks = 4;
		public int maxChunks=8;
		public float area = 1;
		public float chunkSize = 1;
		public float velocity=100;
		public float rndVelMag = 3;

		void Start () {
			Transform t = transform;
			DebriManager debriManager = Game.s.debriManager;
			// Integer Random.Range excludes its max, so the +1 makes maxChunks reachable: 4 and 8
			// give 4 to 8 chunks.
			int chunks = Random.Range(minChunks, maxChunks+1);
			for(int i=0; i<chunks; i++){
				float xOffset = Random.Range(-area, area);
				float yOffset = Random.Range(-area, area);
				float zOffset = Random.Range(-area, area);
				Vector3 posOffset = new Vector3(xOffset, yOffset, zOffset);
				Vector3 pos = t.position+posOffset;
				debriManager.createSkidChunk( pos, chunkSize * (Random.value+.1f), ( t.up * velocity + posOffset*rndVelMag ) * (Random.value+.1f) );
			}
		}
	}
}
