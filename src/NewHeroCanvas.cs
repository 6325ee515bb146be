/*
 * Shows the new-hero popup. Open preloads assets, instantiates the canvas, and sets the hero
 * sprite, translated name and one star per tier, silver when the hero is basic. It then reports
 * the overlay to the network runner and starts iShowMe. The root Animator is disabled before
 * activation and re-enabled 0.1 s later, together with the start sound and the badge. Close waits
 * until the tutorial accepts the CloseNewHero event, then fires the exit animation, and iClose
 * stops the particles, enables AutoDestroy and reports the close.
 */
using Core.Class.Heroes;
using Core.Network;
using UnityEngine;
using UnityEngine.UI;
using Core;
using Core.GFX;
using Core.UI.Windows.victory;
using System.Collections;

public class NewHeroCanvas : MonoBehaviour
{
    #region members

    public Image heroSprite;
    public Transform starsContent;
    public Text title;
    public GameObject tap;
    public Animator animator;
    public AutoDestroy autoDestroy;
    public GameObject Badge;
    public ParticleSystem[] particles;

    [Header("Audio")]
    public AudioClip audioStart;
    public AudioClip audioEnd;

    #endregion

    #region methods

    public static void Preload()
    {
        VResources.Load<GameObject>("UI/Windows/NewHero/NewHeroCanvas");
        VResources.Load<GameObject>("UI/Windows/NewHero/NewHeroStar");
        VResources.Load<Sprite>("UI/SilverStar");
    }

    public static void Open(string heroKey)
    {
        Preload();

        GameObject prefab = VResources.Load<GameObject>("UI/Windows/NewHero/NewHeroCanvas");
        GameObject go = Instantiate<GameObject>(prefab);
        NewHeroCanvas script = go.GetComponent<NewHeroCanvas>();
        Canvas canvas = go.GetComponent<Canvas>();

        go.name = "Runtime - NewHeroCanvas";        
        canvas.worldCamera = Camera.main;

        var heroInfo = new HeroBasicInfo(App.getHeroList()[heroKey]);
        script.heroSprite.sprite = Util.getHeroSprite(heroInfo);
        script.title.text = App.T(heroInfo.name);
        script.InitStars(heroInfo);

        Runner runner = App.getNetworkManager().GetRunner();
        if (runner != null) runner.OnOverlayEvent("open", "newHero");

        // The Animator and Badge stay off for the first 0.1 s; iShowMe receives this same Animator
        // and turns both on.
        Animator aniScr = go.GetComponent<Animator>();
        if (aniScr)
        {
            aniScr.enabled = false;
        }

        script.Badge.SetActive(false);
        go.SetActive(true);

        script.StartCoroutine(script.iShowMe(aniScr));
    }

    IEnumerator iShowMe(Animator anm)
    {
        yield return new WaitForSeconds(0.1f);
        anm.enabled = true;
        App.PlaySound(audioStart);

        Badge.SetActive(true);
    }

    private void InitStars(HeroBasicInfo heroInfo)
    {
        string starPreloadKey = "UI/Windows/NewHero/NewHeroStar";
        GameObject prefab = VResources.Load<GameObject>(starPreloadKey);
        Sprite starSilver = VResources.Load<Sprite>("UI/SilverStar");

        // One star is added per tier, so tier 0 gives no stars.
        for (int i = 0; i < heroInfo.tier; i++) {
            GameObject star = Instantiate<GameObject>(prefab);
            if (heroInfo.basic) star.GetComponent<Image>().sprite = starSilver;
            star.transform.SetParent(starsContent.transform, false);
        }
    }

    public void Close()
    {        
        // Close is ignored while tap is inactive.
        if (tap.activeInHierarchy == true)
        {
            //Check tutorial ready to hide it
            if (!App.getTutorialManager().expectedEvent(TutorialManager.Events.CloseNewHero))
                return;

            // This is reached only when the tutorial manager expects CloseNewHero; otherwise the
            // popup stays open.
            animator.SetTrigger("Exit");
            StartCoroutine(iClose(this));
        }
    }

    IEnumerator iClose(NewHeroCanvas newHeroCanvas)
    {
        yield return new WaitForSeconds(0.125f);

        foreach (ParticleSystem p in particles)
        {
            p.loop = false;
            // Stop(true) and Clear(true) include child systems, so the emitted particles vanish at
            // once instead of finishing their lifetime.
            p.Stop(true);
            p.Clear(true);
        }

        autoDestroy.enabled = true;
        App.PlaySound(audioEnd);

        yield return new WaitForSeconds(0.125f);


        // The close event is sent 0.25 s after Close, whereas the open event is sent right away in
        // Open.
        Runner r = App.getNetworkManager().GetRunner();
        if (r != null) r.OnOverlayEvent("close", "newHero");
    }
    #endregion
}
