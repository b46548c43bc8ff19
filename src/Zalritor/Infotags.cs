/*
 * Shows player entries in fixed text slots on the red and blue team panels. init turns each
 * panel's Text children into slots and, in capture-the-flag, gives each slot a hidden flag icon as
 * child 0. init runs itself on the first addTag, then repeats updateUI every second. Callers keep
 * the Infotag that addTag returns, set its text and flag state, and pass it to removeTag when the
 * player leaves. Slots fill in list order, so removing an entry moves the later ones up.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Zalritor
{
    public class Infotags : MonoBehaviour
    {
        List<Infotag> playerInfoTags;

        public Text[] playerInfoTxtsRed;
        public Text[] playerInfoTxtsBlue;

        int cInfoTxtRed = 0;
        int cInfoTxtBlue = 0;

        public Transform panelRedTeam;
        public Transform panelBlueTeam;

        bool inited = false;

        public void init()
        {
            inited = true;
            playerInfoTags = new List<Infotag>();

            // The public arrays are rebuilt from the panel children, which replaces anything set
            // in the inspector.
            playerInfoTxtsRed = new Text[panelRedTeam.childCount];
            for (int i = 0; i < panelRedTeam.childCount; i++)
            {
                playerInfoTxtsRed[i] = panelRedTeam.GetChild(i).GetComponent<Text>();
                playerInfoTxtsRed[i].text = string.Empty;

                if (Game.arenaMode == ArenaMode.CaptureTheFlag)
                {
                    // Red slots get the blue flag prefab and blue slots get the red one.
                    // CanvasGame.init must already have set CanvasGame.s.
                    GameObject g = Instantiate(CanvasGame.s.flagIconBluePrefab);
                    g.transform.SetParent(playerInfoTxtsRed[i].transform, false);
                    g.SetActive(false);
                }
            }

            playerInfoTxtsBlue = new Text[panelBlueTeam.childCount];
            for (int i = 0; i < panelBlueTeam.childCount; i++)
            {
                playerInfoTxtsBlue[i] = panelBlueTeam.GetChild(i).GetComponent<Text>();
                playerInfoTxtsBlue[i].text = string.Empty;

                if (Game.arenaMode == ArenaMode.CaptureTheFlag)
                {
                    GameObject g = Instantiate(CanvasGame.s.flagIconRedPrefab);
                    g.transform.SetParent(playerInfoTxtsBlue[i].transform, false);
                    g.SetActive(false);
                }
            }

            InvokeRepeating("updateUI", 0, 1);
        }

        public Infotag addTag(string _teamName)
        {
            // Lazy init lets tags be added before anyone calls init.
            if (!inited)
            {
                init();
            }

            Infotag infoTag;

            // Any team name other than "red" goes to blue. The counters raised here are
            // overwritten on the next refresh.
            if (_teamName == "red")
            {
                cInfoTxtRed++;
                infoTag = new Infotag();
            }
            else
            {
                cInfoTxtBlue++;
                infoTag = new Infotag();
            }

            infoTag.teamName = _teamName;

            playerInfoTags.Add(infoTag);

            return infoTag;
        }

        public void removeTag(Infotag _playerInfoTag)
        {
            // Turns the flag off and refreshes before the entry is dropped. It then clears and
            // redraws, so every later entry shifts up one slot.
            _playerInfoTag.showFlag = false;
            updateUI();

            playerInfoTags.Remove(_playerInfoTag); 

            clearUI();

            updateUI();
        }

        void clearUI()
        {
            foreach (Text playerInfoTxt in playerInfoTxtsRed)
            {
                if (playerInfoTxt)
                {
                    playerInfoTxt.text=string.Empty;

                    // Checks for a child because slots have icons only in capture-the-flag.
                    if (playerInfoTxt.transform.childCount > 0)
                    {
                        playerInfoTxt.transform.GetChild(0).gameObject.SetActive(false);
                    }
                }
            }

            foreach (Text playerInfoTxt in playerInfoTxtsBlue)
            {
                if (playerInfoTxt)
                {
                    playerInfoTxt.text=string.Empty;

                    if (playerInfoTxt.transform.childCount > 0)
                    {
                        playerInfoTxt.transform.GetChild(0).gameObject.SetActive(false);
                    }
                }
            }
        }

        void updateUI()
        {
            // Rebuilt from scratch each time: all slots are cleared, the counters reset, and each
            // entry takes the next free slot of its team.
            clearUI();

            cInfoTxtRed = 0;
            cInfoTxtBlue = 0;

            foreach (Infotag playerInfoTag in playerInfoTags)
            {
                if (playerInfoTag == null)
                {
                    continue;
                }

                if (playerInfoTag.teamName == "red")
                {
                    cInfoTxtRed++;

                    // Entries beyond the slot count are not shown. With 4 red slots, a fifth red
                    // entry stays in the list but is drawn nowhere.
                    if (cInfoTxtRed <= playerInfoTxtsRed.Length)
                    {
                        if (playerInfoTxtsRed[cInfoTxtRed - 1] == null)
                            continue;

                        if (Game.arenaMode == ArenaMode.CaptureTheFlag)
                        {
                            // Child 0 is the flag icon added in init, which exists only in
                            // capture-the-flag.
                            GameObject icon = playerInfoTxtsRed[cInfoTxtRed - 1].transform.GetChild(0).gameObject;
                            icon.SetActive(false);

                            if (playerInfoTag.showFlag)
                            { 
                                icon.SetActive(true);
                            }
                        }

                        playerInfoTxtsRed[cInfoTxtRed - 1].text = playerInfoTag.infoString;
                    }
                }
                else
                {
                    cInfoTxtBlue++;

                    if (cInfoTxtBlue <= playerInfoTxtsBlue.Length)
                    {
                        if (playerInfoTxtsBlue[cInfoTxtBlue - 1] == null)
                            continue;

                        if (Game.arenaMode == ArenaMode.CaptureTheFlag)
                        {
                            GameObject icon = playerInfoTxtsBlue[cInfoTxtBlue - 1].transform.GetChild(0).gameObject;
                            icon.SetActive(false);

                            if (playerInfoTag.showFlag)
                            {
                                icon.SetActive(true);
                            }
                        }

                        playerInfoTxtsBlue[cInfoTxtBlue - 1].text = playerInfoTag.infoString;
                    }
                }
            }
        }
    }
}
