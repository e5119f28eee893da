/*
 * Assault objective: destroy every enemy base within warValue war days. If the tick passes the
 * deadline first, the battle ends as a player loss.
 */
using UnityEngine;

public class WarJudge_Assault:WarJudge {
    private long endTick;
    public WarJudge_Assault(int warValue)
    {
        this.warValue = warValue;
        this.endTick = warValue * WarUtils.TICKS_PER_WAR_DAY;
    }
    public override string GetTargetStr()
    {
        return string.Format("Kill the enemy commander\nwithin [ff0000]{0}[-] days",warValue.ToString());
    }
    public override void UpdateWarProgress(long tick)
    {
        // Fraction of the time limit used: halfway to endTick gives 0.5, and Clamp01 holds it at 1
        // after the deadline.
        warProgress = Mathf.Clamp01(tick * 1.0f/ endTick);
    }
    public override bool JudgeWar(long tick)
    {
        // The base-count result is checked before the timer. Destroying the last enemy base still
        // counts as a win even on a tick past endTick.
        if (base.JudgeWar(tick))
        {
            return true;
        }

        // 时间到了 Retreat
        if (tick > endTick)
        {
            UIManager uiManager = UIManager.Instance;
            uiManager.ShowWarning("TIME OUT!");
            uiManager.ShowWarning("Your army begin to retreat!");
            warProgress = 1.0f;
            // A time-out is reported as lost for the player, not won.
            WarManager.Instance.SetWarResult(true, false);
            return true;
        }
        return false;
    }
}
