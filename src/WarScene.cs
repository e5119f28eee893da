using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The battlefield of one map, built from the map's background. Its environmentItems give the
/// scene grid (rows x cols, indexed [row][col]). The war area is every row and all columns but
/// the outermost one on each side: units enter from those columns and walk off through them when
/// they retreat. The opponent enters on column 0 and the player on the last column. Cells are
/// 1.6 world units, column along x and row along y, with the scene centred on the world origin.
/// In war the scene also keeps who stands in and who is heading for each cell, the terrain, and
/// the two camps' attack maps: PlayerAttackMap holds the opponents' potentials (read by player
/// units) and OpponentAttackMap the players'.
/// </summary>
public class WarScene : WarItem
{
    private const float GRID_SIZE = 1.6f;

    private const int ENTRANCE_COLS = 1;

    private const string ENVIRONMENT_MAT_DATA_PATH = "DB/Scenes/Environment/Env_Mat";
    private const string ENVIRONMENT_ATTR_DATA_PATH = "DB/Scenes/Environment/Env_Attrs";
    private const string BACKGROUND_MAT_PATH = "Materials/Env/BaseEnv";
    private const string BORDER_MAT_PATH = "Materials/Env/WarBorder";
    private const string ADDITIONAL_TEX_MAT_PATH = "Materials/Env/MapAddTex/";
    private const int BACKGROUND_TEX_COLS = 8;

    private const float BORDER_WEIGHT = 0.16f;
    private const float BORDER_POS_Z = 57f;
    private const float ADDITIONAL_TEX_POS_Z = 58f;

    private const float MIN_ORTHOGRAPHIC_SIZE_FACTOR = 0.5f;

    /// <summary>
    /// Who stands in a cell and who has booked it.
    /// </summary>
    private class SceneGrid
    {
        public MFList<Troop> Troops = new MFList<Troop>();
        public MFList<Troop> BookedTroops = new MFList<Troop>();
        public MFList<WarBase> WarBases = new MFList<WarBase>();
    }

    /// <summary>
    /// One entry of Env_Attrs: whether the terrain bars movement, and the attributes it adds per
    /// troop type.
    /// </summary>
    private class EnvInfos
    {
        public bool Banned;
        public Dictionary<TroopType, TroopAttribute> TroopAttrsDict = new Dictionary<TroopType, TroopAttribute>();
    }

    private Hashtable background;

    private int sceneRows;
    private int sceneCols;
    private int minWarRow;
    private int maxWarRow;
    private int minWarCol;
    private int maxWarCol;

    private EnvironmentType[,] envTypes;
    private SceneGrid[,] grids;
    private Dictionary<EnvironmentType, EnvInfos> envInfosDict;

    private PotencialMap playerAttackMap;
    private PotencialMap opponentAttackMap;
    private PotencialMap unitAttackMap;

    private MFList<IAttackableItem> attackableItemList;

    private Camera warCamera;
    private CameraCtrls cameraCtrls;
    private int mapColorIndex;

    private bool hasRegisteredInputOutOfWar;

    private GameObject mapRoot;
    private GameObject[,] envTileObjs;
    private GameObject borderObj;
    private Mesh borderMesh;
    private GameObject additionalTexObj;
    private Dictionary<EnvironmentType, MFList<int>> envMatIndexDict;
    private Dictionary<int, Material> envMatDict;

    public WarScene(Hashtable background)
    {
        this.background = background;
        attackableItemList = new MFList<IAttackableItem>();

        SetupEnvTypes(background["environmentItems"] as ArrayList);
    }

    #region Properties
    public int SceneRows { get { return sceneRows; } }
    public int SceneCols { get { return sceneCols; } }
    public int MinWarRow { get { return minWarRow; } }
    public int MaxWarRow { get { return maxWarRow; } }
    public int MinWarCol { get { return minWarCol; } }
    public int MaxWarCol { get { return maxWarCol; } }

    public PotencialMap PlayerAttackMap { get { return playerAttackMap; } }
    public PotencialMap OpponentAttackMap { get { return opponentAttackMap; } }

    public int MapColorIndex
    {
        set
        {
            mapColorIndex = value;

            Camera cam = warCamera != null ? warCamera : Camera.main;
            if (cam != null)
            {
                cam.backgroundColor = ColorManager.Instance.GetMapColorByIndex(mapColorIndex);
            }
        }
    }
    #endregion

