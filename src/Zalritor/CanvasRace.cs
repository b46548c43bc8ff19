/*
 * Drives the round's HUD: currency with a pop-up gain message, timed info text, and enemy kills
 * against the spawn limit and lives left. At round end it shows the results, adds the life bonus
 * to the stored currency, slows time to a stop and loads the title scene on continue. init must
 * run first, since updateStats and showResults read the manager it stores. showInfo and showBucks
 * set countdowns that Update shrinks each frame to scale, then clear the text.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;


using UnityStandardAssets.Vehicles.Aeroplane;

namespace Zalritor { 
	public class CanvasRace : CanvasGame
	{
		#region Public Fields

		[Space(20)]
		[Header("Race")]
		public Text infoTxt;
		/// <summary>
		/// Countdown for the info text: above 1 keeps full scale, from 1 down to 0.1 it doubles as
		/// the scale, and below 0.1 the text is cleared.
		/// </summary>
		float infoTxtVel;
		public Text bucksTxt;
		float bucksTxtVel;
		public Text resultTxt;
		public Text resultEnemiesKilledTxt;
		public Text resultLifesTxt;
		public Text scoreTxt;
		public Text numEnemiesDestroyedTxt;

		public Text numLifesTxt;
		public Text numBucksTxt;

		public GameObject panelStats;
		public GameObject panelDash;
		public GameObject panelResults;
		public int bucksPerEnemy = 50;
		public int bucksPerLifeRemaining = 250;


		#endregion

		#region Private Fields

		GameManagerDefend gmanDefend;

		bool showingResults;

		#endregion

		#region Public Methods

		public void init(GameManagerDefend gameManagerDefend) {
			base.init(null);
			gmanDefend = gameManagerDefend;
			newBucks(ClientData.s.Bucks);
		}

		public void newBucks(int bucks, int increment=0) {
			numBucksTxt.text = "$"+bucks.commas();
			if(increment>0) {
				showBucks("+$"+increment,3);
			}
		}

		public void showInfo(string txt, float duration, Color clr) {
			infoTxt.text = txt;
			infoTxt.color = clr;
			// A duration of 2 gives 12, and Update multiplies it by 1 - 1.5·dt each frame, so the
			// text stays full size until it decays below 1, then shrinks.
			infoTxtVel = duration*6;
		}

		void hideInfo() {
			infoTxt.text = string.Empty;
			infoTxtVel = 0;
		}

		public void showBucks(string txt, float duration) {
			bucksTxt.text = txt;
			bucksTxtVel = duration*2;
		}

		void hideBucksTxt() {
			bucksTxt.text = string.Empty;
			bucksTxtVel = 0;
		}

		public override void updateStats() {
			if(gmanDefend==null) {
				print("updateStats: OOPS! gman="+gmanDefend);
				return;
			}
			// Once results are showing, the stats panel is left hidden.
			if(showingResults==true) return;
			if(panelStats.GetActive()==false) panelStats.SetActive(true);

			numEnemiesDestroyedTxt.text = string.Empty+GameManager.s.totalEnemiesKilled+"/"+BotManager.s.maxSpawnCount;
			numLifesTxt.text = string.Empty+gmanDefend.playerLivesRemaining;

		}

		public void showResults(bool _bool) {
			showingResults = true;

			panelResults.SetActive(_bool);
			panelStats.SetActive(!_bool);
			panelDash.SetActive(!_bool);

			resultEnemiesKilledTxt.text = GameManager.s.totalEnemiesKilled+" Destroyed = $"+(GameManager.s.totalEnemiesKilled*bucksPerEnemy);

			int bucksEarned = 0;
			int bucks;
			// The life bonus is paid only when lives, homes and victims all remain; otherwise the
			// score shows kills and rescues with no bonus.
			if(gmanDefend.playerLivesRemaining==0 || gmanDefend.victimHomes.Count==0 || gmanDefend.victims.Count==0) {
				resultLifesTxt.text = string.Empty+gmanDefend.playerLivesRemaining;
				bucksEarned = GameManager.s.totalEnemiesKilled*bucksPerEnemy + gmanDefend.totalBucksEarnedForRescues;
			} else {
				resultLifesTxt.text = string.Empty+gmanDefend.playerLivesRemaining+" Remaining = $"+
				(gmanDefend.playerLivesRemaining*bucksPerLifeRemaining).commas();
				bucksEarned = GameManager.s.totalEnemiesKilled*bucksPerEnemy + gmanDefend.totalBucksEarnedForRescues +
				gmanDefend.playerLivesRemaining*bucksPerLifeRemaining;
				bucks = GameManager.s.totalEnemiesKilled*bucksPerEnemy + gmanDefend.totalBucksEarnedForRescues;
				// Adds only the life bonus, as bucksEarned minus the kill and rescue part; for
				// example, 3 lives at 250 adds 750.
				ClientData.s.Bucks += bucksEarned-bucks;
			}
			scoreTxt.text = "+$"+bucksEarned.commas();
			resultTxt.text = string.Empty; 

		}

		#endregion

		#region Unity Functions

		void FixedUpdate() {
			// slowly slow down time when game over
			if(showingResults) {
				// Lowers the time scale by 0.01 per fixed step, which takes about 90 steps from 1,
				// then freezes time at 0.
				if(Time.timeScale>0.1f) {
					Time.timeScale-=0.01f;
				} else {
					Time.timeScale = 0f;
				}
			}
		}

		void Update() {
			if(infoTxtVel>0) {
				if(infoTxtVel<=1) {
					infoTxt.transform.localScale = Vector3.one*infoTxtVel;
				} else {
					infoTxt.transform.localScale = Vector3.one;
				}
				infoTxtVel *= 1f-Time.deltaTime*1.5f;
				if(infoTxtVel<0.1f) hideInfo();

			}
			// The currency pop-up decays the same way but faster, at 2 per second; newBucks calls
			// showBucks with 3, so the countdown starts at 6.
			if(bucksTxtVel>0) {
				if(bucksTxtVel<=1) {
					bucksTxt.transform.localScale = Vector3.one*bucksTxtVel;
				} else {
					bucksTxt.transform.localScale = Vector3.one;
				}
				bucksTxtVel *= 1f-Time.deltaTime*2;
				if(bucksTxtVel<0.1f) hideBucksTxt();

			}

		}

		#endregion

		#region Public Callback Functions

		public void doResultsContinueBtn() {
			panelResults.SetActive(false);
			showingResults = false;
			// Restores normal time before loading, since showing results left it at 0.
			Time.timeScale = 1f;
			if (PhotonNetwork.room != null) Game.s.gameManager.LeaveRoom(); // online: leaves the room, then loads Splash
            else SceneManager.LoadScene("Splash");
		}

		#endregion
	}

}
