/*
 * Pauses the game through a UI panel: Escape, backquote or F1 toggle setVisible, which shows the
 * panel and background, mirrors the flag into Game's menu and cursor state, and zeroes time scale;
 * gotoLobby hides it before leaving.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Audio;
using UnityEngine.UI;



namespace Zalritor{
public class PauseScreen : MonoBehaviour
{

	public GameObject pausePanel;
	public UnityEngine.UI.Image bgImg;

	private bool isVisible;

	private float origTimeScale=1.0f;


	// Use this for initialization
	void Start ()
	{
	
		origTimeScale=Time.timeScale;
	}



	public void gotoLobby(){
		setVisible(false);
		if (Game.s.gameManager) Game.s.gameManager.LeaveRoom(); // leaves the room and saves the XP, then loads Splash
		else SceneManager.LoadScene ("Splash");
	}

	public void setVisible(bool _bool){
		isVisible = _bool;
		Game.optionsMenuVisible = isVisible;
		Game.showMenu = isVisible;
		pausePanel.SetActive(isVisible);
		if (isVisible){
			Game.setCursor(isVisible);
			if (Game.s.client.curEntity.gun) Game.s.client.curEntity.gun.reset();
		}
		Game.setCursor(isVisible);
		bgImg.enabled=isVisible;
		// Hiding restores the time scale captured in Start rather than forcing 1.
		Time.timeScale=isVisible?0:origTimeScale;
	

	}

		

	// Update is called once per frame
	void Update(){
		
		if(Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown("`") || Input.GetKeyDown(KeyCode.F1))
		{
			setVisible(!isVisible);
		}
	}

}
}