    #region Init
    /// <summary>
    /// Rows are the list's count and cols the first row's length. The outermost columns are left
    /// out of the war area.
    /// </summary>
    private void SetupEnvTypes(ArrayList environmentItems)
    {
        sceneRows = environmentItems.Count;
        sceneCols = sceneRows > 0 ? (environmentItems[0] as ArrayList).Count : 0;

        minWarRow = 0;
        maxWarRow = sceneRows - 1;
        minWarCol = ENTRANCE_COLS;
        maxWarCol = sceneCols - 1 - ENTRANCE_COLS;

        envTypes = new EnvironmentType[sceneRows, sceneCols];
        ArrayList rowDatas = null;
        for (int row = 0; row < sceneRows; row++)
        {
            rowDatas = environmentItems[row] as ArrayList;
            for (int col = 0; col < sceneCols && col < rowDatas.Count; col++)
            {
                envTypes[row, col] = (EnvironmentType)Convert.ToInt32(rowDatas[col]);
            }
        }
    }

    private void InitSceneGrids()
    {
        grids = new SceneGrid[sceneRows, sceneCols];
        for (int row = 0; row < sceneRows; row++)
        {
            for (int col = 0; col < sceneCols; col++)
            {
                grids[row, col] = new SceneGrid();
            }
        }

        // Sized to the whole scene, so units on the entrance columns read them too.
        playerAttackMap = new PotencialMap(sceneRows, sceneCols, 0, 0);
        opponentAttackMap = new PotencialMap(sceneRows, sceneCols, 0, 0);

        // TroopsManager.Reset has loaded it before the war scene is initialised.
        unitAttackMap = TroopsManager.Instance.TroopAttackMap;
    }

    /// <summary>
    /// Env_Attrs: {"FOREST":{"banned":0,"troopAttrs":{"ARCHER":{"defense":2}}},"WALL":{"banned":1}}.
    /// Attribute tables hold differences, as in strategy data. Without the file no terrain bars
    /// movement or adds anything.
    /// </summary>
    private void LoadEnvInfos()
    {
        envInfosDict = new Dictionary<EnvironmentType, EnvInfos>();

        TextAsset jsonText = Resources.Load<TextAsset>(ENVIRONMENT_ATTR_DATA_PATH);
        if (jsonText == null)
        {
            return;
        }

        Hashtable allInfos = MiniJSON.JsonDecode(jsonText.text) as Hashtable;
        foreach (DictionaryEntry entry in allInfos)
        {
            EnvironmentType envType = (EnvironmentType)Enum.Parse(typeof(EnvironmentType), entry.Key as string);
            Hashtable envNode = entry.Value as Hashtable;

            EnvInfos envInfos = new EnvInfos();
            envInfos.Banned = Convert.ToInt32(envNode["banned"]) == 1;

            Hashtable troopAttrsNode = envNode["troopAttrs"] as Hashtable;
            if (troopAttrsNode != null)
            {
                foreach (DictionaryEntry attrEntry in troopAttrsNode)
                {
                    TroopType troopType = (TroopType)Enum.Parse(typeof(TroopType), attrEntry.Key as string);
                    TroopAttribute attr = new TroopAttribute();
                    attr.LoadDiffDatas(attrEntry.Value as Hashtable);
                    envInfos.TroopAttrsDict.Add(troopType, attr);
                }
            }

            envInfosDict.Add(envType, envInfos);
        }
    }

    /// <summary>
    /// In war the grids, terrain and attack maps are built and camera pan and zoom go through
    /// WarInputController. withBg draws the terrain tiles and the map's additional texture; the
    /// border is always drawn.
    /// </summary>
    public void InitWarScene(bool inWar, bool withBg, bool regOutOfWarInput)
    {
        if (inWar)
        {
            InitSceneGrids();
            LoadEnvInfos();

            WarInputController warInputCtrl = WarInputController.Instance;
            warInputCtrl.RegisterDragHandler(ProcessDrag);
            warInputCtrl.RegisterZoomHandler(ProcessZoom);
        }

        mapRoot = new GameObject("WarSceneMap");

        GenerateOrUpdateMapMat(background["environmentItems"] as ArrayList, withBg);
        GenerateOrUpdateMapBorder(background.ContainsKey("bannedCol") ? Convert.ToInt32(background["bannedCol"]) : -1);
        if (withBg)
        {
            GenerateOrUpdateMapAdditionalTex(background.ContainsKey("mapAddTex") ? background["mapAddTex"] as string : string.Empty);
        }
        MapColorIndex = Convert.ToInt32(background["bgColor"]);

        if (regOutOfWarInput)
        {
            RegisterInputHandlersOutOfWar();
        }
    }
    #endregion

