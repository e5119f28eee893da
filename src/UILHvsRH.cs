/*
 * Sets up the sandbox window, where the player picks a commander, troops and strategy for each of
 * two armies. InitWnd scans the window root's direct children by name. It puts a cohorts picker
 * into each army zone and wires the Play and Back buttons. The right zone is the player's side and
 * the left zone is the enemy's. Play checks both sides in a fixed order and stops at the first
 * missing choice with a warning. Only when all four checks pass does it log an analytics event and
 * send every selection to LHvsRHController.
 */
using UnityEngine;
using System.Collections.Generic;

public class UILHvsRH : UIBehaviour
{
    /// <summary>
    /// These caps are passed to both pickers, so each side can select at most 3 units and 8
    /// strategies.
    /// </summary>
    const int MAX_UNITS_COUNT_PER_SIDE = 3;
    const int MAX_STRATEGY_COUNT_PER_SIDE = 8;

    static string COHORTS_ITEM_PATH = "UI/Prefabs/CohortsItem";

    UIButton mPlayBtn;
    UIButton mBackBtn;
    CohortsCtrl rightCohorts;
    CohortsCtrl leftCohorts;

    protected override void InitWnd()
    {
        base.InitWnd();

        GameObject cohortsItemPrefab = UnityEngine.Resources.Load<GameObject>(COHORTS_ITEM_PATH);

        Transform tempTrans = null;
        // Only direct children are checked, and names must match exactly; a renamed or nested
        // object is silently left unwired.
        for (int i = 0; i < mTransRef.childCount; i++)
        {
            tempTrans = mTransRef.GetChild(i);
            if (tempTrans.name == "RHArmyZone")
            {
                rightCohorts = null;
                // The player's side always uses colour index 0 and the enemy side always uses
                // colour index 1.
                InitCohortsItem(ref rightCohorts, cohortsItemPrefab, tempTrans, "YOUR COHORTS", ColorManager.Instance.GetColor(0));
            }
            else if (tempTrans.name == "LHArmyZone")
            {
                leftCohorts = null;
                InitCohortsItem(ref leftCohorts, cohortsItemPrefab, tempTrans, "ENEMY'S COHORTS", ColorManager.Instance.GetColor(1));
            }
            else if (tempTrans.name == "PlayBtn")
            {
                mPlayBtn = tempTrans.GetComponent<UIButton>();
                EventDelegate.Add(mPlayBtn.onClick, new EventDelegate.Callback(OnClickPlayBtn));
            }
            else if (tempTrans.name == "BackBtn")
            {
                mBackBtn = tempTrans.GetComponent<UIButton>();
                EventDelegate.Add(mBackBtn.onClick, new EventDelegate.Callback(OnClickBackBtn));
            }
        }
    }

    protected override void ClearWnd()
    {
        // Both buttons are expected to have been found during InitWnd, because their onClick lists
        // are used here without checks.
        EventDelegate.Remove(mPlayBtn.onClick, new EventDelegate.Callback(OnClickPlayBtn));
        EventDelegate.Remove(mBackBtn.onClick, new EventDelegate.Callback(OnClickBackBtn));

        base.ClearWnd();
    }

    #region private methods

    /// <summary>
    /// The `ref` parameter lets one routine fill either rightCohorts or leftCohorts. The field is
    /// assigned from the new object's CohortsCtrl component.
    /// </summary>
    void InitCohortsItem(ref CohortsCtrl cohortsCtrl, GameObject prefab, Transform root, string title, Color color)
    {
        GameObject newObj = GameObject.Instantiate(prefab) as GameObject;
        Transform newTrans = newObj.transform;

        // After parenting, the local transform is reset so the picker sits at the zone's origin
        // with unit scale.
        newTrans.parent = root;
        newTrans.localPosition = Vector3.zero;
        newTrans.localRotation = Quaternion.identity;
        newTrans.localScale = Vector3.one;

        cohortsCtrl = newObj.GetComponent<CohortsCtrl>();
        cohortsCtrl.ResetDatas(title, color, MAX_UNITS_COUNT_PER_SIDE, null, null, MAX_STRATEGY_COUNT_PER_SIDE, null);
    }

    void OnClickPlayBtn()
    {
        string playerWBName = rightCohorts.GetSelectedWBName();
        // The checks run in the order player commander, player troops, enemy commander, enemy
        // troops. Only the first failure is reported.
        if (string.IsNullOrEmpty(playerWBName))
        {
            UIManager.Instance.ShowWarning("Select your commander!");
            return;
        }
        MFList<string> playerTroopNames = rightCohorts.GetSelectedTroopName();
        if (playerTroopNames.size == 0)
        {
            UIManager.Instance.ShowWarning("Select your troops!");
            return;
        }

        string enemyWBName = leftCohorts.GetSelectedWBName();
        if (string.IsNullOrEmpty(enemyWBName))
        {
            UIManager.Instance.ShowWarning("Select enemy commander!");
            return;
        }
        MFList<string> enemyTroopNames = leftCohorts.GetSelectedTroopName();
        if (enemyTroopNames.size == 0)
        {
            UIManager.Instance.ShowWarning("Select enemy troops!");
            return;
        }

        UnityEngine.Analytics.Analytics.CustomEvent("TryToStartSandbox");

        // Strategy names are passed through without any check, unlike commanders and troops.
        LHvsRHController.Instance.TryToPlay(
            playerTroopNames, playerWBName, rightCohorts.GetSelectedStrategyName(),
            enemyTroopNames, enemyWBName, leftCohorts.GetSelectedStrategyName());
    }

    void OnClickBackBtn()
    {
        UnityEngine.Analytics.Analytics.CustomEvent("BackFromSandbox");

        LHvsRHController.Instance.BackFromLHvsRH();
    }

    #endregion

}
