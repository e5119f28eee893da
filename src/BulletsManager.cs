using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Creates and updates the bullets of a war. Bullet types are registered (by TroopData and
/// WarBaseData) before Reset, which keeps them and builds one BulletData per type from
/// DB/Bullets/&lt;BulletType&gt;; Clear drops the registrations for the next war.
/// </summary>
public class BulletsManager : WarItem
{
    private const string BULLET_DATA_PATH = "DB/Bullets/";

    /// <summary>
    /// The miss offset grows by one cell for every this many cells of distance.
    /// </summary>
    private const int ERROR_DISTANCE_STEP = 3;

    private MFList<BulletType> bulletTypeList;
    private Dictionary<BulletType, MFList<int>> bulletTypeRefsColorIdsDict;
    private Dictionary<BulletType, BulletData> bulletDataDict;
    private MFList<Bullet> bulletList;

    private static BulletsManager instance;
    public static BulletsManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new BulletsManager();
            }

            return instance;
        }
    }

    private BulletsManager()
    {
        bulletTypeList = new MFList<BulletType>();
        bulletTypeRefsColorIdsDict = new Dictionary<BulletType, MFList<int>>();
        bulletDataDict = new Dictionary<BulletType, BulletData>();
        bulletList = new MFList<Bullet>();
    }

    /// <summary>
    /// Registering a type again merges its colour ids, so each type gets one BulletData.
    /// </summary>
    public void RegisterBulletType(BulletType bulletType, MFList<int> colorIds)
    {
        MFList<int> idList = null;
        if (!bulletTypeRefsColorIdsDict.TryGetValue(bulletType, out idList))
        {
            idList = new MFList<int>();
            bulletTypeRefsColorIdsDict.Add(bulletType, idList);
            bulletTypeList.Add(bulletType);
        }

        if (colorIds == null)
        {
            return;
        }

        for (int i = 0; i < colorIds.size; i++)
        {
            if (!idList.Contains(colorIds[i]))
            {
                idList.Add(colorIds[i]);
            }
        }
    }

    private void ResetBulletDatas()
    {
        bulletDataDict = new Dictionary<BulletType, BulletData>();

        for (int i = 0; i < bulletTypeList.size; i++)
        {
            BulletType bulletType = bulletTypeList[i];
            // A type without a data file throws here, as a missing troop file does.
            TextAsset jsonText = Resources.Load<TextAsset>(BULLET_DATA_PATH + bulletType.ToString());
            Hashtable options = MiniJSON.JsonDecode(jsonText.text) as Hashtable;
            bulletDataDict.Add(bulletType, new BulletData(bulletType, options, bulletTypeRefsColorIdsDict[bulletType]));
        }
    }

    public void CreateBullet(BulletType bulletType, int attack, int damage, int attackPeriod, int strike, int strikeLevel,
                             WarUtils.WarPos sourcePos, Vector3 sourceWorldPos, WarUtils.WarPos targetPos, int colorId, bool isPlayer)
    {
        BulletData data = bulletDataDict[bulletType];

        GameObject obj = null;
        if (data.HaveFlyEffect)
        {
            obj = ObjManager.Instance.BorrowObj(data.BulletObjType);
        }

        // A new bullet every time: a Bullet keeps the war scene it was made in.
        Bullet bullet = new Bullet();
        bullet.ResetDatas(data, attack, damage, attackPeriod, strike, strikeLevel, obj, sourcePos, sourceWorldPos, targetPos, colorId, isPlayer);
        bullet.Fire();

        // Invisible bullets, and visible ones with nothing to fly, hit inside Fire.
        if (bullet.CurState == FSMState.BULLET_END)
        {
            bullet.Dead();
            return;
        }

        bulletList.Add(bullet);
    }

    /// <summary>
    /// A miss offset of up to distance / 3 cells on each axis, drawn from MyRandom.
    /// </summary>
    public WarUtils.WarPos GetBulletError(int dist)
    {
        int maxError = dist / ERROR_DISTANCE_STEP;
        int rowError = MyRandom.Range(-maxError, maxError);
        int colError = MyRandom.Range(-maxError, maxError);

        return new WarUtils.WarPos(rowError, colError);
    }

    /// <summary>
    /// Called by TickManager once per tick (isPerTick) and by the war updates once per frame.
    /// Bullets that hit are dropped, walking backwards so the order of the others is kept.
    /// </summary>
    public void UpdateBullets(bool isPerTick, long tick)
    {
        Bullet bullet = null;
        for (int i = bulletList.size - 1; i >= 0; i--)
        {
            bullet = bulletList[i];
            if (isPerTick)
            {
                bullet.Update_PerTick(tick);
            }
            else
            {
                bullet.Update_PerFrame();
            }

            if (bullet.CurState == FSMState.BULLET_END)
            {
                bullet.Dead();
                bulletList.RemoveAt(i);
            }
        }
    }

    public void ClearAllBullets()
    {
        for (int i = bulletList.size - 1; i >= 0; i--)
        {
            bulletList[i].Dead();
        }

        bulletList.Clear();
    }

    #region WarItem Impl
    public override void Reset()
    {
        bulletList = new MFList<Bullet>();

        ResetBulletDatas();
    }

    public override void Clear()
    {
        ClearAllBullets();

        bulletTypeList.Clear();
        bulletTypeRefsColorIdsDict.Clear();
        bulletDataDict.Clear();
    }

    public override void WarUpdate_Update()
    {
        UpdateBullets(false, 0);
    }

    /// <summary>
    /// Winners keep shooting at retreating troops, so bullets still fly while the war ends.
    /// </summary>
    public override void WarGoingToEnd_Update()
    {
        UpdateBullets(false, 0);
    }
    #endregion WarItem Impl
}
