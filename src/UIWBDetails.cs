/*
 * Fills a details window with the stats of one war base type. InitWnd finds the icon and
 * description among the window's direct children, and the seven stat sliders and the range label
 * under ValuesObj, by name. ResetData reads the type's info table and writes the title, icon,
 * slider fractions and text. Unlike the troop details window, it shows a defence value and no
 * cost, and it leaves the icon colour as it is.
 */
using System;
using UnityEngine;
using System.Collections;
/// <summary>
/// User Interface for displaying warbase details.
/// </summary>
public class UIWBDetails : UIBehaviour
{
    /// <summary>
    /// Widget references found once by InitWnd and reused on every ResetData call.
    /// </summary>
    private UISprite mIcon;
    private UISlider mHpSlider;
    private UISlider mAttackSlider;
    private UISlider mDamageSlider;
    private UISlider mDefenceSlider;
    private UISlider mStrongSlider;
    private UISlider mHitSpeedSlider;
    private UISlider mMovementSpeedSlider;
    private UILabel mRangeLbl;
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
                                    if (valueChild.name == "DefenceValue")
                                    {
                                        this.mDefenceSlider = valueChild.GetComponent<UISlider>();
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
    /// Returns without changes when no info table exists for the type name.
    /// </summary>
    public void ResetData(string wbTypeName)
    {
        Hashtable warBaseInfos = WarBaseInfos.Instance.GetWarBaseInfos(wbTypeName);
        if (warBaseInfos == null)
        {
            return;
        }
        // The title comes from the table, so it changes with each war base shown.
        this.mWndTitle = warBaseInfos["name"] as string;
        // The sprite name equals the type name, matching the icons on the war base selection
        // buttons.
        this.mIcon.spriteName = wbTypeName;
        // Scales: hp, defence and hit speed are divided by 10, attack, damage and strong by 20,
        // movement speed by 8. For example, a defence of 7 gives 0.7 and a damage of 10 gives 0.5.
        // A missing numeric entry is null, which Convert.ToSingle turns into 0.
        this.mHpSlider.value = Convert.ToSingle(warBaseInfos["hp"]) / 10f;
        this.mAttackSlider.value = Convert.ToSingle(warBaseInfos["attack"]) / 20f;
        this.mDamageSlider.value = Convert.ToSingle(warBaseInfos["damage"]) / 20f;
        this.mDefenceSlider.value = Convert.ToSingle(warBaseInfos["defence"]) / 10f;
        this.mStrongSlider.value = Convert.ToSingle(warBaseInfos["strong"]) / 20f;
        this.mHitSpeedSlider.value = Convert.ToSingle(warBaseInfos["hSpeed"]) / 10f;
        this.mMovementSpeedSlider.value = Convert.ToSingle(warBaseInfos["mSpeed"]) / 8f;
        // Range and description are shown as stored; an entry that is not a string yields null
        // text.
        this.mRangeLbl.text = (warBaseInfos["range"] as string);
        this.mDescLbl.text = (warBaseInfos["desc"] as string);
    }
}
