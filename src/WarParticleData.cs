/*
 * Parses one particle definition from a decoded JSON table into public fields. A definition is
 * either a Unity prefab loaded from Resources or a mesh-and-material effect. For the second kind,
 * the action type decides which group of tuning fields is read, and the fields of the other groups
 * keep their default zeros. The lifetime is read for either kind when auto-destroy is on.
 */
using UnityEngine;
using System.Collections;
using System;

public class WarParticleData
{
    //for u3d particles
    private static string PARTICLES_PREFAB_PATH = "Prefabs/Particles/";

    public bool IsU3D;
    public GameObject ParticlePrefab;

    public bool IsAutoDestroy;

    public WarParticleActionType ParticleActionType;
    public WarParticleType MType;
    public WarMatType MatType;
    public WarMeshType MeshType;
    public bool NeedAdditiveColor;
    public float Live;
    public int ShakeCount;
    public bool IsShakeLoop;
    public float ShakeInv;
    public float DiffAngles;
    public float JumpX;
    public float JumpY;
    public int JumpCount;
    public bool IsJumpLoop;
    public float JumpInv;
    public float StartScaleX;
    public float EndScaleX;
    public float StartScaleY;
    public float EndScaleY;


    public WarParticleData(WarParticleType particleType, Hashtable particleInfos)
    {
        MType = particleType;

        // A missing key yields null, which Convert.ToInt32 turns into 0, so the flag reads false.
        IsU3D = Convert.ToInt32(particleInfos["isU3D"]) == 1;
        if (IsU3D)
        {
            //prefab
            string path = particleInfos["path"] as string;
            // Resources.Load returns null when nothing matches the path, which leaves
            // ParticlePrefab null.
            ParticlePrefab = Resources.Load<GameObject>(PARTICLES_PREFAB_PATH + path);
        }
        else
        {
            // Enum.Parse throws for a name that is not a member of the enum, so a bad table aborts
            // construction.
            MatType = (WarMatType)Enum.Parse(typeof(WarMatType), particleInfos["mat"] as string);
            MeshType = (WarMeshType)Enum.Parse(typeof(WarMeshType), particleInfos["meshType"] as string);
            NeedAdditiveColor = Convert.ToInt32(particleInfos["needAdditiveColor"]) == 1;

            ParticleActionType = (WarParticleActionType)Enum.Parse(typeof(WarParticleActionType), particleInfos["action"] as string);
            if (ParticleActionType == WarParticleActionType.SHAKE)
            {
                ShakeCount = Convert.ToInt32(particleInfos["count"]);

                // The isLoop and interval keys are shared: SHAKE and JUMP both read them, each
                // into its own fields.
                IsShakeLoop = Convert.ToInt32(particleInfos["isLoop"]) == 1;
                ShakeInv = Convert.ToSingle(particleInfos["interval"]);
            }
            else if (ParticleActionType == WarParticleActionType.ROTATE)
            {
                DiffAngles = Convert.ToSingle(particleInfos["angles"]);
            }
            else if (ParticleActionType == WarParticleActionType.JUMP)
            {
                JumpX = Convert.ToSingle(particleInfos["jumpX"]);
                JumpY = Convert.ToSingle(particleInfos["jumpY"]);
                JumpCount = Convert.ToInt32(particleInfos["count"]);

                IsJumpLoop = Convert.ToInt32(particleInfos["isLoop"]) == 1;
                JumpInv = Convert.ToSingle(particleInfos["interval"]);
            }
            else if (ParticleActionType == WarParticleActionType.SCALE)
            {
                StartScaleX = Convert.ToSingle(particleInfos["startX"]);
                StartScaleY = Convert.ToSingle(particleInfos["startY"]);

                EndScaleX = Convert.ToSingle(particleInfos["endX"]);
                EndScaleY = Convert.ToSingle(particleInfos["endY"]);
            }
        }

        // Without auto-destroy, Live stays 0.
        IsAutoDestroy = Convert.ToInt32(particleInfos["autoDestroy"]) == 1;
        if (IsAutoDestroy)
        {
            //Live有两个作用: 1, mesh & mat都为特效自行创建时的寿命;  2, mat由warMatManager给出时的寿命.
            Live = Convert.ToSingle(particleInfos["live"]);
        }
    }
}
