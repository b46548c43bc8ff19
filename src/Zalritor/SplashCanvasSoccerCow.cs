/*
 * Start menu: the button picks the "SoccerCow" map, has MainMenu load it, and hides this canvas.
 * Escape quits.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zalritor {
	public class SplashCanvasSoccerCow : MonoBehaviour 
	{
		public Button startBtn;
		MainMenu mainMenu;
		
		// Use this for initialization
		void Start () {
			mainMenu=FindObjectOfType<MainMenu>();
			
			startBtn.onClick.AddListener (() => {   
				Game.chosenMapName="SoccerCow";
				
				print("Game.chosenMapName="+Game.chosenMapName);
				mainMenu.loadChosenMap();
				gameObject.SetActive (false);
			});
		}
		
		void Update () 
		{
			if(Input.GetKeyDown(KeyCode.Escape))
			{
				print ("QUIT");
				Application.Quit();
			}
		}
		
	}
}
