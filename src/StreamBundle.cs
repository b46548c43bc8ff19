/*
 * Exposes a kill method that only prints a console message.
 */
using UnityEngine;

public class StreamBundle : MonoBehaviour {
	public void kill () {
		print("TODO: Implement Stream Bundle!");
	}
}
