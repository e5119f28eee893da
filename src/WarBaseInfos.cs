/*
 * Loads the war base JSON table from the Resources asset at WAR_BASE_INFOS_PATH on first access to
 * Instance and serves lookups by name. It also builds a fixed list of three war base types with
 * their UnlockedWar values.
 */
using System.Collections;
using UnityEngine;

public class WarBaseInfos {

	private static string WAR_BASE_INFOS_PATH = "DB/Infos/WarBase";

	private Hashtable warBaseInfos;

	/// <summary>
	/// Entries use the WB_ members of TroopType, which have no strategies registered in
	/// StrategyInfos.
	/// </summary>
	public MFList<PlayerWarBase> PlayerWBInfosList;

	private static WarBaseInfos instance;
	public static WarBaseInfos Instance{get{
			if( instance == null ){
				instance = new WarBaseInfos();
			}
			return instance;
		}
	}

	private WarBaseInfos(){

		warBaseInfos = MiniJSON.JsonDecode( Resources.Load<TextAsset>( WAR_BASE_INFOS_PATH ).text ) as Hashtable;
		InitPlayerWBInfos ();
	}

	private void InitPlayerWBInfos(){

		PlayerWBInfosList = new MFList<PlayerWarBase>();
		PlayerWBInfosList.Add( new PlayerWarBase( TroopType.WB_ARMS,  		0 ) );
		PlayerWBInfosList.Add( new PlayerWarBase( TroopType.WB_ARCHER, 	 	1 ) );
		PlayerWBInfosList.Add( new PlayerWarBase( TroopType.WB_CAVALRY, 	5 ) );
	}

	/// <summary>
	/// Null when the name is missing or its value is not a JSON object.
	/// </summary>
	public Hashtable GetWarBaseInfos( string wbTypeName ){

		if( !warBaseInfos.ContainsKey( wbTypeName ) ){
			return null;
		}

		return warBaseInfos[ wbTypeName ] as Hashtable;
	}

	public class PlayerWarBase{
	
		public TroopType MType;
		public int UnlockedWar;

		public PlayerWarBase( TroopType troopType, int unlockedWar ){
			MType = troopType;
			UnlockedWar = unlockedWar;
		}
	}
}
