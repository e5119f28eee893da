/*
 * Builds typed parameter objects from loosely typed Hashtable option tables. GetParams reads the
 * "pType" entry, parses it against the private AIParamsType names and hands the same table to the
 * constructor of the matching nested class. That constructor reads only the keys it needs and
 * converts them with System.Convert. Numbers arrive boxed or as numeric strings, and flags arrive
 * as 0/1 integers that become bools. Lists arrive as ArrayLists and are copied into arrays or
 * MFLists, while troop and strategy types arrive as enum member names.
 */
using System;
using System.Collections;

public class AIParams : BehaviourParams
{
    public AIParams()
    {

    }

    /// <summary>
    /// If "pType" is missing or not a string, the cast gives null and Enum.Parse throws
    /// ArgumentNullException; an unknown name throws ArgumentException. A numeric string parses
    /// even when no member has that value, and then no branch matches and the method returns null.
    /// Each branch passes the whole table, so the chosen constructor simply ignores keys meant for
    /// other parameter kinds.
    /// </summary>
    public override object GetParams(Hashtable options)
    {
        AIParamsType pType = (AIParams.AIParamsType)(Enum.Parse(typeof(AIParams.AIParamsType), options["pType"] as string));
        if (pType == AIParamsType.INDEX)
        {
            return new Params_Index(options);
        }
        else if (pType == AIParamsType.INT_NUM)
        {
            return new Params_Int_Num(options);
        }
        else if (pType == AIParamsType.INT_ARRAY)
        {
            return new Params_Int_Array(options);
        }
        else if (pType == AIParamsType.MAP_POS)
        {
            return new Params_Map_Pos(options);
        }
        else if (pType == AIParamsType.MAP_RECT)
        {
            return new Params_Map_Rect(options);
        }
        else if (pType == AIParamsType.TICKS)
        {
            return new Params_Ticks(options);
        }
        else if (pType == AIParamsType.CHECK_TICKS)
        {
            return new Params_Check_Ticks(options);
        }
        else if (pType == AIParamsType.DEPLOY_TROOPS)
        {
            return new Params_Deploy_Troops(options);
        }
        else if (pType == AIParamsType.SEND_TROOPS_INTO_WAR)
        {
            return new Params_Send_Troops_Into_War(options);
        }
        else if (pType == AIParamsType.TROOPS_COUNT)
        {
            return new Params_Troops_Count(options);
        }
        else if (pType == AIParamsType.ENOUGH_TROOPS_IN_STRATEGIES)
        {
            return new Params_Enough_Troops_In_Strategies(options);
        }
        else if (pType == AIParamsType.WB_FOLLOW_TARGET)
        {
            return new Params_WB_Follow_Target(options);
        }
        else if (pType == AIParamsType.CREATE_STRATEGY)
        {
            return new Params_Create_Strategy(options);
        }
        else if (pType == AIParamsType.CREATE_STRATEGIES_GROUP)
        {
            return new Params_Create_Strategy_Group(options);
        }
        else if (pType == AIParamsType.REFORM_STRATEGY)
        {
            return new Params_Reform_Strategy(options);
        }
        else if (pType == AIParamsType.STRATEGY_MOVE)
        {
            return new Params_Strategy_Move(options);
        }
        else if (pType == AIParamsType.STRATEGY_MOVE_TO_TARGET)
        {
            return new Params_Strategy_Move_To_Target(options);
        }
        else if (pType == AIParamsType.STRATEGY_DANGEROUS)
        {
            return new Params_Strategy_Dangrous(options);
        }
        else if (pType == AIParamsType.STRATEGY_MOP_UP_RECT)
        {
            return new Params_Strategy_Mop_up_Rect(options);
        }
        else if (pType == AIParamsType.STRATEGY_FOLLOW_TARGET)
        {
            return new Params_Strategy_Follow_Target(options);
        }
        else if (pType == AIParamsType.STRATEGY_RECT_IS_DANGEROUS)
        {
            return new Params_Strategy_Rect_Is_Dangerous(options);
        }
        else if (pType == AIParamsType.SWAP_STRATEGY_INDEX)
        {
            return new Params_Swap_Strategy_Index(options);
        }
        else if (pType == AIParamsType.SITUATION_RECT_SCORE)
        {
            return new Params_Situation_Rect_Score(options);
        }
        return null;
    }

