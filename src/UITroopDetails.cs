/*
 * Shows the stats of one troop type in a details window. InitWnd looks up the icon, cost and
 * description labels among the window's direct children, and the stat sliders and range label
 * under the child named ValuesObj, all by name. ResetData then reads the troop's info table and
 * fills those widgets. It turns each numeric stat into a slider fraction by dividing it by a fixed
 * per-stat scale.
 */
using System;
using UnityEngine;
using System.Collections;
/// <summary>
/// User Interface for displaying troop details.
/// </summary>
public class UITroopDetails : UIBehaviour
{
    /// <summary>
    /// Widget references found once by InitWnd and reused on every ResetData call.
    /// </summary>
    private UISprite mIcon;
    private UISlider mHpSlider;
    private UISlider mAttackSlider;
    private UISlider mDamageSlider;
    private UISlider mStrongSlider;
    private UISlider mHitSpeedSlider;
    private UISlider mMovementSpeedSlider;
    private UILabel mRangeLbl;
    private UILabel mUnitCost;
    private UILabel mDescLbl;

    protected override void InitWnd()
    {
        base.InitWnd();
        Transform child = null;
        // Unmatched names are ignored, and a widget whose child is absent stays null, which
        // ResetData does not check.
        for (int i = 0; i < this.mTransRef.childCount; i++)
        {
            child = this.mTransRef.GetChild(i);
            if (child.name == "Icon")
            {
                this.mIcon = child.GetComponent<UISprite>();
            }
            else
            {
                // Stat widgets sit one level deeper, under ValuesObj, so they need a second loop.
                if (child.name == "ValuesObj")
                {
                    Transform valueChild = null;
                    for (int j = 0; j < child.childCount; j++)
                    {
                        valueChild = child.GetChild(j);
                        if (valueChild.name == "HitpointsValue")
                        {
                            this.mHpSlider = valueChild.GetComponent<UISlider>();
                        }
                        else
                        {
                            if (valueChild.name == "AttackValue")
                            {
                                this.mAttackSlider = valueChild.GetComponent<UISlider>();
                            }
                            else
                            {
                                if (valueChild.name == "DamageValue")
                                {
                                    this.mDamageSlider = valueChild.GetComponent<UISlider>();
                                }
                                else
                                {
                                    if (valueChild.name == "StrongValue")
                                    {
                                        this.mStrongSlider = valueChild.GetComponent<UISlider>();
                                    }
                                    else
                                    {
                                        if (valueChild.name == "HitSpeedValue")
                                        {
                                            this.mHitSpeedSlider = valueChild.GetComponent<UISlider>();
                                        }
                                        else
                                        {
                                            if (valueChild.name == "MovementSpeedValue")
                                            {
                                                this.mMovementSpeedSlider = valueChild.GetComponent<UISlider>();
                                            }
                                            else
                                            {
                                                if (valueChild.name == "Range")
                                                {
                                                    this.mRangeLbl = valueChild.GetComponent<UILabel>();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (child.name == "UnitCost")
                    {
                        this.mUnitCost = child.GetComponent<UILabel>();
                    }
                    else
                    {
                        if (child.name == "DescLbl")
                        {
                            this.mDescLbl = child.GetComponent<UILabel>();
                        }
                    }
                }
            }
        }
    }

    protected override void ClearWnd()
    {
        base.ClearWnd();
    }

    protected override void ResetWnd()
    {
        base.ResetWnd();
    }

    protected override void HideWnd()
    {
        base.HideWnd();
    }

    /// <summary>
    /// Does nothing if no info table exists for the type name, leaving the previous title and
    /// values in place.
    /// </summary>
    public void ResetData(string troopTypeName, Color color)
    {
        Hashtable troopInfos = TroopInfos.Instance.GetTroopInfos(troopTypeName);
        if (troopInfos == null)
        {
            return;
        }
        // The title comes from the table, so it changes with each troop shown.
        this.mWndTitle = troopInfos["name"] as string;
        // The sprite name equals the troop type name, the same convention the selection buttons
        // use for their icons.
        this.mIcon.spriteName = troopTypeName;
        this.mIcon.color = color;
        // Each stat is divided by its own scale: hp and hit speed by 10, attack, damage and strong
        // by 20, movement speed by 8. For example, an hp of 5 gives a slider value of 0.5 and an
        // attack of 5 gives 0.25. A missing entry is null, which Convert.ToSingle turns into 0.
        this.mHpSlider.value = Convert.ToSingle(troopInfos["hp"]) / 10f;
        this.mAttackSlider.value = Convert.ToSingle(troopInfos["attack"]) / 20f;
        this.mDamageSlider.value = Convert.ToSingle(troopInfos["damage"]) / 20f;
        this.mStrongSlider.value = Convert.ToSingle(troopInfos["strong"]) / 20f;
        this.mHitSpeedSlider.value = Convert.ToSingle(troopInfos["hSpeed"]) / 10f;
        this.mMovementSpeedSlider.value = Convert.ToSingle(troopInfos["mSpeed"]) / 8f;
        // Range, cost and description are shown as stored; an entry that is not a string yields
        // null text.
        this.mRangeLbl.text = (troopInfos["range"] as string);
        this.mUnitCost.text = (troopInfos["cost"] as string);
        this.mDescLbl.text = (troopInfos["desc"] as string);
    }
}
