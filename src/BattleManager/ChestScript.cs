/*
 * Drives a reward chest that lands, celebrates and then ends the level. Start plays the fall sound
 * and schedules doGroundHit after delayHitGround. The ground-hit coroutine triggers the battle
 * manager's win animations, shakes the camera and plays two effects, then opens the chest 0.5 s
 * later unless a click opened it first. Opening fades the music, hides the second effect, waits
 * briefly and calls OnLevelFinished. Setup must run before the ground hit, or neither battle
 * manager call happens.
 */
using System.Collections;
using UnityEngine;

using Core;
using Core.GFX;

namespace BattleManager
{
	public class ChestScript : MonoBehaviour
	{
		[Header("Sounds")]
		public AudioClip soundFall;
		
		[HideInInspector]
		public LevelCamera levelCamera;
		
        [Header("Misc")]
		public Animator chestAnimator;
        public GFXAnimationManager animManager;

		[Range(0f, 2f)]
		public float delaySparks = 0.5f;

		[Range(1f, 99f)]
		public float openTimeOut = 5f;

		[Range(1f, 9f)]
		public float delayFinish = 5f;

		[Header("Camera Shake (Optional)")]
		[Range(0.05f, 2f)]
		public float shakeDuration = 0.175f;
		[Range(0.01f, 2f)]
		public float shakeMagnitude = 1f;

		[Header("Hit Ground")]
		[Range(0.01f, 2f)]
		public float delayHitGround = 0.5f;

		private bool isOpen;
		private bool isAtGround;

		private BattleManager battleManager;

	    private void Start()
		{
			isAtGround = false;
            isOpen = false;

			// Without both components the ground hit is never scheduled, so isAtGround stays false
			// and a click cannot open the chest either.
			if (animManager == null || chestAnimator == null)
			{
				Debug.LogWarning("<b>Chest</b>\nNo se han podido encontrar componentes necesarios.");
				return;
			}

            App.PlaySound(soundFall, 0f);
            Invoke ("doGroundHit", delayHitGround);
		}

		public void Setup(BattleManager bm)
		{
			battleManager = bm;
		}
		
		// Update is called once per frame
		private void Update()
		{
			// Clicks count only after landing and before opening. StartCoroutine runs iOpen up to
			// its first yield at once, so isOpen is already set and later clicks or the automatic
			// open cannot start it again.
			if (!isOpen && isAtGround)
			{
				if (Input.GetMouseButtonDown(0))
				{
					RaycastHit hit = new RaycastHit();
					if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, 1000f, 512))
					{
						GameObject go = hit.collider.gameObject;
						if (go)
						{
							StartCoroutine(iOpen());
						}
					}
				}
			}
		}

		public void doGroundHit()
		{
			StartCoroutine(iGroundHit());
		}
		
		private IEnumerator iGroundHit()
		{
            if (battleManager != null)
            {
				battleManager.DoWinAnimations();
            }

			isAtGround = true;
			if (levelCamera)
			{
				levelCamera.Shake(shakeDuration, shakeMagnitude);
			}

			if (animManager == null || chestAnimator == null)
			{
				yield break;
			}

			animManager.ShowFX(0);
			yield return new WaitForSeconds(delaySparks);
			animManager.ShowFX(1);

			yield return new WaitForSeconds(0.5f);

			if (!isOpen)
			{
				StartCoroutine(iOpen());
			}

			yield return null;
		}

		private IEnumerator iOpen()
		{
			delayFinish = 0.05f;

			isOpen = true;
			App.getMusicManager().FadeOut(0.01f);
			
			if (animManager)
			{
				animManager.HideFX(1);
			}

			// Yield Wait: delayFinish
			yield return new WaitForSeconds(delayFinish);

			if (battleManager != null)
			{
				battleManager.OnLevelFinished();
			}

			yield return null;
		}
	}
}