    public class Params_Index
    {
        public int Index;

        public Params_Index(Hashtable options)
        {
            // A missing key gives null, which Convert.ToInt32 turns into 0, so an absent "index"
            // reads as 0. A non-numeric string throws FormatException, and the same rules hold for
            // every integer read below.
            Index = System.Convert.ToInt32(options["index"]);
        }
    }

    public class Params_Int_Num
    { 
        public int IntNum;

        public Params_Int_Num(Hashtable options)
        {
            // The value comes from the key "int", so a table without it yields IntNum 0.
            IntNum = System.Convert.ToInt32(options["int"]);
        }
    }

    public class Params_Int_Array
    { 
        public int[] IntArray;
        public Params_Int_Array(Hashtable options)
        {
            // If "int_array" is absent or not an ArrayList, intArr is null and the Count access
            // throws. An empty list gives a zero-length array.
            ArrayList intArr = options["int_array"] as ArrayList;
            IntArray = new int[intArr.Count];
            for (int i = 0; i < intArr.Count; i++)
            {
                // Each element is converted on its own, so a list such as [3, "5"] becomes {3, 5}.
                IntArray[i] = System.Convert.ToInt32(intArr[i]);
            }
        }
    }

    public class Params_Map_Pos
    { 
        public int Row;
        public int Col;
        public Params_Map_Pos(Hashtable options)
        {
            // Row and col are read independently and are not checked against any map size here.
            Row = System.Convert.ToInt32(options["row"]);
            Col = System.Convert.ToInt32(options["col"]);
        }
    }

    public class Params_Map_Rect
    { 
        public int MinRow;
        public int MinCol;
        public int MaxRow;
        public int MaxCol;

        public Params_Map_Rect(Hashtable options)
        {
            // The four bounds are copied as given and nothing reorders them. A table with minRow 5
            // and maxRow 2 keeps those values unchanged.
            this.MinRow = System.Convert.ToInt32(options["minRow"]);
            this.MinCol = System.Convert.ToInt32(options["minCol"]);
            this.MaxRow = System.Convert.ToInt32(options["maxRow"]);
            this.MaxCol = System.Convert.ToInt32(options["maxCol"]);
        }
    }

    public class Params_Ticks
    { 
        public long Ticks;

        public Params_Ticks(Hashtable options)
        {
            // ToInt64 keeps tick counts larger than the int range intact.
            Ticks = System.Convert.ToInt64(options["ticks"]);
        }
    }

    public class Params_Check_Ticks
    { 
        public long Ticks;
        public bool IsGreaterThan;

        public Params_Check_Ticks(Hashtable options)
        {
            Ticks = System.Convert.ToInt64(options["ticks"]);
            // Only the integer 1 gives true; 0, 2 or a missing "greaterThan" key (read as 0) all
            // give false.
            IsGreaterThan = System.Convert.ToInt32(options["greaterThan"]) == 1;//转换成了布尔型
        }
    }

    public class Params_Deploy_Troops
    {
        public TroopType DeployTroopType;
        public int StartRow;
        public int StartCol;
        public MFList<MFList<bool>> DeployMap;

        public Params_Deploy_Troops(Hashtable options)
        {
            // "troopType" must be a TroopType member name. A non-string value becomes null through
            // the cast and makes Enum.Parse throw.
            DeployTroopType = (TroopType)(Enum.Parse(typeof(TroopType), options["troopType"] as string));
            StartRow = System.Convert.ToInt32(options["startRow"]);
            StartCol = System.Convert.ToInt32(options["startCol"]);

            DeployMap = new MFList<MFList<bool>>();
            // "map" is a list of rows, each a list of 0/1 values, and each row keeps its own
            // length, so a ragged map stays ragged. For example, [[1,0],[0,1,1]] becomes rows
            // {true,false} and {false,true,true}. A missing map, or a row that is not an
            // ArrayList, throws at its Count.
            ArrayList mapRows = options["map"] as ArrayList;
            ArrayList rowArr = null;
            MFList<bool> rowList = null;
            for (int i = 0; i < mapRows.Count; i++)
            {
                rowArr = mapRows[i] as ArrayList;
                // A new row list is created on every pass, so each row added to DeployMap is a
                // separate list.
                rowList = new MFList<bool>();
                for (int j = 0; j < rowArr.Count; j++)
                {
                    rowList.Add(System.Convert.ToInt32(rowArr[j]) == 1);
                }
                DeployMap.Add(rowList);
            }
        }
    }

