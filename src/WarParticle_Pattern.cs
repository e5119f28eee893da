/**
 * 表现类
 */
using UnityEngine;

///<summary>
///单色缩放型
///</summary>
public class WarParticle_Scale : WarParticle {

	/// <summary>
	/// Per-second change of the X scale, applied each frame in proportion to the war delta time.
	/// </summary>
	private float diffX;

	private float diffY;

    public WarParticle_Scale(WarParticleData data, Vector3 worldPos, int ColorId)
        : base(data, worldPos, ColorId){
        InitScaleDatas();
    }

    public WarParticle_Scale(WarParticleData data, Vector3 worldPos, int ColorId, Quaternion rotation)
        : base(data, worldPos, ColorId, rotation) {
        InitScaleDatas();
    }

	void InitScaleDatas(){
		particleTrans.localScale = new Vector3(data.StartScaleX,data.StartScaleY,1);
		// Rate per second that takes the start scale to the end scale over the particle's life.
		// For example, start 1, end 3 and Live 2 give 1 unit per second, so a 0.5 s frame adds
		// 0.5.
		diffX =(data.EndScaleX - data.StartScaleX )/ data.Live;
		diffY =(data.EndScaleY - data.StartScaleY )/ data.Live;
	}

	public override bool Update_PerFrame(){
		if (isEnd) return false;
		Vector3 scale = particleTrans.localScale;
		scale.x += diffX * tickManager.WarDeltaTime;
		scale.y += diffY * tickManager.WarDeltaTime;
		particleTrans.localScale = scale;
		// The scale is applied before this check, so the frame that reaches endTime still grows;
		// after that, isEnd makes every call return false at once.
		if(data.IsAutoDestroy && tickManager.WarTime >= endTime){
			isEnd = true;
			return false;
		}
		return true;
	}
}


/// <summary>
/// 单色震动型
/// </summary>
public class WarParticle_Shake : WarParticle{

	/// <summary>
	/// Frames of jitter left in the current burst; zero means the particle is resting or has
	/// finished shaking.
	/// </summary>
	private int shakeCount ;
	
	/// <summary>
	/// War time after which a looping shake starts its next burst; it is set only when a burst runs
	/// out.
	/// </summary>
	private float nextShakeTime;

    public WarParticle_Shake(WarParticleData data, Vector3 worldPos, int ColorId)
        : base(data, worldPos, ColorId) {
        InitShakeDatas();
    }

    public WarParticle_Shake(WarParticleData data, Vector3 worldPos, int ColorId,
        float scaleX, float scaleY)
        : base(data, worldPos, ColorId,scaleX,scaleY) {
        InitShakeDatas();
    }

    public WarParticle_Shake(WarParticleData data, Vector3 worldPos, int ColorId,Quaternion rotation)
        : base(data, worldPos, ColorId,rotation) {
        InitShakeDatas();
    }

    public WarParticle_Shake(WarParticleData data, Vector3 worldPos, int ColorId,
        float scaleX, float scaleY, Quaternion rotation)
        : base(data, worldPos, ColorId,scaleX,scaleY,rotation) {
        InitShakeDatas();
    }

	void InitShakeDatas(){
		shakeCount = data.ShakeCount;
	}

	public override bool Update_PerFrame(){
		if(isEnd) return false;
        ///控制震动
		if(shakeCount > 0){
            // Each frame picks a fresh random tilt within two degrees either side of the stored
            // original Z angle, so the jitter does not drift.
            float zAngle = Random.Range(-2.0f, 2.0f) + originLocalAnglesZ;
			particleTrans.localRotation = WarUtils.GetQuaternionByEulerAngles(zAngle);
			shakeCount --;
            ///衰减结束后，设置循环停顿
            if (shakeCount == 0 && data.IsShakeLoop) {
                // With ShakeCount 5 and ShakeInv 1, five jitter frames are followed by a rest of
                // about one second before the count is refilled.
                nextShakeTime = tickManager.WarTime + data.ShakeInv;
            }
        }else if(data.IsShakeLoop && tickManager.WarTime > nextShakeTime) {
            ///冷却结束后，开始下一轮震动
            shakeCount = data.ShakeCount;
		}
		if(data.IsAutoDestroy && tickManager.WarTime >= endTime){
			isEnd = true;
			return false;
		}
		return true;
	}
}

public class WarParticle_StarTips : WarParticle {

    /// <summary>
    /// Uniform local scale for the star, in the UI camera's world units.
    /// </summary>
    const float STAR_SIZE = 0.068f;

    /// <summary>
    /// Passed to the war window to pick which star icon the particle flies to.
    /// </summary>
    bool targetCamp;

    Vector2 speed;

    public WarParticle_StarTips(WarParticleData data, Vector3 worldPos, bool targetCamp)
        : base(data) {
        this.targetCamp = targetCamp;
        // Order matters: InitDatas runs first, then ResetParticleObj, which reads data.Live to set
        // the speed.
        InitDatas(worldPos);
        ResetParticleObj(worldPos, ColorManager.COLOR_ID_BLACK);
        UpdateObjsOriginDatas();
        isEnd = false;
    }

