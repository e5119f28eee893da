/*
 * Keeps the troops of both sides of a war. It loads per-type troop data and an attack map from
 * Resources, creates troops from a pool of reusable Troop objects, tracks them by id and by side,
 * and drives their per-frame and per-tick updates. Troop types must be registered through
 * RegisterTroopType before Reset, because Reset loads data only for types in TroopTypeList and
 * builds per-type counters from the two side lists. Creating a troop adds its battle space and its
 * free and active counts, and DestroyTroop subtracts them again. Clear drops what Reset built and
 * empties the registered type lists, so the next war must register its types again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TroopsManager : WarItem
{
	private const string TROOP_DATA_PATH = "DB/TroopDatas/";
	private const string TROOP_ATTACK_MAP_PATH = "DB/TroopDatas/AttackMap";
	
	/// <summary>
	/// Every type registered for any side, in order of first registration; Reset loads one
	/// TroopData per entry.
	/// </summary>
	public MFList<TroopType> TroopTypeList;
	public MFList<TroopType> PlayerTroopTypeList;
	public MFList<TroopType> OpponentTroopTypeList;
	
	/// <summary>
	/// Filled in Reset; a type with no data asset has no entry, so lookups for it in CreateTroop or
	/// GetBattleSpaceByTroopType throw KeyNotFoundException.
	/// </summary>
	private Dictionary<TroopType, TroopData> troopDataDict;
	private const int FIRST_ALLOCATE_TROOP_INSTANCES_COUNT = 300;
	/// <summary>
	/// Pool of idle Troop objects: Reset fills it with 300, BorrowTroopInstance pops from it, and
	/// ReturnTroopInstance pushes back.
	/// </summary>
	private MFList<Troop> troopInstances;
	private const int DEFAULT_ALLOCATE_TROOPS = 10;
	/// <summary>
	/// Reset sets this to 1 and each created troop takes the next value added to
	/// WarIdManager.TROOP_BASE_ID, so the first id of a war is TROOP_BASE_ID + 1.
	/// </summary>
	private int nextTroopId;

	/// <summary>
	/// Cap on a side's total battle space, set by SetupMaxTroopsPerSide and checked by CreateTroop
	/// unless ignoreSpace is true.
	/// </summary>
	private int maxBattleSpacePerSide;
	
	/// <summary>
	/// Live troops per side; the update, tick and retreat loops walk these lists, and DestroyTroop
	/// removes from them.
	/// </summary>
	private MFList<Troop> inWarPlayerTroops;
	private MFList<Troop> inWarOpponentTroops;
	
	/// <summary>
	/// Sum of BattleSpace over the side's created troops that are not yet destroyed.
	/// </summary>
	private int playerTotalSpace;
	private int opponentTotalSpace;

	/// <summary>
	/// Raised on creation and by IncreaseFreeTroopsCount, lowered by DecreaseFreeTroopCount and on
	/// destroy.
	/// </summary>
	private int playerFreeTroopsCount;
	private int opponentFreeTroopsCount;

	/// <summary>
	/// Raised on creation and lowered only by DestroyTroop.
	/// </summary>
	private int playerActiveTroopsCount;
	private int opponentActiveTroopsCount;
	
	/// <summary>
	/// Per-type counters whose keys are exactly the types on that side's list when Reset ran; any
	/// other type throws on lookup.
	/// </summary>
	private Dictionary<TroopType, int> playerFreeTroopsCountDict;
	private Dictionary<TroopType, int> opponentFreeTroopsCountDict;
	private Dictionary<TroopType, int> playerActiveTroopsCountDict;
	private Dictionary<TroopType, int> opponentActiveTroopsCountDict;
	
	public PotencialMap TroopAttackMap;
	
	/// <summary>
	/// Id lookup for live troops; DestroyTroop treats absence here as already destroyed, so a
	/// second destroy of the same troop does nothing.
	/// </summary>
	private Dictionary<int, Troop> troopsDict;
	/// <summary>
	/// Troops passed to RegisterDyingTroop; they stay in the side lists until ClearDyingTroops
	/// destroys them.
	/// </summary>
	private MFList<Troop> dyingTroopsList;
	
	/// <summary>
	/// For each registered type, the distinct player ids that registered it; the list is handed to
	/// that type's TroopData.
	/// </summary>
	private Dictionary<TroopType, MFList<int>> troopTypeRefsPlayerIdDict;
	
	/// <summary>
	/// Set to 0 by Reset only in DEFENCE_WAVES wars; IncreaseAIWaves raises it up to
	/// totalAIOpponentWaves.
	/// </summary>
	private int curAIOpponentWaves;

	private int totalAIOpponentWaves;
	
	/// <summary>
	/// key: orientation from GetOrientationKey (row direction * 10 + col direction); 0 is default
	/// </summary>
	public Dictionary<int, MFList<WarUtils.WarPos>> MovementCheckPointListDict;

	/// <summary>
	/// All eight neighbour offsets in a shuffled order, rebuilt on each Reset.
	/// </summary>
	public MFList<WarUtils.WarPos> EvacuationCheckPointList;
	
	/// <summary>
	/// Taken from WarManager in Reset; supplies the row bounds and entrance column that CreateTroop
	/// uses.
	/// </summary>
	private WarScene curWarScene;
	
	/// <summary>
	/// Private so only Instance creates the object; the type lists are allocated here rather than
	/// in Reset so types can be registered before the first Reset.
	/// </summary>
	private TroopsManager()
	{
		TroopTypeList = new MFList<TroopType>();
		troopTypeRefsPlayerIdDict = new Dictionary<TroopType, MFList<int>>();
	
		PlayerTroopTypeList = new MFList<TroopType>();
		OpponentTroopTypeList = new MFList<TroopType>();
	}
	
    public int PlayerTotalSpace
    {
    	get
    	{
    		return playerTotalSpace;
    	}
    }
    
    public int OpponentTotalSpace
    {
    	get
    	{
    		return opponentTotalSpace;
    	}
    }
	
	public int MaxBattleSpacePerSide
	{
		get
		{
			return maxBattleSpacePerSide;
		}
	}
	
	public int PlayerFreeTroopsCount
    {
    	get
    	{
    		return playerFreeTroopsCount;
    	}
    }
    
    public int OpponentFreeTroopsCount
    {
    	get
    	{
    		return opponentFreeTroopsCount;
    	}
    }
    
    public int PlayerActiveTroopsCount
    {
    	get
    	{
    		return playerActiveTroopsCount;
    	}
    }
    
    public int OpponentActiveTroopsCount
    {
    	get
    	{
    		return opponentActiveTroopsCount;
    	}
    }
    
    public int CurAIOpponentWaves
    {
    	get
    	{
    		return curAIOpponentWaves;
    	}
    }
    
    public int TotalAIOpponentWaves
    {
    	get
    	{
    		return totalAIOpponentWaves;
    	}
    }
    
    #region instances
	private static TroopsManager instance;
	/// <summary>
	/// Creates the single instance on first access; that same object then serves every war through
	/// Reset and Clear.
	/// </summary>
	public static TroopsManager Instance
	{
		get
		{
			if(instance == null)
			{
				instance = new TroopsManager();
			}
			return instance;
		}
	}
	
	private void PrepareTroopInstances()
	{
		for(int i = 0; i < FIRST_ALLOCATE_TROOP_INSTANCES_COUNT; ++i)
		{
			troopInstances.Add(new Troop());
		}
	}
	
	private void AllocateMoreTroopInstances()
	{
		for(int i = 0; i < DEFAULT_ALLOCATE_TROOPS; ++i)
		{
			troopInstances.Add(new Troop());
		}
	}
	
	/// <summary>
	/// When the pool is empty, 10 new troops are added first, so Pop always has one; e.g. the 301st
	/// borrow with no returns grows the pool to 10, takes one and leaves 9.
	/// </summary>
	private Troop BorrowTroopInstance()
	{
		if(troopInstances.size == 0)
		{
			this.AllocateMoreTroopInstances();
		}
		return troopInstances.Pop();
	}

	/// <summary>
	/// Pushes the troop back for reuse; DestroyTroop calls Dead on it first.
	/// </summary>
	private void ReturnTroopInstance(Troop troop)
	{
		troopInstances.Add(troop);
	}
	#endregion
	
	/// <summary>
	/// Builds neighbour-offset lists keyed by GetOrientationKey (row direction * 10 + column
	/// direction). Each list starts with the offset matching its key's direction, e.g. key 11 (row
	/// +1, col +1) starts with (1, 1). Straight keys get five offsets and diagonal keys three.
	/// </summary>
	private void ResetTroopMovementCheckPointListSet()
	{
		this.MovementCheckPointListDict = new Dictionary<int, MFList<WarUtils.WarPos>>();
		
		MFList<WarUtils.WarPos> checkPointList = null;
		
		//||
		checkPointList = new MFList<WarUtils.WarPos>();
		checkPointList.Add(new WarUtils.WarPos(0, -1));
		checkPointList.Add(new WarUtils.WarPos(1, -1));
		checkPointList.Add(new WarUtils.WarPos(-1, -1));
		checkPointList.Add(new WarUtils.WarPos(1, 0));
		checkPointList.Add(new WarUtils.WarPos(-1, 0));
		// Key -1 is row 0 and column -1: the step along the key's direction, its two diagonals,
		// then the two sideways steps.
		this.MovementCheckPointListDict.Add(-1, checkPointList);
		
		//\
		checkPointList = new MFList<WarUtils.WarPos>();
		checkPointList.Add(new WarUtils.WarPos(-1, -1));
		checkPointList.Add(new WarUtils.WarPos(0, -1));
		checkPointList.Add(new WarUtils.WarPos(-1, 0));
		// Key -11 is row -1 and column -1: the diagonal, then its two axis parts.
		this.MovementCheckPointListDict.Add(-11, checkPointList);
		
		//=
		checkPointList = new MFList<WarUtils.WarPos>();
		checkPointList.Add(new WarUtils.WarPos(-1, 0));
		checkPointList.Add(new WarUtils.WarPos(-1, -1));
		checkPointList.Add(new WarUtils.WarPos(-1, 1));
		checkPointList.Add(new WarUtils.WarPos(0, -1));
		checkPointList.Add(new WarUtils.WarPos(0, 1));
		this.MovementCheckPointListDict.Add(-10, checkPointList);
		
		///
		checkPointList = new MFList<WarUtils.WarPos>();
		checkPointList.Add(new WarUtils.WarPos(-1, 1));
		checkPointList.Add(new WarUtils.WarPos(-1, 0));
		checkPointList.Add(new WarUtils.WarPos(0, 1));
		this.MovementCheckPointListDict.Add(-9, checkPointList);
		
		//||
		checkPointList = new MFList<WarUtils.WarPos>();
		checkPointList.Add(new WarUtils.WarPos(0, 1));
		checkPointList.Add(new WarUtils.WarPos(-1, 1));
		checkPointList.Add(new WarUtils.WarPos(1, 1));
		checkPointList.Add(new WarUtils.WarPos(-1, 0));
		checkPointList.Add(new WarUtils.WarPos(1, 0));
		this.MovementCheckPointListDict.Add(1, checkPointList);
		
		//\
		checkPointList = new MFList<WarUtils.WarPos>();
		checkPointList.Add(new WarUtils.WarPos(1, 1));
		checkPointList.Add(new WarUtils.WarPos(0, 1));
		checkPointList.Add(new WarUtils.WarPos(1, 0));
		this.MovementCheckPointListDict.Add(11, checkPointList);
		
		//=
		checkPointList = new MFList<WarUtils.WarPos>();
		checkPointList.Add(new WarUtils.WarPos(1, 0));
		checkPointList.Add(new WarUtils.WarPos(1, 1));
		checkPointList.Add(new WarUtils.WarPos(1, -1));
		checkPointList.Add(new WarUtils.WarPos(0, 1));
		checkPointList.Add(new WarUtils.WarPos(0, -1));
		this.MovementCheckPointListDict.Add(10, checkPointList);
		
		///
		checkPointList = new MFList<WarUtils.WarPos>();
		checkPointList.Add(new WarUtils.WarPos(1, -1));
		checkPointList.Add(new WarUtils.WarPos(1, 0));
		checkPointList.Add(new WarUtils.WarPos(0, -1));
		this.MovementCheckPointListDict.Add(9, checkPointList);
		
		//default
		checkPointList = new MFList<WarUtils.WarPos>();
		// GetOrientationKey returns 0 only when the two positions are equal, so this list holds
		// all eight neighbours.
		checkPointList.Add(new WarUtils.WarPos(-1, -1));
		checkPointList.Add(new WarUtils.WarPos(-1, 0));
		checkPointList.Add(new WarUtils.WarPos(-1, 1));
		checkPointList.Add(new WarUtils.WarPos(0, 1));
		checkPointList.Add(new WarUtils.WarPos(1, 1));
		checkPointList.Add(new WarUtils.WarPos(1, 0));
		checkPointList.Add(new WarUtils.WarPos(1, -1));
		checkPointList.Add(new WarUtils.WarPos(0, -1));
		// The shuffle runs here only, once per Reset, so every lookup during one war sees the same
		// order.
		checkPointList.Shuffle();
		this.MovementCheckPointListDict.Add(0, checkPointList);
		
		
		this.EvacuationCheckPointList = new MFList<WarUtils.WarPos>();
		this.EvacuationCheckPointList.Add(new WarUtils.WarPos(-1, -1));
		this.EvacuationCheckPointList.Add(new WarUtils.WarPos(-1, 0));
		this.EvacuationCheckPointList.Add(new WarUtils.WarPos(-1, 1));
		this.EvacuationCheckPointList.Add(new WarUtils.WarPos(0, 1));
		this.EvacuationCheckPointList.Add(new WarUtils.WarPos(1, 1));
		this.EvacuationCheckPointList.Add(new WarUtils.WarPos(1, 0));
		this.EvacuationCheckPointList.Add(new WarUtils.WarPos(1, -1));
		this.EvacuationCheckPointList.Add(new WarUtils.WarPos(0, -1));
		this.EvacuationCheckPointList.Shuffle();
	}
	
	private void ResetTroopAttackMap()
	{
		// The attack-map asset must exist at this path, and its JSON top level decodes to a
		// Hashtable.
		Hashtable hashtable = MiniJSON.JsonDecode(Resources.Load<TextAsset>(TROOP_ATTACK_MAP_PATH).text) as Hashtable;
		// The map is built with the same id base that troop ids are offset from.
		this.TroopAttackMap = PotencialMap.CreateMapByHashtable(WarIdManager.TROOP_BASE_ID, hashtable);
	}
	
	/// <summary>
	/// Loads one TroopData per registered type, leaving out types without an asset. It then
	/// registers the star-tip particle material and the four troop live-bar materials with
	/// WarMatManager for the current war.
	/// </summary>
	private void ResetTroopDatas()
	{
		this.troopDataDict = new Dictionary<TroopType, TroopData>();
		
		TroopType troopType;
		for(int i = 0; i < this.TroopTypeList.size; ++i)
		{
			troopType = this.TroopTypeList[i];
			TroopData troopData = this.LoadTroopDataByType(troopType);
			if(troopData != null)
			{
				this.troopDataDict.Add(troopType, troopData);
			}
		}
		
		WarMatManager warMatManager = WarMatManager.Instance;
		MFList<int> everyPlayerIdsList = new MFList<int>();
		everyPlayerIdsList.Add(-2);
		warMatManager.RegisterCurWarMatType(WarMatType.STAR_TIPS_PARTICLE_MAT, everyPlayerIdsList);
		warMatManager.RegisterCurWarMatType(WarMatType.LIVEBAR_TROOP_LEVEL_0, everyPlayerIdsList);
		warMatManager.RegisterCurWarMatType(WarMatType.LIVEBAR_TROOP_LEVEL_1, everyPlayerIdsList);
		warMatManager.RegisterCurWarMatType(WarMatType.LIVEBAR_TROOP_LEVEL_2, everyPlayerIdsList);
		warMatManager.RegisterCurWarMatType(WarMatType.LIVEBAR_TROOP_LEVEL_3, everyPlayerIdsList);
	}
	
	/// <summary>
	/// The asset path is TROOP_DATA_PATH plus the enum name; returns null when no such asset
	/// exists. The type must already be in troopTypeRefsPlayerIdDict, which RegisterTroopType
	/// guarantees for listed types.
	/// </summary>
	private TroopData LoadTroopDataByType(TroopType troopType)
	{
		TextAsset troopDataAsset = Resources.Load(TROOP_DATA_PATH + troopType.ToString()) as TextAsset;
		if(troopDataAsset == null)
		{
			return null;
		}
		
		Hashtable hashtable = MiniJSON.JsonDecode(troopDataAsset.text) as Hashtable;
		TroopData troopData = new TroopData(troopType, hashtable, this.troopTypeRefsPlayerIdDict[troopType]);
		return troopData;
	}
	
	/// <summary>
	/// Zeroes all side totals and gives every type on each side's list a zero free and active
	/// counter; types registered after this call get no counter.
	/// </summary>
	private void ResetStatisticsDatas()
	{
		this.playerTotalSpace = 0;
		this.opponentTotalSpace = 0;
		
		this.playerActiveTroopsCount = 0;
		this.opponentActiveTroopsCount = 0;
		
		this.playerFreeTroopsCount = 0;
		this.opponentFreeTroopsCount = 0;
		
		this.playerFreeTroopsCountDict = new Dictionary<TroopType, int>();
		this.playerActiveTroopsCountDict = new Dictionary<TroopType, int>();
		
		TroopType troopType;
		for(int i = 0; i < this.PlayerTroopTypeList.size; ++i)
		{
			troopType = this.PlayerTroopTypeList[i];
			this.playerFreeTroopsCountDict.Add(troopType, 0);
			this.playerActiveTroopsCountDict.Add(troopType, 0);
		}
		
		this.opponentFreeTroopsCountDict = new Dictionary<TroopType, int>();
		this.opponentActiveTroopsCountDict = new Dictionary<TroopType, int>();	
		for(int i = 0; i < this.OpponentTroopTypeList.size; ++i)
		{
			troopType = this.OpponentTroopTypeList[i];
			this.opponentFreeTroopsCountDict.Add(troopType, 0);
			this.opponentActiveTroopsCountDict.Add(troopType, 0);
		}
	}
	
	/// <summary>
	/// Undoes creation for one troop. It subtracts the troop's space, removes one from the side's
	/// free and active totals and from its per-type counts, drops the troop from its side list and
	/// the id map, and calls Dead. It returns early when the id is no longer mapped, so a troop is
	/// destroyed at most once.
	/// </summary>
	private void DestroyTroop(Troop troop)
	{
		int id = troop.Id;
		if(!this.troopsDict.ContainsKey(id))
		{
			return;
		}
		
		int battleSpace = troop.BattleSpace;
		if(troop.IsPlayer)
		{
			this.inWarPlayerTroops.FastRemove(troop);
			this.playerTotalSpace -= battleSpace;
			--this.playerFreeTroopsCount;
			--this.playerActiveTroopsCount;
			
			this.playerFreeTroopsCountDict[troop.MTroopType] -= 1;
			this.playerActiveTroopsCountDict[troop.MTroopType] -= 1;
		}
		else
		{
			this.inWarOpponentTroops.FastRemove(troop);
			this.opponentTotalSpace -= battleSpace;
			--this.opponentFreeTroopsCount;
			--this.opponentActiveTroopsCount;
			
			this.opponentFreeTroopsCountDict[troop.MTroopType] -= 1;
			this.opponentActiveTroopsCountDict[troop.MTroopType] -= 1;
		}
		this.troopsDict.Remove(id);
		
		troop.Dead();
		
		// Troop_NotMove and Troop_RelateEnv objects are built with new in CreateAndDeployTroops
		// rather than borrowed, so they are not pushed into the pool.
		if(troop is Troop_NotMove || troop is Troop_RelateEnv)
		{
		}
		else
		{	
			this.ReturnTroopInstance(troop);
		}
	}
	
	/// <summary>
	/// Player troops are updated before opponent troops every frame.
	/// </summary>
	private void UpdateTroops_PerFrame()
	{
		for(int i = 0; i < this.inWarPlayerTroops.size; ++i)
		{
			this.inWarPlayerTroops[i].Update_OnWarUpdate();
		}
		
		for(int i = 0; i < this.inWarOpponentTroops.size; ++i)
		{
			this.inWarOpponentTroops[i].Update_OnWarUpdate();
		}
	}
	
	//logic method
	public void RegisterTroopType(TroopType troopType, bool isPlayer, int playerId)
	{
		MFList<int> playerIdsList = null;
		
		if(!this.troopTypeRefsPlayerIdDict.ContainsKey(troopType))
		{
			this.TroopTypeList.Add(troopType);
			
			playerIdsList = new MFList<int>();
			playerIdsList.Add(playerId);
			
			this.troopTypeRefsPlayerIdDict.Add(troopType, playerIdsList);
		}
		else
		{
			playerIdsList = this.troopTypeRefsPlayerIdDict[troopType];
			if(!playerIdsList.Contains(playerId))
			{
				playerIdsList.Add(playerId);
			}
		}
		
		if(isPlayer && !this.PlayerTroopTypeList.Contains(troopType))
		{
			this.PlayerTroopTypeList.Add(troopType);
		}
		else if(!isPlayer && !this.OpponentTroopTypeList.Contains(troopType))
		{
			this.OpponentTroopTypeList.Add(troopType);
		}
	}
	
	/// <summary>
	/// Stored as given; CreateTroop and CheckHaveEnoughBattleSpace compare side totals against it.
	/// </summary>
	public void SetupMaxTroopsPerSide(int maxBattleSpacePerSide)
	{
		this.maxBattleSpacePerSide = maxBattleSpacePerSide;
	}
	
	public int GetBattleSpaceByTroopType(TroopType troopType)
	{
		return this.troopDataDict[troopType].BattleSpace;
	}
	
	/// <summary>
	/// Iterates backward and relies on DestroyTroop skipping troops already gone, so a troop
	/// registered twice is destroyed once.
	/// </summary>
	public void ClearDyingTroops()
	{
		for(int i = this.dyingTroopsList.size - 1; i >= 0; --i)
		{
			this.DestroyTroop(this.dyingTroopsList[i]);
		}
		this.dyingTroopsList.Clear();
	}
	
	/// <summary>
	/// Same as the full overload with ignoreSpace false.
	/// </summary>
	public ErrorType CreateTroop(int playerId, bool isPlayer, TroopType troopType, int entranceRow, int units)
	{
		return this.CreateTroop(playerId, isPlayer, troopType, entranceRow, units, false);
	}
	
	/// <summary>
	/// One unit enters on entranceRow alone; more units share a three-row band centred on
	/// entranceRow and shifted to stay inside the scene. E.g. with MinWarRow 0 and entranceRow 0,
	/// the band -1..1 becomes 0..2.
	/// </summary>
	public ErrorType CreateTroop(int playerId, bool isPlayer, TroopType troopType, int entranceRow, int units, bool ignoreSpace)
	{
		if(units == 1)
		{
			return this.CreateTroop(playerId, isPlayer, troopType, entranceRow, entranceRow, units, ignoreSpace);
		}
		
		int minEntranceRow = entranceRow - 1;
		int maxEntranceRow = entranceRow + 1;
		if(minEntranceRow < this.curWarScene.MinWarRow)
		{
			minEntranceRow = curWarScene.MinWarRow;
			maxEntranceRow = minEntranceRow + 2;
		}
		else if(maxEntranceRow > this.curWarScene.MaxWarRow)
		{
			maxEntranceRow = curWarScene.MaxWarRow;
			minEntranceRow = maxEntranceRow - 2;
		}
		
		return this.CreateTroop(playerId, isPlayer, troopType, minEntranceRow, maxEntranceRow, units, ignoreSpace);
	}
	
	/// <summary>
	/// Creates units troops of one type on rows minEntranceRow..maxEntranceRow. Unless ignoreSpace
	/// is set, the whole batch is refused when BattleSpace * units would push the side total over
	/// the cap; e.g. space 2, units 5, total 95, cap 100 gives 105 &gt; 100, so it returns
	/// OVER_MAX_BATTLE_SPACE and creates nothing.
	/// </summary>
	public ErrorType CreateTroop(int playerId, bool isPlayer, TroopType troopType, int minEntranceRow, int maxEntranceRow, int units, bool ignoreSpace)
	{
		TroopData troopData = this.troopDataDict[troopType];
		
		if(!ignoreSpace)
		{
			if((isPlayer && (troopData.BattleSpace * units + this.playerTotalSpace > this.maxBattleSpacePerSide))
				|| (!isPlayer && (troopData.BattleSpace * units + this.opponentTotalSpace > this.maxBattleSpacePerSide)))
			{
				return ErrorType.OVER_MAX_BATTLE_SPACE;
			}
		}
		
		ObjManager objManager = ObjManager.Instance;
		// Rows are assigned in a cycle, e.g. a band of 4..6 with 5 units gives rows 4, 5, 6, 4, 5.
		int entranceRow = minEntranceRow;
		long curTick = TickManager.Instance.CurTick;
		long tickInterval = 0;
		
		Troop troop = null;
		for(int i = 0; i < units; ++i)
		{
			GameObject troopObj = objManager.BorrowObj(ObjType.TROOP_OBJ);
			// Each troop's id is taken and the counter advanced before the troop is registered in
			// troopsDict under that id.
			int troopId = WarIdManager.TROOP_BASE_ID + this.nextTroopId;
			++this.nextTroopId;
			
			troop = BorrowTroopInstance();
			troop.ResetDatas(troopId, playerId, isPlayer, troopData, troopObj);
			
			if(isPlayer)
			{
				this.inWarPlayerTroops.Add(troop);
			}
			else
			{
				this.inWarOpponentTroops.Add(troop);
			}
			this.troopsDict.Add(troopId, troop);
			
			troop.SendIntoWar(entranceRow, this.curWarScene.GetEntranceCol(isPlayer), curTick+tickInterval, false);
			
			++entranceRow;
			if(entranceRow > maxEntranceRow)
			{
				entranceRow = minEntranceRow;
			}
			
			// Start-tick offsets cycle below the type's AttackInterval, e.g. interval 3 with 5
			// units gives offsets 0, 1, 2, 0, 1; an interval of 1 or less keeps every offset at 0.
			++tickInterval;
			if(tickInterval >= troopData.BaseAttr.AttackInterval)
			{
				tickInterval = 0;
			}
		}
		
		// Space and counters are updated once for the whole batch after all troops are sent in.
		if(isPlayer)
		{
			this.playerTotalSpace += troopData.BattleSpace * units;
			
			this.playerActiveTroopsCount += units;
			this.playerFreeTroopsCount += units;
			
			this.playerFreeTroopsCountDict[troopType] += units;
			this.playerActiveTroopsCountDict[troopType] += units;
		}
		else
		{
			this.opponentTotalSpace += troopData.BattleSpace * units;
			
			this.opponentActiveTroopsCount += units;
			this.opponentFreeTroopsCount += units;
			
			this.opponentFreeTroopsCountDict[troopType] += units;
			this.opponentActiveTroopsCountDict[troopType] += units;
		}
		return ErrorType.NONE;
	}
	
	/// <summary>
	/// Deploys a single troop at a given cell with no battle-space check. Movable types come from
	/// the pool; the others are built fresh as Troop_RelateEnv or Troop_NotMove. Counters and the
	/// id map are updated before SendIntoWar.
	/// </summary>
	public void CreateAndDeployTroops(int playerId, bool isPlayer, TroopType troopType, int entranceRow, int entranceCol)
	{
		TroopData troopData = this.troopDataDict[troopType];
		
		ObjManager objManager = ObjManager.Instance;
		
		GameObject troopObj = objManager.BorrowObj(ObjType.TROOP_OBJ);
		
		int troopId = WarIdManager.TROOP_BASE_ID + this.nextTroopId;
		++this.nextTroopId;
		
		Troop troop = null;
		if(troopData.CanMove)
		{
			troop = BorrowTroopInstance();
			troop.ResetDatas(troopId, playerId, isPlayer, troopData, troopObj);
		}
		else if(troopData.IsRelateEnv)
		{
			troop = new Troop_RelateEnv(troopId, playerId, isPlayer, troopData, troopObj);
		}
		else
		{
			troop = new Troop_NotMove(troopId, playerId, isPlayer, troopData, troopObj);
		}
		
		if(isPlayer)
		{
			this.inWarPlayerTroops.Add(troop);
			this.playerTotalSpace += troopData.BattleSpace;
			
			++this.playerFreeTroopsCount;
			++this.playerActiveTroopsCount;
			
			++this.playerFreeTroopsCountDict[troopType];
			++this.playerActiveTroopsCountDict[troopType];
		}
		else
		{
			this.inWarOpponentTroops.Add(troop);
			this.opponentTotalSpace += troopData.BattleSpace;
			
			++this.opponentFreeTroopsCount;
			++this.opponentActiveTroopsCount;
			
			++this.opponentFreeTroopsCountDict[troopType];
			++this.opponentActiveTroopsCountDict[troopType];
		}
		this.troopsDict.Add(troopId, troop);
		
		long curTick = TickManager.Instance.CurTick;
		bool isReDeployAtSpawnGrid = false;
		// Before the first tick the start tick is raised to 1 and SendIntoWar is told to redeploy
		// at the spawn grid.
		if(curTick < 1)
		{
			curTick = 1;
			isReDeployAtSpawnGrid = true;
		}
		// Adds a random delay from MyRandom.Range with bounds 0 and TicksPerGrid - 1, so troops
		// deployed on the same tick can start moving on different ticks.
		curTick += MyRandom.Range(0, (int)troopData.BaseAttr.TicksPerGrid - 1);
		
		troop.SendIntoWar(entranceRow, entranceCol, curTick, isReDeployAtSpawnGrid);
	}
	
	/// <summary>
	/// Returns null for ids never created or already destroyed.
	/// </summary>
	public Troop GetTroopById(int troopId)
	{
		if(!this.troopsDict.ContainsKey(troopId))
		{
			return null;
		}
		
		return this.troopsDict[troopId];
	}
	
	/// <summary>
	/// Only queues the troop; it keeps updating until ClearDyingTroops destroys it.
	/// </summary>
	public void RegisterDyingTroop(Troop troop)
	{
		this.dyingTroopsList.Add(troop);
	}
	
	/// <summary>
	/// Ticks player troops before opponent troops, in current list order.
	/// </summary>
	public void UpdateTroops_OnTick(long tick)
	{
		for(int i = 0; i < this.inWarPlayerTroops.size; ++i)
		{
			this.inWarPlayerTroops[i].Update_OnTick(tick);
		}
		
		for(int i = 0; i < this.inWarOpponentTroops.size; ++i)
		{
			this.inWarOpponentTroops[i].Update_OnTick(tick);
		}
	}
	
	/// <summary>
	/// Reorders both side lists, which changes the order in which later updates and ticks visit
	/// troops.
	/// </summary>
	public void ShuffleInWarTroops()
	{
		this.inWarPlayerTroops.Shuffle(2);
		this.inWarOpponentTroops.Shuffle(2);
	}
	
	/// <summary>
	/// Destroys every live troop of both sides through DestroyTroop, which returns pooled ones to
	/// the pool, then empties the dying queue and zeroes both space totals.
	/// </summary>
	public void ClearAllTroops()
	{
		for(int i = this.inWarPlayerTroops.size - 1; i >= 0; --i)
		{
			this.DestroyTroop(this.inWarPlayerTroops[i]);
		}
		
		for(int i = this.inWarOpponentTroops.size - 1; i >= 0; --i)
		{
			this.DestroyTroop(this.inWarOpponentTroops[i]);
		}
		this.dyingTroopsList.Clear();
		
		this.opponentTotalSpace = 0;
		this.playerTotalSpace = 0;
	}
	
	/// <summary>
	/// Starts retreat, all at the current tick, for that side's troops owned by playerId that are
	/// neither dying nor already retreating.
	/// </summary>
	public void RetreatTroops(int playerId, bool isPlayer)
	{
		long curTick = TickManager.Instance.CurTick;
		Troop troop = null;
		if(isPlayer)
		{
			for(int i = 0; i < this.inWarPlayerTroops.size; i++)
			{
				troop = this.inWarPlayerTroops[i];
				if(troop.PlayerId != playerId || troop.IsDying || troop.IsRetreating)
				{
					continue;
				}
				
				troop.StartRetreat(curTick);
			}
		}
		else
		{
			for(int i = 0; i < this.inWarOpponentTroops.size; i++)
			{
				troop = this.inWarOpponentTroops[i];
				if(troop.PlayerId != playerId || troop.IsDying || troop.IsRetreating)
				{
					continue;
				}
				
				troop.StartRetreat(curTick);
			}
		}
	}
	
	/// <summary>
	/// Like the per-player overload, but covers every troop on the chosen side.
	/// </summary>
	public void RetreatTroops(bool isPlayer)
	{
		long curTick = TickManager.Instance.CurTick;
		Troop troop = null;
		if(isPlayer)
		{
			for(int i = 0; i < this.inWarPlayerTroops.size; i++)
			{
				troop = this.inWarPlayerTroops[i];
				if(troop.IsDying || troop.IsRetreating)
				{
					continue;
				}
				
				troop.StartRetreat(curTick);
			}
		}
		else
		{
			for(int i = 0; i < this.inWarOpponentTroops.size; i++)
			{
				troop = this.inWarOpponentTroops[i];
				if(troop.IsDying || troop.IsRetreating)
				{
					continue;
				}
				
				troop.StartRetreat(curTick);
			}
		}
	}

	/// <summary>
	/// Retreats every troop on both sides that is not dying or already retreating.
	/// </summary>
	public void RetreatAllTroops()
	{
		long curTick = TickManager.Instance.CurTick;
		Troop troop = null;

		for(int i = 0; i < this.inWarPlayerTroops.size; i++)
		{
			troop = this.inWarPlayerTroops[i];
			if(troop.IsDying || troop.IsRetreating)
			{
				continue;
			}

			troop.StartRetreat(curTick);
		}

		for(int i = 0; i < this.inWarOpponentTroops.size; i++)
		{
			troop = this.inWarOpponentTroops[i];
			if(troop.IsDying || troop.IsRetreating)
			{
				continue;
			}

			troop.StartRetreat(curTick);
		}
	}
	
	/// <summary>
	/// Changes only the free counts; active counts and battle space stay as they are.
	/// </summary>
	public void IncreaseFreeTroopsCount(Troop troop)
	{
		if(troop.IsPlayer)
		{
			++this.playerFreeTroopsCount;
			this.playerFreeTroopsCountDict[troop.MTroopType] += 1;
		}
		else
		{
			++this.opponentFreeTroopsCount;
			this.opponentFreeTroopsCountDict[troop.MTroopType] += 1;
		}
	}
	
	public void DecreaseFreeTroopCount(Troop troop)
	{
		if(troop.IsPlayer)
		{
			--this.playerFreeTroopsCount;
			this.playerFreeTroopsCountDict[troop.MTroopType] -= 1;
		}
		else
		{
			--this.opponentFreeTroopsCount;
			this.opponentFreeTroopsCountDict[troop.MTroopType] -= 1;
		}
	}
	
	/// <summary>
	/// Throws for a type that was not on that side's list when Reset ran.
	/// </summary>
	public int GetFreeTroopsCountByTroopType(TroopType troopType, bool isPlayer)
	{
		return isPlayer ? this.playerFreeTroopsCountDict[troopType] : this.opponentFreeTroopsCountDict[troopType];
	}

	public int GetActiveTroopsCountByTroopType(TroopType troopType, bool isPlayer)
	{
        return isPlayer ? this.playerActiveTroopsCountDict[troopType] : this.opponentActiveTroopsCountDict[troopType];
	}
	
	/// <summary>
	/// Does nothing once the current wave reaches the total; outside DEFENCE_WAVES wars the total
	/// is not set by Reset.
	/// </summary>
	public void IncreaseAIWaves()
	{
		if(this.curAIOpponentWaves < this.totalAIOpponentWaves)
		{
			++this.curAIOpponentWaves;
		}
	}
	
	/// <summary>
	/// Compares the side total plus units against the cap; e.g. total 98, units 2, cap 100 returns
	/// true, units 3 returns false.
	/// </summary>
	public bool CheckHaveEnoughBattleSpace(bool isPlayer, int units)
	{
		return (isPlayer && (this.playerTotalSpace + units <= this.maxBattleSpacePerSide)) 
			|| (!isPlayer && (this.opponentTotalSpace + units <= this.maxBattleSpacePerSide));
	}
	
	/// <returns>
	/// row direction * 10 + col direction, each direction in -1 ~ 1
	/// </returns>
	/// <param name='curPos'>
	/// Current position.
	/// </param>
	/// <param name='targetPos'>
	/// Target position.
	/// </param>
	public int GetOrientationKey(WarUtils.WarPos curPos, WarUtils.WarPos targetPos)
	{
		int dRow = targetPos.Row - curPos.Row;
		int dCol = targetPos.Col - curPos.Col;
		
		int adRow = Mathf.Abs(dRow);
		int adcol = Mathf.Abs(dCol);
		int key;
		// The axis with the larger change decides the key. E.g. from (2,2) to (5,3), dRow 3 beats
		// dCol 1, so the key is 10; when both changes are 0 the last branch returns 0.
		if(adRow > adcol)
		{
			if(dRow >= 1)
			{
				key = 10;
			}
			else if(dRow <= -1)
			{
				key = -10;
			}
			else
			{
				key = 0;
			}
			return key;
		}
		else if(adRow < adcol)
		{
			if(dCol > 1)
			{
				dCol = 1;
			}
			else if(dCol < -1)
			{
				dCol = -1;
			}
			return dCol;
		}
		else
		{
			// Equal magnitudes give a diagonal; e.g. from (2,2) to (0,4), dRow -2 becomes -10 and
			// dCol 2 becomes 1, so the key is -9.
			if(dRow >= 1)
			{
				dRow = 10;
			}
			else if(dRow <= -1)
			{
				dRow = -10;
			}
			
			if(dCol > 1)
			{
				dCol = 1;
			}
			else if(dCol < -1)
			{
				dCol = -1;
			}
			return dRow + dCol;
		}
	}

	#region WarItem darivied method
	/// <summary>
	/// The order matters: ResetTroopDatas needs the registered types, ResetStatisticsDatas needs
	/// the side type lists, and troop creation needs the pool, data, lists and scene set up here.
	/// Wave counters are set only for DEFENCE_WAVES wars.
	/// </summary>
	public override void Reset ()
	{
		this.troopInstances = new MFList<Troop>();
		this.PrepareTroopInstances();

		this.ResetTroopMovementCheckPointListSet();
		this.ResetTroopAttackMap();

		this.ResetTroopDatas();
		this.inWarPlayerTroops = new MFList<Troop>();
		this.inWarOpponentTroops = new MFList<Troop>();
		
		this.dyingTroopsList = new MFList<Troop>();
		this.troopsDict = new Dictionary<int, Troop>();
		
		this.nextTroopId = 1;
		
		this.ResetStatisticsDatas();
		this.curWarScene = WarManager.Instance.CurWarScene;
		
		WarManager wMgr = WarManager.Instance;
		if(wMgr.CurWarType == WarType.DEFENCE_WAVES)
		{
			this.totalAIOpponentWaves = wMgr.WarValue;
			this.curAIOpponentWaves = 0;
		}
	}
	
	/// <summary>
	/// Empties the registered type lists and per-type data, releases the pool and nulls the lists
	/// built by Reset; most methods need a new Reset before they can be called again.
	/// </summary>
	public override void Clear ()
	{
		this.troopDataDict.Clear();
		
		this.TroopTypeList.Clear();
		this.troopTypeRefsPlayerIdDict.Clear();
		
		this.PlayerTroopTypeList.Clear();
		this.OpponentTroopTypeList.Clear();
		
		this.playerFreeTroopsCountDict.Clear();
		this.playerActiveTroopsCountDict.Clear();
		
		this.opponentFreeTroopsCountDict.Clear();
		this.opponentActiveTroopsCountDict.Clear();
		
		this.troopInstances.Release();
		this.troopInstances = null;
		
		this.TroopAttackMap = null;
		
		this.dyingTroopsList = null;

		this.troopDataDict = null;
		this.inWarPlayerTroops = null;
		this.inWarOpponentTroops = null;
		
		this.playerFreeTroopsCountDict = null;
		this.playerActiveTroopsCountDict = null;
		this.opponentFreeTroopsCountDict = null;
		this.opponentActiveTroopsCountDict = null;
	}
	
	/// <summary>
	/// Runs the per-frame troop update during the war.
	/// </summary>
	public override void WarUpdate_Update ()
	{
		this.UpdateTroops_PerFrame();
	}
	
	/// <summary>
	/// Keeps troops updating each frame while the war is ending.
	/// </summary>
	public override void WarGoingToEnd_Update ()
	{
		this.UpdateTroops_PerFrame();
	}

	#endregion
}
