/*
 * Defense objective: the player wins once the tick passes warValue war days. If either side loses
 * all its bases first, the inherited base-count check ends the battle.
 */
using UnityEngine;

public class WarJudge_Defense : WarJudge {
    private long endTick;
    public WarJudge_Defense(int warValue)
    {
        this.warValue = warValue;
        this.endTick = warValue * WarUtils.TICKS_PER_WAR_DAY;
    }
    public override string GetTargetStr()
    {
        return string.Format("Survive for [ff0000]{0}[-] days", warValue.ToString());
    }
    public override void UpdateWarProgress(long tick)
    {
        // Progress is elapsed time over the deadline; for example, 2 of 4 days gives 0.5.
        warProgress = Mathf.Clamp01(tick * 1.0f/ endTick);
    }
    public override bool JudgeWar(long tick)
    {
        // Losing all player bases is checked before the timer, so a loss on a tick past the
        // deadline is not turned into a win.
        if (base.JudgeWar(tick))
        {
            return true;
        }

        // 坚持时间到了一定的时间了,战斗结束
        if (tick > endTick)
        {
            UIManager uiManager = UIManager.Instance;
            uiManager.ShowWarning("TIMES UP!");
            uiManager.ShowWarning("Enemies begin to retreat!");
            warProgress = 1.0f;
            // 我赢了
            WarManager.Instance.SetWarResult(false, true);
            return true;
        }
        return false;
    }
}
