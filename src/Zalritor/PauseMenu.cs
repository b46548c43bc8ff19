/*
 * Draws an immediate-mode pause menu in OnGUI: a left column of texture buttons (resume, graphics,
 * report, to lobby) and, when state is not IDLE, a side window holding either graphics options or
 * a player-report flow. Escape, backquote or F1 flip the static isVisible flag, which is mirrored
 * into Game's menu flags and cursor. Start stores the singleton and sizes the button rectangles
 * from their textures. OnGUI draws the window first and the column last. Clicks in the column
 * change state, and the report flow moves reportMode from select to confirm before sendReport
 * messages the chosen player and closes the menu.
 */
using UnityEngine;
using System.Collections;

namespace Zalritor{
class PauseMenu : MonoBehaviour
{
	private float margin = 30;

	/// <summary>
	/// Shared flag: toggleVisible and closeMenu write it, and OnGUI draws nothing while it is
	/// false.
	/// </summary>
	public static bool isVisible=false;

	Player reportPlayer;
	/// <summary>
	/// Drives DrawReport: "select" lists players, "confirm" shows the chosen one, and "" draws no
	/// report content; sendReport resets it to "".
	/// </summary>
	string reportMode="";
	string reportType="";
	bool reportEnabled=true;

	public Texture2D menuBackground;
	Rect menuBackgroundRect;
	public Texture2D windowBackground;
	Rect windowBackgroundRect;
	
	public Texture2D playGame;
	public Texture2D playGameOver;
	Rect playGameRect;
	
	public Texture2D resume;
	public Texture2D resumeOver;
	Rect resumeRect;

	public Texture2D toLobby;
	public Texture2D toLobbyOver;
	Rect toLobbyRect;

	public Texture2D report;
	public Texture2D reportOver;
	Rect reportRect;

	public Texture2D options;
	public Texture2D optionsOver;
	Rect optionsRect;

	public Texture2D graphics;
	public Texture2D graphicsOver;
	Rect graphicsRect;
	
	public GUISkin hudSkin;
	private GUIStyle panelLeft;
	private Rect panelLeftRect; 
	private GUIStyle panelRight;
	private Rect panelRightRect; 
	private GUIStyle descriptionStyle;
	private GUIStyle titleStyle;
	private GUIStyle bigStyle;
	private GUIStyle customBox;
	
	/// <summary>
	/// Chooses the side window: IDLE shows only the button column, GRAPHICS and REPORT fill the
	/// left panel, and CONECTION (set when leaving for the lobby) shows the empty widened panel.
	/// </summary>
	public PauseMenuState state;

	/// <summary>
	/// Stamped with Time.time on graphics and report clicks, then lowered by 0.01 per frame in
	/// Update while paused or while a menu shows.
	/// </summary>
	float lastMouseTime;
	Rect scrollPosition;
	Rect scrollView;
	Vector2 scroll;
	public Texture2D black;
	/// <summary>
	/// Fade value moved by Update; Start sets it to 1.
	/// </summary>
	float alpha=0;

	public static bool goingToGame=false;

	private string nameRoom="";
	int limit=8;
	
	Vector2 connectScroll;
	Vector2 graphicsScroll;
	GUIStyle conectStyle;
	bool resumeGame=false;

	System.Collections.Hashtable GameList= new System.Collections.Hashtable();
	/// <summary>
	/// Clears the current table before adopting the new reference, so any other holder of the old
	/// table sees it emptied; passing the same table does nothing, so it is not cleared.
	/// </summary>
	void PushList(System.Collections.Hashtable _gameList) 
	{
		if ( _gameList != GameList )
		{
			GameList.Clear();
			GameList = _gameList;
		}
	}

	private GUIStyle sliderBackground;
	private GUIStyle sliderButton;
	public Texture2D greenBar;
	public Texture2D checkOn;
	public Texture2D checkOff;
	public Texture2D whiteMarker;
	Rect questionRect;
	Rect greenRect;
	private GUIStyle tooltipStyle;
	private GUIStyle questionButtonStyle;
	private GUIStyle braneviaLogo;
	private GUIStyle unityLogo;
	private GUIStyle textFieldStyle;
	
