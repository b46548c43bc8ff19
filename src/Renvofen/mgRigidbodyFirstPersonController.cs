// Walks a rigidbody player with the movement axes, looks with the mouse, jumps, and takes pushes.
using UnityEngine;

namespace Renvofen
{
	[RequireComponent(typeof(Rigidbody))]
	public class mgRigidbodyFirstPersonController : MonoBehaviour
	{
		public float forwardSpeed = 8f;
		public float strafeSpeed = 6f;
		public float jumpForce = 6f;
		public float mouseSensitivity = 2f;
		public float groundCheckDist = 1.1f;

		private Transform tf;
		private Rigidbody rb;
		private Transform camTF;
		private float pitch;
		private bool jump;

		void Awake ()
		{
			tf = transform;
			rb = GetComponent<Rigidbody>();
		}

		void Update ()
		{
			if (Input.GetKeyDown(KeyCode.Space)) {
				jump = true;
			}
			if (Cursor.lockState != CursorLockMode.Locked) {
				return;
			}
			tf.Rotate(0, Input.GetAxis("Mouse X") * mouseSensitivity, 0);
			if (camTF == null && Camera.main != null && Camera.main.transform.parent == tf) {
				camTF = Camera.main.transform;
			}
			if (camTF != null) {
				pitch = Mathf.Clamp(pitch - Input.GetAxis("Mouse Y") * mouseSensitivity, -85f, 85f);
				camTF.localRotation = Quaternion.Euler(pitch, 0, 0);
			}
		}

		void FixedUpdate ()
		{
			Vector3 move = tf.forward * Input.GetAxis("Vertical") * forwardSpeed + tf.right * Input.GetAxis("Horizontal") * strafeSpeed;
			RaycastHit hit;
			bool grounded = Physics.Raycast(tf.position, Vector3.down, out hit, groundCheckDist);
			if (grounded) {
				if (move.sqrMagnitude > 0.01f) { // without input the ground's friction stops it (and pushes carry on)
					rb.velocity = new Vector3(move.x, rb.velocity.y, move.z);
				}
				if (jump) {
					rb.AddForce(Vector3.up * jumpForce, ForceMode.VelocityChange);
				}
			}
			jump = false;
		}

		// a sudden shove, e.g. when a block is built where the player stands
		public void push (Vector3 force)
		{
			rb.AddForce(force, ForceMode.Impulse);
		}
	}
}
