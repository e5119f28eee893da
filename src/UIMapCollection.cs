/*
 * Runs the map browser window. It lists map names from MapCollectionController as vertical rows
 * and highlights the map currently being edited. It has the controller draw whichever map is
 * selected and displays a screenshot texture supplied from outside. Edit is enabled only while a
 * player-made map is selected. Create opens a sub-panel whose name input accepts a limited
 * character set; its create button prefixes the name and rejects existing player maps and campaign
 * names. Exit, Sandbox and Edit forward to the controller. InitWnd binds every handler, including
 * those in the sub-panel, and ClearWnd unbinds them.
 */
using UnityEngine;

public class UIMapCollection : UIBehaviour
{
    /// <summary>
    /// Row spacing in the list. Row i is placed at y = -68 * i, so the third row (i = 2) sits at
    /// -136.
    /// </summary>
    private const int MAP_ITEMS_HEIGHT = 68;

    static string MAP_NAME_ITEM_PREF_PATH = "UI/Prefabs/MapNameItem";

    UITexture mScreenshotTex;

    Transform mMapNameListRoot;
    UIScrollView mMapNameListScrollView;

    UIButton mExitBtn;
    UIButton mSandboxBtn;
    UIButton mCreateBtn;
    UIButton mEditBtn;

    UILabel mEditBtnLbl;

    MapNameItemCtrl mSelectedItem;

    GameObject mMapInfosZoneObj;

    UIInput mMapNameInput;

    GameObject mMapInfosMaskObj;
    UIButton mMapInfosExitBtn;
    UIButton mCreateMapBtn;

    /// <summary>
    /// The two singletons are cached once in InitWnd and used by the handlers below.
    /// </summary>
    MapCollectionController mapCollectionCtrl;
    WarSceneManager warSceneManager;

    protected override void InitWnd()
    {
        base.InitWnd();

        mapCollectionCtrl = MapCollectionController.Instance;
        warSceneManager = WarSceneManager.Instance;

        Transform tempTrans = null;

        for (int i = 0; i < mTransRef.childCount; i++)
        {
            tempTrans = mTransRef.GetChild(i);
            if (tempTrans.name == "ImgPanel")
            {
                // The screenshot texture is expected on the first child of ImgPanel, not on
                // ImgPanel itself.
                mScreenshotTex = tempTrans.GetChild(0).GetComponent<UITexture>();
            }
            else if (tempTrans.name == "MapNameListRoot")
            {
                mMapNameListRoot = tempTrans;
                mMapNameListScrollView = tempTrans.GetComponent<UIScrollView>();
            }
            else if (tempTrans.name == "SandboxBtn")
            {
                mSandboxBtn = tempTrans.GetComponent<UIButton>();
                EventDelegate.Add(mSandboxBtn.onClick, new EventDelegate.Callback(OnClickSandboxBtn));
            }
            else if (tempTrans.name == "CreateBtn")
            {
                mCreateBtn = tempTrans.GetComponent<UIButton>();
                EventDelegate.Add(mCreateBtn.onClick, new EventDelegate.Callback(OnClickCreateBtn));
            }
            else if (tempTrans.name == "EditBtn")
            {
                mEditBtn = tempTrans.GetComponent<UIButton>();
                EventDelegate.Add(mEditBtn.onClick, new EventDelegate.Callback(OnClickEditBtn));

                Transform editBtnChild = null;

                for (int j = 0; j < tempTrans.childCount; j++)
                {
                    editBtnChild = tempTrans.GetChild(j);
                    if (editBtnChild.name == "EditBtnLbl")
                    {
                        mEditBtnLbl = editBtnChild.GetComponent<UILabel>();
                        // The Edit label starts in the enabled colour. UpdateMapNameList and
                        // SelectItem change it later.
                        mEditBtnLbl.color = ColorManager.WBColor;
                    }
                }
            }
            else if (tempTrans.name == "ExitBtn")
            {
                mExitBtn = tempTrans.GetComponent<UIButton>();
                EventDelegate.Add(mExitBtn.onClick, new EventDelegate.Callback(OnClickExitBtn));
            }
            else if (tempTrans.name == "MapInfosZone")
            {
                // The map-info sub-panel has its own children, which are wired in a separate pass.
                InitMapInfosZoneDatas(tempTrans);
            }
        }
    }