	public AudioClip overSound;
	public AudioClip clickSound;
	public float overVolume=0.4f;
	public float clickVolume=0.7f;
	/// <summary>
	/// Hover latch: the hover sound plays only when the pointer first enters a button, and DrawMenu
	/// clears it once no button contains the mouse.
	/// </summary>
	bool over;
	/// <summary>
	/// Start sets this to true, which places the graphics button directly below the resume slot
	/// instead of below the options slot.
	/// </summary>
	bool hideOptions;
	bool loadingIndustry;
	public GUIStyle textStyle;
	float angle;
	public Texture2D loadingBackground;
	Game g;

	/// <summary>
	/// Singleton set in Start.
	/// </summary>
	public static PauseMenu s;

	// Use this for initialization
	void Start () {
		g = Game.s;
		 s=this;
		// Starts hidden, with Game's menu flags and cursor cleared.
		closeMenu();
		angle=0;
		over=false;
		loadingIndustry=false;
		hideOptions=true;
		alpha=1;
		goingToGame=false;
		resumeGame=false;
		state=PauseMenuState.IDLE;
		// Without the skin, Start returns before styles and rectangles are built, so the button
		// rectangles keep zero size.
		if (!hudSkin)
		{
			print ("WARNING: hudSkin missing!");
			return;
		}
		tooltipStyle=hudSkin.GetStyle("TooltipStyle");
		braneviaLogo=hudSkin.GetStyle("BraneviaLogo");
		unityLogo=hudSkin.GetStyle("UnityLogo");
		textFieldStyle=hudSkin.GetStyle("textField");
		descriptionStyle = hudSkin.GetStyle("Description");
		titleStyle = hudSkin.GetStyle("Titles");
		bigStyle = hudSkin.GetStyle("Big");
		customBox = hudSkin.GetStyle("CustomBox");
		panelLeft = hudSkin.GetStyle ("PanelLeft");
		panelRight = hudSkin.GetStyle ("PanelRight");
		conectStyle=hudSkin.GetStyle("Conect");

		// RECTANGLES		
		menuBackgroundRect=new Rect(0,0,menuBackground.width,menuBackground.height);
		windowBackgroundRect=new Rect(0,0,windowBackground.width,windowBackground.height);
		
		panelLeftRect=new Rect(0,0,235,240);
		panelRightRect=new Rect(0,0,235,240);
		
		// Buttons are drawn at three quarters of their texture size, e.g. a 200x60 texture gives a
		// 150x45 rectangle.
		playGameRect=new Rect(0,0,playGame.width*.75f,playGame.height*.75f);
		optionsRect = new Rect(0,0,options.width*.75f,options.height*.75f);
		graphicsRect = new Rect(0,0,graphics.width*.75f,graphics.height*.75f);
		toLobbyRect = new Rect(0,0,toLobby.width*.75f,toLobby.height*.75f);
		resumeRect=new Rect(0,0,resume.width*.75f,resume.height*.75f);
		// The report texture is optional; reportRect is only sized when it is present.
		if (report!=null){
			reportRect = new Rect(0,0,report.width*.75f,report.height*.75f);
		}

	}

	/// <summary>
	/// On opening, the cursor is unlocked and the current entity's gun is reset, so
	/// Game.s.client.curEntity must exist.
	/// </summary>
	private static void toggleVisible(){
		isVisible = !isVisible;
		Game.optionsMenuVisible = isVisible;
		Game.showMenu = isVisible;
		if (isVisible){
			Screen.lockCursor=false;
			if (Game.s.client.curEntity.gun) Game.s.client.curEntity.gun.reset();
		}
		Game.setCursor(isVisible);

	}

	public void toggleVisibleOptionMenu(){
		toggleVisible();
	}
	
