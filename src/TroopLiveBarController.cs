/*
 * Shows a pooled health bar above a troop for a fixed span of war time after each hit, then
 * returns it to the pool. ShowLiveBar borrows and places the object when none is shown; Update
 * compares the war clock with hideTime and hides it; Destroy returns it at once. curLivebarLevel
 * records the applied material, so calls at an unchanged level skip the material swap.
 */
using UnityEngine;

public class TroopLiveBarController
{
	/// <summary>
	/// Span measured against TickManager.WarTime that the bar stays visible after the latest
	/// ShowLiveBar call.
	/// </summary>
	private const float DURATION = 3.8f;

	private GameObject livebarObj;

	private Transform livebarTrans;

	private MeshRenderer livebarRenderer;

	private Transform parent;

	private float hideTime;

	private int curLivebarLevel;

	private WarMatManager matManager;

	private TickManager tickManager;

	private ObjManager objManager;

	public TroopLiveBarController(Transform parent)
	{
		this.parent = parent;
		// -1 matches no level, so the first ShowLiveBar after each borrow assigns a material.
		curLivebarLevel = -1;
		matManager = WarMatManager.Instance;
		tickManager = TickManager.Instance;
		objManager = ObjManager.Instance;
	}

	private void HideLiveBar()
	{
		// Detaching first stops the pooled object from staying a child of this troop after it is
		// handed back.
		livebarTrans.parent = null;
		objManager.ReturnObj(ObjType.OBJ_RENDERER, livebarObj);
		livebarObj = null;
		livebarTrans = null;
		curLivebarLevel = -1;
	}

	private Material GetLiveBarMat()
	{
		// Levels 0 to 2 get their own materials; every other value, including 3 or a negative
		// number, gets the level 3 material.
		if (curLivebarLevel == 0)
		{
			return matManager.GetMatByWarMatType(WarMatType.LIVEBAR_TROOP_LEVEL_0, ColorManager.COLOR_ID_BLACK);
		}
		if (curLivebarLevel == 1)
		{
			return matManager.GetMatByWarMatType(WarMatType.LIVEBAR_TROOP_LEVEL_1, ColorManager.COLOR_ID_BLACK);
		}
		if (curLivebarLevel == 2)
		{
			return matManager.GetMatByWarMatType(WarMatType.LIVEBAR_TROOP_LEVEL_2, ColorManager.COLOR_ID_BLACK);
		}
		return matManager.GetMatByWarMatType(WarMatType.LIVEBAR_TROOP_LEVEL_3, ColorManager.COLOR_ID_BLACK);
	}

	/// <summary>
	/// Borrows a pooled bar when none is shown, swaps the material only when the level changes or
	/// the bar was just borrowed, and restarts the hide timer on every call.
	/// </summary>
	public void ShowLiveBar(int livebarLevel)
	{
		if (livebarObj == null)
		{
			livebarObj = objManager.BorrowObj(ObjType.OBJ_RENDERER);
			MeshFilter meshFilter = livebarObj.GetComponent<MeshFilter>();
			meshFilter.sharedMesh = MeshManager.Instance.GetMeshByType(WarMeshType.PLANE_LIVE_BAR_TROOP, true);
			livebarRenderer = livebarObj.GetComponent<MeshRenderer>();
			livebarTrans = livebarObj.transform;
			livebarTrans.parent = parent;
			livebarTrans.localPosition = new Vector3(0f, 1f, -0.5f);
			livebarTrans.rotation = Quaternion.identity;
			livebarTrans.localScale = Vector3.one;
		}
		if (curLivebarLevel != livebarLevel)
		{
			curLivebarLevel = livebarLevel;
			livebarRenderer.sharedMaterial = GetLiveBarMat();
		}
		hideTime = tickManager.WarTime + DURATION;
	}

	public void Update()
	{
		// Each ShowLiveBar pushes hideTime forward, so the bar hides only once 3.8 units have
		// passed with no new call.
		if (livebarObj != null && hideTime <= tickManager.WarTime)
		{
			HideLiveBar();
		}
	}

	public void Destroy()
	{
		if (livebarObj != null)
		{
			HideLiveBar();
		}
	}
}
