/*
 * A renderer-based effect that borrows a pooled object, gives it a mesh and a color-specific
 * material, and tracks when it should end. Construction runs InitDatas, then ResetParticleObj,
 * then snapshots the transform as origin data. The scale and rotation overloads change the
 * transform after that and snapshot again, so the stored origin matches the final pose. The owner
 * calls Update_PerFrame each frame until IsEnd, then Destroy, which hands the object back to the
 * pool.
 */
using UnityEngine;

public class WarParticle
{
    protected WarParticleData data;
    protected TickManager tickManager;

    /// <summary>
    /// War time, read from TickManager, at which an auto-destroy particle ends; it is only checked
    /// when IsAutoDestroy is set.
    /// </summary>
    protected float endTime;
    protected Vector3 originWorldPos;
    protected float originAnglesZ;
    /// <summary>
    /// Equals originAnglesZ until SetParticlesParent re-reads it relative to the new parent.
    /// </summary>
    protected float originLocalAnglesZ;

    //preStart
    protected GameObject particleObj;
    protected Transform particleTrans;

    protected bool isEnd;

    protected WarParticle(WarParticleData data)
    {
        tickManager = TickManager.Instance;
        this.data = data;
    }

    public WarParticle(WarParticleData data, Vector3 worldPos, int ColorId)
        : this(data)
    {
        InitDatas(worldPos);
        ResetParticleObj(worldPos, ColorId);
        UpdateObjsOriginDatas();
        isEnd = false;
    }

    public WarParticle(WarParticleData data, Vector3 worldPos, int ColorId, float scaleX, float scaleY)
        : this(data, worldPos, ColorId)
    {
        particleTrans.localScale = new Vector3(scaleX, scaleY, 1);
        UpdateObjsOriginDatas();
    }

    public WarParticle(WarParticleData data, Vector3 worldPos, int ColorId, Quaternion rotation)
        : this(data, worldPos, ColorId)
    {
        particleTrans.rotation = rotation;
        UpdateObjsOriginDatas();
    }

    /// <summary>
    /// Scale is applied by the chained constructor and rotation here, and origin data is then taken
    /// a third time.
    /// </summary>
    public WarParticle(WarParticleData data, Vector3 worldPos, int ColorId, float scaleX, float scaleY, Quaternion rotation)
        : this(data, worldPos, ColorId, scaleX, scaleY)
    {
        particleTrans.rotation = rotation;
        UpdateObjsOriginDatas();
    }

    public bool IsEnd { get { return isEnd; } }

    protected virtual void InitDatas(Vector3 startPos)
    {
        if (data.IsAutoDestroy)
        {
            endTime = tickManager.WarTime + data.Live;
        }
    }

    protected virtual void ResetParticleObj(Vector3 startPos, int ColorId)
    {
        particleObj = ObjManager.Instance.BorrowObj(ObjType.OBJ_RENDERER);
        particleObj.GetComponent<MeshFilter>().sharedMesh = MeshManager.Instance.GetMeshByType(data.MeshType, true);

        float animTime = 0;
        particleObj.GetComponent<MeshRenderer>().sharedMaterial = WarMatManager.Instance.GetOrCreateMatByMatType(data.MatType, ColorId, ref animTime);

        // Runs after InitDatas and overrides its endTime. When Live is below 0.01, the lifetime
        // comes from the material manager instead. E.g. Live 0 and animTime 1.5 end at WarTime + 1.5.
        endTime = data.Live < 0.01f ? tickManager.WarTime + animTime : endTime;

        particleTrans = particleObj.transform;
        particleTrans.position = startPos;
        particleTrans.rotation = Quaternion.identity;
        particleTrans.localScale = Vector3.one;
    }

    protected void UpdateObjsOriginDatas()
    {
        originWorldPos = particleTrans.position;
        originAnglesZ = particleTrans.eulerAngles.z;
        originLocalAnglesZ = originAnglesZ;
    }

    protected virtual void DestroyObj()
    {
        // Pairs with the BorrowObj in ResetParticleObj; the fields are nulled so that later
        // transform access throws rather than touching a pooled object that is in use elsewhere.
        ObjManager.Instance.ReturnObj(ObjType.OBJ_RENDERER, particleObj);
        
        particleObj = null;
        particleTrans = null;
    }

    /// <summary>
    /// preStart在激活之前可以动态创建obj, particleTrans.localSacle等, 以及指定parent
    /// </summary>
    /// <param name="parent"></param>
    public void SetParticlesParent(Transform parent)
    {
        // Reparenting keeps the world pose, so only the local Z angle changes and is read again.
        particleTrans.parent = parent;
        originLocalAnglesZ = particleTrans.localEulerAngles.z;
    }

    public virtual bool Update_PerFrame()
    {
        // Returns true only while the particle is still live.
        if (isEnd) return false;

        //auto end check
        if (data.IsAutoDestroy)
        {
            if (tickManager.WarTime >= endTime)
            {
                isEnd = true;
                return false;
            }
        }
        
        return true;
    }

    public virtual void Stop()
    {
        // Only flags the particle; the pooled object stays borrowed until Destroy is called.
        isEnd = true;
    }

    public virtual void Pause()
    {

    }

    public virtual void Resume()
    {

    }

    /// <summary>
    /// 独立于Stop作用, 表示此结构已禁用
    /// </summary>
    public void Destroy()
    {
        DestroyObj();
    }
}