	// Update is called once per frame
	void Update () {
		// GetKeyDown fires once per press, so holding a key toggles only once.
		if(Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown("`") || Input.GetKeyDown(KeyCode.F1))
		{
			toggleVisible();
		}
		// With alpha above zero, the menu hidden and goingToGame false, both half-speed branches
		// apply, so alpha falls by deltaTime per frame; when it reaches zero the first test adds
		// deltaTime back, so it hovers near zero. With the menu shown it rises by deltaTime, and
		// with goingToGame set and the menu hidden it rises by half of deltaTime (minus 0.5, plus
		// 1).
		if (alpha>0 && !Game.showMenu) alpha-=(Time.deltaTime*.5f);
		else alpha+=Time.deltaTime;
		if (goingToGame)
			alpha+=(Time.deltaTime);
		else {
			if (alpha>0 && !Game.showMenu) alpha-=(Time.deltaTime*.5f);
		}
		
		if (Time.timeScale==0 || Game.showMenu) lastMouseTime-=.01f;
		
	}
	/// <summary>
	/// Cached by OnGUI for DrawMenu's hit tests.
	/// </summary>
	Vector2 mousePos;
	Vector2 screenSize;
	Event evt;
		void OnGUI()
		{
			// Kept so DrawMenu can check whether the current GUI event is a mouse down or up.
			evt=Event.current;
			
			if (isVisible){
				screenSize=new Vector2(Screen.width,Screen.height);
				// Input.mousePosition has its origin at the bottom left and GUI coordinates at the
				// top left, so y is flipped: with a 1080-pixel screen, a mouse y of 1000 becomes
				// 80.
				mousePos = new Vector2(Input.mousePosition.x,Screen.height-Input.mousePosition.y);
				if (state!=PauseMenuState.IDLE){
					// Uses menuBackgroundRect as left by the previous DrawMenu call; its x is
					// always 0 there, and the window is centred vertically.
					windowBackgroundRect.x=menuBackgroundRect.x+menuBackgroundRect.width;
					windowBackgroundRect.y=(screenSize.y-windowBackgroundRect.height)*.5f;
					GUI.DrawTexture(windowBackgroundRect,windowBackground);
					if (state==PauseMenuState.GRAPHICS  || state==PauseMenuState.REPORT || state==PauseMenuState.CONECTION){
						// These states widen the left panel to 475; DrawGameOptions sets it back
						// to 235.
						panelLeftRect.width=475;
						panelLeftRect.x = windowBackgroundRect.x +15;
						panelLeftRect.y = windowBackgroundRect.y +55;
						GUI.Box(panelLeftRect, "", panelLeft);
					}
					
				}
				
				if (state==PauseMenuState.GRAPHICS){
					DrawGraphicOptions();
				}
				else if (state==PauseMenuState.REPORT){
					DrawReport();
				}
				
				// Drawn last so the button column sits above the side window.
				DrawMenu();
			}
		}

		/// <summary>
		/// Lays out two 235-wide panels side by side with a 5-pixel gap: a window at x 300 puts the
		/// left panel at 315 and the right one at 555.
		/// </summary>
		void DrawGameOptions()
		{
			panelLeftRect.width=235;
			panelLeftRect.x = windowBackgroundRect.x +15;
			panelLeftRect.y = windowBackgroundRect.y +55;
			
			panelRightRect.x= panelLeftRect.x+5+panelLeftRect.width;
			panelRightRect.y= panelLeftRect.y;
			
			GUI.Label(new Rect(windowBackgroundRect.x+20, windowBackgroundRect.y+15 , 200,20), "GAME OPTIONS", titleStyle);
		}

	void DrawSliderOverlay(Rect rect, float val)
	{
		// Maps a 0..1 fraction onto a 199-pixel bar, e.g. 0.5 gives a width of 99.5.
		rect.width = Mathf.Clamp(val*199,0,199);
		
		GUI.DrawTexture (rect,greenBar);
	}

	/// <summary>
	/// Each call advances greenRect.y by 39 so the manually drawn overlay tracks the layout row;
	/// the shown value is v*dispmul+dispadd, e.g. v 0.5, dispmul 100, dispadd 0 gives "50.00".
	/// </summary>
	float SettingsSlider(string name, int nameLen, string tooltip, float v, float vmin, float vmax, string dispname, float dispmul, float dispadd)
	{
		GUILayout.BeginHorizontal();
		GUILayout.Space(margin);
		GUILayout.BeginVertical();
		GUILayout.Label(name);
		v = GUILayout.HorizontalSlider(v, vmin, vmax, GUILayout.Width(210));
		
		greenRect.y+=39;
		DrawSliderOverlay(greenRect, Mathf.InverseLerp(vmin,vmax,v));
		
		float dispval = v*dispmul+dispadd;
		GUI.Label(new Rect(greenRect.x+220,greenRect.y-7,200,20), dispname+dispval.ToString("0.00"));
		GUILayout.EndVertical();
		GUILayout.EndHorizontal();
		return v;
	}

