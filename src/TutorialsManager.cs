/*
 * Offers a tutorial video when the player's current battle maps to one not yet watched, asks for
 * confirmation in a dialog, plays the clip full screen and records its name in PlayerPrefs. Reset
 * must run before the other public methods, since it builds both dictionaries and loads the played
 * list; until then those fields are null. The pendingTutorial field carries the chosen name from
 * TryToPlayTutorial to the confirm or cancel callback.
 */
using UnityEngine;

using System.Collections.Generic;
using System.Text;

public class TutorialsManager {
	/// <summary>
	/// PlayerPrefs key holding the played tutorial names joined by commas.
	/// </summary>
	private static string PLAYED_TUTORIAL_LIST_KEY = "PLAYED_TUTORIAL_LIST";
	private static string TUTORIAL_FILES_PATH = "Tutorials/";
	/// <summary>
	/// Maps a battle number to the tutorial first offered at that battle.
	/// </summary>
	private Dictionary<int, string> mTutorialFirstShotDict;	
	private Dictionary<string, string> mTutorialConfirmationStrDict;
	private MFList<string> mPlayedTutorialList;

	private string pendingTutorial;
	private static TutorialsManager instance;
	private TutorialsManager() {
	}
	
	public static TutorialsManager Instance {
		get {
			if (instance == null) {
				instance = new TutorialsManager();
			}
			return instance;
		}
	}
	
	private void InitTutorialDict() {
		mTutorialFirstShotDict = new Dictionary<int, string>();
		mTutorialFirstShotDict.Add(0, "Basics Tutorial");
		mTutorialFirstShotDict.Add(1, "Map Collection & Sandbox");
		
		mTutorialConfirmationStrDict = new Dictionary<string, string>();
		mTutorialConfirmationStrDict.Add("Basics Tutorial", "Welcome to CAVALRY CHARGE! We create a basics tutorial video for beginners.");
		mTutorialConfirmationStrDict.Add("Map Collection & Sandbox", "Congratulations. You unlock MAP COLLECTION & SANDBOX. Here is a tutorial video on what it can do.");
	}
	
	private void InitPlayedTutorialList() {
		mPlayedTutorialList = new MFList<string>();
		string playedTutorialStr = PlayerPrefs.GetString( PLAYED_TUTORIAL_LIST_KEY, string.Empty );
		if ( !string.IsNullOrEmpty( playedTutorialStr ) ) {
			// A name that contained a comma would come back as separate entries.
			string[] tutorials = playedTutorialStr.Split( new char[]{ ',' });
			for ( int i = 0; i < tutorials.Length; i++ ) {
				mPlayedTutorialList.Add( tutorials[i] );
			}
		}
	}
	
	/// <summary>
	/// Joins names with commas and no trailing comma, e.g. "Basics Tutorial,Map Collection &amp;
	/// Sandbox".
	/// </summary>
	private void SavePlayedTutorialList() {
		StringBuilder builder = new StringBuilder();
		for ( int i = 0; i < mPlayedTutorialList.size; i++ ) {
			builder.Append( mPlayedTutorialList[i] );
			if ( i != mPlayedTutorialList.size - 1 ) {
				builder.Append( "," );
			}
		}
		
		PlayerPrefs.SetString( PLAYED_TUTORIAL_LIST_KEY, builder.ToString() );
	}
	
	private void AddTutorialToList( string tutorialName ) {
		// Names already recorded are skipped, so nothing is saved twice.
		if ( mPlayedTutorialList.Contains( tutorialName ) ) {
			return;
		}
		
		mPlayedTutorialList.Add( tutorialName );
		SavePlayedTutorialList();
	}
	
	private bool IsNewTutorial( string tutorialName ) {
		return !mPlayedTutorialList.Contains( tutorialName );
	}
	
	/// <summary>
	/// For example, battle 1 with "Map Collection &amp; Sandbox" unplayed returns that name.
	/// Battles other than 0 or 1 return empty.
	/// </summary>
	private string GetCurTutorial() {
		int playerCurBattle = GameUser.GetPlayerCurBattle();
		if ( mTutorialFirstShotDict.ContainsKey( playerCurBattle ) ) {
			string tutorialName = mTutorialFirstShotDict[playerCurBattle];
			if ( IsNewTutorial( tutorialName ) ) {
				return tutorialName;
			}
		}
		
		return string.Empty;
	}
	
	private void PlayPendingTutorial() {
		if ( string.IsNullOrEmpty( pendingTutorial ) ) {
			return;
		}
		// Builds a path such as "Tutorials/Basics Tutorial.mp4".
		string clipPath = string.Format( "{0}{1}.mp4", TUTORIAL_FILES_PATH, pendingTutorial ); 
		Handheld.PlayFullScreenMovie( clipPath, Color.black, FullScreenMovieControlMode.Full, FullScreenMovieScalingMode.AspectFit );	

		AddTutorialToList( pendingTutorial );
		// Clearing it makes a repeated confirm do nothing.
		pendingTutorial = string.Empty;
	}
	
	private void CancelPendingTutorial() {
		pendingTutorial = string.Empty;
	}
	
	public void Reset() {
		InitPlayedTutorialList();
		InitTutorialDict();
	}
	
	public void TryToPlayTutorial() {
		string curTutorial = GetCurTutorial();
		if ( string.IsNullOrEmpty( curTutorial ) ) {
			return;
		}
		
		pendingTutorial = curTutorial;
		// Every name in the first-shot dictionary has a matching message here, so this lookup
		// finds it.
		string confirmationStr = mTutorialConfirmationStrDict[curTutorial];
		UIManager.Instance.ShowConfirmationWnd( confirmationStr, "PLAY", string.Empty,
			new UIConfirmation.ConfirmActionHandler( PlayPendingTutorial ),
			new UIConfirmation.ConfirmActionHandler( CancelPendingTutorial ) );
	}
	
	/// <summary>
	/// Returns a copy, so callers cannot change the stored list.
	/// </summary>
	public MFList<string> GetPlayedTutorialList() {
		MFList<string> playedList = new MFList<string>();
		for ( int i = 0; i < mPlayedTutorialList.size; i++ ) {
			playedList.Add( mPlayedTutorialList[i] );
		}
		
		return playedList;
	}
	
	public void PlayTutorialByName( string tutorialName ) {
		// Only tutorials that were already played can be replayed this way.
		if ( !mPlayedTutorialList.Contains( tutorialName ) ) {
			return;
		}
		
		pendingTutorial = tutorialName;
		PlayPendingTutorial();
	}
}
