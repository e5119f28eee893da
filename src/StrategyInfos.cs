/*
 * Serves formation data from two sources: a JSON table, loaded once from the Resources asset at
 * STRATEGY_INFOS_PATH and looked up by strategy name, and a hard-coded registry mapping each troop
 * type to the PlayerStrategy formations it can use. The lazily created Instance builds both in its
 * constructor, decoding the JSON first and then filling the registry through AddPlayerStrategy.
 * GetPlayerStrategyListByTroopTypeList parses troop type names into enum values and collects each
 * registered strategy whose required troop types are all present.
 * GetStrategyNameListByTroopTypeList turns that same result into enum names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StrategyInfos {

	private static string STRATEGY_INFOS_PATH = "DB/Infos/Strategy";

	/// <summary>
	/// Keyed by troop type; one PlayerStrategy object appears in the list of every troop type it
	/// requires.
	/// </summary>
	private Dictionary<TroopType, MFList<PlayerStrategy>> playerStrategyInfos;
	/// <summary>
	/// Decoded JSON object whose top-level keys are strategy names; the "as" cast leaves it null if
	/// the asset's root is not a JSON object.
	/// </summary>
	private Hashtable strategyInfos;

	private static StrategyInfos instance;
	/// <summary>
	/// Created on first access, so the JSON asset is read only when this getter is first used.
	/// </summary>
	public static StrategyInfos Instance{get{
			if( instance == null ){
				instance = new StrategyInfos();
			}
			return instance;
		}
	}

	private StrategyInfos(){

		// Resources.Load returns null when no TextAsset exists at this path, so reading .text
		// would then throw.
		strategyInfos = MiniJSON.JsonDecode( Resources.Load<TextAsset>( STRATEGY_INFOS_PATH ).text ) as Hashtable;
		InitPlayerStrategyInfos ();
	}

	/// <summary>
	/// Registration order sets the order in which strategies come back for each troop type. The
	/// second argument is stored unchanged as UnlockedWar, and every entry here lists exactly one
	/// troop type.
	/// </summary>
	private void InitPlayerStrategyInfos(){

		playerStrategyInfos = new Dictionary<TroopType, MFList<PlayerStrategy>>();

		AddPlayerStrategy( StrategyType.ONE_LINE_CLOSE_SWORDSMAN, 		2, new TroopType[]{ TroopType.SWORDSMAN });
		AddPlayerStrategy( StrategyType.ONE_LINE_V_CLOSE_SWORDSMAN, 	2, new TroopType[]{ TroopType.SWORDSMAN });
		AddPlayerStrategy( StrategyType.THREE_LINES_CLOSE_SWORDSMAN, 	2, new TroopType[]{ TroopType.SWORDSMAN });
		AddPlayerStrategy( StrategyType.THREE_LINES_V_CLOSE_SWORDSMAN, 	2, new TroopType[]{ TroopType.SWORDSMAN });
		AddPlayerStrategy( StrategyType.SQUARE_CLOSE_SWORDSMAN, 		2, new TroopType[]{ TroopType.SWORDSMAN });
		AddPlayerStrategy( StrategyType.LADDER_THREE_LINES_V_CLOSE_SWORDSMAN, 	2, new TroopType[]{ TroopType.SWORDSMAN });

		AddPlayerStrategy( StrategyType.SMALL_SQUARE_CLOSE_ARCHER, 		1, new TroopType[]{ TroopType.ARCHER });
		AddPlayerStrategy( StrategyType.THREE_LINES_CLOSE_ARCHER, 		1, new TroopType[]{ TroopType.ARCHER });
		AddPlayerStrategy( StrategyType.THREE_LINES_V_CLOSE_ARCHER, 	1, new TroopType[]{ TroopType.ARCHER });

		AddPlayerStrategy( StrategyType.ONE_LINE_CLOSE_PAVISER, 		3, new TroopType[]{ TroopType.PAVISER });
		AddPlayerStrategy( StrategyType.ONE_LINE_V_CLOSE_PAVISER, 		3, new TroopType[]{ TroopType.PAVISER });
		AddPlayerStrategy( StrategyType.THREE_LINES_CLOSE_PAVISER, 		3, new TroopType[]{ TroopType.PAVISER });
		AddPlayerStrategy( StrategyType.THREE_LINES_V_CLOSE_PAVISER,	3, new TroopType[]{ TroopType.PAVISER });

		AddPlayerStrategy( StrategyType.SMALL_WEDGE_PIKEMAN, 			0, new TroopType[]{ TroopType.PIKEMAN });
		AddPlayerStrategy( StrategyType.THREE_LINES_CLOSE_PIKEMAN, 		0, new TroopType[]{ TroopType.PIKEMAN });
		AddPlayerStrategy( StrategyType.THREE_LINES_V_CLOSE_PIKEMAN, 	0, new TroopType[]{ TroopType.PIKEMAN });

		AddPlayerStrategy( StrategyType.SQUARE_CLOSE_PIKEMAN, 			1, new TroopType[]{ TroopType.PIKEMAN });
		AddPlayerStrategy( StrategyType.WEDGE_CLOSE_PIKEMAN, 			1, new TroopType[]{ TroopType.PIKEMAN });

		AddPlayerStrategy( StrategyType.SMALL_SQUARE_CAVALRY, 			5, new TroopType[]{ TroopType.CAVALRY });
		AddPlayerStrategy( StrategyType.THREE_LINES_CAVALRY, 			5, new TroopType[]{ TroopType.CAVALRY });
		AddPlayerStrategy( StrategyType.THREE_LINES_V_CAVALRY, 			5, new TroopType[]{ TroopType.CAVALRY });
		AddPlayerStrategy( StrategyType.WEDGE_CAVALRY, 					5, new TroopType[]{ TroopType.CAVALRY });
		AddPlayerStrategy( StrategyType.BIG_SQUARE_CAVALRY, 			5, new TroopType[]{ TroopType.CAVALRY });

		AddPlayerStrategy( StrategyType.THREE_LINES_CAVALRY_ARCHER, 	6, new TroopType[]{ TroopType.CAVALRY_ARCHER });
		AddPlayerStrategy( StrategyType.THREE_LINES_V_CAVALRY_ARCHER, 	6, new TroopType[]{ TroopType.CAVALRY_ARCHER });
		AddPlayerStrategy( StrategyType.THREE_LINES_CLOSE_CAVALRY_ARCHER, 	6, new TroopType[]{ TroopType.CAVALRY_ARCHER });
		AddPlayerStrategy( StrategyType.THREE_LINES_V_CLOSE_CAVALRY_ARCHER, 6, new TroopType[]{ TroopType.CAVALRY_ARCHER });
	}

	/// <summary>
	/// Builds one PlayerStrategy and appends that same instance to the list of each troop type in
	/// troopTypeArray, creating a list the first time a type is seen. Calling it twice with the
	/// same strategy type adds a second, separate entry.
	/// </summary>
	private void AddPlayerStrategy(StrategyType strategyType, int unlockedWar, TroopType[] troopTypeArray ){
	
		PlayerStrategy strategyInfo = new PlayerStrategy (strategyType, unlockedWar, troopTypeArray);

		MFList<PlayerStrategy> strategies = null;
		TroopType troopType;
		for( int i = 0; i < troopTypeArray.Length; i++ ){
			troopType = troopTypeArray[i];
			if( playerStrategyInfos.ContainsKey( troopType ) ){
				strategies = playerStrategyInfos[ troopType ];
			}
			else{
				strategies = new MFList<PlayerStrategy>();
				playerStrategyInfos.Add( troopType, strategies );
			}
			strategies.Add( strategyInfo );
		}
	}

	/// <summary>
	/// Returns the JSON object stored under the strategy name, or null when the name is absent or
	/// its value is not a JSON object.
	/// </summary>
	public Hashtable GetStrategyInfos( string strategyTypeName ){

		if( !strategyInfos.ContainsKey( strategyTypeName ) ){
			return null;
		}

		return strategyInfos[ strategyTypeName ] as Hashtable;
	}

	/// <summary>
	/// The result follows input order, then registration order within each type. Example:
	/// ["PIKEMAN","ARCHER"] yields the five pikeman strategies followed by the three archer ones,
	/// eight in all. An empty input returns an empty list at once.
	/// </summary>
	public MFList<PlayerStrategy> GetPlayerStrategyListByTroopTypeList( MFList<string> troopTypeNameList ){

		MFList<PlayerStrategy> strategyListToApply = new MFList<PlayerStrategy>();

		if( troopTypeNameList.size == 0 ){
			return strategyListToApply;
		}
	
		MFList<TroopType> troopTypeList = new MFList<TroopType>();
		for( int i = 0; i < troopTypeNameList.size; i++ ){
			// Enum.Parse here is case-sensitive and throws ArgumentException for a name that is
			// not a TroopType member, so one bad name aborts the whole lookup.
			troopTypeList.Add( (TroopType)Enum.Parse( typeof(TroopType), troopTypeNameList[i] ) );
		}

		TroopType troopType;
		PlayerStrategy strategy = null;
		MFList<PlayerStrategy> strategies = null;
		bool containsAllTroopData = true;
		for( int i = 0; i < troopTypeList.size; i++ ){
			troopType = troopTypeList[ i ];
			// Troop types with no registered strategies, such as the WB_ members, contribute
			// nothing.
			if( playerStrategyInfos.ContainsKey( troopType ) ){
				strategies = playerStrategyInfos[ troopType ];
				for( int j = 0; j < strategies.size; j++ ){
					strategy = strategies[j];

					// It needs to check if all TroopType of strategy is contained in specific list.
					if( !strategyListToApply.Contains( strategy ) ){

						// Reset for each candidate, since the flag is declared outside the loops
						// and would otherwise keep the previous strategy's outcome.
						containsAllTroopData = true;
						for( int k = 0; k < strategy.RequestedTroopTypeArray.Length; k++ ){
							if( !troopTypeList.Contains( strategy.RequestedTroopTypeArray[k] ) ){
								containsAllTroopData = false;
								break;
							}
						}
						if( containsAllTroopData ){
							strategyListToApply.Add( strategy );
						}
					}

				}
			}
		}
		return strategyListToApply;
	}

	/// <summary>
	/// Applies the same selection and order as GetPlayerStrategyListByTroopTypeList, reducing each
	/// strategy to its StrategyType name.
	/// </summary>
	public MFList<string> GetStrategyNameListByTroopTypeList( MFList<string> troopTypeNameList ){
	
		MFList<PlayerStrategy> strategies = GetPlayerStrategyListByTroopTypeList(troopTypeNameList);
		MFList<string> strategyNameList = new MFList<string>();
		for( int i = 0; i < strategies.size; i++ ){
			strategyNameList.Add( strategies[i].MType.ToString() );
		}
		return strategyNameList;
	}

	/// <summary>
	/// Registry entry holding the strategy type, the UnlockedWar value given at registration, and
	/// the troop types that must all appear in the input for the strategy to be returned.
	/// </summary>
	public class PlayerStrategy{

		public StrategyType MType;
		public int UnlockedWar;
		public TroopType[] RequestedTroopTypeArray;

		public PlayerStrategy(StrategyType strategyType, int unlockedWar, TroopType[] requestedTroopArray ){
			MType = strategyType;
			UnlockedWar = unlockedWar;
			// Stores the caller's array reference rather than a copy, so later changes to that
			// array show up here.
			RequestedTroopTypeArray = requestedTroopArray;
		}
	}
}
