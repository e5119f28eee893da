/*
 * Turns a Transform about z towards a target angle over a duration given in ticks, at 150 ms per
 * tick. Rotate sets a constant rate in degrees per second, and Update, called each frame, applies
 * it using the war delta time.
 */
using Common;
using UnityEngine;

public class RotateController
{
    private Transform   mTrans;
    private float       mDeltaZAngles;//每秒旋转角度
    private float       mCurZAngles;//当前角度
    private float       mTime;
    private float       mDuration;
    private bool        isRotating;
    private TickManager tickManager;

    public RotateController(Transform trans)
    {
        mTrans = trans;
        tickManager = TickManager.Instance;
    }

    public void Rotate(float targetZAngles, long usedTick)
    {
        mDuration = usedTick * 150L / 1000f;
        mCurZAngles = mTrans.rotation.eulerAngles.z;
        
        float deltaZ = targetZAngles - mCurZAngles;
        float absZ = Mathf.Abs(deltaZ);
        float positiveOrNegative;
        // Example: going from 350 to a target of 10, deltaZ is -340, so it becomes +20; going from
        // 10 to 350, it becomes -20.
        if (absZ > 180)//转向角度大于180则取反向并向其反方向旋转
        {
            positiveOrNegative = (deltaZ < 0 ? 1 : -1);
            deltaZ = (360 - absZ) * positiveOrNegative;
        }

        mDeltaZAngles = deltaZ / mDuration;
        mTime = 0;
        isRotating = true;
    }

    public void Stop()
    {
        isRotating = false;
    }

    public void Update()
    {
        if (isRotating)
        {
            // The last step turns only for the time left, so the final angle stops on the target.
            float deltaTime = Mathf.Min(tickManager.WarDeltaTime, mDuration - mTime);
            float eulerZ = mCurZAngles + mDeltaZAngles * deltaTime;
            mTrans.rotation = WarUtils.GetQuaternionByEulerAngles(eulerZ);
            // The angle is tracked here rather than read back from the transform each frame.
            mCurZAngles = eulerZ;

            mTime += deltaTime;
            if (mTime >= mDuration)
            {
                isRotating = false;
            }
        }
    }
}