	int SettingsIntSlider(string name, int nameLen, string tooltip, int v, int vmin, int vmax, string[] dispnames)
	{
		GUILayout.BeginHorizontal();
		GUILayout.Space(margin);
		GUILayout.BeginVertical();
		GUILayout.Label(name);
		// The cast truncates the slider's float, so the value only reaches vmax at the far right.
		v = (int)GUILayout.HorizontalSlider(v, vmin, vmax, GUILayout.Width(Screen.width*.24f));
		greenRect.y+=39;
		DrawSliderOverlay(greenRect, Mathf.InverseLerp(vmin,vmax,v));
		// dispnames is indexed by v-vmin, so it needs vmax-vmin+1 entries.
		GUI.Label(new Rect(greenRect.x+230,greenRect.y-7,200,20), dispnames!=null?dispnames[v-vmin]:v.ToString());
		// Tick marks are only drawn for ranges under 8 steps.
		if (Mathf.Abs(vmin-vmax)<8)
		{
			DrawMarker(greenRect.y+5, Mathf.Abs(vmin-vmax));
		}
		
		GUILayout.EndVertical();
		GUILayout.EndHorizontal();
		return v;
	}

	/// <summary>
	/// Adds the same spacing to the manual rectangles as to the layout, keeping overlays aligned.
	/// </summary>
	void SettingsSpace(int pix)
	{
		GUILayout.Space(pix);
		questionRect.y+=pix;
		greenRect.y+=pix;
	}

	bool SettingsToggle(bool v, string name, int nameLen, string tooltip)
	{
		GUILayout.BeginVertical();
		GUILayout.Space(7);
		// The check image follows the current value: checkOn when true, checkOff when false.
		v = GUILayout.Toggle(v, v?checkOn:checkOff, GUILayout.Width(14), GUILayout.Height(14));
		GUILayout.EndVertical();
		GUILayout.Space(5);
		GUILayout.Label(name);
		return v;
	}

	/// <summary>
	/// Opens three layout groups that EndToggleRow closes in reverse order, so the two must always
	/// be paired.
	/// </summary>
	void BeginToggleRow()
	{
		GUILayout.BeginHorizontal();
		GUILayout.Space(margin);
		GUILayout.BeginVertical();
		GUILayout.BeginHorizontal(GUILayout.Width(400));
		questionRect.y+=21;
	}
	void EndToggleRow(int pix)
	{
		GUILayout.Space(pix);
		GUILayout.EndHorizontal();
		GUILayout.EndVertical();
		GUILayout.EndHorizontal();
	}
		
		void DrawGraphicOptions()
		{	
			GUI.Label(new Rect(windowBackgroundRect.x+20, windowBackgroundRect.y+15 , 200,20), "GRAPHICS OPTIONS", titleStyle);
			
			// Insets the scroll area inside the panel: a 475x240 panel gives a 466x205 area offset
			// by 7 and 30.
			Rect scrollBndG= new Rect(panelLeftRect.x+7,panelLeftRect.y+30,panelLeftRect.width-9,panelLeftRect.height-35);

			// The HUD skin applies only inside this method; the previous skin is restored at the
			// end.
			GUISkin oldSkin=GUI.skin;
			GUI.skin = hudSkin;

			// Reset every call so the cumulative y offsets from the helpers start fresh each
			// frame.
			greenRect = new Rect(margin,0,210,5);
			GUILayout.BeginArea(scrollBndG);
			graphicsScroll=GUILayout.BeginScrollView(graphicsScroll, GUILayout.Width(scrollBndG.width));
			
			// Two background boxes: the first is 57 high at y 0, the second starts at 67 and is 93
			// high.
			Rect box = new Rect(17,0,430,0);
			box.height=57;
			GUI.Box(box, "", customBox);
			box.y+=(10+box.height);
			box.height=93;
			GUI.Box(box, "", customBox);
			GUILayout.BeginVertical();

			questionRect.y = -31;
			greenRect.y=-9;
			
			
			GUILayout.Space(29);
			questionRect.y+=47;
			
			//CHAT ON/OFF
			BeginToggleRow();
			// The toggle writes straight into Game.chatEnabled on every GUI pass.
			Game.chatEnabled = SettingsToggle(Game.chatEnabled, "Chat Enabled", 100, "Chat Enabled");
			GUILayout.FlexibleSpace();
			EndToggleRow(73);

			GUILayout.EndVertical();
			GUILayout.EndScrollView();
			GUILayout.EndArea();
			GUI.skin=oldSkin;
		}

