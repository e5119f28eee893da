/*
 * Loads one material from the Materials resource folder and clones it as many times as the infos
 * table's count says. GetMat then hands the clones out in turn, and Destroy releases them all.
 */
using UnityEngine;


public partial class WarMat{
    //添加与修改资源路径，请到这里
    protected static string MAT_SOURCE_PATH = "Materials/";

	//材质主属性ID
	protected static int mRangePropertyId = Shader.PropertyToID("_Range");
	protected static int mColorPropertyId = Shader.PropertyToID("_Color");
    protected static int mFlashWidthPropertyId = Shader.PropertyToID("_FlashWidth");

    /// <summary>
    /// Holds the clones that GetMat hands out; mMatIndex points at the next one.
    /// </summary>
    protected MFList<Material> mMatList = new MFList<Material>();
    protected int mMatIndex = 0;

    protected float mAnimTime;

    public WarMat(WarMatType warMatType, System.Collections.Hashtable infos){
        //资源路径
        string path = infos["path"] as string;
		
		//载入资源
        Material mat = Resources.Load<Material>(MAT_SOURCE_PATH + path);
		
		//资源数量
        int matCount = System.Convert.ToInt32(infos["count"]);

		//创建副本
		for (int i = 0; i < matCount; i++){
            // Each clone is its own instance, so setting properties on one leaves the others
            // alone.
            mMatList.Add(Object.Instantiate(mat));
		}
		
		//该材质的动画时间
		mAnimTime = float.PositiveInfinity;
	}

	public virtual void Update_PerFrame(){
	}

	public void Destroy(){
		for(int i = mMatList.size - 1; i >= 0; i--){
            Object.Destroy(mMatList[i]);
		}
	}
		
	public virtual Material GetMat(){
		Material mat = mMatList[mMatIndex];

		mMatIndex++;
		// Wraps after the last clone: with three clones, successive calls return indexes 0, 1, 2,
		// 0.
		mMatIndex = mMatIndex >= mMatList.size ? 0 : mMatIndex;

		return mat;
	}

	public Material GetMat(ref float animTime){
		animTime = mAnimTime;
		return GetMat();
	}

}