    #region Camera and input
    /// <summary>
    /// Centres an orthographic camera on the scene, sized to show all of it, and hands it to a
    /// CameraCtrls for pan, zoom and shake. A null camera is ignored.
    /// </summary>
    public void ResetWarCamera(Camera cam)
    {
        if (cam == null)
        {
            return;
        }

        warCamera = cam;
        cam.orthographic = true;

        Transform camTrans = cam.transform;
        Vector3 camPos = camTrans.position;
        camPos.x = 0f;
        camPos.y = 0f;
        camTrans.position = camPos;

        float halfWidth = sceneCols * GRID_SIZE * 0.5f;
        float halfHeight = sceneRows * GRID_SIZE * 0.5f;
        float aspect = (float)Screen.width / Screen.height;
        float orthographicSize = Mathf.Max(halfHeight, halfWidth / aspect);
        cam.orthographicSize = orthographicSize;
        cam.backgroundColor = ColorManager.Instance.GetMapColorByIndex(mapColorIndex);

        // A CameraCtrls added here keeps this position and size as its default, since its Start
        // runs after this.
        cameraCtrls = cam.GetComponent<CameraCtrls>();
        if (cameraCtrls == null)
        {
            cameraCtrls = cam.gameObject.AddComponent<CameraCtrls>();
        }
        cameraCtrls.SetOrthographicSizeRange(orthographicSize * MIN_ORTHOGRAPHIC_SIZE_FACTOR, orthographicSize);
        cameraCtrls.Boundary = new Vector4(-halfWidth, halfWidth, -halfHeight, halfHeight);
    }

    public void ResetCameraToDefault()
    {
        if (cameraCtrls != null)
        {
            cameraCtrls.ResetDefault();
        }
    }

    public void ShakeCamera()
    {
        if (cameraCtrls != null)
        {
            cameraCtrls.Shake();
        }
    }

    private float GetWorldUnitsPerPixel()
    {
        return 2f * warCamera.orthographicSize / Screen.height;
    }

    /// <summary>
    /// The offset comes in screen pixels, already opposite to the finger.
    /// </summary>
    private bool ProcessDrag(Vector3 screenOffset)
    {
        if (cameraCtrls == null)
        {
            return false;
        }

        float unitsPerPixel = GetWorldUnitsPerPixel();
        cameraCtrls.MoveDirect(new Vector2(screenOffset.x * unitsPerPixel, screenOffset.y * unitsPerPixel));
        return true;
    }

    /// <summary>
    /// Fingers moving apart give a positive delta, which zooms in.
    /// </summary>
    private bool ProcessZoom(float screenDelta)
    {
        if (cameraCtrls == null)
        {
            return false;
        }

        cameraCtrls.UpdateOrthographicSize(-screenDelta * GetWorldUnitsPerPixel());
        return true;
    }

    public void RegisterInputHandlersOutOfWar()
    {
        if (hasRegisteredInputOutOfWar)
        {
            return;
        }

        InputController inputCtrl = InputController.Instance;
        inputCtrl.RegisterDragHandler(ProcessDrag);
        inputCtrl.RegisterZoomHandler(ProcessZoom);
        hasRegisteredInputOutOfWar = true;
    }

    public void UnregisterInputHandlersOutOfWar()
    {
        if (!hasRegisteredInputOutOfWar)
        {
            return;
        }

        InputController inputCtrl = InputController.Instance;
        inputCtrl.UnregisterDragHandler(ProcessDrag);
        inputCtrl.UnregisterZoomHandler(ProcessZoom);
        hasRegisteredInputOutOfWar = false;
    }
    #endregion

