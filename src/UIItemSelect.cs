/*
 * Builds a grid of selectable item cells, one per active item type id, then turns the player's
 * chosen counts into a flat list for the selection controller. InitPlayerItems creates the cells
 * from a prefab under the selections root and keeps their controllers in selectionItemCtrlList.
 * OnClickConfirmBtn walks that list to build the result. ShowItemInfos fills the name and
 * description labels for one item type.
 */
using System.Collections;
using UnityEngine;

public class UIItemSelect : UIBehaviour
{
    const int SELECTION_ITEM_WIDTH = 100;
    const int SELECTION_ITEM_HEIGHT = 100;
    /// <summary>
    /// Cells wrap after six per row. Index i goes to column i % 6 and row i / 6.
    /// </summary>
    const int MAX_SELECTION_ITEM_COUNT_PER_ROW = 6;

    static string SELECTION_ITEM_PATH = "UI/Prefabs/SelectionItem";

    private Transform mSelectionsRoot;
    private UIButton mConfirmBtn;
    private UILabel mItemNameLabel;
    private UILabel mItemDescLabel;

    /// <summary>
    /// Remembers the item shown last so that ShowItemInfos can skip a repeat lookup.
    /// </summary>
    private string displayingItemTypeId;

    protected override void InitWnd()
    {
        base.InitWnd();

        Transform tempTrans = null;

        // 创建物品的根。
        mSelectionsRoot = FindChildTrans("SelectionsRoot");

        // 确定按钮。
        tempTrans = FindChildTrans("ConfirmBtn");
        mConfirmBtn = tempTrans.GetComponent<UIButton>();
        // ClearWnd removes this same callback, so the click handler is bound once per window
        // lifetime.
        EventDelegate.Add(mConfirmBtn.onClick, new EventDelegate.Callback(OnClickConfirmBtn));

        // 物品名。
        tempTrans = FindChildTrans("ItemName");
        mItemNameLabel = tempTrans.GetComponent<UILabel>();

        // 物品描述。
        tempTrans = FindChildTrans("ItemDesc");
        mItemDescLabel = tempTrans.GetComponent<UILabel>();
    }

    protected override void ClearWnd()
    {
        EventDelegate.Remove(mConfirmBtn.onClick, new EventDelegate.Callback(OnClickConfirmBtn));

        base.ClearWnd();
    }

    void OnClickConfirmBtn()
    {
        MFList<string> resultList = new MFList<string>();
        for (int i = 0; i < selectionItemCtrlList.size; i++)
        {
            SelectionItemCtrl itemCtrl = selectionItemCtrlList[i];
            int num = itemCtrl.Num;
            string typeId = itemCtrl.ItemTypeId;
            // Each type id is added Num times. For example, cells ("A", Num 2) and ("B", Num 0)
            // give ["A", "A"]. A count of zero contributes nothing.
            for (int j = 0; j < num; j++) { resultList.Add(typeId); }
        }

        ItemSelectController.Instance.TryToConfirmSelections(resultList);
    }

    MFList<SelectionItemCtrl> selectionItemCtrlList;

    // 需要在这个界面初始化之后再调用。
    public void InitPlayerItems(MFList<string> activeItems, MFList<string> defaultItems)
    {
        selectionItemCtrlList = new MFList<SelectionItemCtrl>();

        GameObject prefab = Resources.Load(SELECTION_ITEM_PATH) as GameObject;

        // Every cell gets the same tint, taken from the local player's colour index.
        Color color = ColorManager.Instance.GetColor(WarInfos.Instance.PlayerMgr.MyInfos.ColorIndex);

        for (int i = 0; i < activeItems.size; i++)
        {
            int x = i % MAX_SELECTION_ITEM_COUNT_PER_ROW;
            int y = i / MAX_SELECTION_ITEM_COUNT_PER_ROW;

            string itemTypeId = activeItems[i];
            // A cell starts switched on only when its type id also appears in defaultItems.
            bool isDefaultOn = defaultItems.Contains(itemTypeId);

            GameObject itemObj = GameObject.Instantiate(prefab);
            Transform itemTrans = itemObj.transform;

            itemTrans.parent = mSelectionsRoot;
            // Rows grow downward. For example, i = 7 gives x = 1 and y = 1, so the cell sits at
            // (100, -100, 0).
            itemTrans.localPosition = new Vector3(x * SELECTION_ITEM_WIDTH, -y * SELECTION_ITEM_HEIGHT, 0);
            itemTrans.localScale = Vector3.one;
            itemTrans.localRotation = Quaternion.identity;

            SelectionItemCtrl itemCtrl = itemObj.GetComponent<SelectionItemCtrl>();
            itemCtrl.Init(itemTypeId, isDefaultOn, color);
            selectionItemCtrlList.Add(itemCtrl);
        }
    }

    public void ShowItemInfos(string itemTypeId)
    {
        // Repeated requests for the item already on display return early and leave the labels
        // unchanged.
        if (itemTypeId == displayingItemTypeId) { return; }

        Hashtable infos = PlayerItemManager.Instance.GetActiveItemInfosByTypeId(itemTypeId);
        // The info table is read by the keys "name" and "desc". If an entry is missing or is not a
        // string, the `as` cast gives null.
        mItemNameLabel.text = infos["name"] as string;
        mItemDescLabel.text = infos["desc"] as string;

        displayingItemTypeId = itemTypeId;
    }
}
