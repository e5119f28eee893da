/*
 * Builds a troop type's fixed definition from a Hashtable of options, parsing enum names for
 * bullet, material, mesh and sound types and registering each with its shared manager for the
 * given player ids. The constructor fixes the order: bullet and renderer data first, then base
 * attributes, then move flags, space, score, health thresholds and sounds. The thresholds read
 * BaseAttr.Live, so LoadBaseAttr must run before them.
 */
using System.Collections;

public class TroopData
{
	public TroopType MType;

	public bool CanMove;

	public bool IsRelateEnv;

	public TroopAttribute BaseAttr;

	public int BattleSpace = 1;

	public int Score;

	public int LiveLevel1;

	public int LiveLevel2;

	public int LiveLevel3;

	public BulletType BType;

	public bool IgnoreBG;

	public bool UseDefaultBgColor;

	public WarMatType BgNormalMatType;

	public WarMatType BgHighlightMatType;

	public WarMatType IdleMatType;

	public WarMatType RunMatType;

	public WarMatType ChargeMatType;

	public WarMatType AttackMatType;

	public WarMeshType TroopMeshType;

	public E2AudioType AttackEffectSound;

	public E2AudioType InjuredEffectSound;

	public float Scale;

	public float BgScale;

	public TroopData(TroopType troopType, Hashtable options, MFList<int> relatedPlayerIdList)
	{
		MType = troopType;
		CreateDatasWithOptions(options, relatedPlayerIdList);
		LoadBaseAttr(options);
		// An environment-linked troop is always immobile; the "canMove" key is read only when
		// "isRelateEnv" is not 1.
		IsRelateEnv = System.Convert.ToInt32(options["isRelateEnv"]) == 1;
		if (IsRelateEnv)
		{
			CanMove = false;
		}
		else
		{
			CanMove = System.Convert.ToInt32(options["canMove"]) == 1;
		}
		// "space" is optional; without it BattleSpace keeps its initial value of 1.
		if (options.ContainsKey("space"))
		{
			BattleSpace = System.Convert.ToInt32(options["space"]);
		}
		Score = System.Convert.ToInt32(options["score"]);
		// Integer division splits Live into four bands, e.g. Live 100 gives step 25 and levels 75,
		// 50, 25; Live 10 gives step 2 and levels 8, 6, 4; Live below 4 gives step 0, so all three
		// levels equal Live.
		int liveStep = BaseAttr.Live / 4;
		LiveLevel1 = BaseAttr.Live - liveStep;
		LiveLevel2 = LiveLevel1 - liveStep;
		LiveLevel3 = LiveLevel2 - liveStep;
		LoadEffectSound(options);
	}

	private void CreateDatasWithOptions(Hashtable options, MFList<int> relatedPlayerIdList)
	{
		CreateBulletInfos(options, relatedPlayerIdList);
		CreateWarRendererInfos(options, relatedPlayerIdList);
	}

	private void CreateBulletInfos(Hashtable options, MFList<int> relatedPlayerIdList)
	{
		// Enum.Parse throws if the key is missing (the string is null) or names no BulletType
		// member, which aborts the whole constructor.
		BType = (BulletType)System.Enum.Parse(typeof(BulletType), options["bulletType"] as string);
		BulletsManager.Instance.RegisterBulletType(BType, relatedPlayerIdList);
	}

	private void CreateWarRendererInfos(Hashtable options, MFList<int> relatedPlayerIdList)
	{
		WarMatManager warMatManager = WarMatManager.Instance;
		IgnoreBG = System.Convert.ToInt32(options["ignoreBG"]) == 1;
		// With the background ignored, no background materials are registered, "bgScale" is not
		// read and UseDefaultBgColor stays false.
		if (IgnoreBG)
		{
			BgNormalMatType = WarMatType.NONE;
			BgHighlightMatType = WarMatType.NONE;
			BgScale = 1f;
		}
		else
		{
			BgNormalMatType = (WarMatType)System.Enum.Parse(typeof(WarMatType), options["bgNormalMatType"] as string);
			BgHighlightMatType = (WarMatType)System.Enum.Parse(typeof(WarMatType), options["bgHighlightMatType"] as string);
			// Only the normal background material always uses the player ids; the highlight
			// material's color ids depend on "useDefaultBgColor".
			warMatManager.RegisterCurWarMatType(BgNormalMatType, relatedPlayerIdList);
			UseDefaultBgColor = System.Convert.ToInt32(options["useDefaultBgColor"]) == 1;
			if (UseDefaultBgColor)
			{
				// The highlight material is registered for these two fixed color ids instead of
				// the players' ids.
				MFList<int> defaultColorIds = new MFList<int>();
				defaultColorIds.Add(ColorManager.COLOR_ID_WB);
				defaultColorIds.Add(ColorManager.COLOR_ID_BLACK);
				warMatManager.RegisterCurWarMatType(BgHighlightMatType, defaultColorIds);
			}
			else
			{
				warMatManager.RegisterCurWarMatType(BgHighlightMatType, relatedPlayerIdList);
			}
			BgScale = System.Convert.ToSingle(options["bgScale"]);
		}
		// These four state materials are parsed and registered whether or not the background is
		// ignored.
		IdleMatType = (WarMatType)System.Enum.Parse(typeof(WarMatType), options["idleMatType"] as string);
		RunMatType = (WarMatType)System.Enum.Parse(typeof(WarMatType), options["runMatType"] as string);
		ChargeMatType = (WarMatType)System.Enum.Parse(typeof(WarMatType), options["chargeMatType"] as string);
		AttackMatType = (WarMatType)System.Enum.Parse(typeof(WarMatType), options["attackMatType"] as string);
		warMatManager.RegisterCurWarMatType(IdleMatType, relatedPlayerIdList);
		warMatManager.RegisterCurWarMatType(RunMatType, relatedPlayerIdList);
		warMatManager.RegisterCurWarMatType(ChargeMatType, relatedPlayerIdList);
		warMatManager.RegisterCurWarMatType(AttackMatType, relatedPlayerIdList);
		TroopMeshType = (WarMeshType)System.Enum.Parse(typeof(WarMeshType), options["meshType"] as string);
		Scale = System.Convert.ToSingle(options["scale"]);
	}

	private void LoadEffectSound(Hashtable options)
	{
		AttackEffectSound = (E2AudioType)System.Enum.Parse(typeof(E2AudioType), options["atkSound"] as string);
		InjuredEffectSound = (E2AudioType)System.Enum.Parse(typeof(E2AudioType), options["injuredSound"] as string);
		E2AudioController audioCtrl = E2AudioController.Instance;
		// Both sounds must be registered here so the audio controller knows them before they are
		// played in battle.
		audioCtrl.RegisterWarEffectSounds(AttackEffectSound);
		audioCtrl.RegisterWarEffectSounds(InjuredEffectSound);
	}

	private void LoadBaseAttr(Hashtable options)
	{
		// If "attrs" is missing or is not a Hashtable, the as cast yields null and that null is
		// what LoadAllDatas receives.
		Hashtable attrs = options["attrs"] as Hashtable;
		BaseAttr = default(TroopAttribute);
		BaseAttr.LoadAllDatas(attrs);
	}
}
