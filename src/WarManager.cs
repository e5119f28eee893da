/*
 * Runs one battle as a finite state machine that goes from preparation and level loading, through
 * readiness, optional pre-war infos and a timed wait, into play, then pause or a closing phase,
 * and finally leaves the scene. Settings are copied from WarInfos at the start, per-war managers
 * are reset and registered as WarItems during loading, and everything is cleared when the war
 * ends. Every state's start, update and end callbacks forward to the registered WarItems.
 * Additions and removals are queued and applied around each pass, so the item list never changes
 * while it is being iterated. The static Instance is set in Awake and cleared in OnDestroy.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using MiniFramework;
using JamFramework;
using UnityEngine.SceneManagement;
using UnityEngine.Analytics;

using Object = UnityEngine.Object;

/// <summary>
/// Supplies the transition table, the per-state callbacks and the initial state to FSMBehaviour.
/// Other code reaches it through Instance and drives it through the public methods, each of which
/// fires an FSM event.
/// </summary>
public class WarManager : FSMBehaviour
{
	/// <summary>
	/// Minimum number of seconds, measured with Time.time, that the pre-war info panel stays up
	/// before WAR_WAIT_TO_START is fired.
	/// </summary>
	private const float MIN_BEFORE_WAR_INFOS_DURATION = 3.0f;
	/// <summary>
	/// Seconds of Time.deltaTime that must build up in WAR_GOING_TO_END before the result window
	/// may open.
	/// </summary>
	private const float MIN_WAR_GOING_TO_END_DURATION = 6.0f;

	/// <summary>
	/// For each state, lists the events it accepts and the state each event leads to.
	/// OnApplicationPause and ProcessBackAction query this table through fsmMachine.CheckEvent
	/// before they act.
	/// </summary>
	protected override void InitFiniteStateMachine(Dictionary<FSMState, Dictionary<FSMEvent, FSMState>> stateEventDict)
	{
		stateEventDict.Add(FSMState.WAR_PREPARE, new Dictionary<FSMEvent, FSMState> 
			{
				{ FSMEvent.WAR_LOAD, FSMState.WAR_LOAD_LEVEL } 
			});

		stateEventDict.Add(FSMState.WAR_LOAD_LEVEL, new Dictionary<FSMEvent, FSMState>
			{
				{ FSMEvent.WAR_READY, FSMState.WAR_READY }
			});

		// Leaves WAR_READY either through the info screen or straight to waiting, depending on
		// whether TryToShowBeforeWarInfos or SetWarWaitToStart is called.
		stateEventDict.Add(FSMState.WAR_READY, new Dictionary<FSMEvent, FSMState> 
			{
				{ FSMEvent.WAR_WAIT_TO_START, FSMState.WAR_WAIT_TO_START },
				{ FSMEvent.WAR_SHOW_BEFORE_WAR_INFOS, FSMState.WAR_SHOWING_BEFORE_WAR_INFOS }
			});

		stateEventDict.Add(FSMState.WAR_SHOWING_BEFORE_WAR_INFOS, new Dictionary<FSMEvent, FSMState>
			{
				{ FSMEvent.WAR_WAIT_TO_START, FSMState.WAR_WAIT_TO_START }
			});

		stateEventDict.Add(FSMState.WAR_WAIT_TO_START, new Dictionary<FSMEvent, FSMState>
			{
				{ FSMEvent.WAR_START, FSMState.WAR_PLAY }
			});

		// WAR_END is reachable straight from play so the player can quit. WAR_GOING_TO_END is
		// fired once a result has been set.
		stateEventDict.Add(FSMState.WAR_PLAY, new Dictionary<FSMEvent, FSMState>
			{
				{ FSMEvent.WAR_PAUSE, FSMState.WAR_PAUSE },
				{ FSMEvent.WAR_GOING_TO_END, FSMState.WAR_GOING_TO_END },
				{ FSMEvent.WAR_END, FSMState.WAR_END }
			});

		stateEventDict.Add(FSMState.WAR_PAUSE, new Dictionary<FSMEvent, FSMState>
			{
				{ FSMEvent.WAR_RESUME, FSMState.WAR_PLAY },
				{ FSMEvent.WAR_END, FSMState.WAR_END }
			});

		stateEventDict.Add(FSMState.WAR_GOING_TO_END, new Dictionary<FSMEvent, FSMState>
			{
				{ FSMEvent.WAR_REVIVE, FSMState.WAR_PLAY },
				{ FSMEvent.WAR_END, FSMState.WAR_END }
			});

		// Accepts no events, so the machine stays in this state. The scene is left from its start
		// callback.
		stateEventDict.Add(FSMState.WAR_END, new Dictionary<FSMEvent, FSMState>
			{
			});
	}

	protected override void InitStateFunc(Dictionary<FSMState, FSMMachine.StateFunc> stateStartFuncDict,
	                                    Dictionary<FSMState, FSMMachine.StateFunc> stateUpdateFuncDict,
	                                    Dictionary<FSMState, FSMMachine.StateFunc> stateEndFuncDict)
	{
		stateStartFuncDict.Add(FSMState.WAR_PREPARE, OnWarPrepare_Start);
		// Picks the prepare-update variant once, here, from WarInfos.Instance.NetEnabled. It reads
		// WarInfos because the netEnabled field is only copied later, in OnWarPrepare_Start.
		stateUpdateFuncDict.Add(FSMState.WAR_PREPARE, GetOnWarPrepareUpdateFunc());
		stateEndFuncDict.Add(FSMState.WAR_PREPARE, OnWarPrepare_End);

		stateStartFuncDict.Add(FSMState.WAR_LOAD_LEVEL, OnWarLoadLevel_Start);
		stateUpdateFuncDict.Add(FSMState.WAR_LOAD_LEVEL, OnWarLoadLevel_Update);
		stateEndFuncDict.Add(FSMState.WAR_LOAD_LEVEL, OnWarLoadLevel_End);

		stateStartFuncDict.Add(FSMState.WAR_READY, OnWarReady_Start);
		stateUpdateFuncDict.Add(FSMState.WAR_READY, OnWarReady_Update);
		stateEndFuncDict.Add(FSMState.WAR_READY, OnWarReady_End);

		stateStartFuncDict.Add(FSMState.WAR_SHOWING_BEFORE_WAR_INFOS, OnWarShowingBeforeWarInfos_Start);
		stateUpdateFuncDict.Add(FSMState.WAR_SHOWING_BEFORE_WAR_INFOS, OnWarShowingBeforeWarInfos_Update);
		stateEndFuncDict.Add(FSMState.WAR_SHOWING_BEFORE_WAR_INFOS, OnWarShowingBeforeWarInfos_End);

		stateStartFuncDict.Add(FSMState.WAR_WAIT_TO_START, OnWarWaitToStart_Start);
		stateUpdateFuncDict.Add(FSMState.WAR_WAIT_TO_START, OnWarWaitToStart_Update);
		stateEndFuncDict.Add(FSMState.WAR_WAIT_TO_START, OnWarWaitToStart_End);

		stateStartFuncDict.Add(FSMState.WAR_PLAY, OnWarUpdate_Start);
		stateUpdateFuncDict.Add(FSMState.WAR_PLAY, OnWarUpdate_Update);
		stateEndFuncDict.Add(FSMState.WAR_PLAY, OnWarUpdate_End);

		stateStartFuncDict.Add(FSMState.WAR_PAUSE, OnWarPause_Start);
		stateUpdateFuncDict.Add(FSMState.WAR_PAUSE, OnWarPause_Update);
		stateEndFuncDict.Add(FSMState.WAR_PAUSE, OnWarPause_End);

		stateStartFuncDict.Add(FSMState.WAR_GOING_TO_END, OnWarGoingToEnd_Start);
		stateUpdateFuncDict.Add(FSMState.WAR_GOING_TO_END, OnWarGoingToEnd_Update);
		stateEndFuncDict.Add(FSMState.WAR_GOING_TO_END, OnWarGoingToEnd_End);

		stateStartFuncDict.Add(FSMState.WAR_END, OnWarEnd_Start);
		stateUpdateFuncDict.Add(FSMState.WAR_END, OnWarEnd_Update);
		stateEndFuncDict.Add(FSMState.WAR_END, OnWarEnd_End);
	}

	protected override FSMState GetInitFSMState()
	{
		return FSMState.WAR_PREPARE;
	}


    /// <summary>
    /// Player-selection window. It is used only online, is shown in WAR_PREPARE and is hidden when
    /// WAR_WAIT_TO_START ends.
    /// </summary>
    private UIPlayerSelections uiPlayerSelectionsWnd;

	private UIWar uiWarWnd;
	public UIWar UIWarWnd { get { return uiWarWnd; } }

    /// <summary>
    /// Live list of items that receive every state callback, in the order they were flushed in.
    /// </summary>
    private MFList<WarItem> mWarItemList;
	/// <summary>
	/// Pending registrations, appended to the live list by AddWarItems at the start of each pass.
	/// </summary>
	private MFList<WarItem> mWillBeAddedWarItemList;
	/// <summary>
	/// Pending unregistrations, removed from the live list by RemoveWarItems at the end of each
	/// pass.
	/// </summary>
	private MFList<WarItem> mWillBeRemovedWarItemList;

    private static WarManager instance;
    public static WarManager Instance { get { return instance; } }

	/// <summary>
	/// On a campaign win, curWarIndex + 1 is saved as the player's current battle.
	/// </summary>
	private int curWarIndex;
	public int CurWarIndex { get { return curWarIndex; } }

	private string sceneName;
	public string SceneName { get { return sceneName; } }

	private Camera warCamera;
	public Camera WarCam { get { return warCamera; } }

	private WarScene curWarScene;
	public WarScene CurWarScene { get { return curWarScene; } }

    private BattleType battleType;
	public BattleType BType { get { return battleType; } }

	private WarType warType;
	public WarType CurWarType { get { return warType; } }

	/// <summary>
	/// Parameter handed to the WarJudge subclass. It is 0 in LH_VS_RH battles.
	/// </summary>
	private int warValue;
	public int WarValue { get { return warValue; } }

	private WarJudge warJudge;
	public WarJudge CurWarJudge { get { return warJudge; } }

	private bool enableReinforce;
	public bool EnableReinforce { get { return enableReinforce; } }

	private ObjManager warObjManager;

	private TickManager tickManager;

	private TroopsManager troopsManager;

	private StrategyManager strategyManager;

	private PlayerManager playerManager;
	public PlayerManager PlayerMgr { get { return playerManager; } }

	private PlayerItemManager playerItemManager;

	private WarClient warClient;

	private WarBaseManager warBaseManager;

	private AttackController attackCtrl;
	public AttackController AttackCtrl { get { return attackCtrl; } }

	private BulletsManager bulletsManager;

	private bool netEnabled;
	public bool NetEnabled { get { return netEnabled; } }

	/// <summary>
	/// Only Awake clears this flag; entering WAR_PLAY sets it.
	/// </summary>
	private bool warStarted;
	public bool WarStarted { get { return warStarted; } }

	/// <summary>
	/// Stays NONE until SetWarResult changes it. Any other value makes play move to
	/// WAR_GOING_TO_END, and only Awake sets it back to NONE.
	/// </summary>
	private WarResultType warResultType;

	private WarMatManager warMatManager;

	private WarInputController warInputCtrl;

	private WarParticleManager particleManager;

	private ScoreManager scoreManager;

	private E2AudioController e2AudioCtrl;

	/// <summary>
	/// Absolute Time.time given by SetWarStartTime. The wait state starts the war once Time.time
	/// reaches it.
	/// </summary>
	private float warStartTime;
	/// <summary>
	/// War time taken from tickManager on entering WAR_GOING_TO_END.
	/// </summary>
	private float warEndTime;
	/// <summary>
	/// Seconds spent in WAR_GOING_TO_END, compared against MIN_WAR_GOING_TO_END_DURATION.
	/// </summary>
	private float totalGoingToEndTime;

	private InputController inputCtrl;

	/// <summary>
	/// Allocates the three item lists, resets the result and started flags, publishes the instance
	/// and hooks the back action, all before base.Awake is called.
	/// </summary>
	public override void Awake()
	{
		mWarItemList = new MFList<WarItem>();
		mWillBeAddedWarItemList = new MFList<WarItem>();
		mWillBeRemovedWarItemList = new MFList<WarItem>();

		warResultType = WarResultType.NONE;

		warStarted = false;

		instance = this;

		inputCtrl = InputController.Instance;
		inputCtrl.RegisterBackHandler(ProcessBackAction);

        base.Awake();
    }

    private void OnDestroy()
    {
		// inputCtrl comes from InputController.Instance, so the handler registered in Awake is
		// removed only if that instance was present.
		if (inputCtrl != null)
		{
			inputCtrl.UnregisterBackHandler(ProcessBackAction);
		}

        instance = null;
    }

	private void OnApplicationPause(bool pauseStatus)
    {
        // Reacts only when the app is paused and the state accepts WAR_PAUSE, which in the table
        // is only WAR_PLAY. Returning to the app does not resume; Resume must be called.
        if (pauseStatus && fsmMachine.CheckEvent(FSMEvent.WAR_PAUSE))
        {
            ShowWarPauseUI();
            Pause();
        }
    }

	private bool ProcessBackAction()
	{
		// Offers the quit dialog only in states that accept WAR_END: play, pause and going-to-end.
		// Choosing YES calls WarEnd. The method returns true whether or not the dialog opened.
		if (fsmMachine.CheckEvent(FSMEvent.WAR_END))
		{
			UIManager.Instance.ShowConfirmationWnd("Do you want to quit this battle?", "YES", "NO", WarEnd, null);
		}

		return true;
	}


	#region FSM
	//-------------------
	//WAR_PREPARE
	private void OnWarPrepare_Start()
	{
		// Copies WarInfos first, because netEnabled and the other fields used below come from it.
		// Online, it also shows the selection window and listens for selection broadcasts.
		CopyWarInfos();

		if (netEnabled)
		{
			SwitchWarPrepareUI();

			RegisterMsg_OnPrepare();
		}
	}

	private void OnWarPrepare_Update_Online()
	{
		// Called every frame while online. Loading waits until warClient reports IsWarLoadTime.
		if (warClient.IsWarLoadTime)
		{
			StartToLoadScene();
		}
	}

	private void OnWarPrepare_Update_Offline()
	{
		// Offline, the first update starts loading at once.
		StartToLoadScene();
	}

	private FSMMachine.StateFunc GetOnWarPrepareUpdateFunc()
	{
		if (WarInfos.Instance.NetEnabled)
		{
			return OnWarPrepare_Update_Online;
		}
		else
		{
			return OnWarPrepare_Update_Offline;
		}
	}

	private void OnWarPrepare_End()
	{
		if (netEnabled)
		{
			// Unregisters the handler that OnWarPrepare_Start registered, under the same
			// netEnabled condition.
			UnregisterMsg_OnPrepare();
		}
	}


	//-------------------
	//WAR_LOAD_LEVEL
	private void OnWarLoadLevel_Start()
	{
		// Resets MyRandom's seed state before InitWarDatas builds the war. The UI window is
		// created before that data exists and configured after it.
		MyRandom.ResetRandomSeedsStatus();

		CreateWarPlayUI();

		InitWarDatas();

		SetupWarPlayUI();
	}

	private void OnWarLoadLevel_Update()
	{
		// Polls each frame until Camera.main is available. The scene then resets that camera once,
		// and WAR_READY fires in the same frame.
		if (warCamera == null)
		{
			warCamera = Camera.main;

			ResetWarCamera();
		}

		if (warCamera != null)
		{
			OnEvent(FSMEvent.WAR_READY);
		}
	}

	private void OnWarLoadLevel_End()
	{
		// Frees unused assets and forces a garbage collection once loading is done, before the war
		// items run.
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
	}


	//-------------------
	//WAR_READY
	private void OnWarReady_Start()
	{
		ShowWarPlayUI();

		WarItem warItem = null;

		// Every callback uses this pass: flush queued additions, call the state's hook on each
		// item in list order, then flush queued removals. Items registered during InitWarDatas
		// therefore receive their first call here.
		AddWarItems();

		for (int i = 0; i < mWarItemList.size; i++)
		{
			warItem = mWarItemList[i];
			warItem.WarReady_Enter();
		}

		RemoveWarItems();

		// Called after every item has run WarReady_Enter.
		playerItemManager.OnWarReady();
	}

	private void OnWarReady_Update()
	{
		WarItem warItem = null;

		AddWarItems();

		for (int i = 0; i < mWarItemList.size; i++)
		{
			warItem = mWarItemList[i];
			warItem.WarReady_Update();
		}

		RemoveWarItems();
	}

	private void OnWarReady_End()
	{
		WarItem warItem = null;

		AddWarItems();

		for (int i = 0; i < mWarItemList.size; i++)
		{
			warItem = mWarItemList[i];
			warItem.WarReady_Exit();
		}

		RemoveWarItems();
	}


	/// <summary>
	/// Time.time deadline for the pre-war info panel.
	/// </summary>
	private float showingBeforeWarInfosEndTime;

	private void OnWarShowingBeforeWarInfos_Start()
	{
		// For example, entering at Time.time 10.0 gives a deadline of 13.0. The update then fires
		// on the first frame with Time.time greater than 13.0.
		showingBeforeWarInfosEndTime = Time.time + MIN_BEFORE_WAR_INFOS_DURATION;

		ShowBeforeWarInfosUI();

		WarItem warItem = null;

		AddWarItems();

		for (int i = 0; i < mWarItemList.size; i++)
		{
			warItem = mWarItemList[i];
			warItem.WarShowingBeforeWarInfos_Enter();
		}

		RemoveWarItems();
	}

	private void OnWarShowingBeforeWarInfos_Update()
	{
		// Once the deadline has passed, the event fires and the return skips this frame's item
		// updates. The panel is hidden by OnWarShowingBeforeWarInfos_End.
		if (Time.time > showingBeforeWarInfosEndTime)
		{
			OnEvent(FSMEvent.WAR_WAIT_TO_START);
			return;
		}

		WarItem warItem = null;

		AddWarItems();

		for (int i = 0; i < mWarItemList.size; i++)
		{
			warItem = mWarItemList[i];
			warItem.WarShowingBeforeWarInfos_Update();
		}

		RemoveWarItems();
	}

	private void OnWarShowingBeforeWarInfos_End()
	{
		HideBeforeWarInfosUI();

		WarItem warItem = null;

		AddWarItems();

		for (int i = 0; i < mWarItemList.size; i++)
		{
			warItem = mWarItemList[i];
			warItem.WarShowingBeforeWarInfos_Exit();
		}

		RemoveWarItems();
	}


	//-------------------
	//WAR_WAIT_TO_START
	private void OnWarWaitToStart_Start()
	{
		AddWarItems();

		for (int i = 0; i < mWarItemList.size; i++)
		{
			WarItem warItem = mWarItemList[i];
			warItem.WarWaitToStart_Enter();
		}

		RemoveWarItems();
	}

	private void OnWarWaitToStart_Update()
	{
		WarItem warItem = null;

		AddWarItems();

		for (int i = 0; i < mWarItemList.size; i++)
		{
			warItem = mWarItemList[i];
			warItem.WarWaitToStart_Update();
		}

		RemoveWarItems();

		// The check runs after the item updates, so items still get this frame's update. Online,
		// StartWar goes through LoadingController.Revert; offline, it runs at once. If
		// SetWarStartTime was never called, warStartTime is 0 and the war starts on the first
		// update.
		if (Time.time >= warStartTime)
		{
			if (netEnabled)
			{
				LoadingController.Revert(StartWar);
			}
			else
			{
				StartWar();
			}

			return;
		}
	}

	private void OnWarWaitToStart_End()
	{
		WarItem warItem = null;

		AddWarItems();

		for (int i = 0; i < mWarItemList.size; i++)
		{
			warItem = mWarItemList[i];
			warItem.WarWaitToStart_Exit();
		}

		RemoveWarItems();

		// The online selection window stays up through the wait and is hidden only here.
		if (netEnabled)
		{
			HideWarPrepareUI();
		}
	}


	//-------------------
	//WAR_PLAY
	private void OnWarUpdate_Start()
	{
		// Marks the war as started and shows the info, status and control zones before items enter
		// play.
		warStarted = true;

		ShowWarInfosUI();
		ShowWarStatusUI();
		ShowWarCtrlsUI();

		WarItem warItem = null;

		AddWarItems();

		for (int i = 0; i < mWarItemList.size; i++)
		{
			warItem = mWarItemList[i];
			warItem.WarUpdate_Enter();
		}

		RemoveWarItems();
	}

	private void OnWarUpdate_Update()
	{
		// The result check comes first, so no item update runs in play on a frame where a result
		// is already set.
		if (CheckIfHasWarResult())
		{
			OnEvent(FSMEvent.WAR_GOING_TO_END);
			return;
		}


		// Items advance only on frames where UpdateTimeInfos_PerFrames returns true. On other
		// frames the whole pass, including queued additions and removals, is skipped.
		if (!tickManager.UpdateTimeInfos_PerFrames())
		{
			return;
		}


		WarItem warItem = null;

		AddWarItems();

		for (int i = 0; i < mWarItemList.size; i++)
		{
			warItem = mWarItemList[i];
			warItem.WarUpdate_Update();
		}

		RemoveWarItems();
	}

	private void OnWarUpdate_End()
	{
		WarItem warItem = null;

		AddWarItems();

		for (int i = 0; i < mWarItemList.size; i++)
		{
			warItem = mWarItemList[i];
			warItem.WarUpdate_Exit();
		}

		RemoveWarItems();
	}


	//-------------------
	//WAR_PAUSE
	private void OnWarPause_Start()
	{
		// Audio pause is posted before items enter pause.
		e2AudioCtrl.PostWarPause();

		WarItem warItem = null;

		AddWarItems();

		for (int i = 0; i < mWarItemList.size; i++)
		{
			warItem = mWarItemList[i];
			warItem.WarPause_Enter();
		}

		RemoveWarItems();
	}

	private void OnWarPause_Update()
	{
		WarItem warItem = null;

		AddWarItems();

		for (int i = 0; i < mWarItemList.size; i++)
		{
			warItem = mWarItemList[i];
			warItem.WarPause_Update();
		}

		RemoveWarItems();
	}

	private void OnWarPause_End()
	{
		// Audio resume is posted before items leave pause.
		e2AudioCtrl.PostWarResume();

		WarItem warItem = null;

		AddWarItems();

		for (int i = 0; i < mWarItemList.size; i++)
		{
			warItem = mWarItemList[i];
			warItem.WarPause_Exit();
		}

		RemoveWarItems();
	}


	//-------------------
	//WAR_GOING_TO_END
	private void OnWarGoingToEnd_Start()
	{
		// Clears bullets, then sends the same flag to the base, strategy and troop managers: true
		// when the opponent won, false when the player won. A draw retreats and dismisses
		// everything.
		bulletsManager.ClearAllBullets();

		if (warResultType == WarResultType.OPPONENT_WIN)
		{
			warBaseManager.RetreatWarBaseByCamp(true);
			strategyManager.DismissStrategies(true);
			troopsManager.RetreatTroops(true);
		}
		else if (warResultType == WarResultType.PLAYER_WIN)
		{
			warBaseManager.RetreatWarBaseByCamp(false);
			strategyManager.DismissStrategies(false);
			troopsManager.RetreatTroops(false);
		}
		else
		{
			warBaseManager.RetreatAllWarBase();
			strategyManager.DismissAllStrateiges();
			troopsManager.RetreatAllTroops();
		}


		// A campaign win saves the next index; for example, curWarIndex 3 saves battle 4.
		if (battleType == BattleType.CAMPAIGN 
			&& warResultType == WarResultType.PLAYER_WIN)
		{
			int battleScenario = curWarIndex + 1;
			GameUser.SetPlayerCurBattle(battleScenario);
		}


		HideWarCtrlsUI();

		curWarScene.ResetCameraToDefault();
		curWarScene.ShakeCamera();

		// Takes a snapshot of the tick manager's war time and restarts the closing timer at zero.
		warEndTime = tickManager.WarTime;
		totalGoingToEndTime = 0.0f;

		WarItem warItem = null;

		AddWarItems();

		for (int i = 0; i < mWarItemList.size; i++)
		{
			warItem = mWarItemList[i];
			warItem.WarGoingToEnd_Enter();
		}

		RemoveWarItems();
	}

	private void OnWarGoingToEnd_Update()
	{
		WarItem warItem = null;

		AddWarItems();

		for (int i = 0; i < mWarItemList.size; i++)
		{
			warItem = mWarItemList[i];
			warItem.WarGoingToEnd_Update();
		}

		RemoveWarItems();

		totalGoingToEndTime += Time.deltaTime;

		// Opens the result window once at least 6 accumulated seconds have passed, for example
		// about 360 frames at 60 fps. The IsShowingResult check stops it from being opened again
		// on later frames. This state is left only through the events in the table.
		if (!CheckIfShowingResultUI()
			&& totalGoingToEndTime >= MIN_WAR_GOING_TO_END_DURATION)
		{
			ShowWarResult();
			return;
		}
	}

	private void OnWarGoingToEnd_End()
	{
		WarItem warItem = null;

		AddWarItems();

		for (int i = 0; i < mWarItemList.size; i++)
		{
			warItem = mWarItemList[i];
			warItem.WarGoingToEnd_Exit();
		}

		RemoveWarItems();
	}


	//-------------------
	//WAR_END
	private void OnWarEnd_Start()
	{
		// Items get WarEnd_Enter before ClearWarDatas empties every item list. After that, EndWar
		// picks the next scene.
		WarItem warItem = null;

		AddWarItems();

		for (int i = 0; i < mWarItemList.size; i++)
		{
			warItem = mWarItemList[i];
			warItem.WarEnd_Enter();
		}

		RemoveWarItems();

		ClearWarDatas();

		EndWar();
	}

	private void OnWarEnd_Update()
	{

	}

	private void OnWarEnd_End()
	{

	}
	#endregion


	#region Net

	/// <summary>
	/// Selection broadcasts are handled only during WAR_PREPARE, between these two calls.
	/// </summary>
	private void RegisterMsg_OnPrepare()
    {
        NetDispatcher.GetInstance().RegistHandler(NetMessage.BROADCAST_SELECTED_ITEM, BroadcastPlayerSelectionsMsgHandler);
    }

    private void UnregisterMsg_OnPrepare()
    {
        NetDispatcher.GetInstance().UnregistHandler(NetMessage.BROADCAST_SELECTED_ITEM, BroadcastPlayerSelectionsMsgHandler);
    }

    #endregion


    #region UI functions
    private void SwitchWarPrepareUI()
    {
        // Fills the window with the current selections before it is shown.
        uiPlayerSelectionsWnd = UIManager.Instance.CreateWindow("UIPlayerSelections") as UIPlayerSelections;
        UpdateWarPrepareUI();
        uiPlayerSelectionsWnd.Show();
    }

    private void HideWarPrepareUI()
    {
        uiPlayerSelectionsWnd.Hide();   
    }

    private void UpdateWarPrepareUI()
    {
        uiPlayerSelectionsWnd.UpdatePlayerSelections();
    }
	

	private void CreateWarPlayUI()
	{
		// Creates the window once and reuses it on later loads.
		if (uiWarWnd == null)
		{
			uiWarWnd = UIManager.Instance.CreateWindow("UIWar") as UIWar;
		}
	}
	
	private void SetupWarPlayUI()
	{
		// Hides the result, status, info and control zones so that each one reappears only in the
		// state that shows it.
		uiWarWnd.AdjustUI();
		
		HideWarResultUI();

		HideWarStatusUI();

		HideWarInfosUI();

		HideWarCtrlsUI();
	}


	private const string SCENE_DATA_PATH = "DB/Scenes/";
	/// <summary>
	/// Resources path of a JSON object that maps scene names to sponsor strings.
	/// </summary>
	private const string SPONSOR_INFOS_PATH = "DB/Infos/MapSponsors";

	/// <summary>
	/// Scene loaded by GoToWarScene.
	/// </summary>
	public static string SCENE_NAME = "War";

	private string GetSponsorName()
	{
		// Loads and parses the JSON on every call.
		TextAsset jsonTextAsset = Resources.Load<TextAsset>(SPONSOR_INFOS_PATH);

		Hashtable sponsors = MiniJSON.JsonDecode(jsonTextAsset.text) as Hashtable;

		// Returns an empty string when the JSON does not decode to a Hashtable or lacks this
		// scene. A value that is not a string gives null through the as cast.
		if (sponsors == null || !sponsors.ContainsKey(sceneName))
		{
			return string.Empty;
		}

		return sponsors[sceneName] as string;
	}

	private void ShowBeforeWarInfosUI()
	{
		uiWarWnd.ShowBeforeWarInfos(warJudge.GetTargetStr(), GetSponsorName());
	}

	private void HideBeforeWarInfosUI()
	{
		uiWarWnd.HideBeforeWarInfos();
	}

	private void ShowWarPlayUI()
	{
		uiWarWnd.Show();
	}

	private bool CheckIfShowingResultUI()
	{
		return uiWarWnd.IsShowingResult;
	}

	private void HideWarPlayUI()
	{
		uiWarWnd.Hide();
	}

	private void ShowWarPauseUI()
	{
		uiWarWnd.ShowWarPauseWnd();
	}

	private void HideWarPauseUI()
	{
		uiWarWnd.HideWarPauseWnd();
	}

	private void ShowWarResult()
	{
		uiWarWnd.ShowWarResult(warResultType);
	}

	private void HideWarResultUI()
	{
		uiWarWnd.HideWarResult();
	}

	private void ShowWarStatusUI()
	{
		uiWarWnd.ShowWarStatusZone();
	}

	private void HideWarStatusUI()
	{
		uiWarWnd.HideWarStatusZone();
	}

	private void ShowWarInfosUI()
	{
		uiWarWnd.ShowWarInfosZone();
	}

	private void HideWarInfosUI()
	{
		uiWarWnd.HideWarInfosZone();
	}

	private void ShowWarCtrlsUI()
	{
		uiWarWnd.ShowCtrls();
	}

	private void HideWarCtrlsUI()
	{
		uiWarWnd.HideCtrls();
	}


	private void ClearAllUI()
	{
		UIManager.Instance.ClearAllUIWindows();
	}
	#endregion


	#region War methods
	private void StartToLoadScene()
	{
		// Online, refreshes the selection window one last time before WAR_LOAD.
		if (WarInfos.Instance.NetEnabled)
		{
			UpdateWarPrepareUI();
		}

		OnEvent(FSMEvent.WAR_LOAD);
	}
	
	private void CopyWarInfos()
	{
		// Copies the battle settings into fields that later code reads, apart from a few calls
		// that still read WarInfos directly.
		WarInfos warInfos = WarInfos.Instance;

        battleType = warInfos.BType;
		sceneName = warInfos.WarSceneName;

		netEnabled = warInfos.NetEnabled;
		playerManager = warInfos.PlayerMgr;
		warClient = warInfos.CurWarClient;

		curWarIndex = warInfos.CurWarIndex;

		sourceSceneName = warInfos.SourceSceneName;

		tickInfosDictForLastGame = warInfos.TickInfosDict;
		isReplaying = warInfos.IsReplaying;


		// Sandbox battles send a "StartSandboxBattle" analytics event. Player-made scenes are
		// reported as "CustomMap" instead of by their name.
		if (battleType == BattleType.LH_VS_RH)
		{
			var eventName = "StartSandboxBattle";

            IDictionary<string, object> eventData = new Dictionary<string, object>();

            eventData.Add("mapName", WarSceneManager.Instance.IsPlayerScene(sceneName) ? "CustomMap" : sceneName);
            
            Analytics.CustomEvent(eventName, eventData);
		}
	}
	
	
	private void InitWarDatas()
	{
		// Empties the live list. Each manager below is reset and then queued, and queue order
		// becomes callback order once WAR_READY flushes the queue.
		mWarItemList.Clear();


		Hashtable warInfos = WarSceneManager.Instance.GetSceneInfos(sceneName);

		// Only a value of 1 enables reinforcements. A missing key converts from null to 0, which
		// disables them.
		enableReinforce = Convert.ToInt32(warInfos["reinforce"]) == 1;


		// LH_VS_RH battles ignore the scene's warType and warValue.
		if (battleType == BattleType.LH_VS_RH)
		{
			warType = WarType.NORMAL;
			warValue = 0;
		}
		else
		{
			// Enum.Parse throws if the scene's warType string is not a WarType name.
			warType = (WarType)Enum.Parse(typeof(WarType), warInfos["warType"] as string);
			warValue = Convert.ToInt32(warInfos["warValue"]);
		}
		
		if (warType == WarType.NORMAL)
		{
			warJudge = new WarJudge();
		}
		else if (warType == WarType.ASSAULT)
		{
			warJudge = new WarJudge_Assault(warValue);
		}
		else if (warType == WarType.DEFENSE)
		{
			warJudge = new WarJudge_Defense(warValue);
		}
		else if (warType == WarType.DEFENCE_WAVES)
		{
			warJudge = new WarJudge_Defense_Waves(warValue);
		}


		warObjManager = ObjManager.Instance;
		// The number of objects preloaded depends on the player count.
		warObjManager.PreLoadAllObjs(playerManager.PlayerCount);

		warMatManager = WarMatManager.Instance;
		warMatManager.Reset();
		RegistWarItem(warMatManager);

		tickManager = TickManager.Instance;
		tickManager.Reset();
		// When replaying, the recorded tick infos are handed over after the tick manager's Reset,
		// so the reset does not discard them.
		if (isReplaying)
		{
			tickManager.SetTickInfosDict(tickInfosDictForLastGame);
		}
		RegistWarItem(tickManager);

		playerManager.ResetWarPlayersAndLoadAIDatas();

		playerItemManager = PlayerItemManager.Instance;
		playerItemManager.Reset();
		RegistWarItem(playerItemManager);

		curWarScene = new WarScene(warInfos["background"] as Hashtable);
		RegistWarItem(curWarScene);

		warClient.Reset();
		RegistWarItem(warClient);

		attackCtrl = new AttackController();
		RegistWarItem(attackCtrl);

		warBaseManager = WarBaseManager.Instance;
		warBaseManager.Reset();
		RegistWarItem(warBaseManager);

		troopsManager = TroopsManager.Instance;

		// Troop types are registered first. The manager is then reset and given the per-side
		// limit, and actual deployment waits until the scene, materials and war bases are set up.
		Hashtable troopsInfos = warInfos["troops"] as Hashtable;
		RegisterLocalTroopTypes(troopsInfos);

		troopsManager.Reset();
		troopsManager.SetupMaxTroopsPerSide(Convert.ToInt32(warInfos["maxTroops"]));
		RegistWarItem(troopsManager);

        strategyManager = StrategyManager.Instance;
		strategyManager.Reset();
		RegistWarItem(strategyManager);

		bulletsManager = BulletsManager.Instance;
		bulletsManager.Reset();
		RegistWarItem(bulletsManager);

		warInputCtrl = WarInputController.Instance;
		warInputCtrl.Reset();
		RegistWarItem(warInputCtrl);

		particleManager = WarParticleManager.Instance;
		particleManager.Reset();
		RegistWarItem(particleManager);

		curWarScene.InitWarScene(true, true, false);

		e2AudioCtrl = E2AudioController.Instance;
		e2AudioCtrl.ResetWarEffectSounds();

		warMatManager.ReloadAllWarMatDatas();

		// War bases are placed before troops are deployed, and the AI is prepared only after both.
		warBaseManager.SetupWarBases(warInfos["wbPosInfos"] as Hashtable);

		DeployLocalTroops(troopsInfos);

		playerManager.PrepareAI();

		// The score manager is queued last, so it runs last in every pass.
		scoreManager = ScoreManager.Instance;
		scoreManager.ResetScores(warInfos["pointsInfos"] as Hashtable);
		RegistWarItem(scoreManager);
	}

	private void ClearWarDatas()
	{
		// Releases the per-war state. Clearing all three item lists also drops any registration
		// still queued.
		warJudge = null;
		scoreManager.Clear();
		warInputCtrl.Clear();
		warBaseManager.ClearAllWarBase();
		troopsManager.ClearAllTroops();
		tickManager.Clear();
		warBaseManager.Clear();
		troopsManager.Clear();
		strategyManager.Clear();
		bulletsManager.Clear();
		warClient.Clear();
		playerManager.ClearWarPlayers();
		playerItemManager.Clear();

		mWillBeAddedWarItemList.Clear();
		mWillBeRemovedWarItemList.Clear();
		mWarItemList.Clear();

		curWarScene.Clear();
		e2AudioCtrl.ClearWarEffectSounds();
		particleManager.Clear();

		// Pooled objects are released only after every manager has cleared its own state.
		warObjManager.ReleaseAllObjs();
		warMatManager.Clear();
	}


	private bool IsIgnoreTroops(Hashtable troopsInfos)
	{
		// Only LH_VS_RH battles skip entries. There, an entry is skipped unless "sandboxEnabled"
		// is 1, so a missing key also skips it.
		return battleType == BattleType.LH_VS_RH && Convert.ToInt32(troopsInfos["sandboxEnabled"]) != 1;
	}

	/// <summary>
	/// Registers each non-skipped troop type with the first player war player's id and true, and
	/// each opponent type with the first opponent's id and false. The options must hold "player"
	/// and "opponent" lists.
	/// </summary>
	private void RegisterLocalTroopTypes(Hashtable options)
	{
		Hashtable troopsInfos = null;


		//Player Troops
		int playerID = playerManager.GetPlayerWarPlayer(0).MyInfos.PlayerId;

		ArrayList playerTroops = options["player"] as ArrayList;
		for (int i = 0; i < playerTroops.Count; i++)
		{
			troopsInfos = playerTroops[i] as Hashtable;

			if (IsIgnoreTroops(troopsInfos))
			{
                continue;
			}


			// Enum.Parse throws on an unknown troop type name.
			troopsManager.RegisterTroopType((TroopType)Enum.Parse(typeof(TroopType), troopsInfos["type"] as string), true, playerID);
		}

		//Opponent Troops
		int opponentID = playerManager.GetOpponentWarPlayer(0).MyInfos.PlayerId;

		ArrayList opponentTroops = options["opponent"] as ArrayList;
		for (int i = 0; i < opponentTroops.Count; i++)
		{
			troopsInfos = opponentTroops[i] as Hashtable;

            if (IsIgnoreTroops(troopsInfos))
            {
                continue;
            }


			troopsManager.RegisterTroopType((TroopType)Enum.Parse(typeof(TroopType), troopsInfos["type"] as string), false, opponentID);
		}
	}

	/// <summary>
	/// Each entry's "map" is a grid of cells. A cell equal to 1 creates a troop at (startRow + row,
	/// startCol + col). For example, startRow 2, startCol 5 and map [[0,1],[1,0]] place troops at
	/// (2,6) and (3,5).
	/// </summary>
	private void DeployLocalTroops(Hashtable options)
	{
		int startRow = 0, startCol = 0;
		ArrayList row = null;
		Hashtable troopsInfos = null;
		TroopType type;

		//Player Troops
		int playerID = playerManager.GetPlayerWarPlayer(0).MyInfos.PlayerId;

		ArrayList playerTroops = options["player"] as ArrayList;
		for (int i = 0; i < playerTroops.Count; i++)
		{
			troopsInfos = playerTroops[i] as Hashtable;
			// Uses the same skip rule as RegisterLocalTroopTypes, so only registered types are
			// deployed.
			if (IsIgnoreTroops(troopsInfos))
			{
				continue;
			}

			type = (TroopType)Enum.Parse(typeof(TroopType), troopsInfos["type"] as string);

			ArrayList map = troopsInfos["map"] as ArrayList;
			startRow = Convert.ToInt32(troopsInfos["startRow"]);
			startCol = Convert.ToInt32(troopsInfos["startCol"]);

			for (int row_index = 0; row_index < map.Count; row_index++)
			{
				row = map[row_index] as ArrayList;
		        for (int col_index = 0; col_index < row.Count; col_index++) 
		        {
		            if (Convert.ToInt32(row[col_index]) == 1)
		            {
						troopsManager.CreateAndDeployTroops(playerID, true, type, startRow + row_index, startCol + col_index);
		            }
		        }	  
			}
		}

		//Opponent Troops
		int opponentID = playerManager.GetOpponentWarPlayer(0).MyInfos.PlayerId;

		ArrayList opponentTroops = options["opponent"] as ArrayList;
		for (int i = 0; i < opponentTroops.Count; i++)
		{
			troopsInfos = opponentTroops[i] as Hashtable;
			if (IsIgnoreTroops(troopsInfos))
			{
				continue;
			}

			type = (TroopType)Enum.Parse(typeof(TroopType), troopsInfos["type"] as string);

			ArrayList map = troopsInfos["map"] as ArrayList;
			startRow = Convert.ToInt32(troopsInfos["startRow"]);
			startCol = Convert.ToInt32(troopsInfos["startCol"]);

			for (int row_index = 0; row_index < map.Count; row_index++)
			{
				row = map[row_index] as ArrayList;

				for (int col_index = 0; col_index < row.Count; col_index++) 
				{
					if (Convert.ToInt32(row[col_index]) == 1)
					{
						troopsManager.CreateAndDeployTroops(opponentID, false, type, startRow + row_index, startCol + col_index);
					}
				}	  
			}
		}
    }

	private void ResetWarCamera()
	{
		curWarScene.ResetWarCamera(warCamera);
	}

	private void ReleaseWarInfos()
    {
        WarInfos.Instance.Release();
    }
    
    #endregion


    #region WarItem
	
	/// <summary>
	/// Appends queued items in the order they were queued, then empties the queue.
	/// </summary>
	private void AddWarItems()
	{
		for (int i = 0; i < mWillBeAddedWarItemList.size; i++)
		{
			WarItem warItem = mWillBeAddedWarItemList[i];
			mWarItemList.Add(warItem);
		}

		mWillBeAddedWarItemList.Clear();
	}

	/// <summary>
	/// Removes queued items from the live list, then empties the queue.
	/// </summary>
	private void RemoveWarItems()
	{
		for (int i = 0; i < mWillBeRemovedWarItemList.size; i++)
		{
			WarItem warItem = mWillBeRemovedWarItemList[i];
			mWarItemList.Remove(warItem);
		}

		mWillBeRemovedWarItemList.Clear();
	}
	
	private bool CheckIfHasWarResult()
	{
		return warResultType != WarResultType.NONE;
	}

	private void StartToShowBeforeWarInfos()
	{
		OnEvent(FSMEvent.WAR_SHOW_BEFORE_WAR_INFOS);
	}
	
	/// <summary>
	/// The tick manager receives OnWarStart before WAR_START fires, so it has already been told
	/// when items run WarUpdate_Enter.
	/// </summary>
	private void StartWar()
	{
		tickManager.OnWarStart();

		OnEvent(FSMEvent.WAR_START);
	}
	
	/// <summary>
	/// Runs from OnWarEnd_Start, after ClearWarDatas. Restart and replay keep WarInfos, because the
	/// next war reads the tick record and replay flag stored there. Online battles always go back
	/// to the lobby, as does a single war from it unless restarted. The restart and sandbox flags are only acted on offline, with restart taking
	/// precedence.
	/// </summary>
	private void EndWar()
	{
		if (WarServer.Instance != null)
		{
			// Destroys the WarServer object if one exists, whatever the network mode.
			GameObject.Destroy(WarServer.Instance.gameObject);
		}

		if (!isWaitingToRestart)
		{
		    ReleaseWarInfos();
		}

		if (netEnabled)
		{		    
			// Disconnects only when this peer is a client or a server.
			if (Network.peerType == NetworkPeerType.Client || Network.peerType == NetworkPeerType.Server)
			{
	   			Network.Disconnect();
				Debug.Log("Disconnect");
			}

			LoadingController.Play(BackToLobby);
		}
		else
		{
			if (isWaitingToRestart)
			{
				WaitingToRestartWarController.OpenWaitingToRestartWarScene();

				// The flag is cleared after the waiting scene opens, so the next EndWar goes back
				// to normal routing.
				isWaitingToRestart = false;
			}
			else if (sourceSceneName == LobbyController.SCENE_NAME)
			{
				LoadingController.Play(BackToLobby);
			}
			else if (sourceSceneName == LHvsRHController.SCENE_NAME || isDirectingToSandbox)
			{
				// Clears the sandbox request before opening the sandbox on the same scene.
				isDirectingToSandbox = false;

				LHvsRHController.OpenSandbox(sceneName, null);
			}
			else
			{
				WarSceneSelectController.OpenWarSceneSelectScene();
			}
		}
	}

	private void BackToLobby()
	{
		SceneManager.LoadScene("Lobby");
	}


	private void BroadcastPlayerSelectionsMsgHandler(object msgObj)
	{
		// Replaces the player infos in WarInfos' PlayerMgr with the broadcast ArrayList, then
		// refreshes the window.
		PlayerManager playerMgr = WarInfos.Instance.PlayerMgr;
		playerMgr.ResetPlayerInfos(msgObj as ArrayList);

		UpdateWarPrepareUI();
    }

	
	/// <summary>
	/// Ignores null. The item joins the live list at the start of the next callback pass, so it can
	/// be called from inside an item's hook without changing the running loop.
	/// </summary>
	public void RegistWarItem(WarItem warItem)
	{
		if (warItem == null)
		{
			return;
		}

		mWillBeAddedWarItemList.Add(warItem);
	}

	/// <summary>
	/// Ignores null. When called during a pass, the item is removed at the end of that pass; when
	/// called outside one, it still receives one more call before it is removed.
	/// </summary>
	public void UnregistWarItem(WarItem warItem)
	{
		if (warItem == null)
		{
			return;
		}

		mWillBeRemovedWarItemList.Add(warItem);
	}
    #endregion WarItem


	#region Public
	public void TryToShowBeforeWarInfos()
	{
		// Fires the event through LoadingController.Revert. The table accepts it only in
		// WAR_READY.
		LoadingController.Revert(StartToShowBeforeWarInfos);
	}

	public void SetWarStartTime(float warStartTime)
	{
		this.warStartTime = warStartTime;
	}
	
	/// <summary>
	/// Accepted from WAR_READY and WAR_SHOWING_BEFORE_WAR_INFOS.
	/// </summary>
	public void SetWarWaitToStart()
	{
		OnEvent(FSMEvent.WAR_WAIT_TO_START);
	}

	public void Pause()
	{
        // Accepted only from WAR_PLAY. Resume is accepted only from WAR_PAUSE.
        OnEvent(FSMEvent.WAR_PAUSE);
	}
	
	public void Resume()
	{
        OnEvent(FSMEvent.WAR_RESUME);
	}

	/// <summary>
	/// Set by Restart and Replay. EndWar reads it to keep WarInfos and open the waiting-to-restart
	/// scene.
	/// </summary>
	private bool isWaitingToRestart;

	public void Restart()
	{
		// Clears the stored tick record and the replay flag, so the next war runs fresh.
		isWaitingToRestart = true;

		WarInfos warInfos = WarInfos.Instance;
		warInfos.TickInfosDict = null;
		warInfos.IsReplaying = false;

		OnEvent(FSMEvent.WAR_END);
	}

	public void Replay()
	{
		// Stores this war's tick record in WarInfos, so the next InitWarDatas feeds it back to the
		// tick manager.
		isWaitingToRestart = true;

		WarInfos warInfos = WarInfos.Instance;
		warInfos.TickInfosDict = tickManager.GetTickInfosDict();
		warInfos.IsReplaying = true;

		Analytics.CustomEvent("Replay");

		OnEvent(FSMEvent.WAR_END);
	}
	
	public void SetWarResult(bool isPlayerLose, bool isOpponentLose)
	{
		// Both sides losing gives DRAW, and one side losing gives the other side the win. (false,
		// false) leaves the result unchanged, and later calls can overwrite an earlier result.
		if (isPlayerLose && isOpponentLose)
		{
			warResultType = WarResultType.DRAW;
		}
		else if (isPlayerLose)
		{
			warResultType = WarResultType.OPPONENT_WIN;
		}
		else if (isOpponentLose)
		{
			warResultType = WarResultType.PLAYER_WIN;
		}
    }

    public void WarEnd()
    {
		// Called by the back dialog's YES.
		OnEvent(FSMEvent.WAR_END);
    }


	/// <summary>
	/// Scene the war was opened from, copied in CopyWarInfos and compared in EndWar.
	/// </summary>
	private string sourceSceneName;
	/// <summary>
	/// Tick record of the previous game, keyed by long. It is used only when isReplaying is true.
	/// </summary>
	private Dictionary<long, Hashtable> tickInfosDictForLastGame;

	private bool isReplaying;
	public bool IsReplaying { get { return isReplaying; } }

	/// <summary>
	/// Set by DirectToSandbox. EndWar then opens the sandbox even if the war was not started from
	/// it.
	/// </summary>
	private bool isDirectingToSandbox;
	public void DirectToSandbox()
	{
		Analytics.CustomEvent("WarToSandbox");

		isDirectingToSandbox = true;

		OnEvent(FSMEvent.WAR_END);
	}
	#endregion


    #region Open scene
	public static void GoToWarScene()
	{
		// Clears every UI window before loading the scene named by SCENE_NAME.
		UIManager.Instance.ClearAllUIWindows();
		
		SceneManager.LoadScene(SCENE_NAME);
	}
	
	public static void OpenWarScene()
	{
		// Loads the war scene through LoadingController.Play.
		LoadingController.Play(GoToWarScene);
	}
	#endregion
}
