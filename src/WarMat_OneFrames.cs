/*
 * Overrides per-frame updating with nothing and always hands out the first cloned material, never
 * advancing the index.
 */
using UnityEngine;


public class WarMat_OneFrames : WarMat_ServalFrames{

	public WarMat_OneFrames(WarMatType warMatType, Color mainColor, System.Collections.Hashtable infos) : base(warMatType, mainColor, infos){
	}
	
	public override void Update_PerFrame(){
	}

	public override Material GetMat(){
		return mMatList[0];
	}
}
