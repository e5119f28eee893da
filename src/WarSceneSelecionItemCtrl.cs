/*
 * Drives one numbered scene-selection item. In edit mode it only assigns the shared plane mesh. In
 * play mode it reads its GameObject name as a zero-based index and adds two child planes that show
 * the two digits of index+1 from a 4 by 4 digit atlas. It also fades the "_MLight" shader value.
 * The component disables itself whenever no fade is running; PlayLightEffect re-enables it and
 * restarts the fade.
 */
using UnityEngine;

[ExecuteInEditMode]
public class WarSceneSelecionItemCtrl : MonoBehaviour
{
    private const float NUM_OBJ_POS_OFFSET_X = 0.12f;
    private const float NUM_OBJ_POS_OFFSET_Y = -0.52f;
    private const float NUM_OBJ_SCALE = 0.2632f;

    private const float MAX_LIGHT = 0.5f;
    private const float MIN_LIGHT = 0.0f;

    //the speed of light fade speed
    private const float MAT_SPEED = 0.8f;

    private Material mat;
    private bool isLightEffectPlaying;

    private float curLight;

    private static string PROPERTY_RANGE = "_Range";
    private static string NUM_MAT_PATH = "Materials/SceneResources/WarSceneSelect/WarNum";
    private static string PROPERTY_MLIGHT = "_MLight";

    private void Awake()
    {
        gameObject.GetComponent<MeshFilter>().sharedMesh = MeshManager.Instance.GetMeshByType(WarMeshType.PLANE_MESH_ONE_ONE);
    }

    private void Start()
    {
        if (Application.isPlaying)
        {
            SetupNum();
            InitLightEffect();
            
            // With no fade running, Update would do nothing, so the component is switched off
            // until PlayLightEffect.
            if (!isLightEffectPlaying)
            {
                this.enabled = false;
            }
        }
    }

    private void Update()
    {
        if (!Application.isPlaying)
        {
            return;
        }

        UpdateLightEffect();
    }

    private void InitLightEffect()
	{
		curLight = MAX_LIGHT;
		isLightEffectPlaying = false;
	}

	/// <summary>
	/// Uses the material set by SetMat, or else the renderer's shared material. It lowers the light
	/// by 0.8 per second and stops at 0, so a full fade from 0.5 takes 0.625 seconds.
	/// </summary>
	private void UpdateLightEffect()
	{
		if (mat == null)
		{
			mat = gameObject.GetComponent<MeshRenderer>().sharedMaterial;
		}
		
		if(isLightEffectPlaying)
		{
			curLight -= MAT_SPEED * Time.deltaTime;
			if(curLight < MIN_LIGHT)
			{
				curLight = MIN_LIGHT;
				isLightEffectPlaying = false;
				this.enabled = false;
			}
			SetMatLight();
		}
	}

	private void SetMatLight()
	{
		mat.SetFloat(PROPERTY_MLIGHT, curLight);
	}

    /// <summary>
    /// Example: digit 7 gives column 3 and row 1, so the range is (0.75, 1 - 2*0.25 = 0.5, 0.25,
    /// 0.25), counting rows from the top.
    /// </summary>
    private void SetupNumMat(Material numMat, int num)
    {
        //MAT_WIDTH is 4
        numMat.SetVector(PROPERTY_RANGE, new Vector4((num % 4) * 0.25f, 1 - (num / 4 + 1) * 0.25f, 0.25f, 0.25f));
    }

    private void SetupNumObj(float localPos_X, Material numMat)
    {
        GameObject numGO = new GameObject("Num");
        Transform trans = numGO.transform;
        trans.parent = this.transform;
        trans.localPosition = new Vector3(localPos_X, NUM_OBJ_POS_OFFSET_Y, 0);
        trans.localRotation = Quaternion.identity;
        trans.localScale = new Vector3(NUM_OBJ_SCALE, NUM_OBJ_SCALE, 1);

        numGO.AddComponent<MeshFilter>().sharedMesh = MeshManager.Instance.GetMeshByType(WarMeshType.PLANE_MESH_ONE_ONE);
        numGO.AddComponent<MeshRenderer>().sharedMaterial = numMat;
    }

    private void SetupNum()
    {
        // The name must parse as an integer. Example: "11" gives 12, shown as high digit 1 and low
        // digit 2 on planes placed left and right of center.
        int num = System.Convert.ToInt32(gameObject.name) + 1;

        Material rawNumMat = Resources.Load<Material>(NUM_MAT_PATH);
        Material numMat_high = GameObject.Instantiate(rawNumMat);
        Material numMat_low = GameObject.Instantiate(rawNumMat);

        SetupNumMat(numMat_high, num / 10);
        SetupNumMat(numMat_low, num % 10);

        SetupNumObj(-NUM_OBJ_POS_OFFSET_X, numMat_high);
        SetupNumObj(NUM_OBJ_POS_OFFSET_X, numMat_low);
    }

    public void SetMat(Material mat)
    {
        this.mat = mat;
        gameObject.GetComponent<MeshRenderer>().sharedMaterial = mat;
    }

    public void PlayLightEffect()
    {
        this.curLight = MAX_LIGHT;
        this.isLightEffectPlaying = true;
        this.enabled = true;
    }
}
