/*
 * Runs a map-editing scene that paints environment types onto the cells of a stored map and saves
 * the result. The static OpenEditMapScene stores a target map name and a return callback, then
 * plays a loading transition that loads this scene. On Start the instance does four things: it
 * builds randomized materials per environment type from a JSON list, loads the map's scene infos,
 * creates one hidden plane per "environmentItems" cell and turns editing on. While editing, clicks
 * and drags paint the selected type, and each real change marks the map unsaved. Saving writes the
 * grid back into the map hashtable; going back invokes the stored callback once, or opens the menu
 * scene if there is none.
 */
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;

public class EditMapController : MonoBehaviour
{
    /// <summary>
    /// Cells per atlas row; CreateMat uses 1/8 as both cell width and height, so the atlas is read
    /// as an 8 by 8 grid.
    /// </summary>
    private const int BACKGROUND_TEX_COLS = 8;

    public delegate void BackToSourceSceneHandler(string targetMapName);

    /// <summary>
    /// One map cell: a plane scaled 1.6 at the cell's world position, whose renderer stays hidden
    /// for NORMAL cells or when no material exists for the type.
    /// </summary>
    private class PosInfos
    {
        public EnvironmentType EnvType;
        public GameObject Obj;
        private MeshRenderer meshRenderer;

        public PosInfos(Vector3 pos)
        {
            EnvType = EnvironmentType.NORMAL;
            Obj = new GameObject();
            Transform objTrans = Obj.transform;
            objTrans.position = pos;
            objTrans.rotation = Quaternion.identity;
            objTrans.localScale = new Vector3(1.6f, 1.6f, 1.6f);
            Obj.AddComponent<MeshFilter>().sharedMesh = MeshManager.Instance.GetMeshByType(WarMeshType.PLANE_MESH_ONE_ONE);
            meshRenderer = Obj.AddComponent<MeshRenderer>();
            meshRenderer.enabled = false;
        }

        public void Reset()
        {
            EnvType = EnvironmentType.NORMAL;
            meshRenderer.enabled = false;
        }

        /// <summary>
        /// Returns true only when the type actually changes; UpdateEnvMap uses that to mark the map
        /// unsaved. Repainting a cell with its current type keeps its old randomly chosen material.
        /// </summary>
        public bool UpdateEnvMat(Material mat, EnvironmentType envType)
        {
            if (EnvType == envType)
            {
                return false;
            }

            this.EnvType = envType;

            if (envType == EnvironmentType.NORMAL || mat == null)
            {
                meshRenderer.enabled = false;
                return true;
            }

            meshRenderer.sharedMaterial = mat;
            meshRenderer.enabled = true;

            return true;
        }
    }

    /// <summary>
    /// Both are Resources paths: the JSON list of materials per type and the atlas material that
    /// CreateMat clones.
    /// </summary>
    private static string ENVIRONMENT_MAT_DATA_PATH = "DB/Scenes/Environment/Env_Mat";
    private static string BACKGROUND_MAT_PATH = "Materials/Env/BaseEnv";

    private static string DEFAULT_PLAYER_SCENE_NAME = "PlayerMap";

    //when this object awake, load the target map
    private static string TARGET_MAP_NAME = string.Empty;
    /// <summary>
    /// Static so it survives the scene load started by OpenEditMapScene; Back calls it at most once
    /// and then clears it.
    /// </summary>
    private static BackToSourceSceneHandler BACK_TO_SOURCE_SCENE_HANDLER = null;
    public static string SCENE_NAME = "EditMap";

    /// <summary>
    /// Indexed [row][col] with the same shape as the map's "environmentItems" rows, so
    /// UpdateCurMapInfos can write it back cell for cell.
    /// </summary>
    private MFList<MFList<PosInfos>> envMap;
    //mat list by Env type
    //each Env Type, assign some mats in random.
    private Dictionary<EnvironmentType, MFList<Material>> mapMatDict;

    private bool isDirty;

    private Hashtable curMapInfos;
    private string curMapName;
    public string CurMapName
    {
        get { return curMapName; }
    }

    private bool isEditing;
    public bool IsEditing
    {
        get { return isEditing; }
    }

    private bool isSaved;
    public bool IsSaved
    {
        get { return isSaved; }
    }

    private UIMapEditor uiMapEditor;
    /// <summary>
    /// Type painted by clicks and drags; only UpdateEditingEnvType changes it, and it starts as
    /// NORMAL.
    /// </summary>
    private EnvironmentType curEnvType;

