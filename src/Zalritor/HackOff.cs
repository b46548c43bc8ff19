/*
 * Watches a human player's car for implausible speed and posts a cheat report to the reporting
 * server. Start removes the component from bots and, when the game's auto-report setting is on,
 * starts step. Step samples the car's horizontal travel every half second into a ten-slot ring and
 * keeps the peak of the rolling average in topAvgSpeed. When that peak passes maxSpeed and beats
 * the last reported peak, step calls sendReport, which lets only one upload run at a time through
 * isSendingReport.
 */
using UnityEngine;
using System.Collections;

namespace Zalritor
{

	public class HackOff : Photon.MonoBehaviour
	{
		public bool reported = false; // have we send a report this round?
		int avgSpeed = 0;
		public int topAvgSpeed = 0;
		float cAvgSpeedTime = 0f;
		private Vector3 prevAvgSpeedPos = Vector3.zero;
		public float maxSpeed = 260f;
		/// <summary>
		/// Ring of per-sample speeds in units per second; cPrevAvgSpeedSamples runs 1 to 10 and the
		/// slot written is that count minus one.
		/// </summary>
		private int[] prevAvgSpeedSamples = new int[10];
		private int cPrevAvgSpeedSamples = 0;
		private int prevDistTraveled = 0;
		private int cAvgSpeedTimeSample = 0;
		private float reportedTopAvgSpeed = 0f;
		long timeOfLastSample = 0;
		Player player;
		Game g;
		bool isSendingReport;
		
		// Use this for initialization
		void Start()
		{
			this.g = Game.s;
            this.player = this.GetComponent<Player>();

            if(this.player.isBot)
            {
                Object.Destroy(this);
                return;
            }         
			
			// Wall-clock milliseconds; step subtracts consecutive readings to get the real
			// interval between samples.
			this.timeOfLastSample = System.DateTime.Now.Ticks / System.TimeSpan.TicksPerMillisecond; 


			if (this.g.autoReportHackOff)
			{
            	StartCoroutine(this.step());
			}
		}
		
		
		
		IEnumerator step()
		{
			yield return new WaitForSeconds(0.5f);
			
			while (true)
			{
				var nowTicks = System.DateTime.Now.Ticks / System.TimeSpan.TicksPerMillisecond;
				// The millisecond difference is converted to seconds, e.g. 512 ms gives 0.512.
				var timeElapsed = Mathf.RoundToInt(nowTicks - timeOfLastSample) * 0.001f;
				
				// 1) calc avg speed
				// by tracking the distance traveled every 0.5s and averaging it over the last 10 samples.
				// avg speed is what we are reporting only
				
				var curPos = player.drivingCar.tf.position; curPos.y = 0f;
				
				int distTraveled = Mathf.FloorToInt(Vector3.Distance(curPos, this.prevAvgSpeedPos));
				// A jump of more than 400 units over the previous sample is replaced by the
				// previous distance. Since prevAvgSpeedPos starts at the origin and
				// prevDistTraveled at zero, a first sample more than 400 units from the origin
				// becomes 0.
				if (distTraveled - prevDistTraveled > 400)
				{
					distTraveled = prevDistTraveled;
				}
				
				if (++this.cPrevAvgSpeedSamples > 10)
				{
					this.cPrevAvgSpeedSamples = 1;
				}
				this.prevAvgSpeedSamples[this.cPrevAvgSpeedSamples-1] = Mathf.FloorToInt(distTraveled / timeElapsed);
				
				
				this.timeOfLastSample = nowTicks; 
				
				this.avgSpeed = 0;
				for(int c = 0; c < 10; c++)
				{
					this.avgSpeed += this.prevAvgSpeedSamples[c];
				}
				// All ten slots are averaged, with unfilled ones counting as zero, so early
				// averages are low: a single sample of 200 gives 20.
				this.avgSpeed = Mathf.FloorToInt(this.avgSpeed * 0.1f);  
				
			
				if(this.topAvgSpeed<this.avgSpeed) {
					this.topAvgSpeed = this.avgSpeed;
				}
				cAvgSpeedTimeSample++;
					
				// Checked on every 20th sample, about every ten seconds; reportedTopAvgSpeed keeps
				// the same peak from being reported twice, so only a new higher peak triggers
				// another report.
				if(cAvgSpeedTimeSample % 20 == 0 && this.topAvgSpeed > this.maxSpeed && this.reportedTopAvgSpeed < this.topAvgSpeed) {
				
				
					this.sendReport("Speeding");
					this.reported = true;
					this.GetComponent<Player>().reported = true;
					this.reportedTopAvgSpeed = this.topAvgSpeed;
				}
				
				
				this.prevAvgSpeedPos = curPos;
				this.prevDistTraveled = distTraveled;
				cAvgSpeedTime = 0f;
				yield return new WaitForSeconds(0.5f);
			}
		}


		public void sendReport(string type)
		{
			if (this.isSendingReport)
			{
				return;
			}

			// The flag is cleared only when the request finishes, failed or not, so calls made
			// while an upload is pending are dropped.
			this.isSendingReport = true;
			StartCoroutine(sendingReport(type));
		}


		IEnumerator sendingReport(string type)
		{
			WWWForm form = new WWWForm();
			form.AddField("type", type);
			
			if (phpLogin.loggedWithIP.Length > 0)
			{
				form.AddField("login", phpLogin.loggedWithIP);
			}
			else
			{
			
				form.AddField("login", phpLogin.formLogin);
			}
			
			form.AddField("nickname", this.g.client.nickname);
			form.AddField("level", this.g.client.curLevel);
			form.AddField("reportSpeed", this.GetComponent<Player>().GetComponent<HackOff>().topAvgSpeed);
			form.AddField("reportLogin",(string)this.photonView.owner.CustomProperties["login"]);
			form.AddField("reportLevel", this.player.curLevel);
			form.AddField("reportXP", this.player.curXP);
			form.AddField("game", Game.title);
			form.AddField("room", PhotonNetwork.room.Name);
			form.AddField("reportUpgrades", (string)this.photonView.owner.CustomProperties["upgrades"]);
			form.AddField("reportNickname", this.player.nickname);
			
			
			if(type == "cheating")
			{
				string messagesTxt = string.Empty;
				
				for(int i = mgChat.s.messages.Count-1; i >= 0 ; i--) {
					
					messagesTxt += mgChat.s.messages[i];
				}
				form.AddField("chat", messagesTxt);
			}
			
			UnityEngine.Networking.UnityWebRequest www = UnityEngine.Networking.UnityWebRequest.Post(phpLogin.URL_reportPlayer, form);
			www.chunkedTransfer = false;
			www.useHttpContinue = false;
			
			yield return www.SendWebRequest();

			this.isSendingReport = false;

			if (mgExtensions.hasError(www))
			{
				print("www.error=" + www.error);
			}
			
			
			// Success means no error and a body of exactly "success"; the player sees feedback
			// only for the "cheating" type.
			if(mgExtensions.hasError(www) || !string.Equals(mgExtensions.text(www), "success"))
			{
				if(type == "cheating")
				{
					g.inform("** OOPS: Report Failed! **");
				}
			}
			else
			{
				if(type == "cheating")
				{
					g.inform("Thank You!");
				}
			}


		}
	}
}
