/*
 * Runs the in-match HUD: team kill and flag counters, clock, version, FPS and a fullscreen button.
 * The owner must call init. init registers the static instance that Infotags reads for its flag
 * icon prefabs, so it has to run before any tag is added. A repeating one-second update refreshes
 * the FPS and shows the fullscreen button again whenever the game is windowed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zalritor
{
    public class CanvasGame : MonoBehaviour
    {
        public static CanvasGame s;

        Game g;
        [HideInInspector]
        public Infotags infotags;

        public GameObject panelMoreGames;
        public GameObject panelTeamInfo;
        public Button bFullscreen;

        public GameObject flagIconBluePrefab;
        public GameObject flagIconRedPrefab;

        //HUD
        public Text txtKillsRed;
        public Text txtFlagsRed;
        public Text txtKillsBlue;
        public Text txtFlagsBlue;
        public Text txtClock;
        public Text tVersion;
        public Text tFPS;

        GameManager gman;

        public void init(GameManager gameManager = null)
        {
            gman = gameManager;
            s = this;
            g = Game.s;

            infotags = GetComponent<Infotags>();

            if (tVersion)
            {
                tVersion.text = "v" + Game.displayVersion;
            }

            txtClock.text = string.Empty;

            // The click listener serves the button whenever it shows, also when slowUpdate shows it
            // later; the button starts hidden unless it is enabled and the game is windowed.
            bFullscreen.onClick.AddListener(() => { setFullScreen(); });
            if (!Game.fullscreenBtnEnabled || Screen.fullScreen)
            {
                bFullscreen.gameObject.SetActive(false);
            }

            // Team deathmatch has no flags, so the kill counters take the flag counters' places
            // and the flag counters are hidden.
            if (Game.arenaMode == ArenaMode.TeamDeathMatch)
            {
                txtKillsRed.gameObject.transform.position = txtFlagsRed.gameObject.transform.position;
                txtKillsBlue.gameObject.transform.position = txtFlagsBlue.gameObject.transform.position;

                txtFlagsRed.gameObject.SetActive(false);
                txtFlagsBlue.gameObject.SetActive(false);
            }


            InvokeRepeating("slowUpdate", 0, 1);
        }

        void slowUpdate()
        {
            if (Game.fullscreenBtnEnabled && !Screen.fullScreen)
            {
                bFullscreen.gameObject.SetActive(true);
            }

            // Rounds the average, so 59.6 shows as 60.
            tFPS.text = string.Empty + Mathf.RoundToInt(Game.s.fpsAvg);
        }

        public void setFullScreen()
        {
            // Switches to fullscreen at the player's preferred resolution, then hides the button.
            // slowUpdate shows it again if the game returns to a window.
            g.applyPlayerPreferredScreenResolutionToFullScreen();
            bFullscreen.gameObject.SetActive(false);
        }

        public void userPressedEsc()
        {
            Cursor.lockState = CursorLockMode.None;
            Game.setCursor(true);
        }

        public void showPanelTeamInfo(bool _bool)
        {
            panelTeamInfo.SetActive(_bool);
        }

        /// <summary>
        /// Pulls the four team totals from Game. These counters change only when this is called,
        /// because no timer refreshes them.
        /// </summary>
        public virtual void updateStats()
        {
            txtKillsRed.text = "Kills: " + g.teamRedKills;
            txtFlagsRed.text = "Flags: " + g.teamRedFlags;
            txtKillsBlue.text = "Kills: " + g.teamBlueKills;
            txtFlagsBlue.text = "Flags: " + g.teamBlueFlags;
        }
    }
}
