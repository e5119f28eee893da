/*
 * A troop that stays in place: it uses a fixed world Z, makes every move and retreat hook do
 * nothing, and takes a bullet's Damage unchanged.
 */
using UnityEngine;

public class Troop_NotMove : Troop
{
	public Troop_NotMove(int id, int playerId, bool isPlayer, TroopData troopData, GameObject troopObj)
		: base(id, playerId, isPlayer, troopData, troopObj)
	{
	}

	protected override void SetObjZPos()
	{
		troopObjZPos = WarUtils.NOT_MOVE_TROOP_WORLD_POS_Z;
	}

	protected override void UpdateMoveTarget(long tick)
	{
	}

	protected override void UpdateMoveTarget_Retreat(long tick)
	{
	}

	protected override void Retreat(long tick)
	{
	}

	protected override int GetDamage(Bullet bullet)
	{
		return bullet.Damage;
	}
}
