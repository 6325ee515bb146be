/*
 * Plays a delayed seal strike on one hero. ShowNow checks that a living hero-team actor with an
 * index equal to attackID exists. iProcess then waits attackDelay, looks the target up again, and
 * spawns the particle effect, sound and camera shake. Finally it applies damage and hides the
 * object 1.85 seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using BattleManager;
using GameSparks.Core;
using UnityEngine;
using UnityEngine.SceneManagement;
using Core;
using Core.Class.Heroes;

public class OnlineSeal : MonoBehaviour
{
	public int attackID = 0;
	public int damage;

	public AudioClip hitSound;

	[Header("Particle FX")]
	public GameObject particleFX;

	public float attackDelay = 0.5f;

	#region Unity methods
	public void Start()
	{
		particleFX.SetActive(false);
	}
	#endregion

	#region Public methods
	public void ShowNow()
	{
		if (findTarget() == null)
		{
			gameObject.SetActive(false);
			return;
		}

		gameObject.SetActive(true);

		StartCoroutine("iProcess");
	}

	/// <summary>
	/// Returns null when there is no battle manager, no active actor, or the matching hero is dead.
	/// Only hero-team actors match, and an empty list also hides this object.
	/// </summary>
	public BattleManager.ActorInstance findTarget()
	{
		BattleManager.BattleManager b = BattleManager.BattleManager.getSceneInstance();
		if (b == null)
		{
			return null;
		}

		List<ActorInstance> actives = b.getActiveInstances(true);

		if (actives == null || actives.Count < 1)
		{
			gameObject.SetActive(false);
			return null;
		}

		foreach (ActorInstance ai in actives)
		{
			if (ai.index == attackID && ai.teamID == TeamEnum.heroes)
			{
				if (ai.IsDead())
				{
					return null;
				}

				return ai;
			}
		}

		return null;
	}

	#endregion

	#region Private methods
	IEnumerator iProcess()
	{
		yield return new WaitForSeconds(attackDelay);

		// Looked up again because the hero may have died during the delay. In that case no hit is
		// applied, but the object still hides afterwards.
		ActorInstance target = findTarget();

		if (target)
		{
			if (particleFX)
			{
				GameObject go = GameObject.Instantiate(particleFX);
				go.transform.localEulerAngles = Vector3.zero;
				go.transform.position = target.gameObject.transform.position;
				go.SetActive(true);
			}

			if (hitSound)
			{
				App.PlaySound(hitSound);
			}

			LevelCamera lc = Camera.main.GetComponent<LevelCamera>();

			if (lc)
			{
				lc.Shake(0.5f, 0.5f);
			}

			// onReceiveDamage only runs for positive damage, so a fully absorbed hit causes no
			// reaction; the bounce still plays.
			HeroHit hh = target.applyDamageSeal(damage);
			if (hh.damage > 0)
			{
				target.onReceiveDamage(hh);
			}

			target.DoBounceY(1.4f);
		}

		yield return new WaitForSeconds(1.85f);

		gameObject.SetActive(false);
	}

	#endregion
}
