/*
 * Starts the match for the car picked by the arrow buttons, or shows why it cannot. Every frame it
 * reads the arrows' static lock flags to swap in the locked texture and build a message, which
 * OnGUI draws with a shadow. A click on an unlocked choice hides the arrows and this button. It
 * then either returns to the Splash scene from Profile or asks the main menu to load the chosen
 * map.
 */
using UnityEngine;
using Zalritor;

class btn_garage_Go : MonoBehaviour
{
    private bool debugMode = false;

    Game g;
    public Texture btnTexture;
    public Texture btnTextureOV;
    public Texture btnTextureLocked;

    public GameObject loadingObj;
    public GameObject leftArrow;
    public GameObject rightArrow;
    public GameObject hideOnClick;

    public GUISkin customSkin;

    string msg=string.Empty;

    void Start()
    {
        GetComponent<Renderer>().material.mainTexture = btnTexture;

        g = Game.s;

        if (debugMode)
        {
            // The debug path skips the menu and loads the map at once through the Photon object.
            Camera.main.enabled = false;
            GameObject.Find("Photon").SendMessage("loadChosenMap");
        }
        else
        {
            if (GameObject.Find("screen_bg"))
            {
                GameObject.Find("screen_bg").GetComponent<Renderer>().enabled = false;
            }
        }
    }

    void OnMouseEnter()
    {
        GetComponent<Renderer>().material.mainTexture = btnTextureOV;
    }

    void OnMouseExit()
    {
        GetComponent<Renderer>().material.mainTexture = btnTexture;
    }

    void Update()
    {
        if (btn_garage_Arrow2.curChoiceLocked)
        {
            GetComponent<Renderer>().material.mainTexture = btnTextureLocked;

            if (btn_garage_Arrow2.curChoiceLockedRank)
            {
                msg = "Locked Until Rank " + GameData.s.settings.reqRankCars[btn_garage_Arrow2.curChosenNum - 1];
            }
            else
            {
                msg = "Locked Until Level " + GameData.s.settings.reqLevelCars[btn_garage_Arrow2.curChosenNum - 1];
            }

            // Checked last so that "Coming Soon!" replaces the rank or level message.
            if (GameData.s.settings.reqLevelCars[btn_garage_Arrow2.curChosenNum - 1] == 999999)
            {
                msg = "Coming Soon!";
            }
        }
        else
        {
            // Runs only on leaving the locked state, so the message is cleared once and the hover
            // textures are not overwritten every frame.
            if (GetComponent<Renderer>().material.mainTexture == btnTextureLocked)
            {
                GetComponent<Renderer>().material.mainTexture = btnTexture;
                msg = null;
            }
        }
    }

    void OnMouseUp()
    {
        // Clicks on a locked choice do nothing, and the message stays up.
        if (!btn_garage_Arrow2.curChoiceLocked)
        {
            GetComponent<Renderer>().material.mainTexture = btnTexture;

            if (loadingObj)
            {
                loadingObj.SetActive(true);
            }

            // Turning off both renderers and colliders stops further arrow or Go clicks while the
            // next scene loads.
            leftArrow.GetComponent<Renderer>().enabled = false;
            leftArrow.GetComponent<Collider>().enabled = false;
            rightArrow.GetComponent<Renderer>().enabled = false;
            rightArrow.GetComponent<Collider>().enabled = false;
            gameObject.GetComponent<Renderer>().enabled = false;
            gameObject.GetComponent<Collider>().enabled = false;
            hideOnClick.SetActive(false);

            if (Application.loadedLevelName == "Profile")
            {
                GameObject.Find("LoadingImg").GetComponent<Renderer>().enabled = true;
                UnityEngine.SceneManagement.SceneManager.LoadScene("Splash");
            }
            else
            {
                if (GameObject.Find("screen_title"))
                {
                    GameObject.Find("screen_title").GetComponent<Renderer>().enabled = true;
                }

                g.mainMenu.loadChosenMap();
            }
        }
    }

    void OnGUI()
    {
        // Draws the message three times: dark at +2,+2, light at -2,-2, then red on top, giving a
        // shadow and a highlight. It is anchored at 10% of the width and 60% of the height, which
        // is (192, 648) on a 1920x1080 screen.
        if (msg != null)
        {
            GUI.skin = customSkin;
            GUIStyle style = GUI.skin.GetStyle("huge");

            float cx = Screen.width * 0.1f;
            float cy = Screen.height * 0.6f;
            Rect rect = new Rect(cx + 2, cy + 2, (float)Screen.width, (float)Screen.height);
            style.normal.textColor = new Color(0.15f, 0.1f, 0.1f);
            GUI.Label(rect, msg, style);

            rect = new Rect(cx - 2, cy - 2, (float)Screen.width, (float)Screen.height);
            style.normal.textColor = new Color(1f, 0.6f, 0.6f);
            GUI.Label(rect, msg, style);

            rect = new Rect(cx, cy, (float)Screen.width, (float)Screen.height);
            style.normal.textColor = new Color(1f, 0.2f, 0.2f);
            GUI.Label(rect, msg, style);
        }
    }
}