    protected override void ClearWnd()
    {
        EventDelegate.Remove(mExitBtn.onClick, new EventDelegate.Callback(OnClickExitBtn));
        EventDelegate.Remove(mSandboxBtn.onClick, new EventDelegate.Callback(OnClickSandboxBtn));
        EventDelegate.Remove(mCreateBtn.onClick, new EventDelegate.Callback(OnClickCreateBtn));
        EventDelegate.Remove(mEditBtn.onClick, new EventDelegate.Callback(OnClickEditBtn));

        // onValidate is a single delegate rather than an event list, so it is cleared by
        // assignment. The mask's UIEventListener is cleared the same way below.
        mMapNameInput.onValidate = null;

        EventDelegate.Remove(mMapInfosExitBtn.onClick, new EventDelegate.Callback(OnClickMapInfosExitBtn));
        EventDelegate.Remove(mCreateMapBtn.onClick, new EventDelegate.Callback(OnClickCreateMapBtn));

        UIEventListener.Get(mMapInfosMaskObj).onClick = null;

        base.ClearWnd();
    }

    protected override void OnDisplay_Start()
    {
        base.OnDisplay_Start();
        // The list is rebuilt on every show, so maps created or removed while the window was
        // hidden are picked up.
        UpdateMapNameList();
    }

    protected override void OnDisplay_End()
    {
        // Deselecting on hide leaves no highlighted row behind when the window is shown again.
        if (mSelectedItem != null)
        {
            mSelectedItem.SelectedByPlayer(false);
            mSelectedItem = null;
        }
        base.OnDisplay_End();
    }

    void InitMapInfosZoneDatas(Transform mapInfosZoneTrans)
    {
        mMapInfosZoneObj = mapInfosZoneTrans.gameObject;

        Transform tempTrans = null;

        for (int i = 0; i < mapInfosZoneTrans.childCount; i++)
        {
            tempTrans = mapInfosZoneTrans.GetChild(i);
            if (tempTrans.name == "MapInfosMask")
            {
                mMapInfosMaskObj = tempTrans.gameObject;
                UIEventListener.Get(mMapInfosMaskObj).onClick = OnClickMapInfosMaskObj;
            }
            else if (tempTrans.name == "MapNameInput")
            {
                mMapNameInput = tempTrans.GetComponent<UIInput>();
                mMapNameInput.onValidate = ValidateMapNameChar;
            }
            else if (tempTrans.name == "MapInfosExitBtn")
            {
                mMapInfosExitBtn = tempTrans.GetComponent<UIButton>();
                EventDelegate.Add(mMapInfosExitBtn.onClick, new EventDelegate.Callback(OnClickMapInfosExitBtn));
            }
            else if (tempTrans.name == "CreateMapBtn")
            {
                mCreateMapBtn = tempTrans.GetComponent<UIButton>();
                EventDelegate.Add(mCreateMapBtn.onClick, new EventDelegate.Callback(OnClickCreateMapBtn));
            }
        }

    }

    private void UpdateMapNameList()
    {
        // Old rows are cleared first, and the selection is reset with them so it never refers to a
        // removed row.
        ClearChildren(mMapNameListRoot);
        mSelectedItem = null;

        MFList<string> mapNameList = mapCollectionCtrl.GetMapNameList();

        // This sets the Edit state from whether any map exists. If the current map is found below,
        // SelectItem then overrides it based on the map's type.
        if (mapNameList.size > 0)
        {
            mEditBtn.isEnabled = true;
            mEditBtnLbl.color = ColorManager.WBColor;
        }
        else
        {
            mEditBtn.isEnabled = false;
            mEditBtnLbl.color = ColorManager.DISABLE_BTN_COLOR;
        }

        GameObject preObj = UnityEngine.Resources.Load<GameObject>(MAP_NAME_ITEM_PREF_PATH);

        string curMapName = mapCollectionCtrl.CurMapName;

        for (int i = 0; i < mapNameList.size; i++)
        {
            GameObject newObj = GameObject.Instantiate(preObj) as GameObject;
            Transform newTrans = newObj.transform;

            newTrans.parent = mMapNameListRoot;
            newTrans.localPosition = new Vector3(0, -i * MAP_ITEMS_HEIGHT, 0);
            newTrans.localRotation = Quaternion.identity;
            newTrans.localScale = Vector3.one;

            MapNameItemCtrl itemCtrl = newObj.GetComponent<MapNameItemCtrl>();
            // Each row gets SelectItem as its click callback, so a click on a row runs the same
            // path as the automatic highlight below.
            itemCtrl.ResetDatas(mapNameList[i], SelectItem);

            // 正在编辑的，高亮。
            if (curMapName == mapNameList[i])
            {
                // Selecting here also makes the controller draw that map when the list opens.
                SelectItem(itemCtrl);
            }
        }

        // The scroll view is snapped back after the rebuild so the new list starts at its top.
        mMapNameListScrollView.ResetPosition();
    }

    // 显示地图信息界面。
    void ShowMapInfosZone()
    {
        if (mMapInfosZoneObj.activeSelf) { return; }

        mMapInfosZoneObj.SetActive(true);
    }

    #region event handler