    /// <summary>
    /// Looked up once per type when the class is first used; the star renders on the UI layer and
    /// is put back on Default before it is destroyed.
    /// </summary>
    static int LAYER_NGUI = LayerMask.NameToLayer("NGUI");
    static int LAYER_DEFAULT = LayerMask.NameToLayer("Default");

    protected override void ResetParticleObj(Vector3 startPos, int ColorId)
    {
        base.ResetParticleObj(startPos, ColorId);
        WarManager warManager = WarManager.Instance;
        Camera cam = warManager.WarCam;
        Camera uiCam = UIManager.Instance.UICam;
        // Sets a fixed depth before the point is projected into the war camera's viewport.
        startPos.z = -1.0f;
        // Maps the point from the war camera to the same viewport spot under the UI camera, so the
        // star appears over the UI where the event happened.
        startPos = uiCam.ViewportToWorldPoint(cam.WorldToViewportPoint(startPos));
        particleTrans.position = startPos;
        particleTrans.localScale = new Vector3(STAR_SIZE,STAR_SIZE,STAR_SIZE);
        particleObj.layer = LAYER_NGUI;
        Vector3 starIconTargetPos = warManager.UIWarWnd.GetStarIconPos(targetCamp);
        // A constant velocity that covers the distance to the star icon in Live seconds; for
        // example, 2 units away with Live 0.5 gives 4 units per second.
        speed = new Vector2((starIconTargetPos.x - startPos.x) / data.Live,
            (starIconTargetPos.y - startPos.y) / data.Live);
    }

    protected override void DestroyObj() {
        particleObj.layer = LAYER_DEFAULT;
        base.DestroyObj();
    }

    public override bool Update_PerFrame() {
        if (isEnd) return false;
        Vector3 pos = particleTrans.position;
        pos.x += speed.x * tickManager.WarDeltaTime;
        pos.y += speed.y * tickManager.WarDeltaTime;
        particleTrans.position = pos;
        if (data.IsAutoDestroy && tickManager.WarTime >= endTime) {
            isEnd = true;
            return false;
        }
        return true;
    }
}

public class WarParticle_U3D : WarParticle {

	protected ParticleSystem particleSystem;

    /// <summary>
    /// Lets subclasses build their own object without the prefab setup done by the public
    /// constructors.
    /// </summary>
    protected WarParticle_U3D(WarParticleData data) : base(data) { }

    public WarParticle_U3D(WarParticleData data, Vector3 worldPos)
        : base(data) {
        CreateParticlesObj(worldPos);
        UpdateObjsOriginDatas();
        particleSystem.Play();
        isEnd = false;
        // endTime is set only for auto-destroy particles; the others keep running until stopped
        // from outside.
        if(data.IsAutoDestroy){
            endTime = tickManager.WarTime + data.Live;
        }
    }

    public WarParticle_U3D(WarParticleData data, Vector3 worldPos, Color color)
        : base(data) {
        CreateParticlesObj(worldPos);
        UpdateObjsOriginDatas();
        // The colour is set before Play so the first particles emitted already use it.
        particleSystem.startColor = color;
        particleSystem.Play();
        isEnd = false;
        if(data.IsAutoDestroy){
			endTime = tickManager.WarTime + data.Live;
		}
    }

    public WarParticle_U3D(WarParticleData data, Vector3 worldPos, Color color, float size)
        : base(data) {
        CreateParticlesObj(worldPos);
        UpdateObjsOriginDatas();
        particleSystem.startColor = color;
        particleSystem.startSize = size;
        particleSystem.Play();
        isEnd = false;
        if (data.IsAutoDestroy) {
            endTime = tickManager.WarTime + data.Live;
        }
    }

	/// <summary>
	/// Builds a new instance of the data's prefab and caches its ParticleSystem and transform; the
	/// public constructors call it before UpdateObjsOriginDatas.
	/// </summary>
	protected void CreateParticlesObj(Vector3 worldPos){
        particleObj = UnityEngine.Object.Instantiate<GameObject>(data.ParticlePrefab);
		particleSystem = particleObj.GetComponent<ParticleSystem>();
		particleTrans =  particleObj.transform;
		particleTrans.position = worldPos;
    }

    /// <summary>
    /// Does not call the base method; it destroys the instance and clears all three references.
    /// </summary>
    protected override void DestroyObj() {
        UnityEngine.Object.Destroy(particleObj);
        particleSystem = null;
        particleTrans = null;
        particleObj = null;
    }

	/// <summary>
	/// Movement comes from the ParticleSystem itself, so this only checks for the end of life.
	/// </summary>
	public override bool Update_PerFrame(){
		if(data.IsAutoDestroy && tickManager.WarTime >= endTime){
			isEnd = true;
			return false;
		}
		return true;
	}

	public override void Pause(){ particleSystem.Pause(); }
	public override void Resume(){	particleSystem.Play(); }
	/// <summary>
	/// The base stop runs first, then emission is stopped on the system.
	/// </summary>
	public override void Stop(){
		base.Stop();
		particleSystem.Stop();
	}

    /// <summary>
    /// Affects only particles emitted after the call.
    /// </summary>
    public void UpdateParticleSize(float size)
    {
        particleSystem.startSize = size;
    }
}
