/*
 * Moves a particle between its origin and an offset point, changing position once per frame for a
 * set number of jumps. When looping is set, it returns to the origin and waits a pause before the
 * next round. It stops once its end time passes, if auto-destroy is set.
 */
using UnityEngine;

/// <summary>
/// 战局中的特效,跳跃的特效 
/// </summary>
public class WarParticle_Jump : WarParticle
{

    private Vector3 jumpPos;
    private int     jumpCount;
    private float   nextJumpTime;


    public WarParticle_Jump(WarParticleData data, Vector3 worldPos, int ColorId) : base(data, worldPos, ColorId)
    {
        InitJumpDatas(worldPos);
    }

    public WarParticle_Jump(WarParticleData data, Vector3 worldPos, int ColorId, float scaleX, float scaleY) : base(data, worldPos, ColorId, scaleX, scaleY)
    {
        InitJumpDatas(worldPos);
    }

    public WarParticle_Jump(WarParticleData data, Vector3 worldPos, int ColorId, Quaternion rotation) : base(data, worldPos, ColorId, rotation)
    {
        InitJumpDatas(worldPos);
    }

    public WarParticle_Jump(WarParticleData data, Vector3 worldPos, int ColorId, float scaleX, float scaleY, Quaternion rotation) : base(data, worldPos, ColorId, scaleX, scaleY, rotation)
    {
        InitJumpDatas(worldPos);
    }

    private void InitJumpDatas(Vector3 startPos)
    {
        // The X/Y offset is turned from the particle's local axes into world space, so a rotated
        // effect jumps along its own axes; only rotation applies, not position or scale.
        Vector3 diffV3 = particleTrans.TransformDirection(new Vector3(this.data.JumpX, this.data.JumpY, 0));
        this.jumpPos = startPos + diffV3;
        this.jumpCount = 0;
    }


    public override bool Update_PerFrame()
    {
        if (isEnd)
        {
            return false;
        }

        if (this.jumpCount < this.data.JumpCount)
        {
            // Even counts go to the jump point and odd counts go back to the origin; with
            // JumpCount 3 the frames visit jump, origin, jump.
            particleTrans.position = (this.jumpCount % 2 == 0) ? jumpPos : this.originWorldPos;
            this.jumpCount++;
            // On the last jump of a looping effect, the particle snaps back to the origin and the
            // next round is scheduled JumpInv later; the else branch resets the count once war
            // time passes that moment.
            if (this.jumpCount == this.data.JumpCount && this.data.IsJumpLoop)
            {
                particleTrans.position = this.originWorldPos;
                this.nextJumpTime = tickManager.WarTime + data.JumpInv;
            }
        }
        else if (this.data.IsJumpLoop && tickManager.WarTime > this.nextJumpTime)
        {
            this.jumpCount = 0;
        }

        // The end check runs after movement, so the frame that ends the effect still moves it
        // before returning false.
        if (this.data.IsAutoDestroy && tickManager.WarTime >= this.endTime)
        {
            isEnd = true;
            return false;
        }

        return true;
    }
}
