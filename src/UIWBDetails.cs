using System;
using UnityEngine;
using System.Collections;
/// <summary>
/// User Interface for displaying warbase details.
/// </summary>
public class UIWBDetails : UIBehaviour
{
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
        Transform transform = null;
        
        // Fields stay null for any child whose name does not match; ResetData then throws when it
        // reaches that field.
        for (int i = 0; i < this.mTransRef.childCount; i++)
        {
            transform = this.mTransRef.GetChild(i);
            if (transform.name == "Icon")
            {
                this.mIcon = transform.GetComponent<UISprite>();
            }
            else
            {
                if (transform.name == "ValuesObj")
                {
                    Transform transform2 = null;
                    for (int j = 0; j < transform.childCount; j++)
                    {
                        transform2 = transform.GetChild(j);
                        if (transform2.name == "HitpointsValue")
                        {
                            this.mHpSlider = transform2.GetComponent<UISlider>();
                        }
                        else
                        {
                            if (transform2.name == "AttackValue")
                            {
                                this.mAttackSlider = transform2.GetComponent<UISlider>();
                            }
                            else
                            {
                                if (transform2.name == "DamageValue")
                                {
                                    this.mDamageSlider = transform2.GetComponent<UISlider>();
                                }
                                else
                                {
                                    if (transform2.name == "DefenceValue")
                                    {
                                        this.mDefenceSlider = transform2.GetComponent<UISlider>();
                                    }
                                    else
                                    {
                                        if (transform2.name == "StrongValue")
                                        {
                                            this.mStrongSlider = transform2.GetComponent<UISlider>();
                                        }
                                        else
                                        {
                                            if (transform2.name == "HitSpeedValue")
                                            {
                                                this.mHitSpeedSlider = transform2.GetComponent<UISlider>();
                                            }
                                            else
                                            {
                                                if (transform2.name == "MovementSpeedValue")
                                                {
                                                    this.mMovementSpeedSlider = transform2.GetComponent<UISlider>();
                                                }
                                                else
                                                {
                                                    if (transform2.name == "Range")
                                                    {
                                                        this.mRangeLbl = transform2.GetComponent<UILabel>();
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
                    if (transform.name == "DescLbl")
                    {
                        this.mDescLbl = transform.GetComponent<UILabel>();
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

    public void ResetData(string wbTypeName)
    {
        Hashtable warBaseInfos = WarBaseInfos.Instance.GetWarBaseInfos(wbTypeName);
        // Unknown type: nothing is updated and the old content stays.
        if (warBaseInfos == null)
        {
            return;
        }
        string value = warBaseInfos["name"] as string;
        this.mWndTitle = value;
        // No tint is set here, unlike the troop panel; the icon keeps whatever color it already
        // had.
        this.mIcon.spriteName = wbTypeName;
        // Bars are scaled by a fixed maximum: hp, defence and hit speed by 10, attack, damage and
        // strong by 20, movement speed by 8. So damage 15 fills 0.75.
        this.mHpSlider.value = Convert.ToSingle(warBaseInfos["hp"]) / 10f;
        this.mAttackSlider.value = Convert.ToSingle(warBaseInfos["attack"]) / 20f;
        this.mDamageSlider.value = Convert.ToSingle(warBaseInfos["damage"]) / 20f;
        this.mDefenceSlider.value = Convert.ToSingle(warBaseInfos["defence"]) / 10f;
        this.mStrongSlider.value = Convert.ToSingle(warBaseInfos["strong"]) / 20f;
        this.mHitSpeedSlider.value = Convert.ToSingle(warBaseInfos["hSpeed"]) / 10f;
        this.mMovementSpeedSlider.value = Convert.ToSingle(warBaseInfos["mSpeed"]) / 8f;
        this.mRangeLbl.text = (warBaseInfos["range"] as string);
        this.mDescLbl.text = (warBaseInfos["desc"] as string);
    }
}
