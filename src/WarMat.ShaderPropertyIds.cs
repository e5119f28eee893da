/*
 * Caches integer IDs for the shader property names the WarMat materials set, so later calls pass
 * an int instead of hashing a string each time. The constructor stores the material type.
 */
using System.Collections;
using UnityEngine;

public partial class WarMat
{

    public WarMatType mWarMatType;

    /// <summary>
    /// These static initializers run once, when the class is first used; Shader.PropertyToID
    /// returns the same ID for the same name every time it is called.
    /// </summary>
    public static int mOffsetPropertyId = Shader.PropertyToID("_TexOffset");
    public static int mAlphaChannelPropertyId = Shader.PropertyToID("_AlphaChannel");
    public static int mPulsePropertyId = Shader.PropertyToID("_Pulse");

    public static int mUVSetPropertyId = Shader.PropertyToID("_UVSet");
    public static int mUpStreamPropertyId = Shader.PropertyToID("_UpStream");
    /// <summary>
    /// The field name differs from the shader name it maps to, so search by the string when
    /// matching against a shader.
    /// </summary>
    public static int mTextureFragmentPropertyId = Shader.PropertyToID("_DissolveTex2");
    public static int mPulse2PropertyId = Shader.PropertyToID("_Pulse2");


    public static int mFragmentScalePropertyId = Shader.PropertyToID("_Scale");
    public static int mFragmentOffsetPropertyId = Shader.PropertyToID("_Offset1");

    public static int mSrcTexScalePropertyId = Shader.PropertyToID("_Setting");

    public static int mScanLightingUVPropertyId = Shader.PropertyToID("_ScanLightingUV");


    public static int mAdditiveIntensityPropertyId = Shader.PropertyToID("_AdditiveColor");

    public static int mGrayThresholdPropertyId = Shader.PropertyToID("_GrayThreshold");


    public static int mOutlineSetPropertyId = Shader.PropertyToID("_OutlineSet");


    public static int mRimLightIntensityPropertyId = Shader.PropertyToID("_RimLightIntensity");



    /// <summary>
    /// The base constructor that subclasses chain to through base(warMatType, mainColor, infos).
    /// </summary>
    public WarMat(WarMatType warMatType, Color mainColor, Hashtable infos)
    {
        mWarMatType = warMatType;
    }





}
