/*
 * Keeps pools of hidden, pre-instantiated game objects for each object type, loaded from prefabs
 * under Resources. PreLoadAllObjs must run first, because it fills the prefab and waiting-list
 * dictionaries that BorrowObj and ReturnObj index directly. Calling it again without
 * ReleaseAllObjs in between fails on the duplicate keys. Idle objects are parked off-screen and
 * marked static; borrowing clears the static flag and returning parks them again.
 */
using UnityEngine;
using System.Collections.Generic;
public class ObjManager
{
    private const int DEFAULT_ALLOCATE_SIZE = 8;
    private const int FIRST_ALLOCATE_SIZE_OBJ_RENDERER = 300;
    private const int FIRST_ALLOCATE_SIZE_TROOP_OBJ = 300;
    private static Vector3 OBJ_HIDE_POS = new Vector3(-200f, 0f, 0f);

    private static string PREFAB_PATH_OBJS = "Prefabs/Objs/";
    
    private Dictionary<ObjType, GameObject> prefabs;
    private Dictionary<ObjType, MFList<GameObject>> waitingObjs;

    private static ObjManager instance;
    public static ObjManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new ObjManager();
            }
            return instance;
        }
    }

    private ObjManager()
    {
        prefabs = new Dictionary<ObjType, GameObject>();
        waitingObjs = new Dictionary<ObjType, MFList<GameObject>>();
    }

    private void PreLoadObjs(ObjType objType, int size)
    {
        GameObject prefab = Resources.Load<GameObject>(PREFAB_PATH_OBJS + objType.ToString());
        prefabs.Add(objType, prefab);
        MFList<GameObject> objs = new MFList<GameObject>();
        waitingObjs.Add(objType, objs);
        AllocateObjs(objs, prefab, size);
    }

    private void AllocateObjs(MFList<GameObject> objs, GameObject prefab, int size)
    {
        for (int i = 0; i < size; i++)
        {
            GameObject obj = GameObject.Instantiate(prefab);
            HideObj(obj);
            objs.Add(obj);
        }
    }
    
    private void HideObj(GameObject obj)
    {
        obj.transform.position = OBJ_HIDE_POS;
        obj.isStatic = true;
    }
    
    public void PreLoadAllObjs(int playerCount)
    {
        PreLoadObjs(ObjType.OBJ_RENDERER, FIRST_ALLOCATE_SIZE_OBJ_RENDERER);
        PreLoadObjs(ObjType.TROOP_OBJ, FIRST_ALLOCATE_SIZE_TROOP_OBJ);
        // The WB_OBJ pool starts with one object per player, so 4 players gives 4.
        PreLoadObjs(ObjType.WB_OBJ, playerCount);
    }
    
    public void ReleaseAllObjs()
    {
        // Only waiting objects are destroyed; objects still borrowed are not tracked here and
        // survive.
        foreach (ObjType objType in waitingObjs.Keys)
        {
            MFList<GameObject> objList = waitingObjs[objType];
            for (int i = objList.size - 1; i >= 0; i--)
            {
                GameObject obj = objList[i];
                GameObject.Destroy(obj);
            }
            objList.Release();
        }
        waitingObjs.Clear();
        prefabs.Clear();
    }
    
    public GameObject BorrowObj(ObjType objType)
    {
        MFList<GameObject> objList = waitingObjs[objType];
        // An empty pool grows by DEFAULT_ALLOCATE_SIZE, so a borrow made after all 300 troop
        // objects are out instantiates 8 more before taking one.
        if (objList.size <= 0)
        {
            GameObject prefab = prefabs[objType];
            AllocateObjs(objList, prefab, DEFAULT_ALLOCATE_SIZE);
        }
        GameObject obj = objList.Pop();
        obj.isStatic = false;
        return obj;
    }
    
    public void ReturnObj(ObjType objType, GameObject obj)
    {
        // The object is not checked against objType, so whichever pool it is returned to is the
        // one that lends it next.
        MFList<GameObject> objList = waitingObjs[objType];
        HideObj(obj);
        objList.Add(obj);
    }
}
