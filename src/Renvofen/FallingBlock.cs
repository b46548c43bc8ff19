// A block knocked loose falls as a rigidbody and, once at rest, goes back into the block grid.
using UnityEngine;

namespace Renvofen
{
	public class FallingBlock : MonoBehaviour
	{
		public byte material;
		public BlockType type;
		public byte rot;
		public float settleTime = 0.5f; // seconds at rest before it rejoins the grid

		private Transform tf;
		private Rigidbody rb;
		private float restTime;

		public void init (byte _material, BlockType _type, byte _rot)
		{
			material = _material;
			type = _type;
			rot = _rot;
			tf = transform;
			rb = GetComponent<Rigidbody>();
		}

		void FixedUpdate ()
		{
			if (rb == null) {
				return;
			}
			if (rb.velocity.sqrMagnitude < 0.01f) {
				restTime += Time.deltaTime;
			} else {
				restTime = 0;
			}
			if (restTime > settleTime) {
				land();
			}
		}

		void land ()
		{
			UniCraft uc = UniCraft.s;
			Vector3 pos = new int3(tf.position).v();
			if (uc != null && uc.getSolidBlock(pos) == null && uc.canEditBlockAt(pos)) {
				Block b = new Block(material, type);
				b.isPlayerCreated = true;
				uc.addBlock(pos, Block.RotationTypes[rot % Block.RotationTypes.Length], ref b, true, true);
				Destroy(gameObject);
			} else {
				Destroy(this); // no free cell: it stays where it fell
			}
		}
	}
}
