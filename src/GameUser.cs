/*
 * Persists the highest battle index reached in PlayerPrefs and only ever raises it, sending an
 * analytics event on each rise.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GameUser {
	private static string PLAYER_PREFS_KEY_CUR_BATTLE = "CurBattle";

	public static void SetPlayerCurBattle(int battleIndex) {
		int curBattle = GetPlayerCurBattle ();
		// With 3 stored, calls with 2 or 3 do nothing, while 4 is saved and logged.
		if (curBattle >= battleIndex) {
			return;
		}

		PlayerPrefs.SetInt (PLAYER_PREFS_KEY_CUR_BATTLE, battleIndex);
		SavePlayerPrefs ();

		// 统计日志
		string eventID = "LevelUp";
		IDictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary.Add ("upToBattleIndex", battleIndex.ToString());
		UnityEngine.Analytics.Analytics.CustomEvent (eventID, dictionary);
	}

	public static int GetPlayerCurBattle() {
		// Returns 0 when the key has never been written.
		return PlayerPrefs.GetInt (PLAYER_PREFS_KEY_CUR_BATTLE, 0);
	}

	public static void SavePlayerPrefs() {
		PlayerPrefs.Save ();
	}
}
