/*
 * Decides when a battle ends and reports the outcome to WarManager. The base rule compares the
 * player's and opponent's war base counts. Subclasses add time or wave conditions and keep a
 * progress value between 0 and 1.
 */
using UnityEngine;

/// <summary>
/// 战斗判断这实际上是每一场战斗的决定性因素
/// </summary>

public class WarJudge {
    /// <summary>
    /// Read once from the singleton in the constructor, so WarBaseManager.Instance must exist
    /// before a judge is built.
    /// </summary>
    private WarBaseManager wbManager;
    protected float warProgress;
    protected int warValue;
    public WarJudge()
    {
        wbManager = WarBaseManager.Instance;
        warProgress = 0.0f;
    }
    public float WarProgress
    {
        get
        {
            return warProgress;
        }
    }
    public virtual string GetTargetStr()
    {
        return "Kill the enemy commander";
    }
    public virtual void UpdateWarProgress(long tick) { }
    public virtual bool JudgeWar(long tick)
    {
        // 玩家的战争基地被杀光了,战斗结束
        bool flagLost = wbManager.PlayerWarBaseCount <= 0;
        // 对方的战争基地被杀光了,战斗结束
        bool flagWin = wbManager.OpponentWarBaseCount <= 0;

        // 战斗应该结束了
        if (flagLost || flagWin)
        {
            // If both sides reach zero bases on the same tick, both flags are passed as true.
            WarManager.Instance.SetWarResult(flagLost, flagWin);
            return true;
        }

        return false;
    }
}