		void DrawReport()
		{	
			GUI.Label(new Rect(windowBackgroundRect.x+20, windowBackgroundRect.y+15 , 200,20), "REPORT A PLAYER", titleStyle);
			
			Rect scrollBndG= new Rect(panelLeftRect.x+7,panelLeftRect.y+30,panelLeftRect.width-9,panelLeftRect.height-35);

			GUISkin oldSkin=GUI.skin;
			GUI.skin = hudSkin;

			greenRect = new Rect(margin,0,210,5);

			if (reportMode=="select"){
				GUI.Label(new Rect(windowBackgroundRect.x+20, windowBackgroundRect.y+50 , 300,40), "Which player?", titleStyle);
				GUILayout.BeginArea(scrollBndG);
				graphicsScroll=GUILayout.BeginScrollView(graphicsScroll, GUILayout.Width(scrollBndG.width));
				GUILayout.BeginVertical();
				// Players already reported appear as plain labels, so they cannot be picked again
				// from this list.
				foreach(Player p in g.otherPlayers){
					if (!p.reported){
						if (GUILayout.Button(p.nickname+" - "+p.curLevel, GUILayout.Width(scrollBndG.width))){
							reportMode="confirm";
							reportPlayer = p;
						}
					}else{
						GUILayout.Label(p.nickname+" (reported)");
					}			
				}
				GUILayout.EndVertical();
				GUILayout.EndScrollView();
				GUILayout.EndArea();
			}else if (reportMode=="confirm"){
				// reportPlayer is set by the select step, so it is present whenever confirm is
				// shown.
				GUI.Label(new Rect(windowBackgroundRect.x, windowBackgroundRect.y+100, 400,20), reportPlayer.nickname + " - "+ reportPlayer.curLevel, bigStyle);
				GUILayout.BeginArea(scrollBndG);
				graphicsScroll=GUILayout.BeginScrollView(graphicsScroll, GUILayout.Width(scrollBndG.width));
				GUILayout.BeginVertical();
				GUILayout.Space(100);
				if (GUILayout.Button("Is Cheating")){
					reportType = "cheating";
					// sendReport clears reportMode to "" right after this is set.
					reportMode="submit";
					sendReport();
				}
				if (GUILayout.Button("Cancel")){
					reportPlayer = null;
					reportMode="select";
				}
				GUILayout.EndVertical();
				GUILayout.EndScrollView();
				GUILayout.EndArea();
			}
			
			GUI.skin=oldSkin;
		}

		/// <summary>
		/// Sends "sendReport" with the report type to the player's object, marks the player
		/// reported, clears the selection and returns to IDLE before closing the menu.
		/// </summary>
		void sendReport(){
			g.inform("Reporting "+reportPlayer.nickname);
			reportPlayer.gameObject.SendMessage("sendReport",reportType);
			reportPlayer.reported=true;
			reportPlayer=null;
			reportMode="";
			state=PauseMenuState.IDLE;
			closeMenu();
		}


		/// <summary>
		/// Leaves state unchanged, so callers set it themselves before or after closing.
		/// </summary>
		void closeMenu(){
			Game.showMenu = false;
			Game.optionsMenuVisible = false; 
			isVisible = false;
			Game.setCursor(false);
		}


	/// <summary>
	/// Draws steps+1 ticks spread over 196 pixels from margin+5: with 4 steps and margin 30 they
	/// sit at x 35, 84, 133, 182 and 231.
	/// </summary>
	void DrawMarker(float y, int steps)
	{
		Rect markerRect = new Rect(margin,y+2,1,5);
		float offset, stepsSz=(float)steps;
		for (int i=0; i<=steps; i++)
		{
			offset = (float)i;
			offset/=stepsSz;
			markerRect.x = margin+5+(offset*196);
			GUI.DrawTexture(markerRect,whiteMarker);
		}
	}


