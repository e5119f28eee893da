/*
 * Base class for an item a war player can use. The constructor caches singleton managers, resolves
 * the owning WarPlayer and its control flag, then calls the overridable LoadDatas and
 * InitFSMMachine in that order. After that, outside calls drive the item through a state machine.
 * OnWarReady sends ITEM_ACTIVE, OnSelected, OnUnselected and Reset send their events, and the
 * per-tick and per-frame updates forward to it. The button helpers do nothing until LoadUISource
 * has fetched the item's button.
 */
using UnityEngine;
using System.Collections;

public class PlayerItem
{
	protected int itemId;//itemManager中存储的id号（唯一标识一个itemObject）
    protected string typeId;//物品类型编号
	protected int playerId;//表示该物品从属于哪一个玩家
    protected bool isControlled;
    protected bool enableUI;
    protected WarManager warManager;
    protected PlayerManager playerMgr;
    protected WarPlayer myPlayer;
    protected PlayerItemManager itemManager;
    protected WarInputController inputCtrl;
    protected WarScene curWarScene;
    protected ScoreManager scoreManager;
    protected StrategyManager strategyManager;
    protected TroopsManager troopsManager;
    protected ObjManager objManager;
    protected WarMatManager matManager;
    protected UIManager uiManager;
    /// <summary>
    /// This class never assigns it, yet the update, selection, reset and OnWarReady methods
    /// dereference it, so an InitFSMMachine override has to create it.
    /// </summary>
    protected FSMMachine_TM fsmMachine;
    protected UIWar uiWarWnd;
    protected string iconName;
    /// <summary>
    /// Stays null until LoadUISource runs, and the UI helpers return early while it is null.
    /// </summary>
    protected PlayerItemBtnCtrl itemBtnCtrl;
    protected PlayerItemType mType;//物品类型
    protected int units;
    protected int cmdPointCost;//命令点消耗
    protected ErrorType processError;

	// ///////////////////////////////////////////////////////////////////////////////

	public PlayerItem(int itemId, string typeId, int playerId, PlayerItemType itemType, Hashtable itemTypeOptions)
	{
        warManager = WarManager.Instance;
        itemManager = PlayerItemManager.Instance;
        inputCtrl = WarInputController.Instance;
        scoreManager = ScoreManager.Instance;
        strategyManager = StrategyManager.Instance;
        troopsManager = TroopsManager.Instance;
        objManager = ObjManager.Instance;
        matManager = WarMatManager.Instance;
        uiManager = UIManager.Instance;
        this.itemId = itemId;
        this.typeId = typeId;
        this.playerId = playerId;
        mType = itemType;
        playerMgr = warManager.PlayerMgr;
        myPlayer = playerMgr.GetWarPlayerByPlayerId(playerId);
		// During a replay no item counts as controlled, which keeps ShowErrorInfos silent.
		this.isControlled = myPlayer.MyInfos.IsControlled && !warManager.IsReplaying;
        enableUI = true;
        // LoadDatas and InitFSMMachine are virtual and run inside this base constructor, so
        // overrides execute before the derived constructor body. They can rely on the fields set
        // above, but not on anything the derived constructor assigns.
        LoadDatas(itemTypeOptions);
        InitFSMMachine();
	}
    ///////////////////////////////////////////////////////////////////////////////
    public int ItemId
    {
        get { return itemId; }
    }

	///////////////////////////////////////////////////////////////////////////////
    //mark: LoadDatas
    protected virtual void LoadDatas(Hashtable options)
    {
        this.iconName = options["icon"] as string;
        // Options must hold "icon" and "cmdPointCost". A missing cost reads as 0, while a missing
        // icon leaves iconName null.
        cmdPointCost = System.Convert.ToInt32(options["cmdPointCost"]);
    }

	///////////////////////////////////////////////////////////////////////////////
    //mark: FSMMachine
    protected virtual void InitFSMMachine()
    {
    }

    protected virtual void OnInit_Start() { }
    /// <summary>
    /// These two init hooks are not virtual, unlike the start and end hooks, so subclasses cannot
    /// replace them.
    /// </summary>
    protected void OnInit_Update() { }
    protected void OnInit_Update_PerTick(long tick) { }
    protected virtual void OnInit_End() { }

	///////////////////////////////////////////////////////////////////////////////
    //mark: UI交互
    protected virtual void LoadUISource()
    {
        uiWarWnd = (UIManager.Instance.GetWindow("UIWar") as UIWar);
        // The button is looked up by item id and given the icon name, the command point cost and
        // the owner's IsPlayer flag.
        itemBtnCtrl = uiWarWnd.GetItemBtnByItemId(itemId, iconName, cmdPointCost, myPlayer.IsPlayer);
    }

    protected void UpdateUIActive(bool active)
    {
        if (itemBtnCtrl == null)
            return;
        itemBtnCtrl.SetActive(active);
    }

