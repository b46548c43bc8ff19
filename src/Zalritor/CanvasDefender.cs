/*
 * Drives the defend-mode HUD. Info and bucks messages shrink away in Update, the stats panel is
 * refreshed from GameManager, BotManager and GameManagerDefend counts, and showResults builds the
 * end-of-round board. init must run before updateStats or showResults, since both read gmanDefend.
 * Once results show, updateStats stops, FixedUpdate winds timeScale down to zero, and
 * doResultsContinueBtn restores time and loads the Splash scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Photon;
using System.Linq;

namespace Zalritor{
public class CanvasDefender : CanvasGame
{
  // Note: Were doing some parallel stuff here since CanvasGame makes use of gman and its just easier to manage and communicate with both
  //        and they may come in handy to have separate classes for this type of game

  public Text infoTxt;                              // InfoText to user
  /// <summary>
  /// Acts as a decaying scale factor: Update shrinks the text once it is at or below 1 and clears
  /// it below 0.1.
  /// </summary>
  private float infoTxtVel;                         // how fast infoTxt fades away
  public Text bucksTxt;                             // temporarily show the increment earned
  private float bucksTxtVel;                        // how fast bucksTxt fades away

  public Text resultTxt;                            // Results of win or lose the defense

  // Score Board
  public Text resultEnemiesKilledTxt;
  public Text resultVictimsTxt;
  public Text resultRescuedTxt;
  public Text resultHomesTxt;
  public Text resultLifesTxt;
  public Text scoreTxt;
  // Stats Board
  public Text numEnemiesDestroyedTxt;
  public Text numVictimsTxt;
  public Text numRescuedTxt;
  public Text numHomesTxt;
  public Text numLifesTxt;
  public Text numBucksTxt;

  public int bucksPerEnemy = 50;                    // Bucks score
  public int bucksPerVictim = 25;                   // Bucks score
  public int bucksPerVictimRescued = 50;            // Bucks earned
  public int bucksPerHome = 150;                    // Bucks score
  public int bucksPerLifeRemaining = 250;           // Bucks score

  public GameObject panelStats;
  public GameObject panelDash;
  public GameObject panelResults;                   // parent GameObject

  private GameManagerDefend gmanDefend;
  private bool showingResults = false;              // only show results once

  // Called from GM.Start()
  public void init(GameManagerDefend gameManagerDefend)
  {
    // The base canvas is given no manager; defend data is read through gmanDefend instead.
    base.init(null);
    gmanDefend = gameManagerDefend;
    // No increment is passed, so only the total is shown, without a "+$" pop-up.
    newBucks(ClientData.s.Bucks);
  }

  // show the bucks total and, if positive, the increment
  public void newBucks(int bucks, int increment = 0)
  {
    numBucksTxt.text = "$"+bucks.commas();
    // An increment of zero or less updates only the total.
    if(increment > 0) showBucks("+$"+increment, 3.0f);
  }

  //---------------------------------------------------//
  // to be shown and hidden in the GM
  //
  public void showInfo(string txt, float duration, Color clr)
  {
    infoTxt.text = txt;
    infoTxt.color = clr;
    // The factor starts at duration*6, so a duration of 2 gives 12. At 60 fps Update multiplies it
    // by about 0.975 per frame, so it reaches 1 after roughly 1.6 s and falls below 0.1 after
    // roughly 3.2 s.
    infoTxtVel = duration*6f;
  }
  private void hideInfo() // called from Update()
  {
    infoTxt.text = string.Empty;
    infoTxtVel = 0f;
  }
  public void showBucks(string txt, float duration)
  {
    bucksTxt.text = txt;
    // Decays faster than the info text; from newBucks the duration is 3, so the factor starts at
    // 6.
    bucksTxtVel = duration*2f;
  }
  private void hideBucksTxt()
  {
    bucksTxt.text = string.Empty;
    bucksTxtVel = 0f;
  }
  //---------------------------------------------------//

  public override void updateStats()  // for Defender
  {
    // Guards against calls made before init has stored the manager.
    if(gmanDefend == null)
    {
      print("updateStats: OOPS! gman="+gmanDefend);
      return;
    }

    // Freezes the stats once the results board is up.
    if(showingResults) return;

    if(!panelStats.GetActive())
    {
      panelStats.SetActive(true);
    }
    // /////////////////////////////////////////////////////////////
    // RESULT
    numEnemiesDestroyedTxt.text = string.Empty+GameManager.s.totalEnemiesKilled+"/"+BotManager.s.maxSpawnCount;

    numVictimsTxt.text = string.Empty+gmanDefend.victims.Count;
    numRescuedTxt.text = string.Empty+gmanDefend.numVictimsRescued;
    numHomesTxt.text = string.Empty+gmanDefend.victimHomes.Count;
    numLifesTxt.text = string.Empty+gmanDefend.playerLivesRemaining;
    // /////////////////////////////////////////////////////////////
  }

  public void showResults(bool _bool)
  {
    // Set even when _bool is false, so stats stop updating and FixedUpdate starts slowing time
    // either way.
    showingResults = true;
    panelResults.SetActive(_bool);
    panelStats.SetActive(!_bool);
    panelDash.SetActive(!_bool);

    // With 12 kills and 50 per enemy, this reads "12 Destroyed = $600".
    resultEnemiesKilledTxt.text = GameManager.s.totalEnemiesKilled+" Destroyed = $"+(GameManager.s.totalEnemiesKilled*bucksPerEnemy);

    int bucks = 0;

    // Because && binds tighter than ||, this is a loss when no lives remain, or no homes remain,
    // or no victims remain while not all were rescued. With no victims left but every one rescued,
    // the result falls to the win branch.
    if(gmanDefend.playerLivesRemaining == 0 || gmanDefend.victimHomes.Count == 0 || gmanDefend.victims.Count == 0 && gmanDefend.numVictimsRescued < gmanDefend.totalVictims)
    {
      resultVictimsTxt.text = string.Empty+gmanDefend.numVictimsRescued+" Rescued = $"+gmanDefend.totalBucksEarnedForRescues.commas();
      resultRescuedTxt.text = string.Empty;
      resultHomesTxt.text = string.Empty+gmanDefend.victimHomes.Count;
      resultLifesTxt.text = string.Empty+gmanDefend.playerLivesRemaining;
      // The loss branch shows the kill and rescue total but never adds to ClientData.s.Bucks here.
      bucks = GameManager.s.totalEnemiesKilled*bucksPerEnemy+gmanDefend.totalBucksEarnedForRescues; // base loss total
    }
    else
    {
      resultVictimsTxt.text = string.Empty+gmanDefend.victims.Count+" Survived = $"+(gmanDefend.victims.Count*bucksPerVictim).commas();
      resultRescuedTxt.text = string.Empty+gmanDefend.numVictimsRescued+" Rescued = $"+gmanDefend.totalBucksEarnedForRescues.commas();
      resultHomesTxt.text = string.Empty+gmanDefend.victimHomes.Count+" Intact = $"+(gmanDefend.victimHomes.Count*bucksPerHome).commas();
      resultLifesTxt.text = string.Empty+gmanDefend.playerLivesRemaining+" Remaining = $"+(gmanDefend.playerLivesRemaining*bucksPerLifeRemaining).commas();
      // With 10 kills, 3 survivors, 100 rescue bucks, 2 homes and 1 life: 500+75+100+300+250 =
      // 1225.
      bucks = GameManager.s.totalEnemiesKilled*bucksPerEnemy +
                gmanDefend.victims.Count*bucksPerVictim +
                    gmanDefend.totalBucksEarnedForRescues +
                        gmanDefend.victimHomes.Count*bucksPerHome +
                            gmanDefend.playerLivesRemaining*bucksPerLifeRemaining;
      // Kill and rescue bucks are subtracted, so only the survivor, home and life bonuses are
      // credited; in the example 1225-600 adds 625.
      int loss = GameManager.s.totalEnemiesKilled*bucksPerEnemy+gmanDefend.totalBucksEarnedForRescues;
      ClientData.s.Bucks += bucks - loss;
    }
    // The board still shows the full total, kills and rescues included.
    scoreTxt.text = "+$"+bucks.commas();

    string resTxt = string.Empty;

    if(_bool)
    {
        // The message is chosen in order: lost homes, then full rescue, then lost lives, then
        // survivors, otherwise abduction. When _bool is false it stays empty.
        if(gmanDefend.victimHomes.Count == 0)
          resTxt = "All your Barns were destroyed!";
        else
        if(gmanDefend.numVictimsRescued == gmanDefend.totalVictims)
          resTxt = "All your cows are rescued!";
        else
        if(gmanDefend.playerLivesRemaining == 0)
          resTxt = "All your trucks were destroyed!";
        else
        if(gmanDefend.victims.Count > 0)
          resTxt = "You Defended "+gmanDefend.victims.Count+" "+gmanDefend.victims[0].nickname+"s!";
        else
          resTxt = "All your cows were abducted!";
    }

    resultTxt.text = resTxt; // defeat or victory
  }

  private void FixedUpdate()
  {
    // timeScale drops 0.01 per fixed step, so from 1.0 it passes 0.1 after about 90 steps and is
    // then set to 0.
    if(showingResults)  // slow down the action
    {
      if(Time.timeScale > 0.1f) Time.timeScale -= 0.01f;
      else Time.timeScale = 0f;
    }
  }

  void Update()
  {
    // Time.deltaTime scales with timeScale, so these fades freeze once the results slowdown
    // reaches zero.
    if(infoTxtVel > 0f)
    {
      // Full size holds until the factor decays to 1; after that the text shrinks with it.
      if(infoTxtVel <= 1f)
        infoTxt.transform.localScale = Vector3.one*infoTxtVel;
      else
        infoTxt.transform.localScale = Vector3.one;
      infoTxtVel *= (1f-(Time.deltaTime*1.5f));
      if(infoTxtVel < 0.1f) hideInfo();
    }
    if(bucksTxtVel > 0f)
    {
      if(bucksTxtVel <= 1f)
        bucksTxt.transform.localScale = Vector3.one*bucksTxtVel;
      else
        bucksTxt.transform.localScale = Vector3.one;
      bucksTxtVel *= (1f-(Time.deltaTime*2f));
      if(bucksTxtVel < 0.1f) hideBucksTxt();
    }
  }

  public void doResultsContinueBtn()
  {
    panelResults.SetActive(false);
    showingResults = false;
    // timeScale is global and carries across scene loads, so it is restored before Splash loads.
    Time.timeScale = 1.0f;

    SceneManager.LoadScene("Splash");
  }

}
}