    #region Map drawing
    private void LoadEnvMatIndexes()
    {
        envMatIndexDict = new Dictionary<EnvironmentType, MFList<int>>();
        envMatDict = new Dictionary<int, Material>();

        ArrayList allInfos = MiniJSON.JsonDecode(Resources.Load<TextAsset>(ENVIRONMENT_MAT_DATA_PATH).text) as ArrayList;
        for (int i = 0; i < allInfos.Count; i++)
        {
            Hashtable sinfo = allInfos[i] as Hashtable;
            MFList<int> indexList = new MFList<int>();
            ArrayList mats = sinfo["mats"] as ArrayList;
            for (int j = 0; j < mats.Count; j++)
            {
                indexList.Add(Convert.ToInt32(mats[j]));
            }
            envMatIndexDict.Add((EnvironmentType)Enum.Parse(typeof(EnvironmentType), sinfo["type"] as string), indexList);
        }
    }

    /// <summary>
    /// One cell of the 8 x 8 atlas of the BaseEnv material, counted from the top-left, as the map
    /// editor does. Variants of a terrain alternate by cell, so drawing draws nothing from MyRandom.
    /// </summary>
    private Material GetEnvMat(EnvironmentType envType, int row, int col)
    {
        if (envMatIndexDict == null)
        {
            LoadEnvMatIndexes();
        }

        MFList<int> indexList = null;
        if (!envMatIndexDict.TryGetValue(envType, out indexList) || indexList.size == 0)
        {
            return null;
        }

        int atlasIndex = indexList[(row * sceneCols + col) % indexList.size];
        Material mat = null;
        if (!envMatDict.TryGetValue(atlasIndex, out mat))
        {
            mat = UnityEngine.Object.Instantiate(Resources.Load<Material>(BACKGROUND_MAT_PATH));
            float cellSize = 1f / BACKGROUND_TEX_COLS;
            mat.SetVector("_Range", new Vector4(atlasIndex % BACKGROUND_TEX_COLS * cellSize, 1 - (atlasIndex / BACKGROUND_TEX_COLS + 1) * cellSize, cellSize, cellSize));
            envMatDict.Add(atlasIndex, mat);
        }

        return mat;
    }

    private GameObject CreateMapObj(string name, Vector3 worldPos, Vector3 scale, Mesh mesh, Material mat)
    {
        GameObject obj = new GameObject(name);
        Transform objTrans = obj.transform;
        objTrans.parent = mapRoot.transform;
        objTrans.position = worldPos;
        objTrans.rotation = Quaternion.identity;
        objTrans.localScale = scale;
        obj.AddComponent<MeshFilter>().sharedMesh = mesh;
        obj.AddComponent<MeshRenderer>().sharedMaterial = mat;
        return obj;
    }

    private void DestroyEnvTiles()
    {
        if (envTileObjs == null)
        {
            return;
        }

        foreach (GameObject obj in envTileObjs)
        {
            if (obj != null)
            {
                UnityEngine.Object.Destroy(obj);
            }
        }
        envTileObjs = null;
    }

    /// <summary>
    /// Reads the terrain again from environmentItems, and with withBg draws a tile on every cell
    /// that is not NORMAL.
    /// </summary>
    public void GenerateOrUpdateMapMat(ArrayList environmentItems, bool withBg)
    {
        SetupEnvTypes(environmentItems);

        DestroyEnvTiles();
        if (!withBg)
        {
            return;
        }

        envTileObjs = new GameObject[sceneRows, sceneCols];
        Mesh mesh = MeshManager.Instance.GetMeshByType(WarMeshType.PLANE_MESH_ONE_ONE, true);
        Vector3 scale = new Vector3(GRID_SIZE, GRID_SIZE, GRID_SIZE);
        for (int row = 0; row < sceneRows; row++)
        {
            for (int col = 0; col < sceneCols; col++)
            {
                EnvironmentType envType = envTypes[row, col];
                if (envType == EnvironmentType.NORMAL)
                {
                    continue;
                }

                Material mat = GetEnvMat(envType, row, col);
                if (mat == null)
                {
                    continue;
                }

                envTileObjs[row, col] = CreateMapObj("Env", ConvertScenePosToWorldPos(row, col, WarUtils.WARSCENE_ENV_MAT_POS_Z, false), scale, mesh, mat);
            }
        }
    }

