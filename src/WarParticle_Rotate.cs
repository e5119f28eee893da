/*
 * Spins a particle about Z by a fixed step each frame, starting from its original Z angle, until
 * the end time passes when auto-destroy is set.
 */
using UnityEngine;


public class WarParticle_Rotate : WarParticle
{
    /// <summary>
    /// The Z angle to apply on the next frame. It grows by DiffAngles per frame and is never
    /// wrapped.
    /// </summary>
    private float curZAngles;


    public WarParticle_Rotate(WarParticleData data, Vector3 worldPos, int ColorId) : base(data, worldPos, ColorId)
    {
        InitRotateDatas();
    }

    public WarParticle_Rotate(WarParticleData data, Vector3 worldPos, int ColorId, float scaleX, float scaleY) : base(data, worldPos, ColorId, scaleX, scaleY)
    {
        InitRotateDatas();
    }

    public WarParticle_Rotate(WarParticleData data, Vector3 worldPos, int ColorId, Quaternion rotation) : base(data, worldPos, ColorId, rotation)
    {
        InitRotateDatas();
    }

    public WarParticle_Rotate(WarParticleData data, Vector3 worldPos, int ColorId, float scaleX, float scaleY, Quaternion rotation) : base(data, worldPos, ColorId, scaleX, scaleY, rotation)
    {
        InitRotateDatas();
    }


    private void InitRotateDatas()
    {
        this.curZAngles = this.originAnglesZ;
    }

    public override bool Update_PerFrame()
    {
        if (isEnd)
        {
            return false;
        }

        // The angle is applied before it is stepped, so the first frame shows the origin angle;
        // with a step of 5 the frames show origin, origin+5, origin+10.
        particleTrans.rotation = WarUtils.GetQuaternionByEulerAngles(this.curZAngles);
        this.curZAngles += this.data.DiffAngles;

        if (this.data.IsAutoDestroy && tickManager.WarTime >= this.endTime)
        {
            isEnd = true;
            return false;
        }

        return true;
    }
}
