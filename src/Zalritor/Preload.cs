/*
 * Runs the loading screen. Awake may quit a web build whose page URL matches no allowed domain,
 * then selects the top quality level and finds the progress text. In the scene named Preload it
 * also hides the background and logo and starts the intro coroutine. The coroutine clears the
 * shared showingLogoIntro flag when it ends, and Update does nothing until then. After that,
 * Update shows the target scene's stream percentage and, when automatic, loads that scene once it
 * can be loaded.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

namespace Zalritor {

internal class Preload : MonoBehaviour
{
	public bool runAutomatically;
	public string preloadLevelName = string.Empty;
	public GameObject bgImg;
	public GameObject logoIntro;

	bool showingLogoIntro;
	float percLoaded;
	[HideInInspector]
	public UnityEngine.UI.Text progText;
	[HideInInspector]
	public bool readyToRun;
	Game g;

	//disabled in the editor and in TEST builds
	static bool sitelockEnabled = true;

	public static string sponsor = Game.sponsor;

	/// <summary>
	/// Matching is a case-insensitive substring test, so any listed domain appearing anywhere in
	/// the URL passes. An empty list rejects every URL.
	/// </summary>
	bool allowedURL( string url)
	{
		string testurl;
		for ( int i=0; i < GameData.s.settings.allowedDomains.Length; i++)
		{
			testurl = GameData.s.settings.allowedDomains[i];
			if ( url.ToLower().Contains( testurl.ToLower()))
				return true;
		}

		return false;
	}

	void Awake()
	{	
		g = Game.s;

		if (Application.isEditor || Game.gameVersion == "TEST")
			sitelockEnabled = false;

		if ( sitelockEnabled)
		{   print( "Application.absoluteURL=" + Application.absoluteURL);
			if ( Game.isWebBuild)
			{
				if ( !allowedURL( Application.absoluteURL))
				{
					Application.OpenURL( "http://studio.example");
					Application.Quit();
					return;
				}
			}
		}

		// Picks the last quality level, for example level 5 when six names exist.
		QualitySettings.SetQualityLevel( QualitySettings.names.Length - 1);
		print ("QualityLevel=" + QualitySettings.GetQualityLevel());

		if ( GameObject.Find( "Text_LoadProg"))
		{
		 	progText = GameObject.Find( "Text_LoadProg").GetComponent<UnityEngine.UI.Text>();
			progText.text = string.Empty;
		}

		if ( Application.loadedLevelName == "Preload")
		{
			showingLogoIntro = true;
			if ( bgImg)
				bgImg.SetActive( false);
			if ( logoIntro)
				logoIntro.SetActive( false);
		}
		else
			showingLogoIntro = false;

		if ( Application.loadedLevelName == "Preload")
			StartCoroutine( StartAnim());
	}

	IEnumerator StartAnim()
	{
		if ( Camera.main.transform.Find("prelogo"))
		{
			// WaitForSeconds counts scaled time, so this 0.03 second wait lasts about 3 real
			// seconds (0.03 / 0.01) with the light turned off.
			Time.timeScale = 0.01f;
			GameObject.Find( "Sunlight").GetComponent<Light>().enabled = false;
			yield return new WaitForSeconds( 0.03f);
			GameObject.Find( "Sunlight").GetComponent<Light>().enabled = true;
			Camera.main.transform.Find("prelogo").gameObject.active = false;		
		}
		
		// Double speed stays on while polling the orbit camera every 0.1 scaled seconds. It also
		// makes the 6 second logo wait below about 3 real seconds.
		Time.timeScale = 2f;
		while ( !GetComponent<mgMarsCamOrbit>().readyForLogo)
			yield return new WaitForSeconds( 0.1f);	
		logoIntro.SetActive( true);
		yield return new WaitForSeconds( 6f);
		Time.timeScale = 1f;
		showingLogoIntro = false;
		if ( bgImg)
			bgImg.SetActive( true);
	}

	void Update()
	{
		if ( showingLogoIntro)
			return;

		if ( preloadLevelName.Length > 0)
		{
			progText.text = string.Empty;
				if ( runAutomatically)
				{
					if ( Application.GetStreamProgressForLevel( preloadLevelName) != 1f)
					{
						// Progress 0.456 gives 45.6, floored to 45 and shown as "45%". Values
						// under 1% show nothing.
						percLoaded = Application.GetStreamProgressForLevel( preloadLevelName) * 100f;
						int percLoadedInt = Mathf.FloorToInt( percLoaded);
						if ( percLoadedInt < 1)
							progText.text = string.Empty;
						else
							progText.text = percLoadedInt + "%";
					}
					else
						progText.text = string.Empty;	
				}
				
				// readyToRun is set again on every frame once the scene is loadable, and loading
				// happens only when runAutomatically is on.
				if ( Application.CanStreamedLevelBeLoaded( preloadLevelName))
				{
					readyToRun = true;
					print( preloadLevelName + " is readyToRun");
					if ( runAutomatically)
						UnityEngine.SceneManagement.SceneManager.LoadScene( preloadLevelName);
				}
		}
	}
}

} //end namespace
