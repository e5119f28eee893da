/*
 * Holds troop data in two forms: a JSON table decoded from the Resources asset at TROOP_INFOS_PATH
 * and looked up by troop type name, and a fixed list pairing each player troop type with an
 * UnlockedWar value. Instance creates the single object on first access, decoding the JSON before
 * building the list.
 */
using System.Collections;
using UnityEngine;

public class TroopInfos {

	private static string TROOP_INFOS_PATH = "DB/Infos/Troops";

	private Hashtable troopInfos;

	/// <summary>
	/// Public, writable field; entries run in ascending UnlockedWar order, from PIKEMAN at 0 to
	/// CAVALRY_ARCHER at 6.
	/// </summary>
	public MFList<PlayerTroop> PlayerTroopInfosList;

	private static TroopInfos instance;
	public static TroopInfos Instance{get{
			if( instance == null ){
				instance = new TroopInfos();
			}
			return instance;
		}
	}

	private TroopInfos(){

		troopInfos = MiniJSON.JsonDecode( Resources.Load<TextAsset>( TROOP_INFOS_PATH ).text ) as Hashtable;
		InitPlayerTroopInfos ();
	}

	private void InitPlayerTroopInfos(){

		PlayerTroopInfosList = new MFList<PlayerTroop>();
		PlayerTroopInfosList.Add( new PlayerTroop( TroopType.PIKEMAN,  	 0 ) );
		PlayerTroopInfosList.Add( new PlayerTroop( TroopType.ARCHER, 	 1 ) );
		PlayerTroopInfosList.Add( new PlayerTroop( TroopType.SWORDSMAN,  2 ) );
		PlayerTroopInfosList.Add( new PlayerTroop( TroopType.PAVISER, 	 3 ) );
		PlayerTroopInfosList.Add( new PlayerTroop( TroopType.CAVALRY, 	 5 ) );
		PlayerTroopInfosList.Add( new PlayerTroop( TroopType.CAVALRY_ARCHER, 	 6 ) );
	}

	/// <summary>
	/// Null when the name is missing or its value is not a JSON object.
	/// </summary>
	public Hashtable GetTroopInfos( string troopTypeName ){
	
		if( !troopInfos.ContainsKey( troopTypeName ) ){
			return null;
		}

		return troopInfos[ troopTypeName ] as Hashtable;
	}

	public class PlayerTroop{
	
		public TroopType MType;
		public int UnlockedWar;

		public PlayerTroop( TroopType troopType, int unlockedWar ){
			MType = troopType;
			UnlockedWar = unlockedWar;
		}
	}
}
