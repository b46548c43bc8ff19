/*
 * Shows a centred 400×100 box with "Connecting", animated dots and the detailed Photon connection
 * state until the player is in a room; in single-player the component removes itself at Start.
 */
using UnityEngine;

public class ShowStatusWhenConnecting : MonoBehaviour
{
	void Start() {
		if( Zalritor.Game.isSinglePlayer ) {
			Destroy( this );
		}
	}
	public GUISkin Skin; // set this to the PunGui skin 

	void OnGUI() {
		if (this.Skin != null) {
			GUI.skin = this.Skin;
		}

		float width = 400;
		float height = 100;

		Rect centerRect = new Rect( (Screen.width-width)/2, (Screen.height-height)/2, width, height);

		GUILayout.BeginArea( centerRect, GUI.skin.box );
			GUILayout.Label("Connecting" + GetConnectingDots(), GUI.skin.customStyles[0]);
			GUILayout.Label("Status: " + PhotonNetwork.connectionStateDetailed);
		GUILayout.EndArea();
		if( PhotonNetwork.inRoom ) {
			this.enabled = false;
		}
	}
	string GetConnectingDots() {
		string complete = string.Empty;
		// Cycles zero to three dots three times a second: at 1.0 s, floor(3) % 4 = 3 gives " . .
		// ."; at 1.4 s, floor(4.2) % 4 = 0 gives none.
		for (int i = Mathf.FloorToInt(Time.timeSinceLevelLoad*3)%4; i > 0; --i) {
			complete += " .";
		}
		return complete;
	}
}
