/*
 * Turns one bullet's option table into typed fields. Enum values are parsed by name, numbers go
 * through Convert, and flags are true only when the value equals 1. Visual fields are read, and
 * the material type is registered for the related players, only when haveFlyEffect is 1; otherwise
 * they keep their defaults.
 */
using System.Collections;
using Common;

public class BulletData
{
    public BulletType MType;
    public AttackController.AttackStyle AttackStyle;
    public int AttackRadius;
    public int FlightSpeed;
    public bool HaveFlyEffect;
    public bool AllowError;

    public ObjType BulletObjType;
    public WarMatType FlyMatType;
    public WarMeshType FlyMeshType;
    public float ScaleX;
    public float ScaleY;

    public BulletData(BulletType bulletType, Hashtable options, MFList<int> relatedPlayerIdList)
    {
        MType = bulletType;
        InitDataByHashtable(options, relatedPlayerIdList);
    }

    private void InitDataByHashtable(Hashtable options, MFList<int> relatedPlayerIdList)
    {
        AttackStyle = (AttackController.AttackStyle)System.Enum.Parse(typeof(AttackController.AttackStyle), options["attackStyle"] as string);
        AttackRadius = System.Convert.ToInt32(options["attackRadius"]);
        FlightSpeed = System.Convert.ToInt32(options["flightSpeed"]);
        // A missing key yields null, which Convert.ToInt32 turns into 0, so an absent flag reads
        // as false.
        HaveFlyEffect = System.Convert.ToInt32(options["haveFlyEffect"]) == 1;
        AllowError = System.Convert.ToInt32(options["allowError"]) == 1;

        if (HaveFlyEffect)
        {
            // Enum.Parse throws on a missing or unknown name, so a fly-effect entry needs all
            // three type names.
            BulletObjType = (ObjType)System.Enum.Parse(typeof(ObjType), options["objType"] as string);
            FlyMatType = (WarMatType)System.Enum.Parse(typeof(WarMatType), options["flyMatType"] as string);
            WarMatManager.Instance.RegisterCurWarMatType(FlyMatType, relatedPlayerIdList);
            FlyMeshType = (WarMeshType)System.Enum.Parse(typeof(WarMeshType), options["flyMeshType"] as string);
            ScaleX = System.Convert.ToSingle(options["scaleX"]);
            ScaleY = System.Convert.ToSingle(options["scaleY"]);
        }
    }
}
