using UnityEngine;

public class CameraCtrls : MonoBehaviour {
	private const int SHAKE_COUNT = 6;
	private const float SHAKE_ANGLES = 2f;

	private Camera mCam;
	private Transform trans;
	private Vector3 defaultPos;
	private Vector4 boundary;
	private float maxOrthographicSize;
	private float minOrthographicSize;
	private float defaultOrthographicSize;
	/// <summary>
	/// 剩余震动"下"的次数
	/// </summary>
	private int remainShakeCount;
	private bool isShaking;
	
	public Camera Cam {
		get {
			return mCam;
		}
	}
	
	public Vector4 Boundary {
		get {
			return boundary;
		}
		set {
			boundary = value;
			// A zero move re-clamps the current position to the new bounds right away.
			MoveDirect(Vector2.zero);
		}
	}
	
	void Awake() {
		trans = this.transform;
		// 得到摄像机的组件
		mCam = this.gameObject.GetComponent<Camera>();
		isShaking = false;
	}
	
	void Start() {
		defaultPos = trans.position;
		defaultOrthographicSize = mCam.orthographicSize;
	}
	
	void Update() {
		TryToShake ();
	}
	
	/// <summary>
	/// 调整要移动到的位置目标
	/// </summary>
	private void AdjustTargetPos(ref Vector3 targetPos) {
		// boundary packs (minX, maxX, minY, maxY); if a min exceeds its max, the min check wins.
		if (targetPos.x < boundary.x) {
			targetPos.x = boundary.x;
		} else if (targetPos.x > boundary.y) {
			targetPos.x = boundary.y;
		}
		
		if (targetPos.y < boundary.z) {
			targetPos.y = boundary.z;
		} else if (targetPos.y > boundary.w) {
			targetPos.y = boundary.w;
		}
	}
	
	/// <summary>
	/// 尝试震动屏幕
	/// </summary>
	private void TryToShake() {
		if (!isShaking) {
			return;
		}
		
		if (remainShakeCount <= 0) {
			trans.rotation = Quaternion.identity;
			isShaking = false;
			return;
		}
		
		// Alternates the tilt each frame: six frames give -2, +2, -2, +2, -2, +2 degrees, then the
		// rotation is reset to identity on the next frame.
		float factor = remainShakeCount % 2 == 0 ? -SHAKE_ANGLES : SHAKE_ANGLES;
		trans.rotation = WarUtils.GetQuaternionByEulerAngles (factor);
		remainShakeCount --;
	}
	
	/// <summary>
	/// Moves the direct.
	/// </summary>
	/// <param name="offset">Offset.</param>
	public void MoveDirect(Vector2 offset) {
		Vector3 targetPos = trans.position;
		targetPos.x += offset.x;
		targetPos.y += offset.y;
		
		AdjustTargetPos (ref targetPos);
		
		trans.position = targetPos;
	}
	
	/// <summary>
	/// Sets the cam position.
	/// </summary>
	/// <param name="targetPos">Target position.</param>
	public void SetCamPos(Vector3 targetPos) {
		// Keeps the camera's own depth so only x and y follow the target.
		targetPos.z = trans.position.z;
		AdjustTargetPos (ref targetPos);
		
		trans.position = targetPos;
	}
	
	/// <summary>
	/// Sets the orthographic size range.
	/// </summary>
	/// <param name="minOrthographicSize">Orthographic size.</param>
	/// <param name="maxOrthographicSize">Orthographic size.</param>
	public void SetOrthographicSizeRange(float minOrthographicSize, float maxOrthographicSize) {
		this.minOrthographicSize = minOrthographicSize;
		this.maxOrthographicSize = maxOrthographicSize;
	}
	
	/// <summary>
	/// Updates the size of the orthographic.
	/// </summary>
	/// <param name="orthographicSizeDelta">Orthographic size delta.</param>
	public void UpdateOrthographicSize(float orthographicSizeDelta) {
		// Min and max are 0 until SetOrthographicSizeRange is called, which would clamp the size
		// to 0.
		mCam.orthographicSize = Mathf.Clamp(mCam.orthographicSize + orthographicSizeDelta, minOrthographicSize, maxOrthographicSize);
	}
	
	/// <summary>
	/// Resets the default.
	/// </summary>
	public void ResetDefault() {
		// Restores values captured in Start, not the current bounds, so the position is not
		// clamped here.
		trans.position = defaultPos;
		mCam.orthographicSize = defaultOrthographicSize;
	}
	
	/// <summary>
	/// Shake this instance.
	/// </summary>
	public void Shake() {
		remainShakeCount = SHAKE_COUNT;
		isShaking = true;
	}
	
	/// <summary>
	/// Updates the color of the cam.
	/// </summary>
	public void UpdateCamColor(int colorIndex) {
		mCam.backgroundColor = ColorManager.Instance.GetMapColorByIndex(colorIndex);
	}
}
