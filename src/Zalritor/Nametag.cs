using UnityEngine;
using UnityEngine.UI;

namespace Zalritor
{
	//object that contain player info flags
	public class Infotag
	{
		public bool		showFlag         = false;
		public string 	infoString       = string.Empty;
		public string 	teamName         = string.Empty;
	}

	public class Nametag : MonoBehaviour 
	{		
		[HideInInspector] public float cShowName = 0;				//time to show names
		[HideInInspector] public Text nameText;												//ref to ui text component

		GameObject nameTextObj;
		Infotag    playerInfoTag;

		Transform tf;
		Transform tfCam;
		RectTransform rectTF;
		Game g;
		Player player;

		string teamName = string.Empty;

		void Awake()
		{
			g = Game.s;
			tf = transform;
			player = GetComponent<Player>();
			if (Camera.main)
			{
				tfCam = Camera.main.transform;
			}
		}

		/// <summary>
		///Called when the MonoBehaviour will be destroyed.
		///Remove infotags,player nametext
		/// </summary>
		void OnDestroy()
		{
			if (g.canvasGame)
			{
				g.canvasGame.infotags.removeTag(playerInfoTag);
			}
			if (nameText)
			{
				Destroy(nameText.gameObject);
			}
		}

		/// <summary>
		///InvokeRepeating slowUpdate(1x per sec)
		///Update playerInfoTag info with kills,flags and lvl
		/// </summary>
		void slowUpdate()
		{
			if (g.canvasGame)
			{
				playerInfoTag.showFlag = false;

				if (player)
				{
					if (Game.arenaMode == ArenaMode.CaptureTheFlag)
					{
						playerInfoTag.infoString = player.nickname + "\n" +
												   "K: " + player.killsWon + "  F: " + player.flagsWon + "  Lvl: " + player.curLevel;
						playerInfoTag.showFlag = player.drivingCar.flagAttached;
					}
                    else
                    {
                        playerInfoTag.infoString = player.nickname + "\n" +
                                                   "Kills: " + player.killsWon + "  Lvl: " + player.curLevel;
                    }
				}
			}
		}

		/// <summary>
		///remote or local>name tag
		/// Create name tag with player info,size and color(team color)
		/// Add name tag to infotag list
		/// </summary>
		public void assignTeam(string _teamName)
		{
			teamName = _teamName;
			if (!player.isClient)
			{
				nameTextObj = Instantiate(g.nameTextPrefab);
				nameTextObj.transform.SetParent(g.canvasUI.transform);						//add name tag to canvasUI
				nameText = nameTextObj.GetComponent<Text>();								//get the ref
				nameText.text = player.nickname;											//set the text content

				rectTF = nameTextObj.GetComponent<RectTransform>();							//for scaling 
				if (teamName == "red")
				{
					nameText.color = new Color(1, 0.3f, 0.3f, 0.8f);	//red
				}
				else
				{
					nameText.color = new Color(0.3f, 0.3f, 1, 0.8f);	//blue
				}
			}

			if (g.canvasGame)
			{
				if (playerInfoTag != null) g.canvasGame.infotags.removeTag(playerInfoTag); // a team assigned again keeps one tag
				playerInfoTag = g.canvasGame.infotags.addTag(teamName);					//create an infotag
			}

			InvokeRepeating("slowUpdate", 0, 1);
		}


		public void showEnemyTag()
		{
			cShowName = 5;
		}


		void LateUpdate()
		{
			if (!nameText)
			{
				return;
			}
			if (!g.client)
			{
				return;
			}
			if (player.isBot)
			{
				if (g.hideBotNames)
				{
					return;
				}
			}

			if (!g.alwaysShowNicknames && teamName != g.client.teamName)
			{
				if (cShowName > 0) {cShowName -= Time.deltaTime;}//time passing
				else {
					nameText.text = string.Empty;	return;}//not showing>clear text
			}

			if (!player.curEntity.isInFront)
			{
				nameText.text = string.Empty;	return;//not in front>clear text
			}
			nameText.text = player.nickname;			//set the nickname text

			var camPosition = Camera.main.transform.position;
			var pos = player.tf.position;
			float dist = Vector3.Distance(camPosition, pos);	//local player-tf-position<-->camera distance
			var posYisabove = pos + Vector3.up * (g.nametagYPos + dist * g.nametagDistYcoef);
			Vector3 screenPos = Camera.main.WorldToScreenPoint(posYisabove);

			if (screenPos.z >= 0 && player.isActive)
			{
				screenPos.z = 1;										//not doing close to zero
				nameText.text = player.nickname;
				nameText.rectTransform.position = screenPos;					//set name tf position

				float scale = 0.8f - Mathf.Clamp(dist * 0.00005f, 0f, 0.7f);	//name tag shrinks (to 0.1) further along
				if (scale < 0.1f)
				{
					scale = 0.1f;
				}
				rectTF.localScale = new Vector3(scale, scale, scale);
			}
			else
			{
				nameText.text = string.Empty;
			}
		}
	}
}
