/*
 * Keeps the player's money, lifetime net worth and owned maps in PlayerPrefs, with the last
 * constructed instance as the static singleton. Setting Bucks saves at once and refreshes
 * whichever UI panels exist.
 */
using Zalritor.UI;
using UnityEngine;

namespace Zalritor {

public class ClientData {
    public static int chosenMapID = 1;
    public static ClientData s;

    int bucks;
    public int netWorth;

    public ClientData() {
        s = this;

        bucks = PlayerPrefs.GetInt("bucks");
        netWorth = PlayerPrefs.GetInt("netWorth");
        // Missing keys read as 0, so a zero net worth is seeded from the current bucks.
        if (netWorth == 0) {
            netWorth = bucks;
            PlayerPrefs.SetInt("netWorth", netWorth);
        }
    }

    public int Bucks {
        get { return bucks; }
        set {
            int deltaBucks = value - bucks;
            bucks = value;
            PlayerPrefs.SetInt("bucks", bucks);
            // Net worth only counts gains: 100 to 150 adds 50, but spending from 150 to 120 leaves
            // it unchanged.
            if (deltaBucks > 0) {
                netWorth += deltaBucks;
                PlayerPrefs.SetInt("netWorth", netWorth);
            }
            if (GameManagerDefend.s)
                GameManagerDefend.s.canvas.newBucks(bucks, deltaBucks);
            if (BuyMapsPanel.s)
                BuyMapsPanel.s.updateBucks();
        }
    }

    public void chooseMap(int id) {
        chosenMapID = id;
        Debug.Log("chooseMap: " + chosenMapID);
    }

    public void ownMap(int id) {
        // Each map's ownership is its own key, "ownedMap" plus the id, set to 1.
        PlayerPrefs.SetInt("ownedMap" + id, 1);
    }

    public bool isOwned(int id) {
        return PlayerPrefs.GetInt("ownedMap" + id) == 1;
    }
}

}