    protected void UpdateUISelected(bool selected)
    {
        if (itemBtnCtrl == null)
            return;
        itemBtnCtrl.SetSelected(selected);
    }

    protected void UpdateUIEnable(bool enabled)
    {
        if (itemBtnCtrl == null)
            return;
        // The button is enabled only when both the caller and enableUI allow it; enableUI starts
        // as true.
        itemBtnCtrl.SetCtrlEnable(enabled && enableUI);
    }

    protected void RegisterInputProcesser()
    {
        inputCtrl.RegisterClickHandler(new WarInputController.InputHandler(ProcessInput));
    }

    protected void UnRegisterInputProcesser()
    {
        // C# delegates for the same method and instance compare equal, so a removal that matches
        // by equality finds the handler added by RegisterInputProcesser.
        inputCtrl.UnregisterClickHandler(new WarInputController.InputHandler(ProcessInput));
    }

    protected virtual bool ProcessInput(Vector3 screenPos) { return false; }

    protected void ShowErrorInfos()
    {
        // Warnings appear only for controlled items and only for these two errors; any other
        // processError shows nothing.
        if (isControlled)
        {
            if (processError == ErrorType.NOT_ENOUGH_CMD_POINT)
            {
                uiManager.ShowWarning("Not enough Command Points!");
            }
            else if (processError == ErrorType.OVER_MAX_BATTLE_SPACE)
            {
                uiManager.ShowWarning("Not enough battle space!");
            }
        }
    }
    
    protected virtual void ShowProcessingInfos() { }

	///////////////////////////////////////////////////////////////////////////////
    //mark: Update
    public void Update_PerTick(long tick)
    {
        fsmMachine.Update_PerTick(tick);
    }
    public void Update_PerFrame()
    {
        fsmMachine.Update();
    }

	///////////////////////////////////////////////////////////////////////////////
    public void OnWarReady()
    {
        curWarScene = WarManager.Instance.CurWarScene;
        fsmMachine.OnEvent(FSMEvent.ITEM_ACTIVE);
    }

	///////////////////////////////////////////////////////////////////////////////
    public bool OnSelected()
    {
        // The event is checked first, so a refused selection returns false and leaves the button
        // untouched. The button is marked selected before the machine handles the event.
        if (!fsmMachine.CheckEvent(FSMEvent.ITEM_SELECTED))
            return false;
        UpdateUISelected(true);
        fsmMachine.OnEvent(FSMEvent.ITEM_SELECTED);
        return true;
    }
    public bool OnUnselected()
    {
        if (!fsmMachine.CheckEvent(FSMEvent.ITEM_UNSELECTED))
            return false;
        UpdateUISelected(false);
        fsmMachine.OnEvent(FSMEvent.ITEM_UNSELECTED);
        return true;
    }

    /// //////////////////////////////////////////////////////////////////////////
    //重置物品状态，有些时候物品需要重置为最初状态，比如恢复镜头移动的ctrlType为CAMERA_FOCUS类型的物品
    public void Reset()
    {
        fsmMachine.OnEvent(FSMEvent.ITEM_RESET);
    }

    /// //////////////////////////////////////////////////////////////////////////
    //logic for virtual
    public virtual void UpdateUIMask(int curCount, int targetCount)
    { 
        //to be overrided
    }

    public virtual void HighlightUI()
    { 
        //to be overrided
    }

    public virtual void NotifyCMDStatusChanged()
    { 
        //to be overrinded
    }

    /// //////////////////////////////////////////////////////////////////////////
    //受外界行为控制
    public virtual void OnCtrlByAction(PlayerItemCtrlActionType actionType)
    {
        //to be overrided
    }
    public virtual void Process(Hashtable infos)
    {
        //to be overrided
    }

    /// //////////////////////////////////////////////////////////////////////////
    //mark: UI
    /// <summary>
    /// 更新commandPoint消耗
    /// </summary>
    /// <param name="cmdPointCost"></param>
    public virtual void UpdateCommandPoint(int cmdPointCost)
    {
        // Only the stored cost changes here; the button shows the new value on the next
        // UpdateUI_PerTick.
        this.cmdPointCost = cmdPointCost;
    }

    public virtual void UpdateUI_PerTick()
    {
        if (itemBtnCtrl == null)
            return;
        // The shown cost is refreshed every tick, and the button is then enabled only if
        // ScoreManager.CheckCommandPoint returns true for this cost.
        itemBtnCtrl.UpdateCommandPoint(cmdPointCost);
        UpdateUIEnable(scoreManager.CheckCommandPoint(myPlayer.IsPlayer, cmdPointCost));
    }

    /// //////////////////////////////////////////////////////////////////////////
    //mark: destroy
    public virtual void Destroy()
    {
        
    }
}
