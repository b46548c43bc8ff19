/*
 * When clicked with a non-empty roomName, joins as a non-host. It records the room and the map of
 * the parent MapPanel, shows the loading panel and queues the Garage level.
 */
using UnityEngine;
using UnityEngine.UI;


namespace Zalritor {
	public class uiJoinBtn : MonoBehaviour {
		
		private MainMenuControler mainRef;
		private MapPanel mapPanel;
		private Button btn;

		public string roomName = string.Empty;

		void Start(){
			mainRef = GetComponentInParent<MainMenuControler>();
			mapPanel = GetComponentInParent<MapPanel>();
			btn = GetComponent<Button>();
			btn.onClick.AddListener(() => {clicked();});
		}

		void clicked(){
			if(roomName == string.Empty){
				print("WARNING: roomName is missing!");
				return;
			}
			MainMenu.pIsHost = false;
			MainMenu.chosenRoomName = roomName;
			// curMap is one-based: curMap 1 reads mapNames[0].
			Game.chosenMapName = GameData.s.settings.mapNames[mapPanel.curMap - 1];
			mainRef.setCPanel(mainRef.loadingMsgPanel);
			mainRef.queueLoadLevel("Garage",1);
		}
	}
}
