/// <summary>
/// Wave defense objective: progress is the fraction of AI opponent waves reached, so 3 of 4 waves
/// gives 0.75. After the inherited base-count check, the battle is won only when the last wave has
/// been reached and the opponent's total space in TroopsManager is zero.
/// </summary>
public class WarJudge_Defense_Waves : WarJudge
{
    private TroopsManager troopManager;
    public WarJudge_Defense_Waves(int warValue):base() {
        this.warValue = warValue;
        troopManager = TroopsManager.Instance;
    }
    public override string GetTargetStr()
    {
        return "Kill all enemies";
    }
    public override void UpdateWarProgress(long tick)
    {
        warProgress = UnityEngine.Mathf.Clamp01((troopManager.CurAIOpponentWaves*1.0f)/troopManager.TotalAIOpponentWaves);
    }
    public override bool JudgeWar(long tick)
    {
        if (base.JudgeWar(tick))
        {
            return true;
        }

        // 清完所有敌人了 胜利
        if(troopManager.OpponentTotalSpace == 0&& troopManager.CurAIOpponentWaves == troopManager.TotalAIOpponentWaves) {
            // 游戏胜利
            warProgress = 1.0f;
            WarManager.Instance.SetWarResult(false, true);
            return true;
        }
        return false;
    }
}