    /// <summary>
    /// A frame around the war area; bannedCol (-1 for none) adds the blocking line on that
    /// column's high-column edge.
    /// </summary>
    public void GenerateOrUpdateMapBorder(int bannedCol)
    {
        if (borderObj != null)
        {
            UnityEngine.Object.Destroy(borderObj);
            borderObj = null;
        }
        if (borderMesh != null)
        {
            UnityEngine.Object.Destroy(borderMesh);
            borderMesh = null;
        }

        float width = (maxWarCol - minWarCol + 1) * GRID_SIZE;
        float height = (maxWarRow - minWarRow + 1) * GRID_SIZE;
        Vector3 center = (ConvertScenePosToWorldPos(minWarRow, minWarCol, BORDER_POS_Z, false)
                          + ConvertScenePosToWorldPos(maxWarRow, maxWarCol, BORDER_POS_Z, false)) * 0.5f;

        MeshManager meshManager = MeshManager.Instance;
        if (bannedCol >= 0)
        {
            float linePosX = ConvertScenePosToWorldPos(0, bannedCol, BORDER_POS_Z, false).x + GRID_SIZE * 0.5f - center.x;
            borderMesh = meshManager.CreateWarBorderMeshWithBlockLine(width, height, linePosX, BORDER_WEIGHT);
        }
        else
        {
            borderMesh = meshManager.CreateWarBorderMesh(width, height, BORDER_WEIGHT);
        }

        borderObj = CreateMapObj("Border", center, Vector3.one, borderMesh, Resources.Load<Material>(BORDER_MAT_PATH));
    }

    /// <summary>
    /// An overlay over the whole scene with the material named by the map; empty means none.
    /// </summary>
    public void GenerateOrUpdateMapAdditionalTex(string mapAddTex)
    {
        if (additionalTexObj != null)
        {
            UnityEngine.Object.Destroy(additionalTexObj);
            additionalTexObj = null;
        }

        if (string.IsNullOrEmpty(mapAddTex))
        {
            return;
        }

        Vector3 center = new Vector3(0f, 0f, ADDITIONAL_TEX_POS_Z);
        Vector3 scale = new Vector3(sceneCols * GRID_SIZE, sceneRows * GRID_SIZE, 1f);
        additionalTexObj = CreateMapObj("AdditionalTex", center, scale,
                                        MeshManager.Instance.GetMeshByType(WarMeshType.PLANE_MESH_ONE_ONE, true),
                                        Resources.Load<Material>(ADDITIONAL_TEX_MAT_PATH + mapAddTex));
    }
    #endregion

    #region Positions
    public bool CheckScenePosIsValid(int row, int col)
    {
        return row >= 0 && row < sceneRows && col >= 0 && col < sceneCols;
    }

    public bool CheckWarPosIsValid(int row, int col)
    {
        return CheckWarPosRowIsValid(row) && CheckWarPosColIsValid(col);
    }

    public bool CheckWarPosRowIsValid(int row)
    {
        return row >= minWarRow && row <= maxWarRow;
    }

    public bool CheckWarPosColIsValid(int col)
    {
        return col >= minWarCol && col <= maxWarCol;
    }

    public int GetEntranceCol(bool isPlayer)
    {
        return isPlayer ? maxWarCol + ENTRANCE_COLS : minWarCol - ENTRANCE_COLS;
    }

    /// <summary>
    /// Cell centres; isUnit marks unit bodies and places them like everything else.
    /// </summary>
    public Vector3 ConvertScenePosToWorldPos(int row, int col, float z, bool isUnit)
    {
        return new Vector3((col - (sceneCols - 1) * 0.5f) * GRID_SIZE, (row - (sceneRows - 1) * 0.5f) * GRID_SIZE, z);
    }

    public Vector3 ConvertScenePosToWorldPos(WarUtils.WarPos pos, float z, bool isUnit)
    {
        return ConvertScenePosToWorldPos(pos.Row, pos.Col, z, isUnit);
    }

    /// <summary>
    /// False when there is no camera or the point is off the scene.
    /// </summary>
    public bool ConvertScreenPosToScenePos(float screenX, float screenY, ref WarUtils.WarPos scenePos)
    {
        Camera cam = warCamera != null ? warCamera : Camera.main;
        if (cam == null)
        {
            return false;
        }

        Vector3 worldPos = cam.ScreenToWorldPoint(new Vector3(screenX, screenY, 0f));
        int col = Mathf.FloorToInt(worldPos.x / GRID_SIZE + sceneCols * 0.5f);
        int row = Mathf.FloorToInt(worldPos.y / GRID_SIZE + sceneRows * 0.5f);

        if (!CheckScenePosIsValid(row, col))
        {
            return false;
        }

        scenePos.Row = row;
        scenePos.Col = col;
        return true;
    }

