/*
 * Plays a random sound of the chosen type on this AudioSource.
 */
using UnityEngine;

namespace Zalritor {
	public class RandomSound : MonoBehaviour {
		public SoundType type;

		void Start () {
			Game.s.playRandomSoundtype(type, GetComponent<AudioSource>());
		}
	}
}
