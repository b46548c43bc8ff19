/*
 * Builds team list entries at runtime. addTag instantiates a red or blue Text prefab, parents it
 * to that team's panel and stacks it below the entries already there. removeTag destroys an entry,
 * and realignTags restacks the rest. Start fills both panels with sample entries and removes one,
 * which exercises the restack.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class InfotagsDynamic : MonoBehaviour
{
    List<Text> playerInfoTxts;
    int cInfoTxtRed = 0;
    int cInfoTxtBlue = 0;

    public Transform panelRedTeam;
    public Transform panelBlueTeam;
    public GameObject playerInfoTxtObjRed;
    public GameObject playerInfoTxtObjBlue;

    float borderX;
    float borderY;

    /// <summary>
    /// Vertical gap in pixels between stacked entries.
    /// </summary>
    public float ySep = 40; 

    void Start()
    {
        borderX = 50;
        borderY = 20;

        playerInfoTxts = new List<Text>();

        Text newTag = addTag("red");
        newTag.text = "Zalritor Games" + "\n" +
            "K:" + 123 + "  " + 
            "F:" + 123;

        Text newTag2 = addTag("blue");
        newTag2.text = "TEST" + "\n" +
            "K:" + 123 + "  " +
            "F:" + 123;

        newTag = addTag("red");
        newTag.text = "Zalritor Games3" + "\n" +
            "K:" + 123 + "  " +
            "F:" + 123;

        newTag = addTag("blue");
        newTag.text = "Zalritor Games4" + "\n" +
            "K:" + 123 + "  " +
            "F:" + 123;

        newTag = addTag("blue");
        newTag.text = "Zalritor Games5" + "\n" +
            "K:" + 123 + "  " +
            "F:" + 123;

        newTag = addTag("blue");
        newTag.text = "Zalritor Games6" + "\n" +
            "K:" + 123 + "  " +
            "F:" + 123;

        newTag = addTag("blue");
        newTag.text = "Zalritor Games7" + "\n" +
            "K:" + 123 + "  " +
            "F:" + 123;

        newTag = addTag("blue");
        newTag.text = "Zalritor Games8" + "\n" +
            "K:" + 123 + "  " +
            "F:" + 123;

        newTag = addTag("blue");
        newTag.text = "Zalritor Games9" + "\n" +
            "K:" + 123 + "  " +
            "F:" + 123;

        newTag = addTag("blue");
        newTag.text = "Zalritor Games10" + "\n" +
            "K:" + 123 + "  " +
            "F:" + 123;

        removeTag(newTag2);
    }

    public Text addTag(string _teamName)
    {
        GameObject g;

        if (_teamName == "red")
        {
            g = Instantiate(playerInfoTxtObjRed);
        }
        else
        {
            g = Instantiate(playerInfoTxtObjBlue);
        }

        Text playerInfoTxt = g.GetComponent<Text>();

        playerInfoTxts.Add(playerInfoTxt);


        if (_teamName == "red")
        {
            playerInfoTxt.transform.SetParent(panelRedTeam);
        }
        else
        {
            playerInfoTxt.transform.SetParent(panelBlueTeam);
        }

        // The anchors span the panel's bottom edge, so offsetMax.y sets the top of each entry as a
        // height above that edge.
        playerInfoTxt.rectTransform.anchorMin = new Vector2(0, 0);
        playerInfoTxt.rectTransform.anchorMax = new Vector2(1, 0);

        if (_teamName == "red")
        {
            cInfoTxtRed++;

            playerInfoTxt.rectTransform.offsetMin = new Vector2(borderX, 0);
            // The top of the nth entry is Screen.height - borderY - n*ySep. On a 1080-pixel screen
            // that is 1020 for the first entry and 980 for the second. Red entries shift 50 px
            // right, and blue entries shift 50 px left.
            playerInfoTxt.rectTransform.offsetMax = new Vector2(borderX, Screen.height-borderY-cInfoTxtRed* ySep);
        }
        else
        {
            cInfoTxtBlue++;

            playerInfoTxt.rectTransform.offsetMin = new Vector2(-borderX, 0);
            playerInfoTxt.rectTransform.offsetMax = new Vector2(-borderX, Screen.height - borderY - cInfoTxtBlue * ySep);
        }

        return playerInfoTxt;
    }

    public void removeTag(Text _playerInfoTxt)
    {
        // Removing the entry from the list before the restack keeps the destroyed entry out of the
        // count.
        playerInfoTxts.Remove(_playerInfoTxt);

        if (_playerInfoTxt)
        {
            Destroy(_playerInfoTxt.gameObject);
        }

        realignTags();
    }

    void realignTags()
    {
        cInfoTxtRed = 0;
        cInfoTxtBlue = 0;
        foreach (Text playerInfoTxt in playerInfoTxts)
        {
            // Picks the side by the GameObject's tag, not by the team name passed to addTag. The
            // red prefab must be tagged "red" for its entries to restack on the red side.
            if (playerInfoTxt.tag == "red")
            {
                cInfoTxtRed++;
                // After the first blue entry is removed, the next one moves from slot 2 to slot 1,
                // which is from 980 to 1020 on a 1080-pixel screen.
                playerInfoTxt.rectTransform.offsetMax = new Vector2(borderX, Screen.height - borderY - cInfoTxtRed * ySep);
            }
            else
            {
                cInfoTxtBlue++;
                playerInfoTxt.rectTransform.offsetMax = new Vector2(-borderX, Screen.height - borderY - cInfoTxtBlue * ySep);
            }
        }
    }
}
