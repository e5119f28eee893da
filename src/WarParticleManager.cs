/*
 * Singleton WarItem that owns every live particle effect during a battle. Reset loads the particle
 * definitions from a JSON resource into a type-keyed dictionary, registers the needed material
 * types with WarMatManager, and creates fresh active and waiting lists. The Create methods build
 * the particle subclass that matches the action type and park it in the waiting list. Each
 * per-frame update advances the active particles, destroys finished ones, then moves the waiting
 * ones in. Clear destroys everything and drops the definitions, so Reset must run again before any
 * Create call.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

//singleton
public class WarParticleManager : WarItem
{
    /// <summary>
    /// Created lazily on first access to Instance; the private constructor does no loading, so the
    /// lists and definitions exist only after Reset.
    /// </summary>
    private static WarParticleManager instance = null;

    /// <summary>
    /// Filled by ResetParticleDatas; each type appears once, since Dictionary.Add throws on a
    /// repeat.
    /// </summary>
    private Dictionary<WarParticleType, WarParticleData> particleDataDict;

    private MFList<WarParticle> particleList;

    /// <summary>
    /// Particles created since the last update; keeping them apart means the active list only grows
    /// inside UpdateParticles_PerFrame, after its loop.
    /// </summary>
    private MFList<WarParticle> waitingParticleList;

    private WarMatManager matManager;

    private WarParticleManager()
        : base()
    {
    }

    public static WarParticleManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new WarParticleManager();
            }

            return instance;
        }
    }

    private static string PARTICLE_DATA_PATH = "DB/Particles";
    private void ResetParticleDatas()
    {
        matManager = WarMatManager.Instance;
        particleDataDict = new Dictionary<WarParticleType, WarParticleData>();

        // The resource must decode to a table that holds 'normal' and 'special' arrays of entries
        // with 'type' and 'infos'.
        TextAsset particleAsset = Resources.Load<TextAsset>(PARTICLE_DATA_PATH);
        Hashtable particlesHashtable = MiniJSON.JsonDecode(particleAsset.text) as Hashtable;

        Hashtable particleHashtable = null;
        Hashtable particleInfosHashtable = null;

        WarParticleType mType;
        WarParticleData pData = null;

        // Player ids are read at this point, so whatever the list holds when Reset runs is what
        // gets registered.
        MFList<int> allPlayerIds = WarManager.Instance.PlayerMgr.GetAllPlayerIdsList();
        MFList<int> ignoreIdLists = new MFList<int>(); ignoreIdLists.Add(ColorManager.COLOR_ID_BLACK);

        ArrayList NormalList = particlesHashtable["normal"] as ArrayList;
        for (int i = 0; i < NormalList.Count; i++)
        {
            particleHashtable = NormalList[i] as Hashtable;
            mType = (WarParticleType)Enum.Parse(typeof(WarParticleType), particleHashtable["type"] as string);
            particleInfosHashtable = particleHashtable["infos"] as Hashtable;

            pData = new WarParticleData(mType, particleInfosHashtable);
            if (!pData.IsU3D)
            {
                // Additive-color materials are registered for each player id and other materials
                // only for black; prefab particles need no material.
                matManager.RegisterCurWarMatType(pData.MatType, pData.NeedAdditiveColor ? allPlayerIds : ignoreIdLists);
            }

            particleDataDict.Add(mType, pData);
        }

        ArrayList SpecialList = particlesHashtable["special"] as ArrayList;
        for (int i = 0; i < SpecialList.Count; i++)
        {
            particleHashtable = SpecialList[i] as Hashtable;
            mType = (WarParticleType)Enum.Parse(typeof(WarParticleType), particleHashtable["type"] as string);
            particleInfosHashtable = particleHashtable["infos"] as Hashtable;

            pData = new WarParticleData(mType, particleInfosHashtable);

            // Special entries skip material registration even when they are not prefabs.
            particleDataDict.Add(mType, pData);
        }
    }

    private void UpdateParticles_PerFrame()
    {
        WarParticle p = null;
        // Walks backwards so that removing index i leaves the lower, not yet visited indices in
        // place.
        for (int i = particleList.size - 1; i >= 0; i--)
        {
            p = particleList[i];
            // The return value is ignored; IsEnd is checked afterwards, so an end set by Stop
            // during the frame is also caught.
            p.Update_PerFrame();

            if (p.IsEnd)
            {
                p.Destroy();
                particleList.FastRemoveAt(i);
            }
        }

        //add waitings
        for (int i = 0; i < waitingParticleList.size; i++)
        {
            // Moved in after the loop, so a new particle gets its first update on the next call.
            particleList.Add(waitingParticleList[i]);
        }
        waitingParticleList.Clear();
    }

    /// <summary>
    /// 游戏结束时会调用, 强制清空所有粒子效果
    /// </summary>
    private void DestroyAllParticles()
    {
        for (int i = particleList.size - 1; i >= 0; i--)
        {
            particleList[i].Destroy();
        }
        particleList.Clear();

        // Waiting particles already borrowed pooled objects in their constructors, so they are
        // destroyed as well.
        for (int i = waitingParticleList.size - 1; i >= 0; i--)
        {
            waitingParticleList[i].Destroy();
        }
        waitingParticleList.Clear();
    }

    #region Create星星tips
    public WarParticle CreateStarTips(Vector3 worldPos, bool targetCamp)
    {
        // Throws KeyNotFoundException if STAR_TIPS_PARTICLE was not among the loaded definitions.
        WarParticle p = new WarParticle_StarTips(particleDataDict[WarParticleType.STAR_TIPS_PARTICLE],
                                            worldPos, targetCamp);

        waitingParticleList.Add(p);
        return p;
    }
    #endregion  //Create星星tips

    #region 战斗粒子UI层
    #region 普通粒子
    public WarParticle CreateParticle(Vector3 worldPos, WarParticleType particleType, int ColorId)
    {
        WarParticle p = null;

        // Indexing throws KeyNotFoundException for a type missing from the definitions; after
        // Clear, every type is missing.
        WarParticleData pd = particleDataDict[particleType];

        // The definition's action type picks the subclass, and any action not listed here gets a
        // plain WarParticle.
        if (pd.ParticleActionType == WarParticleActionType.SHAKE)
        {
            p = new WarParticle_Shake(pd, worldPos, ColorId);
        }
        else if (pd.ParticleActionType == WarParticleActionType.ROTATE)
        {
            p = new WarParticle_Rotate(pd, worldPos, ColorId);
        }
        else if (pd.ParticleActionType == WarParticleActionType.JUMP)
        {
            p = new WarParticle_Jump(pd, worldPos, ColorId);
        }
        else if (pd.ParticleActionType == WarParticleActionType.SCALE)
        {
            p = new WarParticle_Scale(pd, worldPos, ColorId);
        }
        else
        {
            p = new WarParticle(pd, worldPos, ColorId);
        }

        // Returned so the caller can Stop or reparent it; it joins the active list on the next
        // update.
        waitingParticleList.Add(p);
        return p;
    }

    public WarParticle CreateParticle(Vector3 worldPos, WarParticleType particleType, int ColorId, float scaleX, float scaleY)
    {
        WarParticle p = null;

        WarParticleData pd = particleDataDict[particleType];

        if (pd.ParticleActionType == WarParticleActionType.SHAKE)
        {
            p = new WarParticle_Shake(pd, worldPos, ColorId, scaleX, scaleY);
        }
        else if (pd.ParticleActionType == WarParticleActionType.ROTATE)
        {
            p = new WarParticle_Rotate(pd, worldPos, ColorId, scaleX, scaleY);
        }
        else if (pd.ParticleActionType == WarParticleActionType.JUMP)
        {
            p = new WarParticle_Jump(pd, worldPos, ColorId, scaleX, scaleY);
        }
        //不考虑粒子缩放的情况
        else
        {
            p = new WarParticle(pd, worldPos, ColorId, scaleX, scaleY);
        }

        waitingParticleList.Add(p);
        return p;
    }

    public WarParticle CreateParticle(Vector3 worldPos, WarParticleType particleType, int ColorId, Quaternion rotation)
    {
        WarParticle p = null;

        WarParticleData pd = particleDataDict[particleType];

        if (pd.ParticleActionType == WarParticleActionType.SHAKE)
        {
            p = new WarParticle_Shake(pd, worldPos, ColorId, rotation);
        }
        else if (pd.ParticleActionType == WarParticleActionType.ROTATE)
        {
            p = new WarParticle_Rotate(pd, worldPos, ColorId, rotation);
        }
        else if (pd.ParticleActionType == WarParticleActionType.JUMP)
        {
            p = new WarParticle_Jump(pd, worldPos, ColorId, rotation);
        }
        else if (pd.ParticleActionType == WarParticleActionType.SCALE)
        {
            p = new WarParticle_Scale(pd, worldPos, ColorId, rotation);
        }
        else
        {
            p = new WarParticle(pd, worldPos, ColorId, rotation);
        }

        waitingParticleList.Add(p);
        return p;
    }

    public WarParticle CreateParticle(Vector3 worldPos, WarParticleType particleType, int ColorId, float scaleX, float scaleY, Quaternion rotation)
    {
        WarParticle p = null;

        WarParticleData pd = particleDataDict[particleType];

        if (pd.ParticleActionType == WarParticleActionType.SHAKE)
        {
            p = new WarParticle_Shake(pd, worldPos, ColorId, scaleX, scaleY, rotation);
        }
        else if (pd.ParticleActionType == WarParticleActionType.ROTATE)
        {
            p = new WarParticle_Rotate(pd, worldPos, ColorId, scaleX, scaleY, rotation);
        }
        else if (pd.ParticleActionType == WarParticleActionType.JUMP)
        {
            p = new WarParticle_Jump(pd, worldPos, ColorId, scaleX, scaleY, rotation);
        }
        //不考虑粒子缩放的情况
        else
        {
            p = new WarParticle(pd, worldPos, ColorId, scaleX, scaleY, rotation);
        }

        waitingParticleList.Add(p);
        return p;
    }
    #endregion  //普通粒子

    #region unity3d系统的prefab特效
    //创建一次性的粒子效果
    public WarParticle CreateU3DParticle(Vector3 worldPos, WarParticleType particleType)
    {
        WarParticle p = new WarParticle_U3D(particleDataDict[particleType], worldPos);

        // Prefab variants are built the same way and also wait for the next update before joining
        // the active list.
        waitingParticleList.Add(p);
        return p;
    }

    //粒子效果可以指定初始的颜色
    public WarParticle CreateU3DParticle(Vector3 worldPos, Color startColor, WarParticleType particleType)
    {
        WarParticle p = new WarParticle_U3D(particleDataDict[particleType], worldPos, startColor);

        waitingParticleList.Add(p);
        return p;
    }

    //粒子效果可以指定初始的颜色
    public WarParticle CreateU3DParticle(Vector3 worldPos, Color startColor, float size, WarParticleType particleType)
    {
        WarParticle p = new WarParticle_U3D(particleDataDict[particleType], worldPos, startColor, size);

        waitingParticleList.Add(p);
        return p;
    }
    #endregion  //unity3d系统的prefab特效
    #endregion  //战斗粒子UI层

    #region Override WarItem functions
    public override void Reset()
    {
        // Replaces the definitions and both lists on every call.
        ResetParticleDatas();
        
        waitingParticleList = new MFList<WarParticle>();
        particleList = new MFList<WarParticle>();
    }

    public override void Clear()
    {
        // Particles are destroyed before the definitions are dropped; the lists stay usable, only
        // emptied.
        DestroyAllParticles();

        particleDataDict.Clear();
    }

    public override void WarUpdate_Update()
    {
        UpdateParticles_PerFrame();
    }

    public override void WarPause_Enter()
    {
        //让粒子挂起粒子效果

        for (int i = particleList.size - 1; i >= 0; i--)
        {
            // Pause and Resume do nothing in WarParticle itself; subclasses decide what they do.
            particleList[i].Pause();
        }
    }

    public override void WarPause_Exit()
    {
        //让粒子继续

        for (int i = particleList.size - 1; i >= 0; i--)
        {
            particleList[i].Resume();
        }
    }

    /// <summary>
    /// Updates continue while the war winds down, so finished effects are still destroyed and
    /// returned to the pool.
    /// </summary>
    public override void WarGoingToEnd_Update()
    {
        //粒子继续update

        UpdateParticles_PerFrame();
    }
    #endregion //override warItem
}
