/*
 * Keeps two lists of map names: built-in maps read from a JSON array in Resources, and player-made
 * maps stored as a comma-joined string in PlayerPrefs. Each player map's data is stored as JSON
 * under its own PlayerPrefs key, made from a prefix plus the map name. Saving or deleting a map
 * updates the in-memory list and rewrites the stored name list. Loading a map looks in Resources
 * first, then in PlayerPrefs, and falls back to the default map data.
 */
using UnityEngine;
using System.Collections;
using System.Text;

public class WarSceneManager  {
	private static string SCENE_DATA_PATH="DB/Scenes/";
	private static string DEFAULT_MAP_NAME_LIST_PATH="DB/Scenes/DefaultMapNameList";
    private static string DEFAULT_SCENE_DATA_PATH = "DB/Scenes/DefaultMap";
	
	private MFList<string> playerSceneNameList;
	private MFList<string> defaultSceneNameList;
	public static string DEFAULT_SCENE_NAME="DefaultMap";
	
	private static string PLAYER_SCENE_NAME_LIST_KEY="PlayerScenesList";
	private static string PLAYER_SCENE_KEY_PREFIX="PlayerScene_";
	private static string SYSTEM_SCENE_NAME_PREFIX="Battle ";
	public static string PLAYER_SCENE_NAME_PREFIX="Player_";
	private static WarSceneManager instance;
	/// <summary>
	/// Both lists are filled once, when the lazily created single instance is first requested
	/// through Instance.
	/// </summary>
	private WarSceneManager(){
		InitDefaultSceneNameList();
		InitPlayerSceneNameList();
	}
	
	public static WarSceneManager Instance{
		get{
			if(instance==null)
				instance=new WarSceneManager();			
			return instance;
		}
	}
	
	private void InitDefaultSceneNameList(){
		defaultSceneNameList=new MFList<string>();		
		//先加载默认地图名字文件
		ArrayList list=MiniJSON.JsonDecode(Resources.Load<TextAsset>(DEFAULT_MAP_NAME_LIST_PATH).text)as ArrayList;
		for(int i=0;i<list.Count;i++){
			defaultSceneNameList.Add(list[i] as string);
		}		
	}
	
	private void InitPlayerSceneNameList(){
		playerSceneNameList=new MFList<string>();		
		// On first run the key is created with an empty value and the list stays empty.
		if(!PlayerPrefs.HasKey(PLAYER_SCENE_NAME_LIST_KEY)){			
			PlayerPrefs.SetString(PLAYER_SCENE_NAME_LIST_KEY,string.Empty);
			PlayerPrefs.Save();
			return;
		}
		string scenes=PlayerPrefs.GetString(PLAYER_SCENE_NAME_LIST_KEY,string.Empty);		
		
		// Empty pieces are skipped, so a stored empty string gives an empty list.
		string[] sceneNames=scenes.Split(',');		
		for(int i=0;i<sceneNames.Length;i++){
			if(string.IsNullOrEmpty(sceneNames[i]))
				continue;
			playerSceneNameList.Add(sceneNames[i]);	
		}
		
	}
	
	/// <summary>
	/// Joins the names with commas and no trailing comma, for example "a,b"; an empty list gives
	/// "".
	/// </summary>
	private string PackPlayerScenesName(){
		StringBuilder sb=new StringBuilder();
		for(int i=0;i<playerSceneNameList.size;i++){
			sb.Append(playerSceneNameList[i]);
			if(i==playerSceneNameList.size-1)
				break;	
			sb.Append(",");
		}
		return sb.ToString();
	}
	
