/*
 * Runs the chat panel in two modes. In the "Splash" scene it is lobby chat: a coroutine polls an
 * HTTP callback every chatUpdateDelay seconds for the message log and nickname list, and outgoing
 * lines pile up in the static myMessagesTxt until a post succeeds. Elsewhere, lines go out by
 * Photon RPC and incoming ones arrive through AddMessage, which keeps a capped list that the
 * report classes read through the static s. The messagesTxt property feeds the UI text, and Update
 * turns the Return key into focus and send.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using System.Text.RegularExpressions;


namespace Zalritor
{
	public class mgChat : MonoBehaviour
	{
		Game g;
		public static mgChat s;
		public bool isEnabled = true;
		public bool isFocused = false;
		public List<string> messages = new List<string>();
		public static string myMessagesTxt = string.Empty;
		
		public float chatUpdateDelay = 10f;
		public bool allowFocusControl = true;
		
		
		public Vector2 size = new Vector2(0.23f, 0.55f);
		public Vector2 pos = new Vector2(0.04f, 0.01f);
		
		

	
		public Text chatText;
		public ScrollRect scrollRect;
		public InputField inputField;

		string _messagesTxt;
		public string messagesTxt
		{
			get { return _messagesTxt; }
			// Setting the text also pushes it to the UI and scrolls to the bottom, but only when a
			// Text is assigned.
			set {
				
				_messagesTxt = value;
				
				if (this.chatText)
				{
					chatText.text = _messagesTxt;
					forceScrollbarToBottom();
				}
			}
		}
		
		
		public Vector2 muteImgPos = new Vector2(0f, 0.41f);
		public GUISkin customSkin;
		
		int chatHeight;
		int chatWidth;
		
		int xpos, ypos;
		
		public Texture2D muteImg;
		
		
		
		bool isLobbyChat;
		int numSentSinceUpdate;
		
		public static bool connectedToLobby = false;
		public string[] lobbyNicknames;
		


		bool isRemovedFromLobby;
		bool inputHadText;
		bool focusAllowed = false;
		
		void Awake()
		{
			// With the network off, Awake returns before s is set, so mgChat.s stays unassigned.
			if (Game.netOff)
			{
				return;
			}


			g = Game.s;
			s = this;


			messagesTxt = string.Empty;
			
			connectedToLobby = false;
		

			if (!isEnabled)
			{
				enabled = false;
				return;
			}
		}

		void Start()
		{
			// A chat ban shows a notice and skips lobby setup.
			if (phpLogin.chatBanned)
			{
				messagesTxt = "You are banned from chat.";
				return;
			}

			// The "Splash" scene uses lobby chat served over HTTP and polled; other scenes use
			// room chat.
			if (Application.loadedLevelName == "Splash")
			{
				isLobbyChat = true;
				connectedToLobby = true;
				
				
				StartCoroutine(startLobbyChatUpdater());
			}

			if (isLobbyChat)
			{
				inputField.Select();
				inputField.ActivateInputField();
			}
		}
		
		
		void OnEnable()
		{
			print ("mgChat: OnEnable()");
			// Delayed one second so the layout has settled before scrolling.
			this.Invoke("forceScrollbarToBottom", 1f);
		}

		void forceScrollbarToBottom()
		{
			// force update twice so the layout is correct.
            Canvas.ForceUpdateCanvases();
            scrollRect.verticalScrollbar.value = 0f; // set to bottom
            scrollRect.verticalNormalizedPosition = 0f;
            Canvas.ForceUpdateCanvases();

		}
		
		
		
		IEnumerator startLobbyChatUpdater()
		{
			while (true)
			{
				// Resetting the counter each cycle makes the send limit in sendLobbyChat apply per
				// polling period.
				this.numSentSinceUpdate = 0;

				// Polls only while logged in; otherwise the lobby nickname list is cleared.
				if (phpLogin.logged && phpLogin.s)
				{
					this.startGetLobbyChat();
					this.startGetLobbyNicknames();
				}
				else if(SplashUI.s)
				{
					SplashUI.s.tLobbyNicknames.text = string.Empty;
				}

				yield return new WaitForSeconds(this.chatUpdateDelay);
			}
		}
		
		
		public void startGetLobbyChat()
		{
			StartCoroutine(getLobbyChat());
		}
		
		
		IEnumerator getLobbyChat()
		{
			if (!Game.chatEnabled)
			{
				messagesTxt = string.Empty;
				yield break;
			}
			
			
			WWWForm form = new WWWForm();
			form.AddField("formLogin", phpLogin.formLogin);
			form.AddField("formNickname", phpLogin.formNickname);
			form.AddField("callback", "getLobbyChat");
			
			UnityEngine.Networking.UnityWebRequest www = UnityEngine.Networking.UnityWebRequest.Post(phpLogin.phpChatPath + "callback.php", form);
			www.chunkedTransfer = false;
			www.useHttpContinue = false;
			yield return www.SendWebRequest();
			
			
			if (mgExtensions.hasError(www))
			{
				print(www.error + " > mgChat.getLobbyChat()");
				messagesTxt = "Cannot Connect";
			}
			else
			{
				// The server separates messages with '~', and they are shown here as blank lines.
				string newTxt = System.Text.RegularExpressions.Regex.Replace(mgExtensions.text(www), "~", "\n\n");
				
				if(newTxt != messagesTxt) {
					
					messagesTxt = newTxt;
					
					// Waits a frame so the new text is laid out before scrolling.
					yield return null;

					// scroll it to the very bottom
					forceScrollbarToBottom();
				}
				
				www.Dispose();
			}
		}
		
		
		IEnumerator sendLobbyChat()
		{
			// The counter is incremented before the test, so with the default delay of 10, nine
			// sends in one polling period get through and the tenth is blocked. The notice is
			// appended locally only.
			if(++this.numSentSinceUpdate >= Mathf.FloorToInt(chatUpdateDelay)) {
				
				messagesTxt += "\n\n[MESSAGE BLOCKED]";
				messagesTxt += "\n\nYou are sending too many messages!";

				yield return null;
				forceScrollbarToBottom();
				
				yield break;
			}
			
			
			WWWForm form = new WWWForm();
			form.AddField("callback", "sendLobbyChat");
			form.AddField("myMessagesTxt", myMessagesTxt);
			
			
			
			UnityEngine.Networking.UnityWebRequest www = UnityEngine.Networking.UnityWebRequest.Post(phpLogin.phpChatPath + "callback.php", form);
			www.chunkedTransfer = false;
			www.useHttpContinue = false;
			yield return www.SendWebRequest();
			
			if (mgExtensions.hasError(www))
			{
				print("myMessagesTxt DB ERROR:" + www.error + ":" + mgExtensions.text(www));
			}
			else
			{
				// Cleared only after a successful post, so text from a failed post stays and is
				// sent together with the next message.
				myMessagesTxt = string.Empty;
			}
			
			// get the chat as soon as we send a chat
			StartCoroutine(getLobbyChat());
		}
		
		
		
		public void startAddLobbyPlayer()
		{
			if (this == null)
			{
				print ("WARNING: mgChat does not exist!");
				return;
			}
			
			StartCoroutine(addLobbyPlayer());
		}
		
		
		
		IEnumerator addLobbyPlayer()
		{
			print("addLobbyPlayer: " + phpLogin.formNickname);
			
			WWWForm form = new WWWForm();
			form.AddField("formLogin", phpLogin.formLogin);
			form.AddField("formNickname", phpLogin.formNickname);
			form.AddField("callback", "addLobbyPlayer");
			
			// Uses phpPath rather than phpChatPath; on success the nickname list and chat are
			// refreshed at once.
			UnityEngine.Networking.UnityWebRequest www = UnityEngine.Networking.UnityWebRequest.Post(phpLogin.phpPath + "callback.php", form);
			www.chunkedTransfer = false;
			www.useHttpContinue = false;
			yield return www.SendWebRequest();
			
			
			if (mgExtensions.hasError(www))
			{
				print("www.error:" + www.error + " : " + mgExtensions.text(www));
				www.Dispose();
				yield break;
			}
			
			this.startGetLobbyNicknames();
			this.startGetLobbyChat();
		}
		
		
		
		public void startGetLobbyNicknames()
		{
			StartCoroutine(getLobbyNicknames());
		}
		
		IEnumerator getLobbyNicknames()
		{
			WWWForm form = new WWWForm();
			form.AddField("formLogin", phpLogin.formLogin);
			form.AddField("formNickname", phpLogin.formNickname);
			form.AddField("callback", "getLobbyNicknames");
			
			UnityEngine.Networking.UnityWebRequest www = UnityEngine.Networking.UnityWebRequest.Post(phpLogin.phpPath + "callback.php", form);
			www.chunkedTransfer = false;
			www.useHttpContinue = false;
			yield return www.SendWebRequest();
			
			if (!mgChat.s.isEnabled)
			{
				SplashUI.s.tLobbyNicknames.text = string.Empty;
				yield break;
			}
			
			if (mgExtensions.hasError(www))
			{
				print("www.error:" + www.error);
				www.Dispose();
				yield break;
			}
			
			// Splits on '~', skips empty entries and turns spaces into underscores, putting one
			// name per paragraph.
			this.lobbyNicknames = mgExtensions.text(www).Split("~"[0]);
			
			string nicknamesTxt = string.Empty;
			if(this.lobbyNicknames.Length > 0) {
				foreach(string nn in this.lobbyNicknames) {
					
					if (nn.Length > 0)
					{
						nicknamesTxt += System.Text.RegularExpressions.Regex.Replace(nn, " ", "_") + "\n\n";
					}
				}
			}
			
			SplashUI.s.tLobbyNicknames.text = nicknamesTxt;
		}

		
		
		public void startRemoveLobbyPlayer()
		{
			// One-shot: after the first call, isRemovedFromLobby blocks any later removal request
			// from this instance.
			if (!this.isRemovedFromLobby)
			{
				this.isRemovedFromLobby = true;
				
				if (this != null)
				{
					StartCoroutine(removeLobbyPlayer());
				}
			}
		}
		
		
	
		
		
		IEnumerator removeLobbyPlayer()
		{
			print ("removeLobbyPlayer");
			WWWForm form = new WWWForm();
			form.AddField("formLogin", phpLogin.formLogin);
			form.AddField("callback", "removeLobbyPlayer");
			
			UnityEngine.Networking.UnityWebRequest www = UnityEngine.Networking.UnityWebRequest.Post(phpLogin.phpPath + "callback.php", form);
			www.chunkedTransfer = false;
			www.useHttpContinue = false;
			yield return www.SendWebRequest();
			
			if (mgExtensions.hasError(www))
			{
				print("www.error:" + www.error);
				www.Dispose();
				yield break;
			}
			
			print("removeLobbyPlayer: DONE!");
		}
		
		
		
		public void AddMessage(string text)
		{
			messages.Add(text);
			// Keeps the newest 50 lines, dropping the oldest, and rebuilds the whole display text.
			if (messages.Count > 50)
			{
				messages.RemoveAt(0);
			}
			updateMessagesDisplay();
		}
		
		
		void updateMessagesDisplay()
		{
			string txt = string.Empty;
			for (int i = 0; i < messages.Count; i++)
			{
				txt += messages[i] + "\n";
			}
			
			messagesTxt = txt;
			forceScrollbarToBottom();
		}
		
		
		
		
		private void SendChat(PhotonTargets target)
		{
			string newText = this.inputField.text;
			// The input is cleared before the checks, so an empty or banned message is simply
			// discarded.
			this.inputField.text = string.Empty;
			
			if (newText.Length > 0 && !phpLogin.chatBanned)
			{
				// '~' becomes '-' because '~' separates entries in myMessagesTxt and in the lobby
				// reply; the text then goes through Badwords.Clean with a heart as replacement.
				newText = System.Text.RegularExpressions.Regex.Replace(newText, "~", "-");
				newText = Badwords.Clean(newText, "♥");
				
				if (connectedToLobby)
				{
					// The "siteadmin" login is tagged as moderator; everyone else gets their level
					// and nickname.
					if (string.Equals(phpLogin.formLogin, "siteadmin"))
					{
						myMessagesTxt += "~[ADMIN] [Moderator] " + newText;
					}
					else
					{
						myMessagesTxt += "~[" + phpLogin.curLevel + "] [" + phpLogin.formNickname + "] " + newText;
					}
					
					
					StartCoroutine(sendLobbyChat());
				}
				else if (PhotonNetwork.connected)
				{
					g.client.netPlayer.photonView.RPC("SendChatMessage", target, "[" + phpLogin.formNickname + "] " + newText);
				}
				newText = string.Empty;
			}
		}
		
		
		
	
		
		
		void OnLeftRoom()
		{
			// Outside the splash scene, chat turns off on leaving a room and back on when a room
			// is joined or created.
			if (Application.loadedLevelName != "Splash")
			{
				enabled = false;
			}
		}
		
		void OnJoinedRoom()
		{
			enabled = true;
		}
		
		void OnCreatedRoom()
		{
			enabled = true;
		}
		
		
		void Update()
		{
			if (Input.GetKeyDown(KeyCode.Return))
			{
				// Return focuses the field if it was not focused and marks focus as allowed; if
				// the field holds text, it is sent.
				if (!inputField.isFocused)
				{
					inputField.Select();
					inputField.ActivateInputField();

					this.focusAllowed = true;
				}

				inputHadText = (inputField.text.Length > 0);
				if(inputHadText) {
					this.SendChat(PhotonTargets.All);
				}
			}
			else if (Input.GetKeyUp(KeyCode.Return))
			{
				// In room chat, releasing Return after a send drops focus so key input goes back
				// to the game.
				if (!isLobbyChat && inputHadText)
				{
					inputHadText = false;	
					inputField.DeactivateInputField();

					this.focusAllowed = false;
				}
			}

			isFocused = inputField.isFocused;
			
			// In room chat, focus gained without Return, such as by clicking, is undone and the
			// field cleared.
			if (!this.isLobbyChat && isFocused && !this.focusAllowed)
			{
				this.inputField.text = string.Empty;
				this.inputField.DeactivateInputField();
			}	
		}
	}
}
