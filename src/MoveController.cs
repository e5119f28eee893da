/*
 * Moves a Transform in a straight line to a target within a time given in ticks. Move works out
 * the speed, direction and end time. UpdateMovement, called each frame, then advances by speed
 * times the war delta time until the war time passes the end time.
 */
using UnityEngine;
using Common;

public class MoveController
{
    private const float DIS_TOLERANT = 0.01f;

    private bool isMoving = false;
    private Transform transRefs;
    private float speed;
    private Vector3 moveDir;
    /// <summary>
    /// Pausing does not extend endTime, so paused time still counts toward the move's duration.
    /// </summary>
    private bool isPause;
    private float endTime;
    private Vector3 targetPos = Vector3.zero;
    private TickManager tickManager;

    public MoveController(Transform transform)
    {
        transRefs = transform;
        tickManager = TickManager.Instance;
    }

    public Vector3 CurPos
    {
        get { return transRefs.position; }
    }

    public void Pause()
    {
        isPause = true;
    }

    public void Resume()
    {
        isPause = false;
    }

    public void Move(long expectedTickCount, Vector3 targetPos)
    {
        this.targetPos = targetPos;

        var curPos = transRefs.position;
        // Only x and y are compared with the tolerance, so a target that differs only in depth is
        // snapped to.
        if (expectedTickCount <= 0 || (Mathf.Abs(curPos.x - targetPos.x) < DIS_TOLERANT && Mathf.Abs(curPos.y - targetPos.y) < DIS_TOLERANT))
        {
            ResetPos(targetPos);
            return;
        }
        var targetDir = targetPos - curPos;
        var dist = targetDir.magnitude;
        // Each tick counts as 150 ms. Example: 12 ticks give 1.8 s, and a distance of 9 then gives
        // a speed of 5 per second.
        var needTime = 150L * expectedTickCount / 1000f;
        speed = dist / needTime;
        moveDir = targetDir / dist;

        endTime = tickManager.WarTime + needTime;
        isMoving = true;
    }

    public void Stop()
    {
        targetPos = transRefs.position;
        isMoving = false;
    }

    private void ResetPos(Vector3 pos)
    {
        transRefs.position = pos;
        isMoving = false;
    }

    public void UpdateMovement()
    {
        if (!isMoving || isPause)
        {
            return;
        }

        if (tickManager.WarTime > endTime)
        {
            isMoving = false;
            return;
        }

        transRefs.position = transRefs.position + moveDir * (speed * tickManager.WarDeltaTime);
    }
}
