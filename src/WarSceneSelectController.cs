/*
 * Runs the campaign map where players pick a battle. Wake creates a fresh local player, and Start
 * then loads the battle list from a JSON resource and colours each numbered scene item by the
 * saved progress. It also fits the camera's scroll range to the background row and registers
 * press, click and drag handlers. A click opens the battle's details window, and that window calls
 * TryToPlay, which fills the shared WarInfos with the player, an AI opponent and campaign settings
 * before opening the war scene. The static instance lives from Awake to OnDestroy and stops the
 * loader from reloading this scene while it is open.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Analytics;

public class WarSceneSelectController : MonoBehaviour
{
    private const float DRAG_TOLERANCE_SQUARE = 4f;
    private const float CLICK_TOLERANCE_SQUARE = 9f;

    private static string ITEM_DONE_MAT_PREFS_PATH = "Materials/SceneResources/WarSceneSelect/ItemDone";
    private static string ITEM_CUR_MAT_PREFS_PATH = "Materials/SceneResources/WarSceneSelect/ItemNow";
    private static string DEVELOPING_ITEM_MAT_PREFS_PATH = "Materials/SceneResources/WarSceneSelect/DevelopingItem";
    private static string ITEM_CUR_EFFECT_PREFS_PATH = "Prefabs/Particles/WarSelectItemCurEffect";
    private static string WAR_SCENE_INFOS_PATH = "DB/Infos/WarScenes";
    
    public static string SCENE_NAME = "WarSceneSelect";

    private static WarSceneSelectController instance;
    public static WarSceneSelectController Instance
    {
        get
        {
            return instance;
        }
    }

    public CameraCtrls CamCtrl; 
    public Transform SceneItemRoot;
    public Transform BgRoot;

    private Camera sceneCam;
    private int processingFingerId = -1;

    private float bgPosZ;

    private Dictionary<GameObject, int> sceneItemObjRefsIndexDict;
    private GameObject developingItemObj;

    private UIWarSceneSelect uiWarSceneSelect;

    private ArrayList warInfosList;

    private Vector3 startScreenPos;
    private Vector3 lastScreenPos;
    private Vector3 curScreenPos;
    private bool isPressing;

    private float screenToWorldFactor;

    private PlayerManager mPlayerMgr;
    private Color mColor;

    private E2AudioController e2AudioCtrl;
    private InputController inputCtrl;

    /// <summary>
    /// Registering the instance first lets OpenWarSceneSelectScene see that this scene is already
    /// live.
    /// </summary>
    void Awake()
    {
        instance = this;
        e2AudioCtrl = E2AudioController.Instance;

        CreateLocalPlayerInfosForSingleWarMode();
        UIManager.Instance.ClearAllUIWindows();
    }

    /// <summary>
    /// Order matters: the camera and the battle list must exist before InitSceneItems reads
    /// warInfosList and moves the camera, and the handlers that raycast through sceneCam are
    /// registered only after that.
    /// </summary>
    void Start()
    {
        uiWarSceneSelect = UIManager.Instance.CreateAndShowWindow("UIWarSceneSelect") as UIWarSceneSelect;

        SetupCam();
        bgPosZ = BgRoot.position.z;

        LoadWarInfos();
        InitSceneItems();

        RegisterInputHandler();

        // If a loading screen is still showing, the tutorial waits until it is reverted; otherwise
        // it starts at once.
        if (LoadingController.IsActiving())
        {
            LoadingController.Revert(TryToPlayGuideMovie);
        }
        else
        {
			TryToPlayGuideMovie();
        }
    }

    void OnDestroy()
    {
        UnregisterInputHandler();
        instance = null;      
    }

    void RegisterInputHandler()
    {
        inputCtrl = InputController.Instance;

        inputCtrl.RegisterPressHandler(ProcessPressed);
        inputCtrl.RegisterClickHandler(ProcessClick);
        inputCtrl.RegisterDragHandler(ProcessDrag);
    }

    /// <summary>
    /// Guards against a destroy with no prior Start, in which case no handlers were ever
    /// registered.
    /// </summary>
    void UnregisterInputHandler()
    {
        if (inputCtrl == null)
        {
            return;
        }

        inputCtrl.UnregisterPressHandler(ProcessPressed);
        inputCtrl.UnregisterClickHandler(ProcessClick);
        inputCtrl.UnregisterDragHandler(ProcessDrag);
    }

    void TryToPlayGuideMovie()
    {
        TutorialsManager.Instance.TryToPlayTutorial();
    }

    /// <summary>
    /// A new PlayerManager is built on every load of this scene, so earlier players are dropped,
    /// and the local player always gets colour index 0.
    /// </summary>
    void CreateLocalPlayerInfosForSingleWarMode()
    {
        mPlayerMgr = new PlayerManager();

        int playerId = PlayerManager.NextPlayerId;
        PlayerManager.MyId = playerId;

        mPlayerMgr.CreateNewPlayer(playerId, false, true);
        mPlayerMgr.MyInfos.ColorIndex = 0;
        mColor = ColorManager.Instance.GetColor(0);
    }

    /// <summary>
    /// Enum.Parse throws ArgumentException if wbType matches no TroopType name.
    /// </summary>
    void CreateAIInfosForSingleWarMode(int colorIndex, string wbType)
    {
        int playerId = PlayerManager.NextPlayerId;
        PlayerInfos newAIWarInfos = mPlayerMgr.CreateNewPlayer(playerId, true, false);
        newAIWarInfos.ColorIndex = colorIndex;
        newAIWarInfos.WBType = (TroopType) System.Enum.Parse(typeof(TroopType), wbType);
    }

    /// <summary>
    /// Derives the camera's scroll limits from the background row, whose columns are all assumed to
    /// be the width of the first child's x scale.
    /// </summary>
    void SetupCam()
    {
        sceneCam = CamCtrl.Cam;
        float colWidth = BgRoot.GetChild(0).localScale.x;

        // Example: 4 columns of width 10 give overscan 5 and rowLength 40; with orthographic size
        // 5 and aspect 2, halfCamWidth is 10, so the two x values are 5 and 25, keeping the view
        // inside the row.
        float overscan = colWidth / 2;
        float rowLength = BgRoot.childCount * colWidth;

        float halfCamWidth = sceneCam.orthographicSize * sceneCam.aspect;
        float camY = sceneCam.transform.position.y;

        // setup cam bd
        CamCtrl.Boundary = new Vector4(-overscan + halfCamWidth,
                               rowLength - overscan - halfCamWidth,
                               camY,
                               camY);

        // other settings
        screenToWorldFactor = halfCamWidth * 2 / Screen.width;
    }

    /// <summary>
    /// Item numbering comes from each child's GameObject name, not its sibling position.
    /// Convert.ToInt32 throws on a name that is not a number.
    /// </summary>
    void InitSceneItems()
    {
        sceneItemObjRefsIndexDict = new Dictionary<GameObject, int>();

        Material itemDoneMat = Resources.Load<Material>(ITEM_DONE_MAT_PREFS_PATH);
        Material itemCurMat = Resources.Load<Material>(ITEM_CUR_MAT_PREFS_PATH);

        int maxFinishedBattle = GameUser.GetPlayerCurBattle();

        GameObject curItemObj = null;
        Transform curItemTrans = null;
        int curItemIndex = 0;

        // Only as many children as there are battle entries are set up, the smaller of the two
        // counts.
        int validItemNum = (warInfosList.Count <= SceneItemRoot.childCount)
                         ? warInfosList.Count : SceneItemRoot.childCount;

        for (int i = 0; i < validItemNum; i++)
        {
            curItemTrans = SceneItemRoot.GetChild(i);
            curItemObj = curItemTrans.gameObject;
            curItemIndex = System.Convert.ToInt32(curItemObj.name);

            // Each done or current item gets its own material copy, so changing one item's
            // material leaves the shared asset and the other items untouched. Items past the
            // current battle are not activated here.
            if (curItemIndex < maxFinishedBattle)
            {
                curItemObj.GetComponent<WarSceneSelecionItemCtrl>().SetMat(UnityEngine.Object.Instantiate(itemDoneMat));
                curItemObj.SetActive(true);
            }
            else if (curItemIndex == maxFinishedBattle)
            {
                curItemObj.GetComponent<WarSceneSelecionItemCtrl>().SetMat(UnityEngine.Object.Instantiate(itemCurMat));
                GameObject curItemEffect = Object.Instantiate(Resources.Load<GameObject>(ITEM_CUR_EFFECT_PREFS_PATH));

                Transform curItemEffectTrans = curItemEffect.transform;
                Vector3 pos = curItemTrans.position;
                // The effect is placed at the item's x and y but at a fixed depth of 40, and the
                // camera is centred on that point.
                pos.z = 40;

                curItemEffectTrans.position = pos;
                curItemEffectTrans.rotation = Quaternion.identity;
                curItemEffectTrans.localScale = Vector3.one;

                curItemObj.SetActive(true);

                CamCtrl.SetCamPos(pos);
            }

            // Every valid item is registered, including locked ones, and the stored name number is
            // later used as the index into warInfosList.
            sceneItemObjRefsIndexDict.Add(curItemObj, curItemIndex);
        }

        // Once every listed battle is finished and a spare child exists, that next child becomes
        // the coming-soon item. Example: 5 battles, 6 children and progress 5 make child 5 the
        // developing item.
        if (warInfosList.Count == validItemNum && maxFinishedBattle >= validItemNum
            && validItemNum < SceneItemRoot.childCount)
        {
            curItemTrans = SceneItemRoot.GetChild(validItemNum);
            developingItemObj = curItemTrans.gameObject;

            GameObject curItemEffect = Object.Instantiate(Resources.Load<GameObject>(ITEM_CUR_EFFECT_PREFS_PATH));

            Transform curItemEffectTrans = curItemEffect.transform;
            Vector3 pos = curItemTrans.position;
            pos.z = 40;

            curItemEffectTrans.position = pos;
            curItemEffectTrans.rotation = Quaternion.identity;
            curItemEffectTrans.localScale = Vector3.one;

            developingItemObj.SetActive(true);
            CamCtrl.SetCamPos(pos);
        }
    }

    void LoadWarInfos()
    {
        TextAsset warInfosContent = Resources.Load<TextAsset>(WAR_SCENE_INFOS_PATH);
        // JsonDecode's result is cast with as, so warInfosList is null unless the top-level JSON
        // value is an array.
        warInfosList = MiniJSON.JsonDecode(warInfosContent.text) as ArrayList;
    }

    /// <summary>
    /// Returns true only when the ray, cast up to 100 units, hits a registered scene item, which
    /// then plays its light effect.
    /// </summary>
    bool ProcessPressed(Vector3 screenPos)
    {
        Ray ray = sceneCam.ScreenPointToRay(screenPos);
        RaycastHit hitInfo;
        if (Physics.Raycast(ray, out hitInfo, 100))
        {
            GameObject hitGo = hitInfo.transform.gameObject;
            if (sceneItemObjRefsIndexDict.ContainsKey(hitGo))
            {
                hitGo.GetComponent<WarSceneSelecionItemCtrl>().PlayLightEffect();
                return true;
            }
        }

        return false;
    }

    bool ProcessClick(Vector3 screenPos)
    {
        Ray ray = sceneCam.ScreenPointToRay(screenPos);
        RaycastHit hitInfo;
        if (Physics.Raycast(ray, out hitInfo, 100))
        {
            GameObject hitGo = hitInfo.transform.gameObject;
            if (sceneItemObjRefsIndexDict.ContainsKey(hitGo))
            {
                // is valid item 
                e2AudioCtrl.Play_EffectSound(E2AudioType.TAP);

                // The index comes from the item's name, so a name past the end of warInfosList
                // would throw here.
                int warIndex = sceneItemObjRefsIndexDict[hitGo];
                uiWarSceneSelect.ShowBattleDetails(warIndex,
                                                   warInfosList[warIndex] as Hashtable, mColor);

                return true;
            }
            else if (developingItemObj == hitGo)
            {
                // developing 
                Analytics.CustomEvent("ClickComingSoonBtnInSceneSelect");
                UIManager.Instance.ShowConfirmationWnd("New battle is coming soon. Like us on Facebook to get more news.",
                                                       "Facebook",
                                                       "Not Now",
                                                       GoToFacebook,
                                                       null);
            }
        }

        return false;
    }

    void GoToFacebook()
    {
        Analytics.CustomEvent("GoToFacebook");
        Application.OpenURL(UrlInfos.FACEBOOK_PAGE_URL);
    }

    /// <summary>
    /// Only horizontal movement is used: the screen offset in pixels is scaled to world units. With
    /// halfCamWidth 10 and a 1000-pixel screen, a 50-pixel drag moves the camera 1 unit.
    /// </summary>
    bool ProcessDrag(Vector3 screenOffset)
    {
        CamCtrl.MoveDirect(new Vector2(screenOffset.x * screenToWorldFactor, 0));
        return true;
    }

    /// <summary>
    /// Joins items with a comma after each one, so ["troop_a", "strategy_b"] is sent as
    /// "troop_a,strategy_b," and an empty list as an empty string.
    /// </summary>
    void SendPlayerItemsToAnalytics(MFList<string> itemList, int warIndex)
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();

        for (int i = 0; i < itemList.size; i++)
        {
            sb.Append(itemList[i]);
            sb.Append(",");
        }

        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("warIndex", warIndex.ToString());
        dict.Add("items", sb.ToString());
        Analytics.CustomEvent("PlayerItemsInCampaign", dict);
    }

    /// <summary>
    /// Called with the player's picks for a battle. Troop and strategy names are lowercased and
    /// prefixed, then stored as the local player's items before the opponent and war settings are
    /// built.
    /// </summary>
    public void TryToPlay(int warIndex, MFList<string> selectedTroopNameList, string selectedWBName, MFList<string> selectedStrategyNameList)
    {
        // update player selected skills
        MFList<string> items = new MFList<string>();
        for (int i = 0; i < selectedTroopNameList.size; i++)
        {
            items.Add(string.Format("troop_{0}", selectedTroopNameList[i].ToLower()));
        }

        for (int i = 0; i < selectedStrategyNameList.size; i++)
        {
            items.Add(string.Format("strategy_{0}", selectedStrategyNameList[i].ToLower()));
        }

        mPlayerMgr.MyInfos.Items = items;
        mPlayerMgr.MyInfos.WBType = (TroopType)System.Enum.Parse(typeof(TroopType), selectedWBName);


        // create opponent infos
        Hashtable warInfos = warInfosList[warIndex] as Hashtable;
        // aiColor is converted from the JSON value, and aiWB must name a TroopType or Enum.Parse
        // throws.
        CreateAIInfosForSingleWarMode(System.Convert.ToInt32(warInfos["aiColor"]), warInfos["aiWB"] as string);

        WarInfos info = WarInfos.Instance;
        // The shared WarInfos is released before it is filled, so no settings from an earlier war
        // carry over.
        info.Release();

        info.WarSceneName = warInfos["id"] as string;
        info.PlayerMgr = mPlayerMgr;
        info.NetEnabled = false;
        info.CurWarClient = new WarClient_Offline();
        info.CurWarIndex = warIndex;
        info.BType = BattleType.CAMPAIGN;
        info.SourceSceneName = SCENE_NAME;

        // Fresh random seeds are applied before the war scene opens, so each campaign run starts
        // from new seeds.
        MyRandom.UpdateRandomSeeds(MyRandom.CreateRandomSeeds());
        SendPlayerItemsToAnalytics(items, warIndex);
        WarManager.OpenWarScene();
    }

    public void TryToSandbox(int warIndex)
    {
        Hashtable warInfos = warInfosList[warIndex] as Hashtable;
        LHvsRHController.OpenSandbox(warInfos["id"] as string, OpenWarSceneSelectScene);
    }

    public void TryToBackToMenu()
    {
        MenuController.OpenMenuScene();
    }

    static void GoToWarSceneSelectScene()
    {
        UIManager.Instance.ClearAllUIWindows();
        UnityEngine.SceneManagement.SceneManager.LoadScene(SCENE_NAME);
    }

    public static void OpenWarSceneSelectScene()
    {
        OpenWarSceneSelectScene(null);
    }

    /// <summary>
    /// targetMapName is not read. The call does nothing while this scene's controller exists;
    /// otherwise the loading screen plays and then clears all UI windows and loads this scene.
    /// </summary>
    public static void OpenWarSceneSelectScene(string targetMapName)
    {
        if (instance != null)
        {
            return;
        }

        LoadingController.Play(GoToWarSceneSelectScene);
    }
}
