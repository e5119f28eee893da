/*
 * Maps a combat object's integer ID to its attackable item using fixed ID ranges. IDs at or above
 * TROOP_BASE_ID are looked up as troops, and IDs from WAR_BASE_BASE_ID up to that are looked up as
 * war bases.
 */
using UnityEngine;

//Id代表战斗中每一个对象
public class WarIdManager
{
    #region 定义战斗中对象ID
    public const int DEFAULT_PF_ITEM_ID = 0;
    public const int ENVIRONMENT_ID = 1;
    public const int GUIDE_SYSTEM_ID = 10;
    public const int WAR_BASE_TYPE_BASE_ID = 100;
    public const int TROOP_TYPE_BASE_ID = 1000;
    public const int WAR_BASE_BASE_ID = 50000;
    public const int TROOP_BASE_ID = 10_000_000;
    public const int STRATEGY_BASE_ID = 20_000_000;
    #endregion

    public static IAttackableItem GetAttackableItemById(int targetId)
    {
        IAttackableItem result = null;
        // The troop range is tested first because every troop ID also passes the war base test.
        // For example, 10,000,005 goes to troops, 50,001 goes to war bases, and 999 returns null.
        if (targetId >= WarIdManager.TROOP_BASE_ID)
        {
            result = TroopsManager.Instance.GetTroopById(targetId);
        }
        else if (targetId >= WarIdManager.WAR_BASE_BASE_ID)
        {
            result = WarBaseManager.Instance.GetWarBaseById(targetId);
        }
        return result;
    }
}
