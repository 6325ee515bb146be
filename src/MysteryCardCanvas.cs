/*
 * Full-screen reveal of a reward card. ShouldOpen is the entry point: it needs a "freeCard" key in
 * the server rewards, picks the first other reward, instantiates the prefab, fills in the art and
 * quantity, and reports an overlay open. The iShowMe coroutine then re-enables the animator after
 * a short delay. Close works only while the tap prompt is visible and the tutorial allows it, and
 * iClose then stops the particles, enables AutoDestroy and reports the overlay close.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using GameSparks.Core;
using Core.Class;
using Core.Class.Heroes;

public class MysteryCardCanvas : MonoBehaviour
{
	public Image cardSprite;
	public Text title;
	public GameObject tap;
	public Animator animator;
	public AutoDestroy autoDestroy;
	public GameObject Badge;
	public ParticleSystem[] particles;
	public Image tokenSprite;
	
	[Header("Audio")]
	public AudioClip audioStart;
	public AudioClip audioEnd;

	/// <summary>
	/// Loads ahead of use the same prefab path that ShouldOpen instantiates.
	/// </summary>
	public static void Preload()
	{
		VResources.Load<GameObject>("UI/Windows/MysteryCard/MysteryCard");    
	}

	/// <summary>
	/// Returns true only when the card was actually shown. Any exception thrown during setup is
	/// logged as a warning and reported as false, so callers can carry on.
	/// </summary>
	public static bool ShouldOpen(Core.ServerRewards serverRewards)
	{
		try
		{
			Core.RewardItem card = null;
			if (serverRewards == null || !serverRewards.FindKey("freeCard", out card))
				return false;

			System.GC.Collect();
			Core.RewardItem validReward = null;
			// Picks the first non-null reward whose key isn't "freeCard". For example, rewards
			// [freeCard, gold x500] give a gold card showing 500.
			foreach (Core.RewardItem item in serverRewards.rewards)
			{
				if(item == null){
					continue;
				}
				if (string.Compare(item.key, "freeCard") != 0)
				{
					validReward = item;
					break;
				}
			}
			
			if (validReward == null)
				return false;

			GameObject mysteryCanvasObj = UnityEngine.Object.Instantiate(VResources.Load<GameObject>("UI/Windows/MysteryCard/MysteryCard"));
			MysteryCardCanvas mysteryCanvas = mysteryCanvasObj.GetComponent<MysteryCardCanvas>();
			Canvas myCanvas = mysteryCanvasObj.GetComponent<Canvas>();
			
			mysteryCanvasObj.name = "Runtime - MysteryCardCanvas";
			myCanvas.worldCamera = UnityEngine.Camera.main;
			myCanvas.planeDistance = 2.75f;
			
			
			// Token rewards show their art on tokenSprite. The sub gets '_' turned into '.' to
			// index the hero list, "special" uses the token item sprite, and any other sub uses
			// the hero's blueprint sprite.
			if(validReward.key == "token")
			{
				if(mysteryCanvas.tokenSprite != null)
				{
					mysteryCanvas.tokenSprite.gameObject.SetActive(true);
					
					//sub = 	'special'		= special token
					HeroDefinition heroDef = Core.App.getHeroList()[validReward.sub.Replace('_','.') ];

					if(validReward.sub.CompareTo("special") == 0){
						mysteryCanvas.tokenSprite.sprite = Core.Util.getItemSprite(validReward.key,validReward.sub);
						mysteryCanvas.tokenSprite.gameObject.SetActive(true);
					}else if(heroDef != null){
						HeroBasicInfo hbi = new HeroBasicInfo(heroDef,false,0);
						mysteryCanvas.tokenSprite.sprite = Core.Util.getHeroSprite(hbi,"blueprint");
						mysteryCanvas.tokenSprite.gameObject.SetActive(true);
					}

					mysteryCanvas.cardSprite.sprite = Core.Util.getItemSprite(string.Empty,string.Empty);
				}
			}else{
				if(mysteryCanvas.tokenSprite != null)
				{
					mysteryCanvas.tokenSprite.gameObject.SetActive(false);
				}
				mysteryCanvas.cardSprite.sprite  = Core.Util.getItemCard(validReward.key, validReward.sub, 0);
			}

			// "N0" uses thousands separators and no decimals, so 1500 shows as "x 1,500" under an
			// en-US culture.
			mysteryCanvas.title.text = "x " + validReward.quantity.ToString("N0", Core.App.getCultureInfo());
			
			Core.Runner runner = Core.App.getNetworkManager().GetRunner();
			if (runner != null)
				runner.OnOverlayEvent("open", string.Empty);//Analytics OverlayEvent
			
			
			Animator anm = mysteryCanvasObj.GetComponent<Animator>();

			// The animator stays disabled while the canvas is set up, and iShowMe enables it 0.1 s
			// later together with the start sound and the badge. Time scale is set to 1 because
			// WaitForSeconds counts scaled time and would never finish at a time scale of 0.
			if (anm)
				anm.enabled = false;
			mysteryCanvas.Badge.SetActive(false);
			Core.App.SetTimeScale(1f);
			mysteryCanvasObj.SetActive(true);
			mysteryCanvas.StartCoroutine(mysteryCanvas.iShowMe(anm));
			return true;
		}
		catch (Exception e)
		{
			Debug.LogWarning("Error Opening MysteryCardCanvas:" + e.ToString());
		}
		
		return false;
		
		
	}

	private IEnumerator iShowMe(Animator anm)
	{


		yield return new WaitForSeconds(0.1f);
		anm.enabled = true;
		Core.App.PlaySound(audioStart, 0f);

		Badge.SetActive(true);

		yield break;
	}

	public void Close()
	{
		// Taps are ignored until the tap prompt is active, and also while the tutorial is waiting
		// for a different event.
		if (tap.activeInHierarchy)
		{
			if (!Core.App.getTutorialManager().expectedEvent(TutorialManager.Events.CloseNewHero))
				return;
			
			animator.SetTrigger("Exit");
			StartCoroutine(iClose(this));
		}
	}

	private IEnumerator iClose(MysteryCardCanvas newHeroCanvas)
	{
		// Particles are stopped and cleared 0.125 s after the exit trigger, and AutoDestroy is
		// enabled to remove the object. The overlay close is reported after another 0.125 s.
		yield return new WaitForSeconds(0.125f);
		foreach (ParticleSystem part in particles)
		{
			part.loop = false;
			part.Stop(true);
			part.Clear(true);
		}
		autoDestroy.enabled = true;
		Core.App.PlaySound(audioEnd, 0f);

		yield return new WaitForSeconds(0.125f);

		Core.Runner runner = Core.App.getNetworkManager().GetRunner();
		if (runner != null)
			runner.OnOverlayEvent("close","mysteryCard");//Analytics OverlayEvent
	}
}