    public class Params_Send_Troops_Into_War
    {
        public TroopType SendTroopType;
        public int Units;
        public int StartRow;
        public int EndRow;
        public bool IgnoreSpace;

        public Params_Send_Troops_Into_War(Hashtable options)
        {
            SendTroopType = (TroopType)(Enum.Parse(typeof(TroopType), options["troopType"] as string));
            Units = System.Convert.ToInt32(options["units"]);
            // -1 marks an absent row bound. With {startRow: 2}, StartRow is 2 and EndRow is -1.
            // With neither key, StartRow is -1 and EndRow keeps its default 0. When startRow is
            // absent, "endRow" is not read even if present.
            if (options.ContainsKey("startRow"))
            {
                StartRow = System.Convert.ToInt32(options["startRow"]);
                if (options.ContainsKey("endRow"))
                {
                    EndRow = System.Convert.ToInt32(options["endRow"]);
                }
                else
                {
                    EndRow = -1;
                }
            }
            else
            {
                StartRow = -1;
            }
            // Same 0/1 rule as the other flags, so only 1 turns ignoreSpace on.
            IgnoreSpace = System.Convert.ToInt32(options["ignoreSpace"]) == 1;
        }
    }

    public class Params_Troops_Count
    {
        public TroopType MTroopType;
        public int Count;

        public Params_Troops_Count(Hashtable options)
        {
            // The troop type here is read from "type", not from "troopType" as in the deploy and
            // send classes.
            MTroopType = (TroopType)(Enum.Parse(typeof(TroopType), options["type"] as string));
            Count = System.Convert.ToInt32(options["count"]);
        }
    }

    public class Params_Enough_Troops_In_Strategies
    {
        public int[] IndexArray;
        public int TroopsCount;
        public Params_Enough_Troops_In_Strategies(Hashtable options)
        {
            // Copied the same way as Params_Int_Array but from "index_array". A missing list
            // throws at Count.
            ArrayList indexArr = options["index_array"] as ArrayList;
            IndexArray = new int[indexArr.Count];
            for (int i = 0; i < indexArr.Count; i++)
            {
                IndexArray[i] = System.Convert.ToInt32(indexArr[i]);
            }
            // The unit threshold sits beside the list under "troopsCount" and reads as 0 when
            // absent.
            TroopsCount = System.Convert.ToInt32(options["troopsCount"]);
        }
    }

    public class Params_WB_Follow_Target
    {
        public int StrategyIndex;
        public int RowOffset;
        public int ColOffset;

        public Params_WB_Follow_Target(Hashtable options)
        {
            // The strategy is named by "strategyIndex" here, whereas the strategy move classes
            // read "index".
            StrategyIndex = System.Convert.ToInt32(options["strategyIndex"]);
            RowOffset = System.Convert.ToInt32(options["rowOffset"]);
            ColOffset = System.Convert.ToInt32(options["colOffset"]);
        }
    }

    public class Params_Create_Strategy
    {
        public StrategyType CreateStrategyType;
        public Hashtable StrategyInfos;
        public Params_Create_Strategy(Hashtable options)
        {
            // The full options table is kept by reference, including "pType" and "type". Any
            // strategy-specific keys travel with it without being read here.
            CreateStrategyType = (StrategyType)(Enum.Parse(typeof(StrategyType), options["type"] as string));
            StrategyInfos = options;
        }
    }

    /// <summary>
    /// Pairs one parsed strategy type with the table it was parsed from, and serves as the element
    /// type of a group.
    /// </summary>
    public struct CreateStrategyInfosStruct
    {
        public StrategyType CreateStrategyType;
        public Hashtable StrategyInfos;
    }

    public class Params_Create_Strategy_Group
    {
        public MFList<CreateStrategyInfosStruct> CreateStrategyInfos; 