    void SelectItem(MapNameItemCtrl itemCtrl)
    {
        // 点击的是当前地图，则返回。
        if (mSelectedItem == itemCtrl) { return; }

        // 则取消之前选中的地图。
        if (mSelectedItem != null)
        {
            mSelectedItem.SelectedByPlayer(false);
        }

        // 选中新的。
        itemCtrl.SelectedByPlayer(true);
        mSelectedItem = itemCtrl;

        if (mSelectedItem != null)
        {
            mapCollectionCtrl.DrawMap(mSelectedItem.CurMapName);

            // Campaign maps can be viewed but not edited. The Edit button and its label colour
            // follow the selected map's type.
            if (warSceneManager.IsPlayerScene(mSelectedItem.CurMapName))
            {
                mEditBtn.isEnabled = true;
                mEditBtnLbl.color = ColorManager.WBColor;
            }
            else
            {
                mEditBtn.isEnabled = false;
                mEditBtnLbl.color = ColorManager.DISABLE_BTN_COLOR;
            }
        }
    }

    void OnClickExitBtn()
    {
        UnityEngine.Analytics.Analytics.CustomEvent("BackMenuFromMapCollection");

        mapCollectionCtrl.BackToMenu();
    }

    void OnClickSandboxBtn()
    {
        UnityEngine.Analytics.Analytics.CustomEvent("MapCollectionToSandbox");

        mapCollectionCtrl.TryToSandbox();
    }

    void OnClickCreateBtn()
    {
        UnityEngine.Analytics.Analytics.CustomEvent("ClickCreateBtn");

        ShowMapInfosZone();
    }

    void OnClickEditBtn()
    {
        // Edit does nothing until a row is selected.
        if (mSelectedItem == null) { return; }

        UnityEngine.Analytics.Analytics.CustomEvent("ClickEditBtn");

        mapCollectionCtrl.TryToEditMapScene();
    }

    // 地图详细数据界面的事件。
    void OnClickMapInfosMaskObj(GameObject sender) { HideMapInfosZone(); }
    void OnClickMapInfosExitBtn() { HideMapInfosZone(); }
    /// <summary>
    /// Filters each typed character for the map-name field. Returning (char)0 tells UIInput to drop
    /// the character. Only ASCII letters, digits, space, apostrophe, period and hyphen pass, so "_"
    /// or "é" are rejected.
    /// </summary>
    char ValidateMapNameChar(string text, int charIndex, char addedChar)
    {
        if (addedChar >= 'A' && addedChar <= 'Z')
        {
            return addedChar;
        }
        if (addedChar >= 'a' && addedChar <= 'z')
        {
            return addedChar;
        }
        if (addedChar >= '0' && addedChar <= '9')
        {
            return addedChar;
        }

        if (addedChar == ' ' || addedChar == '\'' || addedChar == '.' || addedChar == '-')
        {
            return addedChar;
        }

        return (char)0;
    }
    void OnClickCreateMapBtn()
    {
        UnityEngine.Analytics.Analytics.CustomEvent("ClickCreateMapBtn");

        string mapName = mMapNameInput.value;
        // Empty input is rejected. A name made only of spaces still gets through, because the
        // filter allows spaces.
        if (string.IsNullOrEmpty(mapName))
        {
            UIManager.Instance.ShowWarning("Input map name.");
            return;
        }

        // Player maps are stored under a prefixed name. For example, "Hill" becomes
        // PLAYER_SCENE_NAME_PREFIX followed by "Hill".
        string newMapName = WarSceneManager.PLAYER_SCENE_NAME_PREFIX + mapName;

        // The duplicate check uses the prefixed name, while the campaign-map check below uses the
        // raw typed name.
        if (warSceneManager.IsPlayerScene(newMapName))
        {
            UIManager.Instance.ShowWarning("Map exist.");
            return;
        }
        else if (warSceneManager.IsSystemScene(mapName))
        {
            UIManager.Instance.ShowWarning(string.Format("{0} is a Campaign Map.", mapName));
            return;
        }

        UnityEngine.Analytics.Analytics.CustomEvent("TryToCreateMap");
        mapCollectionCtrl.TryToCreateMap(newMapName);
    }

    #endregion

    #region public methods

    public void SetScreenshotTex(Texture targetTex)
    {
        // The null guard lets the controller call this safely when ImgPanel was not found.
        if (mScreenshotTex == null) { return; }

        mScreenshotTex.mainTexture = targetTex;
    }

    /// <summary>
    /// This lets outside code check whether the create sub-panel is open. It expects the
    /// MapInfosZone child to have been found in InitWnd.
    /// </summary>
    public bool IsDisplayingMapInfosZone()
    {
        return mMapInfosZoneObj.activeSelf;
    }

    public void HideMapInfosZone()
    {
        // Hiding an already hidden panel is a no-op. The mask click and the exit button both route
        // here.
        if (!mMapInfosZoneObj.activeSelf) { return; }
        mMapInfosZoneObj.SetActive(false);
    }

    #endregion
}
