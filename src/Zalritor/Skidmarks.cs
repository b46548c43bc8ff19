/*
 * Each physics step reads the wheel's ground contact and compares its forward and sideways slip
 * with a slip limit. Above the limit it has the sibling WheelEffects emit tyre smoke and start the
 * skid sound; below it, the sound stops and the skid trail ends. The wheel's WheelEffects keeps
 * whether its sound is playing.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityStandardAssets.Vehicles.Car;

namespace Zalritor {

public class Skidmarks : MonoBehaviour {

	[SerializeField] private float m_SlipLimit;

	public bool isMudWater;
	
	public float	skidmarkWidth	= 1;
	public int		maxMarks		= 64;
	public float	groundOffset	= 0.02f;
	public float	minDistance		= 1;
	public float	addVelocityPos	= 0.05f;
	public Material mat;
	
	private int		indexShift;
	private int		numMarks;
	private Mesh	mesh;
	private GameObject	meshObj;
	private int	cframe;
	private WheelEffects wheelFX;
	private bool updated;
	
	private Transform	tf, worldTF;
	private Vector3		prevPos;
	private PlayerEntity car;
	private WheelCollider wheelCol;

		void Start () {
			// The component removes itself when the game settings turn skidmarks off; with no Game
			// instance it stays active.
			if (Game.s && !Game.s.skidmarksEnabled) {
				Destroy(this);
				return;
			}

		tf = transform;
		car = tf.root.GetComponent<PlayerEntity>();
		wheelCol = GetComponent<WheelCollider>();
		wheelFX = GetComponent<WheelEffects>();
	}
	
		void FixedUpdate () {
			WheelHit hit;
			wheelCol.GetGroundHit (out hit);
			
			// Either slip axis alone can trigger the effect, e.g. sidewaysSlip -0.6 with a limit
			// of 0.5 counts because the absolute value is compared.
			if (Mathf.Abs (hit.forwardSlip) >= m_SlipLimit || Mathf.Abs (hit.sidewaysSlip) >= m_SlipLimit) {
				wheelFX.EmitTyreSmoke();
				
				// The wheel effect's flag keeps the sound from starting again while it is
				// already playing.
				if (!wheelFX.PlayingAudio) {
					wheelFX.PlayAudio();
				}
				return;
			}
			
			if (wheelFX.PlayingAudio) {
				wheelFX.StopAudio();
			}
			
			wheelFX.EndSkidTrail ();
		}
}

}
