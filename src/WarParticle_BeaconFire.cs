/*
 * Builds a beacon fire effect at a world position, sets the gravity modifier on the first child's
 * particle system, starts playback, and gives it an end time when auto-destroy is set.
 */
using UnityEngine;

/// <summary>
/// 战局中的特效,烽火台火光持续时间特效 
/// </summary>
public class WarParticle_BeaconFire : WarParticle_U3D
{

    public WarParticle_BeaconFire(WarParticleData data, Vector3 worldPos, float gravityModifier) : base(data)
    {
        CreateParticlesObj(worldPos);
        UpdateObjsOriginDatas();
        particleTrans.GetChild(0).GetComponent<ParticleSystem>().gravityModifier = gravityModifier;
        particleSystem.Play();
        this.isEnd = false;
        if (data.IsAutoDestroy)
        {
            this.endTime = tickManager.WarTime + data.Live;
        }
    }
}