        public Params_Create_Strategy_Group(Hashtable options)
        {
            // Each entry in "infos" must be a Hashtable with a "type" naming a StrategyType; a
            // wrong entry makes infoTable null and throws.
            ArrayList infoArr = options["infos"] as ArrayList;
            // Entries are added in list order, so element i of CreateStrategyInfos matches entry i
            // of "infos". An empty list gives an empty group.
            CreateStrategyInfos = new MFList<CreateStrategyInfosStruct>();
            Hashtable infoTable = null;
            CreateStrategyInfosStruct infosStruct;
            for (int i = 0; i < infoArr.Count; i++)
            {
                infosStruct = new CreateStrategyInfosStruct();
                infoTable = infoArr[i] as Hashtable;
                infosStruct.CreateStrategyType = (StrategyType)(Enum.Parse(typeof(StrategyType), infoTable["type"] as string));
                // The entry's own table is kept, just as Params_Create_Strategy keeps its options.
                infosStruct.StrategyInfos = infoTable;
                CreateStrategyInfos.Add(infosStruct);
            }
        }
    }

    public class Params_Reform_Strategy
    {
        public int Index;
        public StrategyType ReformStrategyType;
        public Hashtable StrategyInfos;
        public Params_Reform_Strategy(Hashtable options)
        {
            // Reform needs both the target slot, read from "index", and the new type from "type";
            // the whole table is kept as with creation.
            Index = System.Convert.ToInt32(options["index"]);
            ReformStrategyType = (StrategyType)(Enum.Parse(typeof(StrategyType), options["type"] as string));
            StrategyInfos = options;
        }
    }

    public class Params_Strategy_Move
    {
        public int RowOffset;
        public int ColOffset;
        public int StrategyIndex;

        public Params_Strategy_Move(Hashtable options)
        {
            // Offsets are plain integers and may be negative. A missing offset reads as 0, so that
            // axis stays unchanged.
            RowOffset = System.Convert.ToInt32(options["rowOffset"]);
            ColOffset = System.Convert.ToInt32(options["colOffset"]);
            StrategyIndex = System.Convert.ToInt32(options["index"]);
        }
    }

    public class Params_Strategy_Move_To_Target
    {
        public int Row;
        public int Col;
        public int StrategyIndex;

        public Params_Strategy_Move_To_Target(Hashtable options)
        {
            // Unlike Params_Strategy_Move, these are absolute row and column values, not offsets.
            Row = System.Convert.ToInt32(options["row"]);
            Col = System.Convert.ToInt32(options["col"]);
            StrategyIndex = System.Convert.ToInt32(options["index"]);
        }
    }

    public class Params_Strategy_Dangrous
    {
        public int DangrousCount;
        public int StrategyIndex;

        public Params_Strategy_Dangrous(Hashtable options)
        {
            // The count is read from the key "dangerous", not "dangerousCount" as in
            // Params_Strategy_Rect_Is_Dangerous.
            DangrousCount = System.Convert.ToInt32(options["dangerous"]);
            StrategyIndex = System.Convert.ToInt32(options["index"]);
        }
    }

    public class Params_Strategy_Mop_up_Rect
    {
        public int MinRow;
        public int MinCol;
        public int MaxRow;
        public int MaxCol;
        public int Index;

        public Params_Strategy_Mop_up_Rect(Hashtable options)
        {
            // Same four bound keys as Params_Map_Rect plus "index", with no reordering of the
            // bounds.
            MinRow = System.Convert.ToInt32(options["minRow"]);
            MinCol = System.Convert.ToInt32(options["minCol"]);
            MaxRow = System.Convert.ToInt32(options["maxRow"]);
            MaxCol = System.Convert.ToInt32(options["maxCol"]);
            Index = System.Convert.ToInt32(options["index"]);
        }
    }

    public class Params_Strategy_Follow_Target
    {
        public int FollowingIndex;
        public int FollowedIndex;
        public int RowOffset;
        public int ColOffset;

        public Params_Strategy_Follow_Target(Hashtable options)
        {
            // Two strategy indexes are read, one that follows and one that is followed, along with
            // the offset kept from the followed one. Equal indexes are not rejected here.
            FollowingIndex = System.Convert.ToInt32(options["followingIndex"]);
            FollowedIndex = System.Convert.ToInt32(options["followedIndex"]);
            RowOffset = System.Convert.ToInt32(options["rowOffset"]);
            ColOffset = System.Convert.ToInt32(options["colOffset"]);
        }
    }

    public class Params_Strategy_Rect_Is_Dangerous
    {
        public int StrategyIndex;
        public int MinRow;
        public int MinCol;
        public int MaxRow;
        public int MaxCol;
        public int DangerousCount;

