/*
 * A stationary war base: its three AI movement hooks are overridden with empty bodies, so it never
 * moves on its own.
 */
using UnityEngine;

public class WarBase_NotMove : WarBase
{
    public WarBase_NotMove( int id, int playerId,bool isPlayer, WarBaseData data, WarUtils.WarPos pos, GameObject obj)
        :base(id,playerId,isPlayer, data, pos, obj) { }

    #region 移动
    //AI移动到一个目标与我保持着一个距离的点上
    protected override void TryToMove_KeepAwayFromAnotherWB(long tick) { }
    //AI正常移动
    protected override void TryToMove_Normal(long tick) { }
    /// <summary>
    /// Each bullet hits for its own Damage value, with no adjustment applied here.
    /// </summary>
    protected override int GetDamage(Bullet bullet)
    {
        return bullet.Damage;
    }
    #endregion
    
    protected override void TryToMove_Retreat(long tick)
    {

    }

}