	public void SavePlayerScene(string sceneName,Hashtable sceneInfos){
		//序列化场景信息
		if(string.IsNullOrEmpty(sceneName))
			return;
		string sceneInfosStr=MiniJSON.JsonEncode(sceneInfos);				
		// The stored name list is rewritten only for a new name; saving over an existing map only
		// replaces its data.
		if(!playerSceneNameList.Contains(sceneName)){
			playerSceneNameList.Add(sceneName);			
			//重新打包场景名字
			PlayerPrefs.SetString(PLAYER_SCENE_NAME_LIST_KEY,PackPlayerScenesName());
		}
		PlayerPrefs.SetString(PLAYER_SCENE_KEY_PREFIX+sceneName,sceneInfosStr);
		PlayerPrefs.Save();		
	}
	
	public void DeletePlayerScene(string sceneName){
		int idx=playerSceneNameList.IndexOf(sceneName);
		if(idx<0)
			return;		
		playerSceneNameList.FastRemoveAt(idx);	
		PlayerPrefs.DeleteKey(PLAYER_SCENE_KEY_PREFIX+sceneName);
		// The name list is stored again after the removal so it matches the in-memory list.
		PlayerPrefs.SetString(PLAYER_SCENE_NAME_LIST_KEY,PackPlayerScenesName());
		PlayerPrefs.Save();
	}
	
	public string GetFirstPlayerSceneName(){
		if(playerSceneNameList.size==0)
			return DEFAULT_SCENE_NAME;
		return playerSceneNameList[0];
	}
	
	public MFList<string> GetPlayerSceneNameList(){
		MFList<string> list=new MFList<string>();
		for(int i=0;i<playerSceneNameList.size;i++){
			list.Add(playerSceneNameList[i]);
		}
		return list;
	}
	
	public MFList<string> GetAllUnlockedSceneNameList(){
		MFList<string> list=new MFList<string>();		
		int i=0;
		for(;i<playerSceneNameList.size;i++){
			list.Add(playerSceneNameList[i]);
		}
		// Adds built-in maps from index 0 up to current battle minus 1, capped at the last index.
		// For example, battle 3 with 10 built-in maps adds indices 0 to 2. A battle value of 0 or
		// lower adds none.
		int count=GameUser.GetPlayerCurBattle()-1;
		int index=count<=defaultSceneNameList.size-1?count:defaultSceneNameList.size-1;
		for(i=0;i<=index;i++){
			list.Add(defaultSceneNameList[i]);
		}		
		return list;		
	}
	
	public bool ContainMap(string sceneName){
		return defaultSceneNameList.Contains(sceneName)||playerSceneNameList.Contains(sceneName);
	}
	//玩家自定义地图
	public bool IsPlayerScene(string sceneName){
		return playerSceneNameList.Contains(sceneName);	
	}
	//游戏内预设地图
	public bool IsSystemScene(string sceneName){
		int idx=0;
		// Also accepts names such as "Battle 12", where the text after the prefix parses as an
		// int.
		return defaultSceneNameList.Contains(sceneName)||(sceneName.StartsWith(SYSTEM_SCENE_NAME_PREFIX)&&int.TryParse(sceneName.Substring(SYSTEM_SCENE_NAME_PREFIX.Length),out idx));		
	}
	
	public Hashtable GetDefaultSceneInfos(){
		return MiniJSON.JsonDecode(Resources.Load<TextAsset>(DEFAULT_SCENE_DATA_PATH).text) as Hashtable;		
	}
	
	public Hashtable GetSceneInfos(string sceneName){				
		TextAsset textasset=Resources.Load<TextAsset>(SCENE_DATA_PATH+sceneName);
		// No Resources asset exists, so the map is either a player map or unknown. Unknown names
		// and player maps with no stored data both get the default map data.
		if(textasset==null){
			if(!playerSceneNameList.Contains(sceneName))
				return GetDefaultSceneInfos();
			
			string scenesInfos=PlayerPrefs.GetString(PLAYER_SCENE_KEY_PREFIX+sceneName);	
			if(string.IsNullOrEmpty(scenesInfos))
				return GetDefaultSceneInfos();
			
			return MiniJSON.JsonDecode(scenesInfos) as Hashtable;	
		}
		return MiniJSON.JsonDecode(textasset.text) as Hashtable;
	}
	
}