    private WarScene curWarScene;

    private WarSceneManager warSceneManager;
    private UIManager uiManager;
    private InputController inputCtrl;

    private static EditMapController instance;

    public static EditMapController Instance
    {
        get { return instance; }
    }

    private void Awake()
    {
        instance = this;

        curEnvType = EnvironmentType.NORMAL;

        warSceneManager = WarSceneManager.Instance;
        uiManager = UIManager.Instance;
        inputCtrl = InputController.Instance;
    }

    private void Start()
    {
        //generate
        GenerateMapMatDict();
        // Sets isEditing false and then toggles it, so editing starts switched on and the click
        // and drag handlers are registered.
        InitMapDatas();
        isEditing = false;
        ToggleEdit();

        isSaved = true;
        InitUIMapEditor();

        inputCtrl.RegisterBackHandler(ProcessBack);

        // Ends the loading transition that OpenEditMapScene started before this scene loaded.
        if (LoadingController.IsActiving())
        {
            LoadingController.Revert(null);
        }
    }

    private void OnDestroy()
    {
        // Input handlers are removed before the war scene is cleared, so no callback reaches a
        // released grid.
        UnregisterInputHandlers();
        if (inputCtrl != null)
        {
            inputCtrl.UnregisterBackHandler(ProcessBack);
        }

        if (curWarScene != null)
        {
            curWarScene.Clear();
            curWarScene = null;
        }

        if (envMap != null)
        {
            for (int i = 0; i < envMap.size; i++)
            {
                envMap[i].Release();
            }
            envMap.Release();
        }
        if (this.mapMatDict != null)
        {
            this.mapMatDict.Clear();
        }

        // Clearing the instance lets OpenEditMapScene accept a new request.
        instance = null;
    }

    /// <summary>
    /// Clones the atlas material and sets _Range to one cell, counting rows down from the top.
    /// Example: cellIndex 10 gives column 2 and row 1, so the range is (0.25, 1 - 2*0.125 = 0.75,
    /// 0.125, 0.125).
    /// </summary>
    private Material CreateMat(Material source, int cellIndex)
    {
        Material newMat = GameObject.Instantiate(source);
        float cellSize = 1f / BACKGROUND_TEX_COLS;

        newMat.SetVector("_Range", new Vector4(cellIndex % BACKGROUND_TEX_COLS * cellSize, 1 - (cellIndex / BACKGROUND_TEX_COLS + 1) * cellSize, cellSize, cellSize));

        return newMat;
    }

    /// <summary>
    /// Expects a JSON array of objects with a "type" enum name and a "mats" array of atlas cell
    /// indices. Enum.Parse throws on an unknown name, and Dictionary.Add throws if a type appears
    /// twice.
    /// </summary>
    private void GenerateMapMatDict()
    {
        mapMatDict = new Dictionary<EnvironmentType, MFList<Material>>();

        Material rawMat = Resources.Load<Material>(BACKGROUND_MAT_PATH);

        ArrayList allInfos = MiniJSON.JsonDecode(Resources.Load<TextAsset>(ENVIRONMENT_MAT_DATA_PATH).text) as ArrayList;
        Hashtable matInfos = null;
        MFList<Material> list = null;
        ArrayList mats = null;

        for (int i = 0; i < allInfos.Count; i++)
        {
            matInfos = allInfos[i] as Hashtable;
            list = new MFList<Material>();
            mapMatDict.Add((EnvironmentType)System.Enum.Parse(typeof(EnvironmentType), matInfos["type"] as string), list);

            mats = matInfos["mats"] as ArrayList;
            for (int j = 0; j < mats.Count; j++)
            {
                list.Add(CreateMat(rawMat, System.Convert.ToInt32(mats[j])));
            }
        }
    }

    /// <summary>
    /// Picks one of the type's materials through MyRandom.Range; returns null for types absent from
    /// the JSON.
    /// </summary>
    private Material GetMapMatByEnvType(EnvironmentType envType)
    {
        if (!mapMatDict.ContainsKey(envType))
        {
            return null;
        }

        MFList<Material> matList = mapMatDict[envType];
        return matList[MyRandom.Range(0, matList.size - 1)];
    }

