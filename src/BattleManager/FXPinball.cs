/*
 * Flings the caster's actor from one living member of the target's team to the next, like a ball.
 * Spawn clones the node at the caster's position and starts the sequence on the clone. For each
 * hit the clone dashes the actor, fires impact, shake, sound and damage, and briefly slows game
 * time. At the end it restores the time scale, sends the actor home and destroys the clone.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Core;

namespace BattleManager {

	// FXPinball, Efecto FX para realizar el efecto de 2 unidades arrojadas a modo de pelota entre ellos.
	//
	[
		AddComponentMenu("[ PeltaVex ]/FX Node/FX-Pinball"),
		DisallowMultipleComponent
	]
	class FXPinball : FXNode {

		[Header("FX Pinball"), Range(0, 16)]
		public float startDelay;

		[Header("Impact")]
		public FXNode	impactFX;

		[Header("Sounds")]
		public AudioClip[] hitSound;
		public AudioClip endSound;
		int lastHitSound = 0;

		[Header("Shake Config"), Range(0,2)]
		public float shakeDuration;
		[Range(.01f,1.0f)]
		public float timeMove = 1.0f;
		[Range(0,2)]
		public float shakeMagnitude = 1.0f;
		[Range(0,.5f)]
		public float waitTime = 0.1f;

		public override GameObject Spawn(SpawnMode mode, ActorInstance _parent, ActorInstance _target) {
			GameObject obj = base.Spawn(SpawnMode.ParentPosition, _parent, _target);
			if(_target == null) {
				Debug.LogWarningFormat("<b>Spawn FXPinball {0}</b>\nEstá marcado como proyectil, pero no hay objetivo", this.name);
				return null;
			}

			if(obj == null) {
				return null;
			}
			FXPinball fxNodeRef = obj.GetComponent<FXPinball>();
			// The coroutine runs on the clone, so its fields and its destruction belong to the
			// spawned object; this node is passed only as originData.
			fxNodeRef.StartCoroutine(fxNodeRef.iSpawnProyectiles(_target, _parent, this));

			return obj;
		}

		IEnumerator iSpawnProyectiles(ActorInstance _target, ActorInstance _parent, FXPinball originData) {
			yield return new WaitForSeconds(startDelay);

			List<ActorInstance> targetList = _target.GetTeamList(true);

			ActorScript myActor = _parent.actor;
			for(int i = 0; i < targetList.Count; i++) {
				ActorInstance target = targetList[i];
				if(target.IsDead()) {
					continue;
				}

				// This is read again on each pass, so every dash starts where the previous one
				// ended, not at the actor's home position.
				Vector3 originPosition = myActor.transform.position;
				Vector3 endPosition = myActor.GetAttackEndPoint(targetList[i]);

				// move forward
				float time = 0;
				while(time <= timeMove) {
					time += Time.deltaTime;

					// cstep can pass 1 on the last frame. Vector3.Lerp clamps it, and the position
					// is snapped to endPosition after the loop. With timeMove 0.5 at 60 frames per
					// second, a dash takes about 30 frames.
					float cstep = time / timeMove;

					myActor.transform.position = Vector3.Lerp(originPosition, endPosition, cstep);
					base.transform.position = myActor.transform.position;

					yield return null;
				}
				myActor.transform.position = endPosition;

				// Impact FX
				if(impactFX) {
					impactFX.Spawn(SpawnMode.ParentPositionKeepRotation, _parent, _target);
				}

				// Shake
				if(shakeDuration > 0.01f) {
					LevelCamera	cameraScript = Camera.main.GetComponent<LevelCamera>();
					if(cameraScript) {
						cameraScript.Shake(shakeDuration, shakeMagnitude);
					}
				}

				// sound
				App.PlaySound(Util.TryGetValue<AudioClip>(hitSound, lastHitSound));
				if((++lastHitSound) > hitSound.Length) {
					lastHitSound = 0;
				}

				parentActor.onDoAttack(this, target, (int)config.damageClass, 0, config.fatalityFX);
				
				yield return new WaitForSeconds(0.1f);

				// SLOW-DOWN
				Time.timeScale = 0.05f * App.gameTimeScale;
				yield return new WaitForSeconds(waitTime);

				Time.timeScale = 1.0f * App.gameTimeScale;
			}

			// Set again after the loop so time runs at the game's scale before the camera and the
			// actor are sent back.
			Time.timeScale = App.gameTimeScale;

			_parent.ShowPanoramic();
			_parent.FocusCameraUnsafe(waitTime);
			_parent.SetAnimTrigger("breakLoop");

			myActor.MoveToOrigin(0.3f);

			// sonido final de la cafurcha luz !
			App.PlaySound(endSound);

			Destroy(base.gameObject, 0.15f);
		}
	}
}
