/*
 * Owns the animated materials used during a battle, one WarMat for each registered material type
 * and colour id, and drives their per-frame update. Reset creates empty containers, and callers
 * then register each WarMatType with the colour ids it needs. ReloadAllWarMatDatas reads the JSON
 * table from Resources and builds every registered pair. The getters look materials up by type and
 * colour, and GetOrCreateMatByMatType adds any pair that is still missing. Every WarMat lives in
 * one list that the WarItem update hooks step each frame and that Clear walks to destroy them;
 * after Clear the fields stay null until Reset runs again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class WarMatManager : WarItem
{
    /// <summary>
    /// Resources path, without file extension, of the TextAsset that holds the material table as
    /// JSON.
    /// </summary>
    private static string WAR_MAT_INFOS_PATH = "DB/WarMat/WarMat";

    private WarMatManager() { }
    private static WarMatManager instance;
    public static WarMatManager Instance
    {
        get 
        {  
            if (instance == null)
            {
                instance = new WarMatManager();
            }
            return instance;
        }
    }

    /// <summary>
    /// Registered types, in first-registration order; CreateAllWarMat walks this list.
    /// </summary>
    private MFList<WarMatType> mCurWarMatTypeList;
    private Dictionary<WarMatType, MFList<int>> mCurWarMatTypeRefsColorIdDict;  // warmat需要为弹药准备多种颜色

    /// <summary>
    /// Flat list of every WarMat created, whether by CreateAllWarMat or by GetOrCreateMatByMatType.
    /// This list is what gets updated each frame and destroyed on Clear.
    /// </summary>
    private MFList<WarMat> mWarMatList;
    private Dictionary<WarMatType, Dictionary<int, WarMat>> mWarMatDict;             // 根据资源编号  和 颜色编号 读取故不需要是id

    // json 解析
    private Hashtable mWarMatInfos;

    // 根据WarMatType创建不同的WarMat
    private WarMat CreateWarMat(WarMatType warMatType, Color mainColor, Hashtable warMatInfos)
    {
        // The frames entry picks the subclass. A value of 0 gives WarMat_Color. A value of 1 gives
        // WatMat_Flash when a flashWidth key exists, and WarMat_OneFrames otherwise. Any other
        // value, such as 4, gives WarMat_ServalFrames. A missing frames key reads as 0, because
        // Convert.ToInt32 returns 0 for null.
        int frames = System.Convert.ToInt32(warMatInfos["frames"]);
        if (frames == 0)
        {
            return new WarMat_Color(warMatType, mainColor, warMatInfos);
        }
        else if (frames == 1)
        {
            if (warMatInfos.ContainsKey("flashWidth"))
            {
                return new WatMat_Flash(warMatType, mainColor, warMatInfos);
            }
            return new WarMat_OneFrames(warMatType, mainColor, warMatInfos);
        }
        else
        {
            return new WarMat_ServalFrames(warMatType, mainColor, warMatInfos);
        }
    }

    // 主动更新所有WarMat的Time并让GetMat返回最新的帧
    private void UpdateAllWarMat_PerFrame()
    {
        // Also covers materials made on demand, since GetOrCreateMatByMatType adds them to this
        // same list.
        for (int i = 0; i < mWarMatList.size; i++)
        {
            mWarMatList[i].Update_PerFrame();
        }
    }

    private void CreateAllWarMat()
    {

        // 读取全局资源
        TextAsset asset = Resources.Load(WAR_MAT_INFOS_PATH) as TextAsset;
        // The decoded table stays in mWarMatInfos because GetOrCreateMatByMatType reads it later.
        // That method cannot create anything until this has run.
        mWarMatInfos = (MiniJSON.JsonDecode(asset.text)) as Hashtable;   // 这里不需要释放mWarMatInfos，因为mWarMat有些也要引用到资源

        ColorManager cm = ColorManager.Instance;
        for (int i = 0; i < mCurWarMatTypeList.size; i++)
        {
            
            WarMatType wmt = mCurWarMatTypeList[i];

            // 不同资源各自为战
            Dictionary<int, WarMat> colorWarMatDict = new Dictionary<int, WarMat>();
            
            // The table is keyed by the enum name. A type with no entry yields null here, and
            // CreateWarMat then throws when it reads frames.
            Hashtable warMatInfos = mWarMatInfos[wmt.ToString()] as Hashtable;
            MFList<int> colorIdList = mCurWarMatTypeRefsColorIdDict[wmt];
            for (int j = 0; j < colorIdList.size; j++)
            {
                int colorId = colorIdList[j];

                // 不同资源得分出两个颜色
                Color col = cm.GetColorByColorId(colorId);
                WarMat wm = CreateWarMat(wmt, col, warMatInfos);  // 不同资源首先在这里要区分
                mWarMatList.Add(wm);
                colorWarMatDict.Add(colorId, wm);  // 1，2，3，4颜色分类
            }

            // Add throws if the type is already present, so this runs once per Reset. A second
            // ReloadAllWarMatDatas without Clear and Reset fails on the first type.
            mWarMatDict.Add(wmt, colorWarMatDict);
        }
    }

    // 每波战斗完成后， 释放一次内存
    private void ReleaseAllWarMat()
    {
        // Walking from the end removes the last element each time, so index i stays valid while
        // the list shrinks.
        for (int i = mWarMatList.size - 1; i >= 0; i--)
        {
            mWarMatList[i].Destroy();
            mWarMatList.FastRemoveAt(i);
        }
        mWarMatDict.Clear();
    }

    /// <summary>
    /// Must run before any registration or lookup, and again after Clear, which leaves all of these
    /// fields null.
    /// </summary>
    public override void Reset()
    {
        mCurWarMatTypeList = new MFList<WarMatType>();
        mCurWarMatTypeRefsColorIdDict = new Dictionary<WarMatType, MFList<int>>();

        mWarMatList = new MFList<WarMat>();  // 通过这个list，在Clear的时候释放内存, 然后重新Reset
        mWarMatDict = new Dictionary<WarMatType, Dictionary<int,WarMat>>();
    }

    // 释放全部WarMat
    public override void Clear()
    {
        // Each WarMat's Destroy runs before the lists and dictionaries that reference it are
        // dropped.
        ReleaseAllWarMat();

        mCurWarMatTypeList.Release();
        mCurWarMatTypeRefsColorIdDict.Clear();

        mWarMatList.Release();

        mCurWarMatTypeList = null;
        mCurWarMatTypeRefsColorIdDict = null;
        mWarMatList = null;
        mWarMatDict = null;
        mWarMatInfos = null;
    }

    public override void WarUpdate_Update()
    {
        UpdateAllWarMat_PerFrame();
    }

    /// <summary>
    /// Materials keep animating while the battle is ending, not only during normal play.
    /// </summary>
    public override void WarGoingToEnd_Update()
    {
        UpdateAllWarMat_PerFrame();    // 执行到战斗结束环节
    }

    // (创建之前)要把所有Mat都信息发送给这里（每一种不仅要区分颜色还要区分贴图）
    public void RegisterCurWarMatType(WarMatType warMatType, MFList<int> colorIdList)
    {
        // NONE is ignored, which matches the getters returning null for it.
        if (warMatType == WarMatType.NONE)
        {
            return;
        }

        MFList<int> registeredColorIdList = null;
        if (!mCurWarMatTypeRefsColorIdDict.ContainsKey(warMatType))
        {
            mCurWarMatTypeList.Add(warMatType);     // 这里warmatType类型肯定不重复

            // 给List赋值而不是直接引用
            registeredColorIdList = new MFList<int>();
            // The first list for a type is copied once per id, as later ones are, since
            // CreateAllWarMat keys each colour id once.
            for (int i = 0; i < colorIdList.size; i++)
            {
               if (!registeredColorIdList.Contains(colorIdList[i]))
               {
                  registeredColorIdList.Add(colorIdList[i]);
               }
            }
            mCurWarMatTypeRefsColorIdDict.Add(warMatType, registeredColorIdList);
        }
        else
        {
            // New ids are merged into the stored list, so registrations for the same type
            // accumulate rather than replace each other. Ids registered after ReloadAllWarMatDatas
            // get no material until GetOrCreateMatByMatType creates one.
            registeredColorIdList = mCurWarMatTypeRefsColorIdDict[warMatType];

            for (int i = 0; i < colorIdList.size; i++)
            {
                int colorId = colorIdList[i];
                if (!registeredColorIdList.Contains(colorId))
                {
                    registeredColorIdList.Add(colorId);
                }
            }
        }
    }

    // 将MatType写入进表
    public void ReloadAllWarMatDatas()
    {
        // Builds materials only for the types and colours registered so far.
        CreateAllWarMat();
    }

    /// <summary>
    /// Direct lookup. A type or colour that was never created throws KeyNotFoundException, while
    /// NONE returns null without any lookup.
    /// </summary>
    public Material GetMatByWarMatType(WarMatType warMatType, int colorId)
    {
        if (warMatType == WarMatType.NONE)
        {
            return null;
        }
        else
        {
            return mWarMatDict[warMatType][colorId].GetMat();
        }
    }

    /// <summary>
    /// Same lookup as the overload above, passing animTime by reference to the WarMat's GetMat
    /// overload.
    /// </summary>
    public Material GetMatByWarMatType(WarMatType warMatType, int colorId, ref float animTime)
    {
        if (warMatType == WarMatType.NONE)
        {
            return null;
        }
        else
        {
            return mWarMatDict[warMatType][colorId].GetMat(ref animTime);
        }
    }

    // UnitManager只能从WarMatManager拿材质
    public Material GetOrCreateMatByMatType(WarMatType warMatType, int colorId, ref float animTime)
    {
        if (warMatType == WarMatType.NONE)
        {
            return null;
        }

        WarMat warMat = null;
        Dictionary<int, WarMat> warMatDict = null;

        // Creates a missing type or colour on demand from the table loaded by
        // ReloadAllWarMatDatas. The new WarMat goes into mWarMatList, so it is updated each frame
        // and destroyed on Clear like the rest.
        if (!mWarMatDict.ContainsKey(warMatType))
        {
            // 不包含这种材质
            warMat = CreateWarMat(warMatType, ColorManager.Instance.GetColorByColorId(colorId), mWarMatInfos[warMatType.ToString() ] as Hashtable);
            mWarMatList.Add(warMat);

            warMatDict = new Dictionary<int, WarMat>();
            warMatDict.Add(colorId, warMat);
            mWarMatDict.Add(warMatType, warMatDict);
           
            return warMat.GetMat(ref animTime);
        }
        else
        {
            // 包含这种材质
            warMatDict = mWarMatDict[warMatType];
            // The type exists but this colour does not yet, so one more WarMat is added under the
            // existing type's dictionary.
            if (!warMatDict.ContainsKey(colorId))
            {
                warMat = CreateWarMat(warMatType, ColorManager.Instance.GetColorByColorId(colorId), mWarMatInfos[warMatType.ToString()] as Hashtable);
                mWarMatList.Add(warMat);
                warMatDict.Add(colorId, warMat);

                return warMat.GetMat(ref animTime);
            }
            else
            {
                return warMatDict[colorId].GetMat(ref animTime);
            }
        }
    }


}