        public Params_Strategy_Rect_Is_Dangerous(Hashtable options)
        {
            // Six independent keys, each reading as 0 when missing.
            StrategyIndex = System.Convert.ToInt32(options["index"]);
            MinRow = System.Convert.ToInt32(options["minRow"]);
            MinCol = System.Convert.ToInt32(options["minCol"]);
            MaxRow = System.Convert.ToInt32(options["maxRow"]);
            MaxCol = System.Convert.ToInt32(options["maxCol"]);
            DangerousCount = System.Convert.ToInt32(options["dangerousCount"]);
        }
    }

    public class Params_Swap_Strategy_Index
    {
        public int Index_1;
        public int Index_2;

        public Params_Swap_Strategy_Index(Hashtable options)
        {
            // Both indexes are read separately, and the same value twice is accepted.
            Index_1 = System.Convert.ToInt32(options["index_1"]);
            Index_2 = System.Convert.ToInt32(options["index_2"]);
        }
    }

    public class Params_Situation_Rect_Score
    {
        public int SituationRow;
        public int SituationCol;
        public int Score;
        public bool isGreaterThan;
        public Params_Situation_Rect_Score(Hashtable options)
        {
            // The position keys are "row" and "col", the same names Params_Map_Pos uses.
            SituationRow = System.Convert.ToInt32(options["row"]);
            SituationCol = System.Convert.ToInt32(options["col"]);
            Score = System.Convert.ToInt32(options["score"]);
            // Same 0/1 rule as "greaterThan" in Params_Check_Ticks.
            isGreaterThan = System.Convert.ToInt32(options["greaterThan"]) == 1;
        }
    }

    /// <summary>
    /// Member names are the exact strings expected in "pType". The enum is private, so callers
    /// outside this class can name a kind only by string.
    /// </summary>
    private enum AIParamsType
    {
        INDEX,//index，平时用于存储index索引
        INT_NUM,//用于存储不确定的整型数值
        INT_ARRAY,//用于存储不确定个数的整型数组
        MAP_POS,//地图格子位置标识,@params: Params_Map_Pos
        MAP_RECT,//地图格子矩形区域,@params: Params_Map_Rect
        TICKS,//记录ticks,@params: Params_Ticks
        CHECK_TICKS,//检查ticks是否大于某指定值,@params: Params_Check_Ticks
        DEPLOY_TROOPS,//地图放置战争基地,@params: Params_Deploy_Troops
        SEND_TROOPS_INTO_WAR,//调派棋子,@params: Params_Send_Troops_Into_War
        TROOPS_COUNT,//判断棋子数量是否到达进入战场的阈值,@params: Params_Troops_Count
        ENOUGH_TROOPS_IN_STRATEGIES,//检查当前战略组棋子数量是否大于给定单位数值,@params: Params_Enough_Troops_In_Strategies
        WB_FOLLOW_TARGET,//战争基地跟踪目标点，@params: Params_WB_Follow_Target
        CREATE_STRATEGY,//从空闲队列中取出一个空闲的战略点,@params: Params_Create_Strategy
        CREATE_STRATEGIES_GROUP,//从空闲队列中取出一个战略组,@params: Params_Create_Strategy_Group
        REFORM_STRATEGY,//从指定战略点获得编组战术点所需的复位参数信息,@params: Params_Reform_Strategy
        STRATEGY_MOVE,//战略点根据偏移量移动,@params: Params_Strategy_Move
        STRATEGY_MOVE_TO_TARGET,//战略点移动到指定位置,@params: Params_Strategy_Move_To_Target
        STRATEGY_DANGEROUS,//根据危险度重新设置战略组位置,@params: Params_Strategy_Dangrous
        STRATEGY_MOP_UP_RECT,//战略点计算清扫格子区域所需移动方向,@params: Params_Strategy_Mop_up_Rect
        STRATEGY_FOLLOW_TARGET,//战略点跟随目标点,@params: Params_Strategy_Follow_Target
        STRATEGY_RECT_IS_DANGEROUS,//检查战略组是否处于危险格子区域内,@params: Params_Strategy_Rect_Is_Dangerous
        SWAP_STRATEGY_INDEX,//调换两个战略点之间的优先级
        SITUATION_RECT_SCORE,//获取上个阶段指定位置矩形的得分
    }
}
