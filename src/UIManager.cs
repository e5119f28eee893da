/*
 * Keeps a single, lazily created manager that owns the persistent UI root and every window made
 * from it. The constructor instantiates the root prefab, then finds the content parent, UI camera
 * and system-message root by name among all descendants. It keeps the root across scene loads.
 * Windows are loaded from Resources under "UI/" by name, parented to the content root and cached
 * by name, so later requests reuse the same object until ClearAllUIWindows destroys them. The
 * confirmation helpers and the info, highlight and warning helpers build on this window cache and
 * the message root.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIManager
{
    static string UI_ROOT_PREF_PATH = "UI/UI Root";
    static string UI_PATH = "UI/";

    GameObject mUIRoot;        // UIRoot对象。

    Transform mContentTrans;   // 窗体父物体。

    Camera mUICam;             // UI自己的摄像机。
    public Camera UICam { get { return mUICam; } }

    /// <summary>
    /// This maps a prefab name to its one instantiated window object. It is also the key that
    /// CreateWindow and GetWindow use for reuse.
    /// </summary>
    Dictionary<string, GameObject> mWndDict;

    SysMsgRoot mMsgRoot;

    private static UIManager _instance;
    /// <summary>
    /// The constructor is private, so the Instance getter is the only way to build the UI root. The
    /// first access triggers all the loading below.
    /// </summary>
    private UIManager()
    {
        GameObject prefab = UnityEngine.Resources.Load(UI_ROOT_PREF_PATH) as GameObject;
        mUIRoot = GameObject.Instantiate(prefab);

        Transform[] allTrans = mUIRoot.GetComponentsInChildren<Transform>();

        // Every descendant is checked. If several objects share one of these names, the last one
        // found wins.
        foreach (Transform trans in allTrans)
        {
            if (trans.name == "ContentRoot")
            {
                mContentTrans = trans;
            }
            else if (trans.name == "Camera")
            {
                mUICam = trans.GetComponent<Camera>();
            }
            else if (trans.name == "SysMsgsRoot")
            {
                mMsgRoot = trans.GetComponent<SysMsgRoot>();
            }
        }

        // The root, and every window parented under it, persists across scene loads. Windows must
        // therefore be removed explicitly with ClearAllUIWindows.
        GameObject.DontDestroyOnLoad(mUIRoot);

        mWndDict = new Dictionary<string, GameObject>();
    }

    #region singleton

    public static UIManager Instance
    {
        get
        {
            if (_instance == null)
                _instance = new UIManager();
            return _instance;
        }
    }

    #endregion

    void QuitGame()
    {
        Application.Quit();
    }

    #region create ui windows

    // 如果已经创建，则返回已经创建的 UIBehaviour 条件，创建新的，返回之。
    public UIBehaviour CreateWindow(string wndName)
    {
        GameObject wndObj = null;
        // A prefab that fails to load returns null and is not cached, so a later call tries to
        // load it again.
        if (!mWndDict.ContainsKey(wndName))
        {
            GameObject prefab = UnityEngine.Resources.Load(UI_PATH + wndName) as GameObject;
            if (prefab == null) { return null; }

            wndObj = GameObject.Instantiate(prefab);
            Transform wndTrans = wndObj.transform;

            wndTrans.parent = mContentTrans;
            wndTrans.localPosition = Vector3.zero;
            wndTrans.localRotation = Quaternion.identity;
            wndTrans.localScale = Vector3.one;

            mWndDict.Add(wndName, wndObj);
        }
        else
        {
            // If a cached window has been destroyed elsewhere, Unity's null check fails and null
            // is returned. The stale entry stays in the dictionary.
            wndObj = mWndDict[wndName];
        }

        if (wndObj != null)
        {
            UIBehaviour script = wndObj.GetComponent<UIBehaviour>();
            // The window is always deactivated before it is returned, including a cached one.
            // Calling this on a visible window therefore hides it, and callers must call Show
            // themselves.
            wndObj.SetActive(false);

            return script;
        }

        return null;
    }

    public UIBehaviour CreateAndShowWindow(string wndName)
    {
        UIBehaviour wnd = CreateWindow(wndName);
        if (wnd != null)
        {
            wnd.Show();
        }
        return wnd;
    }

    public UIBehaviour GetWindow(string wndName)
    {
        if (!mWndDict.ContainsKey(wndName)) { return null; }

        GameObject wndObj = mWndDict[wndName];

        if (wndObj != null)
        {
            return wndObj.GetComponent<UIBehaviour>();
        }

        return null;
    }

    // 场景切换时可以调用。
    public void ClearAllUIWindows()
    {
        foreach (GameObject wndObj in mWndDict.Values)
        {
            if (wndObj == null) { continue; }

            UIBehaviour behaviour = wndObj.GetComponent<UIBehaviour>();
            if (behaviour != null)
            {
                // Each window gets its PrepareToBeDestroyed hook before Destroy. Destroy only
                // takes effect at the end of the frame.
                behaviour.PrepareToBeDestroyed();
            }

            GameObject.Destroy(wndObj);
        }

        // Emptying the cache means the next CreateWindow for any name loads a new instance from
        // its prefab.
        mWndDict.Clear();
    }

    #endregion

    public Vector3 ConvertScreenPosToUIWorldPos(Vector3 screenPos)
    {
        // The z of screenPos gives the distance from the UI camera at which the world point is
        // taken.
        return mUICam.ScreenToWorldPoint(screenPos);
    }

    #region confirmation

    public void ShowQuitConfirmation()
    {
        ShowConfirmationWnd(
            "Do you want to quit CAVALRY CHARGE?", "YES", "NO",
            new UIConfirmation.ConfirmActionHandler(QuitGame), null);
    }

    public void ShowConfirmationWnd(string confirmationStr, UIConfirmation.ConfirmActionHandler callback)
    {
        ShowConfirmationWnd(confirmationStr, "YES", "NO", callback, null);
    }

    public void ShowConfirmationWnd(string confirmationStr,
        string OKBtnText, string cancelBtnText,
        UIConfirmation.ConfirmActionHandler okCallback,
        UIConfirmation.ConfirmActionHandler cancelCallback)
    {
        // All confirmations share the one cached "UIConfirmation" window, so a new request reuses
        // and refills it.
        UIConfirmation wnd = CreateWindow("UIConfirmation") as UIConfirmation;
        if (wnd != null)
        {
            wnd.ShowConfirmation(confirmationStr, OKBtnText, cancelBtnText, okCallback, cancelCallback);
        }
    }

    #endregion

    #region 系统提示

    public void ShowInfos(string msg)
    {
        // Colour marks the message kind: white for info, blue for highlight and red for warning.
        mMsgRoot.ShowMsg(msg, Color.white);
    }

    public void ShowHighlight(string msg)
    {
        mMsgRoot.ShowMsg(msg, Color.blue);
    }

    public void ShowWarning(string msg)
    {
        mMsgRoot.ShowMsg(msg, Color.red);
    }

    #endregion
}
