/*
 * Holds one player's nickname, kills, rank, XP and level, plus bot, client and actor-ID fields.
 */
using UnityEngine;

public class CarInfo : MonoBehaviour
{
    
    public string nickname=string.Empty;
    public int killsWon;
    public int rankWon;
    public double rankWonElapsedTime;
    public int xpEarned;
    public int curXP;
    public int curLevel;
    public bool isBot;
    public bool isClient;
    public int actorID;

}
