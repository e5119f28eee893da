/*
 * Routes attacks from firing to hit resolution. TryToAttack hands every shot to BulletsManager as
 * a new bullet. DoAttack later resolves a bullet by looking up the handler for its AttackStyle and
 * applying it to the attackable items at the bullet's target position. WarUpdate_Enter caches the
 * current war scene and bullet manager, so it must run before either call.
 */
using UnityEngine;
using System.Collections.Generic;

public class AttackController : WarItem {
	
	public enum AttackStyle {
		NORMAL_SINGLE = 0,
		SINGLE_GRID
	}
	
	private delegate void AttackStyleHandler(Bullet bullet);
	private WarScene curWarScene;
	private BulletsManager bulletsManager;
	
	/// <summary>
	/// Filled in the constructor with one handler per AttackStyle value; a style missing from this
	/// dictionary makes DoAttack throw KeyNotFoundException.
	/// </summary>
	private Dictionary<AttackStyle, AttackStyleHandler> attackStyleHandlerDict;
	
	public AttackController() {
		SetupAttackStyleHandlers();
	}
	
	private void SetupAttackStyleHandlers() {
		attackStyleHandlerDict = new Dictionary<AttackStyle, AttackStyleHandler> ();
		attackStyleHandlerDict.Add(AttackStyle.NORMAL_SINGLE, AttackStyleHandler_NormalSingle);
		attackStyleHandlerDict.Add(AttackStyle.SINGLE_GRID, AttackStyleHandler_SingleGrid);
	}
	
	/// <summary>
	/// The result is written through the ref argument, replacing whatever position the caller held.
	/// </summary>
	public void UpdateAttackInfos(WarUtils.WarPos sourcePos, int targetId, ref WarUtils.WarPos attackTargetPos) {
		attackTargetPos = WarIdManager.GetAttackableItemById(targetId).GetTheBestAttackTargetPos(sourcePos);
	}
	
	public void TryToAttack(BulletType bulletType, int attack, int damage, int attackPeriod, int strike, int strikeLevel, WarUtils.WarPos sourcePos, Vector3 sourceWorldPos, WarUtils.WarPos targetPos, int colorId, bool isPlayer) {
		bulletsManager.CreateBullet(bulletType, attack, damage, attackPeriod, strike, strikeLevel, sourcePos, sourceWorldPos, targetPos, colorId, isPlayer);
	}
	
	public void DoAttack(Bullet bullet) {
		attackStyleHandlerDict[bullet.AttackStyle](bullet);
	}
	
	public override void WarUpdate_Enter() {
		curWarScene = WarManager.Instance.CurWarScene;
		bulletsManager = BulletsManager.Instance;
	}
	
	/// <summary>
	/// Hits only the first item returned for the target position; an empty list means the bullet
	/// has no effect.
	/// </summary>
	public void AttackStyleHandler_NormalSingle(Bullet bullet) {
		MFList<IAttackableItem> targetList = curWarScene.GetAttackableItemListInPos(bullet.TargetPos, bullet.IsPlayer);
		if(targetList.size == 0) {
			return;
		}
		
		targetList[0].BeAttacked(bullet);
	}
	
	public void AttackStyleHandler_SingleGrid(Bullet bullet) {
		MFList<IAttackableItem> targetList = curWarScene.GetAttackableItemListInPos(bullet.TargetPos, bullet.IsPlayer);
		// Walks from the last index down to 0, so every item found at the target position is hit
		// once.
		for(int i=targetList.size-1;i>=0;i--) {
			targetList[i].BeAttacked(bullet);
		}
	}
	
	/// <summary>
	/// Both bounds are inclusive.
	/// </summary>
	public static bool IsAttackableItem(int pfPoint) {
		return pfPoint <= WarUtils.MAX_ATTACKABLE_PF_POINT && pfPoint >= WarUtils.MIN_ATTACKABLE_PF_POINT;
	}
	
}
