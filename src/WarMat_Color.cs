/*
 * Clones materials through the base constructor, then sets the same main color on every clone.
 */
using UnityEngine;

public class WarMat_Color : WarMat {

	public WarMat_Color(WarMatType warMatType, Color mainColor, System.Collections.Hashtable infos) : base(warMatType, infos){
		SetMatColor(mainColor);
	}
	
	protected void SetMatColor(Color mainColor){
		for(int i = 0; i < mMatList.size; i++){
            mMatList[i].SetColor(mColorPropertyId, mainColor);
		}
	}
}