    /// <summary>
    /// Units move in eight directions, so a diagonal step counts as one.
    /// </summary>
    public int CalSceneDistance(int row1, int col1, int row2, int col2)
    {
        return Math.Max(Math.Abs(row1 - row2), Math.Abs(col1 - col2));
    }
    #endregion

    #region Terrain
    private bool CheckEnvIsBanned(int row, int col)
    {
        EnvInfos envInfos = null;
        return envInfosDict != null && envInfosDict.TryGetValue(envTypes[row, col], out envInfos) && envInfos.Banned;
    }

    private TroopAttribute GetEnvAddAttr(EnvironmentType envType, TroopType troopType)
    {
        EnvInfos envInfos = null;
        TroopAttribute attr = new TroopAttribute();
        if (envInfosDict != null && envInfosDict.TryGetValue(envType, out envInfos))
        {
            envInfos.TroopAttrsDict.TryGetValue(troopType, out attr);
        }
        return attr;
    }

    public TroopAttribute GetEnvAddAttrByTroopType(int row, int col, TroopType troopType)
    {
        if (!CheckScenePosIsValid(row, col))
        {
            return new TroopAttribute();
        }

        return GetEnvAddAttr(envTypes[row, col], troopType);
    }

    /// <summary>
    /// Units standing in the cell swap the old terrain bonus for the normal one, and its tile goes.
    /// </summary>
    public void ResetPosEnvTypeToNormal(int row, int col)
    {
        if (!CheckScenePosIsValid(row, col) || envTypes[row, col] == EnvironmentType.NORMAL)
        {
            return;
        }

        EnvironmentType oldEnvType = envTypes[row, col];
        envTypes[row, col] = EnvironmentType.NORMAL;

        if (grids != null)
        {
            SceneGrid grid = grids[row, col];
            for (int i = 0; i < grid.Troops.size; i++)
            {
                Troop troop = grid.Troops[i];
                troop.SubtractBaseAttrValues(GetEnvAddAttr(oldEnvType, troop.RelateEnvTroopType));
                troop.AddBaseAttrValues(GetEnvAddAttr(EnvironmentType.NORMAL, troop.RelateEnvTroopType));
            }
            for (int i = 0; i < grid.WarBases.size; i++)
            {
                WarBase warBase = grid.WarBases[i];
                warBase.SubtractBaseAttrValues(GetEnvAddAttr(oldEnvType, warBase.RelateEnvTroopType));
                warBase.AddBaseAttrValues(GetEnvAddAttr(EnvironmentType.NORMAL, warBase.RelateEnvTroopType));
            }
        }

        if (envTileObjs != null && envTileObjs[row, col] != null)
        {
            UnityEngine.Object.Destroy(envTileObjs[row, col]);
            envTileObjs[row, col] = null;
        }
    }
    #endregion

    #region Occupancy
    private SceneGrid GetGrid(int row, int col)
    {
        if (grids == null || !CheckScenePosIsValid(row, col))
        {
            return null;
        }

        return grids[row, col];
    }

    /// <summary>
    /// A unit is stamped into the attack map that the other camp reads.
    /// </summary>
    private PotencialMap GetAttackMapReadByEnemies(bool isPlayer)
    {
        return isPlayer ? opponentAttackMap : playerAttackMap;
    }

    private void StampUnit(int id, bool isPlayer, int row, int col)
    {
        GetAttackMapReadByEnemies(isPlayer).UpdateMap(id, row, col, unitAttackMap, true);
    }

    private void UnstampUnit(int id, bool isPlayer, int row, int col)
    {
        GetAttackMapReadByEnemies(isPlayer).RemoveSubMap(id, row, col, unitAttackMap.DisplayedCols, unitAttackMap.DisplayedRows, true);
    }

    /// <summary>
    /// Entering a cell applies its terrain bonus and stamps the unit's attack potential.
    /// </summary>
    public void AddTroopToScenePos(Troop troop, int row, int col)
    {
        SceneGrid grid = GetGrid(row, col);
        if (grid == null || grid.Troops.Contains(troop))
        {
            return;
        }

        grid.Troops.Add(troop);
        troop.AddBaseAttrValues(GetEnvAddAttrByTroopType(row, col, troop.RelateEnvTroopType));
        StampUnit(troop.Id, troop.IsPlayer, row, col);
    }

