/*
 * Reports the local client for a speed hack once the anti-cheat speed-hack detector fires. Start
 * registers OnSpeedHackDetected, which reports only while reported is false. ReportSpeedHack
 * blocks overlapping uploads and sets reported, and sendingReport waits for the game and its
 * client before posting the client's own login, stats, upgrades and recent chat.
 */
using UnityEngine;
using System.Collections;

namespace Zalritor
{

	

	public class HackOffSpeed : Photon.MonoBehaviour
	{	
		public bool reported = false; // have we send a report this round?
		Game g;
		bool isSendingReport;
		
		void Start()
		{
			g = Game.s;
		
			CodeStage.AntiCheat.Detectors.SpeedHackDetector.StartDetection(OnSpeedHackDetected); 
		}

        private void OnSpeedHackDetected()
        {
            if (!this.reported)
            {
                this.reportSpeedHack("SpeedHack");
            }
        }

		public void reportSpeedHack(string type) // not "sendReport": the pause menu's SendMessage("sendReport") for HackOff would reach it and report the client itself
		{
			if (this.isSendingReport)
			{
				return;
			}
			
			if (this.gameObject == null)
			{
				print ("Speed report ignored because the gameObject HackOffSPeed is attached to does not exist!");
				return;
			}



			this.isSendingReport = true;
			StartCoroutine(sendingReport(type));
			
			this.reported = true;
		}
		

		
		
		IEnumerator sendingReport(string type)
		{
			// Polls every half second, since the detector can fire before the game object or its
			// local client exists.
			while (g == null)
			{
				yield return new WaitForSeconds(0.5f);
				g = Game.s;
			}

			
			while (g.client == null)
			{
				yield return new WaitForSeconds(0.5f);
			}
				
			WWWForm form = new WWWForm();
			form.AddField("login", phpLogin.formLogin);
			form.AddField("reportLogin",phpLogin.formLogin);
			form.AddField("type", type);
			form.AddField("nickname", g.client.nickname);
			form.AddField("level", g.client.curLevel);
			form.AddField("reportSpeed", g.client.GetComponent<Player>().GetComponent<HackOff>().topAvgSpeed);
			form.AddField("reportLevel", g.client.curLevel);
			form.AddField("reportXP", g.client.curXP);
			form.AddField( "game", Game.title);
			if (PhotonNetwork.room != null)
			{
				form.AddField("room", PhotonNetwork.room.name);
			}
			
			form.AddField("reportUpgrades", (string)g.client.netPlayer.photonView.owner.customProperties["upgrades"]);
			form.AddField("reportNickname", g.client.nickname);
			// Sends the login stored under "PL" by the previous report, then stores the current
			// one, so the next report carries this login as previousLogin.
			form.AddField("previousLogin", PlayerPrefs.GetString("PL"));
			PlayerPrefs.SetString("PL", phpLogin.formLogin);
			
			string messagesTxt = string.Empty;
			
			// Chat lines are joined newest first, with no separator added.
			for(int i = mgChat.s.messages.Count-1; i >= 0 ; i--) {
				
				messagesTxt += mgChat.s.messages[i];
			}
			form.AddField("chat", messagesTxt);
			
			UnityEngine.Networking.UnityWebRequest www = UnityEngine.Networking.UnityWebRequest.Post(phpLogin.URL_reportPlayer, form);
			www.chunkedTransfer = false;
			www.useHttpContinue = false;
			
			yield return www.SendWebRequest();
			
			// The response is not inspected; only the pending flag is cleared.
			this.isSendingReport = false;
		}
	}
}