    private void InitMapDatas()
    {
        //maybe there is a target map!
        if (!string.IsNullOrEmpty(TARGET_MAP_NAME))
        {
            curMapName = TARGET_MAP_NAME;
            TARGET_MAP_NAME = string.Empty;
        }

        //back by default or not set targetMapName
        if (string.IsNullOrEmpty(curMapName))
        {
            curMapName = DEFAULT_PLAYER_SCENE_NAME;
        }

        curMapInfos = warSceneManager.GetSceneInfos(curMapName);
        Hashtable background = curMapInfos["background"] as Hashtable;

        curWarScene = new WarScene(background);
        curWarScene.InitWarScene(false, false, false);
        curWarScene.ResetWarCamera(Camera.main);

        envMap = new MFList<MFList<PosInfos>>();
        ArrayList envItems = background["environmentItems"] as ArrayList;
        ArrayList rowDatas = null;
        MFList<PosInfos> rowItem = null;
        PosInfos item = null;
        EnvironmentType envType;


        // Each row entry is an int EnvironmentType value. Cells start as NORMAL, so UpdateEnvMat
        // only shows those with another type.
        for (int i = 0; i < envItems.Count; i++)
        {
            rowDatas = envItems[i] as ArrayList;
            rowItem = new MFList<PosInfos>();
            for (int j = 0; j < rowDatas.Count; j++)
            {
                envType = (EnvironmentType)System.Convert.ToInt32(rowDatas[j]);

                item = new PosInfos(curWarScene.ConvertScenePosToWorldPos(i, j, 60f, false));
                item.UpdateEnvMat(GetMapMatByEnvType(envType), envType);

                rowItem.Add(item);
            }
            envMap.Add(rowItem);
        }
    }

    /// <summary>
    /// Rebuilds "environmentItems" as rows of int type values from envMap and stores it into the
    /// loaded map's background hashtable in place.
    /// </summary>
    private void UpdateCurMapInfos()
    {
        ArrayList envItems = new ArrayList();
        ArrayList rowDatas = null;
        MFList<PosInfos> rowItem = null;

        for (int i = 0; i < envMap.size; i++)
        {
            rowItem = envMap[i];
            rowDatas = new ArrayList();
            for (int j = 0; j < rowItem.size; j++)
            {
                rowDatas.Add((int)rowItem[j].EnvType);
            }
            envItems.Add(rowDatas);
        }

        Hashtable background = curMapInfos["background"] as Hashtable;
        background["environmentItems"] = envItems;
    }

    private void RegisterInputHandlers()
    {
        inputCtrl.RegisterClickHandler(ProcessClick);
        inputCtrl.RegisterDragHandler(ProcessDrag);
    }

    private void UnregisterInputHandlers()
    {
        if (inputCtrl != null)
        {
            inputCtrl.UnregisterClickHandler(ProcessClick);
            inputCtrl.UnregisterDragHandler(ProcessDrag);
        }
    }

    /// <summary>
    /// No bounds check here: positions come from a successful ConvertScreenPosToScenePos or from
    /// the drag walk between two such positions.
    /// </summary>
    private void UpdateEnvMap(WarUtils.WarPos scenePos)
    {
        if (envMap[scenePos.Row][scenePos.Col].UpdateEnvMat(GetMapMatByEnvType(curEnvType), curEnvType))
        {
            UpdateSaveStatus(false);
        }
    }

    private void InitUIMapEditor()
    {
        uiMapEditor = uiManager.CreateAndShowWindow("UIMapEditor") as UIMapEditor;
    }

    /// <summary>
    /// Touches the save button only when the status flips, so repeated edits do not refresh the UI
    /// each time.
    /// </summary>
    private void UpdateSaveStatus(bool isSaved)
    {
        if (this.isSaved != isSaved)
        {
            this.isSaved = isSaved;
            uiMapEditor.UpdateSaveBtn(isSaved);
        }
    }

    private bool ProcessClick(Vector3 screenPos)
    {
        if (isEditing)
        {
            WarUtils.WarPos scenePos = new WarUtils.WarPos();
            if (curWarScene.ConvertScreenPosToScenePos(screenPos.x, screenPos.y, ref scenePos))
            {
                UpdateEnvMap(scenePos);
            }
        }

        return true;
    }