    /// <summary>
    /// Does nothing when the troop is not in that cell.
    /// </summary>
    public void RemoveTroopFromScenePos(Troop troop, int row, int col)
    {
        SceneGrid grid = GetGrid(row, col);
        if (grid == null || !grid.Troops.Contains(troop))
        {
            return;
        }

        grid.Troops.Remove(troop);
        troop.SubtractBaseAttrValues(GetEnvAddAttrByTroopType(row, col, troop.RelateEnvTroopType));
        UnstampUnit(troop.Id, troop.IsPlayer, row, col);
    }

    public void AddWarBaseToScene(WarBase warBase)
    {
        SceneGrid grid = GetGrid(warBase.CurPos.Row, warBase.CurPos.Col);
        if (grid == null || grid.WarBases.Contains(warBase))
        {
            return;
        }

        grid.WarBases.Add(warBase);
        warBase.AddBaseAttrValues(GetEnvAddAttrByTroopType(warBase.CurPos.Row, warBase.CurPos.Col, warBase.RelateEnvTroopType));
        StampUnit(warBase.Id, warBase.IsPlayer, warBase.CurPos.Row, warBase.CurPos.Col);
    }

    public void RemoveWarBaseFromScene(WarBase warBase)
    {
        SceneGrid grid = GetGrid(warBase.CurPos.Row, warBase.CurPos.Col);
        if (grid == null || !grid.WarBases.Contains(warBase))
        {
            return;
        }

        grid.WarBases.Remove(warBase);
        warBase.SubtractBaseAttrValues(GetEnvAddAttrByTroopType(warBase.CurPos.Row, warBase.CurPos.Col, warBase.RelateEnvTroopType));
        UnstampUnit(warBase.Id, warBase.IsPlayer, warBase.CurPos.Row, warBase.CurPos.Col);
    }

    public void BookPosForTroop(int row, int col, Troop troop)
    {
        SceneGrid grid = GetGrid(row, col);
        if (grid == null || grid.BookedTroops.Contains(troop))
        {
            return;
        }

        grid.BookedTroops.Add(troop);
    }

    public void CancelBookPosForTroop(int row, int col, Troop troop)
    {
        SceneGrid grid = GetGrid(row, col);
        if (grid == null || !grid.BookedTroops.Contains(troop))
        {
            return;
        }

        grid.BookedTroops.Remove(troop);
    }