		void DrawMenu(){
			menuBackgroundRect.x=0;
			// Vertically centred, then raised by 50 pixels.
			menuBackgroundRect.y=(screenSize.y-menuBackgroundRect.height)*.5f-50;
			playGameRect.x=menuBackgroundRect.x+93;
			if (hideOptions) playGameRect.y=menuBackgroundRect.y+80;
			else playGameRect.y=menuBackgroundRect.y+62;

			// Resume occupies the slot computed for playGame.
			resumeRect.x=playGameRect.x;
			resumeRect.y=playGameRect.y;
		
			optionsRect.x=playGameRect.x;
			optionsRect.y=playGameRect.y+playGameRect.height+15;

			graphicsRect.x=playGameRect.x;
			// With hideOptions set and a 45-pixel-high slot, the graphics button sits 60 pixels
			// below the resume slot.
			if (hideOptions) graphicsRect.y=playGameRect.y+playGameRect.height+15;
			else graphicsRect.y=optionsRect.y+optionsRect.height+15;

			toLobbyRect.x=playGameRect.x;
			toLobbyRect.y=graphicsRect.y+graphicsRect.height+15;

			reportRect.x=playGameRect.x;
			// The report button gets a wider 34-pixel gap below the lobby button.
			reportRect.y=toLobbyRect.y+toLobbyRect.height+34;

			GUI.DrawTexture(menuBackgroundRect,menuBackground);

			bool foundOne=false;
			// Each button follows the same pattern: play the hover sound once through the over
			// latch, draw the hover texture, then act on the click; resume and graphics act on
			// MouseDown, report and lobby on MouseUp.
			if (resumeRect.Contains(mousePos)){
				foundOne=true;
				if (!over){
					over=true;
					GetComponent<AudioSource>().volume=overVolume;
					GetComponent<AudioSource>().PlayOneShot(overSound);
				}
				GUI.DrawTexture(resumeRect,resumeOver);
				if (evt.type==EventType.MouseDown && isVisible){
					GetComponent<AudioSource>().volume=clickVolume;
					GetComponent<AudioSource>().PlayOneShot(clickSound);
					state=PauseMenuState.IDLE;
					closeMenu();
				}
			}else GUI.DrawTexture(resumeRect,resume);

			if (graphicsRect.Contains(mousePos)){
				foundOne=true;
				if (!over){
					over=true;
					GetComponent<AudioSource>().volume=overVolume;
					GetComponent<AudioSource>().PlayOneShot(overSound);
				}
				GUI.DrawTexture(graphicsRect,graphicsOver);
				if (evt.type==EventType.MouseDown){
					GetComponent<AudioSource>().volume=clickVolume;
					GetComponent<AudioSource>().PlayOneShot(clickSound);
					// The graphics button switches between GRAPHICS and IDLE.
					if (state!=PauseMenuState.GRAPHICS){
						state=PauseMenuState.GRAPHICS;
						Game.showMenu=true;
					}
					else{
						state=PauseMenuState.IDLE;
						Game.showMenu=false;
					}
					
					lastMouseTime=Time.time;
				}
				
			}else GUI.DrawTexture(graphicsRect,graphics);
			
			// When reportEnabled is false, the report button is neither drawn nor hit-tested.
			if (reportEnabled){
			if (reportRect.Contains(mousePos)){
				foundOne=true;
				if (!over){
					over=true;
					GetComponent<AudioSource>().volume=overVolume;
					GetComponent<AudioSource>().PlayOneShot(overSound);
				}
				GUI.DrawTexture(reportRect,reportOver);
				if (evt.type==EventType.MouseUp){
					GetComponent<AudioSource>().volume=clickVolume;
					GetComponent<AudioSource>().PlayOneShot(clickSound);
					if (state!=PauseMenuState.REPORT){
						state=PauseMenuState.REPORT;
						Game.showMenu=true;
						reportMode="select";
					}
					else{
						state=PauseMenuState.IDLE;
						Game.showMenu=false;
						reportMode="";
					}
					
					lastMouseTime=Time.time;
				}
				
			}else GUI.DrawTexture(reportRect,report);
			}
			if (toLobbyRect.Contains(mousePos)){
				foundOne=true;
				if (!over){
					over=true;
					GetComponent<AudioSource>().volume=overVolume;
					GetComponent<AudioSource>().PlayOneShot(overSound);
				}
				GUI.DrawTexture(toLobbyRect,toLobbyOver);
				// The state test keeps a repeated MouseUp from calling LeaveRoom again once
				// CONECTION is set.
				if (evt.type==EventType.MouseUp && state!=PauseMenuState.CONECTION){
					GetComponent<AudioSource>().volume=clickVolume;
					GetComponent<AudioSource>().PlayOneShot(clickSound);
					state=PauseMenuState.CONECTION;
					closeMenu();
					g.gameManager.LeaveRoom();
				}
				
			}else GUI.DrawTexture(toLobbyRect,toLobby);

			// The latch resets only when the pointer is over no button, so moving straight between
			// buttons plays no new hover sound.
			if (!foundOne) over=false;
		}


}
}
