/*
 * A one-frame material whose first material also gets a flash width, read from
 * infos["flashWidth"].
 */
using System;
using System.Collections;
using UnityEngine;

public class WatMat_Flash : WarMat_OneFrames
{

    public WatMat_Flash(WarMatType warMatType, Color mainColor, Hashtable infos)
                         : base(warMatType, mainColor, infos)
    {
        float flashWidth = Convert.ToSingle(infos["flashWidth"]);
        mMatList[0].SetFloat(WarMat.mFlashWidthPropertyId, flashWidth);
    }



}
