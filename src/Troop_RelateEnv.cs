/*
 * A non-moving troop tied to an environment cell; on death it resets that cell to normal before
 * the base death logic runs.
 */
using UnityEngine;

public class Troop_RelateEnv : Troop_NotMove
{
	public Troop_RelateEnv(int id, int playerId, bool isPlayer, TroopData troopData, GameObject troopObj)
		: base(id, playerId, isPlayer, troopData, troopObj)
	{
	}

	public override void Dead()
	{
		curWarScene.ResetPosEnvTypeToNormal(base.CurPos.Row, base.CurPos.Col);
		base.Dead();
	}
}