    /// <summary>
    /// Troops of the camp standing in the cell plus those heading for it.
    /// </summary>
    public int GetExpectedTroopCountInPosByCamp(int row, int col, bool isPlayer)
    {
        SceneGrid grid = GetGrid(row, col);
        if (grid == null)
        {
            return 0;
        }

        int count = 0;
        for (int i = 0; i < grid.Troops.size; i++)
        {
            if (grid.Troops[i].IsPlayer == isPlayer)
            {
                count++;
            }
        }
        for (int i = 0; i < grid.BookedTroops.size; i++)
        {
            if (grid.BookedTroops[i].IsPlayer == isPlayer)
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// An enemy in the cell, or heading for it, blocks the way. A forced move (isForcedMove) gets
    /// through one whose resistance is below the mover's strike.
    /// </summary>
    private bool CheckIsBlockedByEnemy(IAttackableItem enemy, bool isPlayer, bool isForcedMove, int strike)
    {
        if (enemy.IsPlayer == isPlayer)
        {
            return false;
        }

        return !isForcedMove || strike <= enemy.EnemyResistance;
    }

    /// <summary>
    /// A cell can be booked when it is on the scene, its terrain does not bar movement (unless
    /// ignoreEnvBanned), and no enemy blocks it. A free move (isForcedMove false) also needs the
    /// cell clear of its own camp's troops and bookings; a forced move (sidestep, knockback,
    /// formation, war base) may share it. The step itself (from, dir) needs no further check.
    /// </summary>
    public bool CheckPosCanBeBooked(int row, int col, bool isPlayer, bool isForcedMove, int strike,
                                    int fromRow, int fromCol, int dirRow, int dirCol, bool ignoreEnvBanned)
    {
        SceneGrid grid = GetGrid(row, col);
        if (grid == null)
        {
            return false;
        }

        if (!ignoreEnvBanned && CheckEnvIsBanned(row, col))
        {
            return false;
        }

        for (int i = 0; i < grid.Troops.size; i++)
        {
            if (CheckIsBlockedByEnemy(grid.Troops[i], isPlayer, isForcedMove, strike))
            {
                return false;
            }
        }
        for (int i = 0; i < grid.BookedTroops.size; i++)
        {
            if (CheckIsBlockedByEnemy(grid.BookedTroops[i], isPlayer, isForcedMove, strike))
            {
                return false;
            }
        }
        for (int i = 0; i < grid.WarBases.size; i++)
        {
            if (CheckIsBlockedByEnemy(grid.WarBases[i], isPlayer, isForcedMove, strike))
            {
                return false;
            }
        }

        if (!isForcedMove && GetExpectedTroopCountInPosByCamp(row, col, isPlayer) > 0)
        {
            return false;
        }

        return true;
    }

    public bool CheckWBCountIsMoreThanOne(int row, int col)
    {
        SceneGrid grid = GetGrid(row, col);
        return grid != null && grid.WarBases.size > 1;
    }

    public bool CheckHasAnyEnemyInPos(bool isPlayer, int row, int col)
    {
        SceneGrid grid = GetGrid(row, col);
        if (grid == null)
        {
            return false;
        }

        for (int i = 0; i < grid.Troops.size; i++)
        {
            if (grid.Troops[i].IsPlayer != isPlayer)
            {
                return true;
            }
        }
        for (int i = 0; i < grid.WarBases.size; i++)
        {
            if (grid.WarBases[i].IsPlayer != isPlayer)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// A troop of the camp and type that no formation holds, or null.
    /// </summary>
    public Troop GetFreeTroopInPosByType(int row, int col, bool isPlayer, TroopType troopType)
    {
        SceneGrid grid = GetGrid(row, col);
        if (grid == null)
        {
            return null;
        }

        Troop troop = null;
        for (int i = 0; i < grid.Troops.size; i++)
        {
            troop = grid.Troops[i];
            if (troop.IsPlayer == isPlayer && troop.MTroopType == troopType && !troop.IsDying
                && !troop.IsRetreating && troop.HandledByStrategyId == -1)
            {
                return troop;
            }
        }

        return null;
    }

    /// <summary>
    /// The shooter's enemies in the cell, troops first, in the order they came. The list is
    /// reused by the next call.
    /// </summary>
    public MFList<IAttackableItem> GetAttackableItemListInPos(WarUtils.WarPos pos, bool shooterIsPlayer)
    {
        attackableItemList.Clear();

        SceneGrid grid = GetGrid(pos.Row, pos.Col);
        if (grid == null)
        {
            return attackableItemList;
        }

        for (int i = 0; i < grid.Troops.size; i++)
        {
            Troop troop = grid.Troops[i];
            if (troop.IsPlayer != shooterIsPlayer && !troop.IsDying)
            {
                attackableItemList.Add(troop);
            }
        }
        for (int i = 0; i < grid.WarBases.size; i++)
        {
            WarBase warBase = grid.WarBases[i];
            if (warBase.IsPlayer != shooterIsPlayer && !warBase.IsDying)
            {
                attackableItemList.Add(warBase);
            }
        }

        return attackableItemList;
    }
    #endregion

    #region WarItem Impl
    /// <summary>
    /// In war WarInputController has dropped its handlers already; out of war the pan and zoom
    /// handlers are taken back here. The map objects and their materials are destroyed.
    /// </summary>
    public override void Clear()
    {
        UnregisterInputHandlersOutOfWar();

        DestroyEnvTiles();
        if (borderMesh != null)
        {
            UnityEngine.Object.Destroy(borderMesh);
            borderMesh = null;
        }
        if (mapRoot != null)
        {
            UnityEngine.Object.Destroy(mapRoot);
        }
        mapRoot = null;
        borderObj = null;
        additionalTexObj = null;

        if (envMatDict != null)
        {
            foreach (Material mat in envMatDict.Values)
            {
                UnityEngine.Object.Destroy(mat);
            }
            envMatDict = null;
        }
        envMatIndexDict = null;

        grids = null;
        envInfosDict = null;
        playerAttackMap = null;
        opponentAttackMap = null;
        unitAttackMap = null;
        attackableItemList.Clear();

        warCamera = null;
        cameraCtrls = null;
    }
    #endregion WarItem Impl
}
