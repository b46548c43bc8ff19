/*
 * Plays a door-hinge clip when the door collides, picking the clip and its volume from the hinge's
 * speed; the component removes itself when there is no Game.s.
 */
using UnityEngine;

namespace Zalritor {
	[RequireComponent(typeof(HingeJoint))]
	public class DoorHingeAudio : MonoBehaviour {

		HingeJoint hinge;
		float minVel = 10;
		float maxVel = 800;
		int totalClips;
		AudioSource asrc;

		void Awake() {
			if (Game.s == null) {
				Destroy(this);
				return;
			}
		}

		void Start () {
			hinge = GetComponent<HingeJoint>();
			totalClips = Game.s.gaudio.doorHingeClips.Length;
			asrc = gameObject.AddComponent<AudioSource>();
			asrc.playOnAwake = false;
			asrc.dopplerLevel = 0;
			asrc.spatialBlend = 1;
		}

		void OnCollisionEnter (Collision collision) {
			if (!asrc) return;
			// Skips hits that come within 0.3 s of a sound that is still playing.
			if (asrc.isPlaying && asrc.time < 0.3f) return;
			float v = Mathf.Clamp(Mathf.Abs(hinge.velocity),minVel,maxVel);
			if (v > minVel) {
				// Speed is clamped to 10–800, so with 5 clips a speed of 400 gives speedRatio 0.5,
				// clip 2 and volume 5.
				float speedRatio = v / maxVel;
				int i = Mathf.FloorToInt(speedRatio * (totalClips-1)); 
				asrc.PlayOneShot(Game.s.gaudio.doorHingeClips[i],10f*Mathf.Clamp01(speedRatio));
			}
		}
	}
}
