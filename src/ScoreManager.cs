using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Command points ("stars") of both sides and the deaths of each side by troop type.
/// pointsInfos, from the map's scene data, is one flat table:
/// { "playerPoints": 10, "opponentPoints": 10, "maxPoints": 50, "regenTicks": 16 }
/// playerPoints and opponentPoints are the starting points; maxPoints caps them (0 = no cap);
/// every regenTicks ticks each side gets one point (0 = none). A missing key reads as 0. A killed
/// troop gives its score to the other side.
/// </summary>
public class ScoreManager : WarItem
{
    private int playerCommandPoint;
    private int opponentCommandPoint;
    private int maxCommandPoint;
    private int regenTicks;

    private Dictionary<TroopType, int> playerDeathTroopsDict;
    private Dictionary<TroopType, int> opponentDeathTroopsDict;

    private static ScoreManager instance;
    public static ScoreManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new ScoreManager();
            }

            return instance;
        }
    }

    private ScoreManager()
    {
        playerDeathTroopsDict = new Dictionary<TroopType, int>();
        opponentDeathTroopsDict = new Dictionary<TroopType, int>();
    }

    private void AddCommandPoint(bool isPlayer, int points)
    {
        if (isPlayer)
        {
            playerCommandPoint = CapCommandPoint(playerCommandPoint + points);
        }
        else
        {
            opponentCommandPoint = CapCommandPoint(opponentCommandPoint + points);
        }
    }

    private int CapCommandPoint(int points)
    {
        if (maxCommandPoint > 0 && points > maxCommandPoint)
        {
            return maxCommandPoint;
        }

        return points;
    }

    public void ResetScores(Hashtable pointsInfos)
    {
        playerDeathTroopsDict.Clear();
        opponentDeathTroopsDict.Clear();

        if (pointsInfos == null)
        {
            pointsInfos = new Hashtable();
        }

        maxCommandPoint = Convert.ToInt32(pointsInfos["maxPoints"]);
        regenTicks = Convert.ToInt32(pointsInfos["regenTicks"]);
        playerCommandPoint = CapCommandPoint(Convert.ToInt32(pointsInfos["playerPoints"]));
        opponentCommandPoint = CapCommandPoint(Convert.ToInt32(pointsInfos["opponentPoints"]));
    }

    /// <summary>
    /// Called by TickManager once per tick, so points grow with ticks and not with frames.
    /// </summary>
    public void UpdateCommandPoints_OnTick(long tick)
    {
        if (regenTicks <= 0 || tick % regenTicks != 0)
        {
            return;
        }

        AddCommandPoint(true, 1);
        AddCommandPoint(false, 1);
    }

    public int GetCommandPoint(bool isPlayer)
    {
        return isPlayer ? playerCommandPoint : opponentCommandPoint;
    }

    /// <summary>
    /// Only checks; nothing is spent.
    /// </summary>
    public bool CheckCommandPoint(bool isPlayer, int cost)
    {
        return GetCommandPoint(isPlayer) >= cost;
    }

    /// <summary>
    /// Spends the cost only when the side has enough points.
    /// </summary>
    public bool TryToUseCommandPoint(bool isPlayer, int cost)
    {
        if (!CheckCommandPoint(isPlayer, cost))
        {
            return false;
        }

        if (isPlayer)
        {
            playerCommandPoint -= cost;
        }
        else
        {
            opponentCommandPoint -= cost;
        }

        return true;
    }

    /// <summary>
    /// camp is the side of the dead troops, true for the player side.
    /// </summary>
    public int GetDeathTroopsCount(bool camp, TroopType troopType)
    {
        Dictionary<TroopType, int> deathDict = camp ? playerDeathTroopsDict : opponentDeathTroopsDict;
        int count = 0;
        deathDict.TryGetValue(troopType, out count);
        return count;
    }

    /// <summary>
    /// Counts the death and gives the troop's score to the killer's side. The star tip flying to
    /// that side is made by the troop itself (Troop.GoToDying).
    /// </summary>
    public void TroopBeKill(Troop troop)
    {
        Dictionary<TroopType, int> deathDict = troop.IsPlayer ? playerDeathTroopsDict : opponentDeathTroopsDict;
        TroopType troopType = troop.MTroopType;
        int count = 0;
        deathDict.TryGetValue(troopType, out count);
        deathDict[troopType] = count + 1;

        AddCommandPoint(!troop.IsPlayer, troop.Score);
    }

    public override void Clear()
    {
        playerDeathTroopsDict.Clear();
        opponentDeathTroopsDict.Clear();

        playerCommandPoint = 0;
        opponentCommandPoint = 0;
        maxCommandPoint = 0;
        regenTicks = 0;
    }
}
