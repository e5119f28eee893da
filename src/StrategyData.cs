/*
 * Parses a strategy's configuration Hashtable into troop types, attribute bonuses, a grid of
 * marked positions, and render and sound settings, and registers its material and sounds with the
 * shared managers. The constructor runs the initialisers in a fixed order. The troop type list
 * comes first because the attribute and map steps index into it. Attributes come next because the
 * map step reads HasDefenceTacticalOperation to decide whether MT coordinate grids exist. The map
 * step reads the grid once as the LEFT layout and derives RIGHT, UP and DOWN by rotating every
 * marked position, keeping the same ascending-mark order in all four.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class StrategyData
{

    /// <summary>
    /// Holds one entry per orientation (LEFT, RIGHT, UP, DOWN), all filled by InitMapInfos.
    /// </summary>
    public Dictionary<StrategyOrientation, StrategyMapInfos> MapInfosDict;
    public MFList<TroopType> InfluenceTroopTypeList;
    /// <summary>
    /// Values are indices into a StrategyMapInfos.StrategyPosList, not position ids. Every
    /// orientation lists positions in the same mark order, so one index picks the same mark in all
    /// four orientations.
    /// </summary>
    public Dictionary<TroopType, MFList<int>> TroopTypeRefsPosIndexDict;

    /// <summary>
    /// Has one entry for each InfluenceTroopTypeList entry, loaded from "attrAdds" under the enum's
    /// name.
    /// </summary>
    public Dictionary<TroopType, AttrAddInfos> TroopTypeRefsAttrAddInfosDict;

    public StrategyType MType;
    public TroopType RelateEnvTroopType; // 限制地形
    public bool IgnoreEnvBanned; // 忽略限制地形效果
    public bool NeedResetAttackTick;
    public bool CanCharge;
    public bool HasDefenceTacticalOperation;
    /// <summary>
    /// Stays 0 unless HasDefenceTacticalOperation is set.
    /// </summary>
    public long DefenceTacticalOperationInterval;
    public int OrientationLevel;
    public int MassingFinishedCount;
    public int DismissCount;

    public int CMDPointCost;
    public int CMDPointCostAdd;

    public float ScaleX;
    public float ScaleY;
    public ObjType StrategyObjType;
    public WarMeshType NormalMesh;
    public WarMatType NormalMaterial;
    public MFList<int> BgParticlesPosList; // 需要显示背景图片的位置
    public WarParticleType BgParticle;
    public MFList<int> MassingEffectPosList; // 需要显示聚兵效果的位置
    public WarParticleType MassingParticle;
    public WarParticleType MassingSuccessParticle;
    public E2AudioType MassingSound;
    public E2AudioType MovingSound;
    public E2AudioType ChargingSound;
    public E2AudioType MassSuccessSound;
    public E2AudioType DismissSound;

    /// <summary>
    /// A missing or unknown key surfaces as an exception partway through. If that happens in
    /// LoadEffectSounds, the material registration made by InitRendererInfos has already happened.
    /// </summary>
    public StrategyData(Hashtable options,StrategyType strategyType, MFList<int> relatedPlayerIdList)
    {
        MType = strategyType;
        InitInfluenceTroopTypeList(options);
        InitAttrs(options);
        InitMapInfos(options);
        InitRendererInfos(options, relatedPlayerIdList);
        LoadEffectSounds(options);
    }

    /// <summary>
    /// Builds one ImportantStrategyPos per id, copying the id and its MT row and column from
    /// posRefsMTDict. Every id must be a key there, and a repeated id makes Add throw. The struct
    /// copies the ints, so callers may clear posRefsMTDict afterwards.
    /// </summary>
    void UpdateStrategyPosInfo(
        MFList<int> posList,
        Dictionary<int, int> markRefsPosDict,
        Dictionary<int, WarUtils.WarPos> posRefsMTDict,
        Dictionary<int, ImportantStrategyPos> strategyPosDict)
    {
        ImportantStrategyPos sPos;
        for (int i = 0; i < posList.size; i++)
        {
            int posId = posList[i];
            sPos = new ImportantStrategyPos();
            sPos.PosId = posId;
            WarUtils.WarPos mtPos = posRefsMTDict[posId];
            sPos.MTRow = mtPos.Row;
            sPos.MTCol = mtPos.Col;

            strategyPosDict.Add(posId, sPos);
        }
    }

    /// <summary>
    /// The four r values form a 2x2 matrix handed to PotencialMap. Grid positions rotate around the
    /// new centre it reports, while MT coordinates rotate around (0,0). Rows and cols can swap, so
    /// ids are recomputed against the rotated grid's own centre. Only marked positions are carried
    /// over, in posMarkList order, so index i names the same mark as in LEFT.
    /// </summary>
    StrategyMapInfos CreateStrategyMapInfos(
        int baseCenterRow,
        int baseCenterCol,
        int baseRows,
        int baseCols,
        MFList<int> posMarkList,
        Dictionary<int, int> baseMarkRefsPosDict,
        Dictionary<int, WarUtils.WarPos> basePosRefsMTDict,
        bool isLeftMesh,
        int r00, int r01, int r10, int r11)
    {
        StrategyMapInfos _info = new StrategyMapInfos();
        int rows = baseRows;
        int cols = baseCols;
        int newCenterRow = 0;
        int newCenterCol = 0;
        // newCenterRow and newCenterCol start at 0 and are written by this call along with rows
        // and cols.
        PotencialMap.ReCalRowsAndColsAfterRotate(ref rows, ref cols, ref newCenterRow, ref newCenterCol, r00, r01, r10, r11);
        int centerRow = rows / 2;
        int centerCol = cols / 2;
        MFList<int> tPosList = new MFList<int>();
        Dictionary<int, int> tMarkRefsPosDict = new Dictionary<int, int>();
        Dictionary<int, WarUtils.WarPos> tPosRefsMTDict = new Dictionary<int, WarUtils.WarPos>();

        for (int i = 0; i < posMarkList.size; i++)
        {
            int mark = posMarkList[i];
            int basePosId = baseMarkRefsPosDict[mark];
            // 坐标转换
            WarUtils.WarPos basePos = StrategyManager.GetWarPosByStrategyPosId(basePosId, baseCenterRow, baseCenterCol);
            // The base id is turned back into a grid position relative to the base centre,
            // rotated, then re-encoded against the rotated centre (rows / 2, cols / 2).
            WarUtils.WarPos tPos = PotencialMap.RotatePos(basePos, newCenterRow, newCenterCol, r00, r01, r10, r11);
            int tPosId = StrategyManager.CalStrategyPosId(tPos.Row, tPos.Col, centerRow, centerCol);
            
            tMarkRefsPosDict.Add(mark, tPosId);
            tPosList.Add(tPosId);
            WarUtils.WarPos mtPos = basePosRefsMTDict[basePosId];
            // MT coordinates rotate about the origin rather than the grid centre.
            WarUtils.WarPos tmtPos = PotencialMap.RotatePos(mtPos, 0, 0, r00, r01, r10, r11);
            tPosRefsMTDict.Add(tPosId, tmtPos);
        }

        Dictionary<int, ImportantStrategyPos> tStrategyPosDict = new Dictionary<int, ImportantStrategyPos>();
        UpdateStrategyPosInfo(tPosList, tMarkRefsPosDict, tPosRefsMTDict, tStrategyPosDict);

        _info.StrategyPosDict = tStrategyPosDict;
        _info.StrategyPosList = tPosList;
        _info.Rows = rows;
        _info.Cols = cols;
   
        _info.isLeftMesh = isLeftMesh;

        // The structs in tStrategyPosDict already hold copied values, so emptying these temporary
        // maps leaves the result intact. tPosList is not cleared because _info keeps it.
        tMarkRefsPosDict.Clear();
        tPosRefsMTDict.Clear();

        return _info;
    }

    void InitMapInfos(Hashtable options)
    {
        MapInfosDict = new Dictionary<StrategyOrientation, StrategyMapInfos>();

        StrategyMapInfos _info = null;
        Hashtable mapInfos = options["strategyPosInfos"] as Hashtable;
        MFList<int> posMarkList = new MFList<int>();
        Dictionary<int, int> markRefsPosDict = new Dictionary<int, int>(); // 标记 -> 位置
        Dictionary<int, TroopType> markRefsTTDict = new Dictionary<int, TroopType>();
        Dictionary<int, WarUtils.WarPos> posRefsMTDict = new Dictionary<int, WarUtils.WarPos>(); // 位置 -> 多代理地图坐标

        // The centre uses integer division: 5 rows give centre row 2, and 4 rows also give 2.
        int baseRows = System.Convert.ToInt32(mapInfos["rows"]);
        int baseCols = System.Convert.ToInt32(mapInfos["cols"]);
        int baseCenterRow = baseRows / 2;
        int baseCenterCol = baseCols / 2;

        ArrayList posMap = mapInfos["posMap"] as ArrayList;
        ArrayList typeMap = mapInfos["typeMap"] as ArrayList;
        ArrayList mtRowsMap = null;
        ArrayList mtColsMap = null;

        // The MT grids are read only when the flag is set; otherwise every cell gets MT position
        // (0,0).
        if (HasDefenceTacticalOperation)
        {
            mtRowsMap = mapInfos["mtRowsMap"] as ArrayList;
            mtColsMap = mapInfos["mtColsMap"] as ArrayList;
        }

        ArrayList posMapRow;
        ArrayList typeMapRow;
        ArrayList mtRowsMapRow = null;
        ArrayList mtColsMapRow = null;
        int mark;
        int ttIndex;

        for (int r = 0; r < baseRows; r++)
        {
            posMapRow = posMap[r] as ArrayList;
            typeMapRow = typeMap[r] as ArrayList;

            if (HasDefenceTacticalOperation)
            {
                mtRowsMapRow = mtRowsMap[r] as ArrayList;
                mtColsMapRow = mtColsMap[r] as ArrayList;
            }

            for (int c = 0; c < baseCols; c++)
            {
                // Every cell gets an id whether marked or not, so posRefsMTDict covers the whole
                // grid.
                int posId = StrategyManager.CalStrategyPosId(r, c, baseCenterRow, baseCenterCol);
                mark = System.Convert.ToInt32(posMapRow[c]); // 位置唯一标识


                if (mark > 0) // 0为空
                {
                    // This is an insertion sort on marks. With posMarkList [2,5] and mark 3, the
                    // loop stops at i=1 (5 > 3), giving [2,3,5]. An equal mark lands after the
                    // existing one, and then markRefsPosDict.Add throws on the duplicate.
                    int i = 0;
                    for (; i < posMarkList.size; i++)
                    {
                        if (posMarkList[i] > mark)
                            break;
                    }
                    posMarkList.Insert(i, mark);
                    markRefsPosDict.Add(mark, posId);

                    ttIndex = System.Convert.ToInt32(typeMapRow[c]);
                    // typeMap values are 1-based: a value of 2 selects InfluenceTroopTypeList[1],
                    // and 0 on a marked cell gives index -1.
                    markRefsTTDict.Add(mark, InfluenceTroopTypeList[ttIndex - 1]); // ttIndex从1开始
                }

                if (HasDefenceTacticalOperation)
                {
                    posRefsMTDict.Add(posId, new WarUtils.WarPos(System.Convert.ToInt32(mtRowsMapRow[c]), System.Convert.ToInt32(mtColsMapRow[c])));
                }
                else
                {
                    posRefsMTDict.Add(posId, new WarUtils.WarPos(0, 0));
                }
                
            }
        }
        // 索引表
        TroopTypeRefsPosIndexDict = new Dictionary<TroopType, MFList<int>>();
        // Every troop type gets an empty list up front, so a type with no marked position still
        // has an entry.
        for (int ti = 0; ti < InfluenceTroopTypeList.size; ti++)
        {
            TroopTypeRefsPosIndexDict.Add(InfluenceTroopTypeList[ti], new MFList<int>());
        }
        MFList<int> tPosList = new MFList<int>();
        int tMark = 0;
        TroopType tType;
        // With sorted marks [2,3,5] typed A, B, A, type A gets indices [0,2] and type B gets [1].
        // tPosList collects the matching position ids in the same order.
        for (int i = 0; i < posMarkList.size; i++)
        {
            tMark = posMarkList[i];
            tType = markRefsTTDict[tMark];
            tPosList.Add(markRefsPosDict[tMark]);

            TroopTypeRefsPosIndexDict[tType].Add(i);
        }

        Dictionary<int, ImportantStrategyPos> tStrategyPosDict = new Dictionary<int, ImportantStrategyPos>();
        // The LEFT layout uses the unrotated ids, which posRefsMTDict already covers.
        UpdateStrategyPosInfo(tPosList, markRefsPosDict, posRefsMTDict, tStrategyPosDict);

        // A missing key reads as null, and Convert.ToInt32 turns null into 0.
        MassingFinishedCount = System.Convert.ToInt32(options["massingFinishedCount"]);
        DismissCount = System.Convert.ToInt32(options["dismissCount"]);

        OrientationLevel = System.Convert.ToInt32(options["orientationLevel"]);
        ArrayList meshOrientation = options["meshOrientation"] as ArrayList;

        _info = new StrategyMapInfos();
        _info.StrategyPosList = tPosList;
        _info.StrategyPosDict = tStrategyPosDict;
        _info.Rows = baseRows;
        _info.Cols = baseCols;
        // meshOrientation holds one flag per orientation in the order LEFT, RIGHT, UP, DOWN; a
        // value of 1 sets isLeftMesh.
        _info.isLeftMesh = System.Convert.ToInt32(meshOrientation[0]) == 1;
        MapInfosDict.Add(StrategyOrientation.LEFT, _info);

        // Read as a 2x2 matrix, (-1,0,0,-1) negates both axes, a half turn. The UP and DOWN
        // entries below are quarter turns of opposite sign.
        _info = CreateStrategyMapInfos(baseCenterRow, baseCenterCol, baseRows, baseCols, posMarkList, markRefsPosDict, posRefsMTDict, System.Convert.ToInt32(meshOrientation[1]) == 1, -1, 0, 0, -1);
        MapInfosDict.Add(StrategyOrientation.RIGHT, _info);

        _info = CreateStrategyMapInfos(baseCenterRow, baseCenterCol, baseRows, baseCols, posMarkList, markRefsPosDict, posRefsMTDict, System.Convert.ToInt32(meshOrientation[2]) == 1, 0, -1, 1, 0);
        MapInfosDict.Add(StrategyOrientation.UP, _info);

        _info = CreateStrategyMapInfos(baseCenterRow, baseCenterCol, baseRows, baseCols, posMarkList, markRefsPosDict, posRefsMTDict, System.Convert.ToInt32(meshOrientation[3]) == 1, 0, 1, -1, 0);
        MapInfosDict.Add(StrategyOrientation.DOWN, _info);
        // 清除临时计算资源
        markRefsPosDict.Clear();
        posRefsMTDict.Clear();
        posMarkList.Release();
    }

    /// <summary>
    /// The order of this list defines the 1-based indices used by typeMap. Enum.Parse throws on a
    /// name that is not a TroopType member.
    /// </summary>
    void InitInfluenceTroopTypeList(Hashtable options)
    {
        InfluenceTroopTypeList = new MFList<TroopType>();

        ArrayList troopTypes = options["troopTypes"] as ArrayList;
        for (int i = 0; i < troopTypes.Count; i++)
        { 
            TroopType troopType = (TroopType)System.Enum.Parse(typeof(TroopType), troopTypes[i] as string);
            InfluenceTroopTypeList.Add(troopType);
        }
    }

    void InitAttrs(Hashtable options)
    {
        // Each flag is true only when the value is 1. A missing key converts from null to 0 and
        // reads as false.
        HasDefenceTacticalOperation = System.Convert.ToInt32(options["hasDefenceTacticalOperation"]) == 1;
        DefenceTacticalOperationInterval = HasDefenceTacticalOperation ? System.Convert.ToInt64(options["defenceTacticalOperationInterval"]) : 0;

        NeedResetAttackTick = System.Convert.ToInt32(options["needResetAttackTick"]) == 1;

        CanCharge = System.Convert.ToInt32(options["canCharge"]) == 1;

        TroopTypeRefsAttrAddInfosDict = new Dictionary<TroopType, AttrAddInfos>();
        Hashtable attrInfos = options["attrAdds"] as Hashtable;
        Hashtable info = null;
        for (int i = 0; i < InfluenceTroopTypeList.size; i++)
        {
            TroopType _type = InfluenceTroopTypeList[i];
            // Looks up the entry by the enum's name. A troop type with no entry hands null to
            // AttrAddInfos, which reads keys from it.
            info = attrInfos[_type.ToString()] as Hashtable;
            // A troop type listed twice in "troopTypes" makes this Add throw.
            TroopTypeRefsAttrAddInfosDict.Add(_type, new AttrAddInfos(info));
        }
        CMDPointCost = System.Convert.ToInt32(options["cmdPointCost"]);
        CMDPointCostAdd = System.Convert.ToInt32(options["cmdPointCostAdd"]);

        RelateEnvTroopType = TroopType.DEFAULT;
        // These two keys are optional and fall back to DEFAULT and false when absent.
        if (options.ContainsKey("relateEnvTroopType"))
        {
            RelateEnvTroopType = (TroopType)System.Enum.Parse(typeof(TroopType), options["relateEnvTroopType"] as string);
        }
        IgnoreEnvBanned = false;
        if (options.ContainsKey("ignoreEnvBanned"))
        {
            IgnoreEnvBanned = System.Convert.ToInt32(options["ignoreEnvBanned"]) == 1;
        }
    }
    /// <summary>
    /// Reads render settings, then registers NormalMaterial for this battle with one extra value
    /// per related player before reading the particle settings.
    /// </summary>
    void InitRendererInfos(Hashtable options, MFList<int> relatedPlayerIdList)
    {
        WarMatManager _WarMatManager = WarMatManager.Instance;

        StrategyObjType = (ObjType)System.Enum.Parse(typeof(ObjType), options["objType"] as string);

        ScaleX = System.Convert.ToSingle(options["scaleX"]);
        ScaleY = System.Convert.ToSingle(options["scaleY"]);

        NormalMesh = (WarMeshType)System.Enum.Parse(typeof(WarMeshType), options["normalMesh"] as string);
        NormalMaterial = (WarMatType)System.Enum.Parse(typeof(WarMatType), options["normalMaterial"] as string);

        MFList<int> tMatExtraInfoList = new MFList<int>();
        for (int i = 0; i < relatedPlayerIdList.size; i++)
        {
            // Each player id is offset by COLOR_ADDITIONAL_FACTOR, so player id 3 contributes
            // COLOR_ADDITIONAL_FACTOR + 3.
            tMatExtraInfoList.Add(ColorManager.COLOR_ADDITIONAL_FACTOR + relatedPlayerIdList[i]);
        }
        _WarMatManager.RegisterCurWarMatType(NormalMaterial, tMatExtraInfoList);

        BgParticlesPosList = new MFList<int>();
        // A missing list gives null, and reading Count then throws.
        ArrayList _bgParticlesPosList = options["bgParticlePos"] as ArrayList;
        for (int i = 0; i < _bgParticlesPosList.Count; i++)
        {
            BgParticlesPosList.Add(System.Convert.ToInt32(_bgParticlesPosList[i]));

        }
        BgParticle = (WarParticleType)System.Enum.Parse(typeof(WarParticleType), options["bgParticle"] as string);

        MassingEffectPosList = new MFList<int>();
        ArrayList _massingEffectPosList = options["massingEffectPos"] as ArrayList;
        for (int i = 0; i < _massingEffectPosList.Count; i++)
        {
            MassingEffectPosList.Add(System.Convert.ToInt32(_massingEffectPosList[i]));
        }
        MassingParticle = (WarParticleType)System.Enum.Parse(typeof(WarParticleType), options["massingParticle"] as string);
        MassingSuccessParticle = (WarParticleType)System.Enum.Parse(typeof(WarParticleType), options["massingSuccessParticle"] as string);
    }

    /// <summary>
    /// All five names are parsed before any registration, so an unknown name throws before any
    /// sound is registered.
    /// </summary>
    void LoadEffectSounds(Hashtable options)
    {
        MassingSound = (E2AudioType)System.Enum.Parse(typeof(E2AudioType), options["massingSound"] as string);
        MovingSound = (E2AudioType)System.Enum.Parse(typeof(E2AudioType), options["movingSound"] as string);
        ChargingSound = (E2AudioType)System.Enum.Parse(typeof(E2AudioType), options["chargingSound"] as string);
        MassSuccessSound = (E2AudioType)System.Enum.Parse(typeof(E2AudioType), options["massSuccessSound"] as string);
        DismissSound = (E2AudioType)System.Enum.Parse(typeof(E2AudioType), options["dismissSound"] as string);

        E2AudioController _e2AudioController = E2AudioController.Instance;
        _e2AudioController.RegisterWarEffectSounds(MassingSound);
        _e2AudioController.RegisterWarEffectSounds(MovingSound);
        _e2AudioController.RegisterWarEffectSounds(ChargingSound);
        _e2AudioController.RegisterWarEffectSounds(MassSuccessSound);
        _e2AudioController.RegisterWarEffectSounds(DismissSound);
    }

    public class StrategyRendererInfos
    {
        public WarMeshType MeshType;
        public WarMatType MatType;

    }

    /// <summary>
    /// There is one instance per orientation. StrategyPosList holds position ids in ascending mark
    /// order, StrategyPosDict is keyed by those ids, and Rows and Cols are the grid size after
    /// rotation.
    /// </summary>
    public class StrategyMapInfos { 
        public MFList<int> StrategyPosList;
        public Dictionary<int, ImportantStrategyPos> StrategyPosDict;
        public int Rows;
        public int Cols;
        public bool isLeftMesh;
    }

    /// <summary>
    /// Holds one attribute bonus set for normal state and one for charging, each filled by
    /// LoadDiffDatas from its own sub-table of the options passed in.
    /// </summary>
    public class AttrAddInfos
    {
        public TroopAttribute NormalTroopAttrAdd;
        public TroopAttribute ChargingTroopAttrAdd;
        public AttrAddInfos(Hashtable options)
        {
            NormalTroopAttrAdd = new TroopAttribute();
            NormalTroopAttrAdd.LoadDiffDatas(options["normalTroopAttrAdd"] as Hashtable);
            ChargingTroopAttrAdd = new TroopAttribute();
            ChargingTroopAttrAdd.LoadDiffDatas(options["chargingTroopAttrAdd"] as Hashtable);
        }
    }

    /// <summary>
    /// Being a struct, each copy carries its own id and MT coordinates, independent of the maps it
    /// was built from.
    /// </summary>
    public struct ImportantStrategyPos
    {
        public int PosId;
        public int MTRow;
        public int MTCol;
    }
}