    private bool ProcessDrag(Vector3 delta)
    {
        if (isEditing)
        {
            Vector3 curScreenPos = inputCtrl.CurInput.CurScreenPos;
            WarUtils.WarPos curScenePos = new WarUtils.WarPos();
            if (curWarScene.ConvertScreenPosToScenePos(curScreenPos.x, curScreenPos.y, ref curScenePos))
            {
                Vector3 lastScreenPos = inputCtrl.CurInput.LastScreenPos;
                WarUtils.WarPos lastScenePos = new WarUtils.WarPos();
                if (curWarScene.ConvertScreenPosToScenePos(lastScreenPos.x, lastScreenPos.y, ref lastScenePos))
                {
                    if (lastScenePos.Row != curScenePos.Row || lastScenePos.Col != curScenePos.Col)
                    {
                        int start_row = lastScenePos.Row;
                        int end_row = curScenePos.Row;

                        int start_col = lastScenePos.Col;
                        int end_col = curScenePos.Col;

                        int increment_row = end_row > start_row ? 1 : -1;
                        int increment_col = end_col > start_col ? 1 : -1;

                        while (start_row != end_row || start_col != end_col)
                        {
                            UpdateEnvMap(new WarUtils.WarPos(start_row, start_col));

                            if (start_row != end_row)
                            {
                                start_row += increment_row;
                            }

                            if (start_col != end_col)
                            {
                                start_col += increment_col;
                            }
                        }
                    }
                }

                UpdateEnvMap(curScenePos);
            }
        }

        return true;
    }

    /// <summary>
    /// The callback gets the edited map name and is cleared after one use, so a later Back opens
    /// the menu scene.
    /// </summary>
    private void Back()
    {
        //the sourceSceneHandler!
        if (BACK_TO_SOURCE_SCENE_HANDLER != null)
        {
            BACK_TO_SOURCE_SCENE_HANDLER(curMapName);
            BACK_TO_SOURCE_SCENE_HANDLER = null;
        }
        //back to default scene
        else
        {
            MenuController.OpenMenuScene();
        }
    }

    private void DiscardChangesAndBack()
    {
        Analytics.CustomEvent("DiscardChangesAndBack");
        Back();
    }

    private bool ProcessBack()
    {
        TryToBack();
        return true;
    }

    /// <summary>
    /// UpdateCurMapInfos must run first so the hashtable passed to SavePlayerScene holds the
    /// current grid.
    /// </summary>
    public void SaveCurMap()
    {
        Analytics.CustomEvent("SaveMap");

        UpdateCurMapInfos();
        warSceneManager.SavePlayerScene(curMapName, curMapInfos);

        UpdateSaveStatus(true);
    }

    /// <summary>
    /// The analytics event is sent only when the selected type really changes.
    /// </summary>
    public void UpdateEditingEnvType(EnvironmentType envType)
    {
        if (curEnvType != envType)
        {
            string eventKey = "SelectEnvType";

            Dictionary<string, object> eventData = new Dictionary<string, object>();
            eventData.Add("Env", envType.ToString());

            Analytics.CustomEvent(eventKey, eventData);

            curEnvType = envType;
        }
    }

    /// <summary>
    /// Input goes either to the editor's click and drag handlers or to the war scene's out-of-war
    /// handlers, never to both.
    /// </summary>
    public void ToggleEdit()
    {
        isEditing = !isEditing;

        if(isEditing)
        {
            curWarScene.UnregisterInputHandlersOutOfWar();
            RegisterInputHandlers();
        }
        else
        {
            UnregisterInputHandlers();
            curWarScene.RegisterInputHandlersOutOfWar();
        }
    }

    public void TryToBack()
    {
        if (!isSaved)
        {
            // A confirmed discard records the DiscardChangesAndBack analytics event, then goes back.
            uiManager.ShowConfirmationWnd("Do you want to discard changes?", DiscardChangesAndBack);
        }
        else
        {
            Back();
        }
    }

    private static void GoToEditMapScene()
    {
        UIManager.Instance.ClearAllUIWindows();
        SceneManager.LoadScene(SCENE_NAME);
    }

    /// <summary>
    /// Ignored while an editor instance exists or when the name is empty. The scene itself is
    /// loaded later by GoToEditMapScene, through the loading transition.
    /// </summary>
    public static void OpenEditMapScene(string targetMapName, BackToSourceSceneHandler sourceSceneHandler)
    {
        if (instance != null || string.IsNullOrEmpty(targetMapName))
        {
            return;
        }

        TARGET_MAP_NAME = targetMapName;
        BACK_TO_SOURCE_SCENE_HANDLER = sourceSceneHandler;

        LoadingController.Play(GoToEditMapScene);
    }

}
