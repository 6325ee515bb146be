/*
 * A floating XP panel that follows an actor's "HUD" node every physics step. While it is open, it
 * checks once per second how much XP the hero's training time would give. Open links it to one
 * actor at a time and starts that check. UpdateInfo restarts the check with new hero data, and
 * Close unlinks the actor and resets the states. When the projected XP passes the next threshold,
 * LevelUP switches to the level-up state and tells the gym manager, which ends the check loop.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Core;
using static Core.Class.GameConfig;
public class TrainOverlayXP : MonoBehaviour
{
    public GymManager gymManager;
    public ActorScript actorLink;
    public GameObject visibleObject;

    public Slider	xpSlider;
    public Text	levelText;
    public Text	xpText;

    public GameObject	lvlUpGO;
    public GameObject	maxLvlGO;
    public GameObject	xpGO;

    public Transform msgs;

    private Core.Class.Heroes.HeroBasicInfo heroInfo;

    private int level=0;
    public int Level {
        get {
            return level;
        }
        set {
            level = value;
            levelText.text = Core.App.T("level")+" " + level;
        }
    }

    private int xp=0;
    public int XP {
        get {
            return xp;
        }
        set {
            xp = value;			
            xpSlider.value	= xp;
            xpText.text		= xp+" %";		
        }
    }

    /// <summary>
    /// Setting true switches the panel to level-up, calls levelUPHero and plays the sound each time
    /// it is set. Setting false restores the XP view.
    /// </summary>
    private bool levelUP = false;
    public bool LevelUP {
        get
        {
            return levelUP;
        }
        set
        {
            levelUP = value;
            if(levelUP)
            {
                lvlUpGO.SetActive(true);
                maxLvlGO.SetActive(false);
                xpGO.SetActive(false);
                gymManager.levelUPHero(heroInfo.uid);
                Core.App.PlaySound(gymManager.lvlUpAudio);
            }
            else
            {
                lvlUpGO.SetActive(false);					
                xpGO.SetActive(true);
            }
        }
    }
    /// <summary>
    /// When true, shows the max-level object and hides level-up. Close resets it.
    /// </summary>
    private bool maxLvl = false;
    public bool MaxLvl
    {
        get
        {
            return maxLvl;
        }
        set
        {
            maxLvl = value;
            maxLvlGO.SetActive(maxLvl);
            if(maxLvl)
            {
                lvlUpGO.SetActive(false);					
            }
        }
    }
	
	/// <summary>
	/// The check is not restarted while the panel shows level-up or max level.
	/// </summary>
	public void OnEnable()
    {
		if(LevelUP || this.MaxLvl)
        {
			return;
		}
		StartCoroutine("iUpdateTraining");
	}
	
    public void OnDisable()
    {
		StopCoroutine("iUpdateTraining");
	}
	
    void Start () 
    {	
		if (visibleObject) {visibleObject.SetActive(false);}
	}
	
    public void Open(ActorScript actor, Core.Class.Heroes.HeroBasicInfo heroInfo)
    {
		if(actor == null) { return; }
		if(heroInfo == null) { return; }
		
		if(Core.App.getTutorialManager().isActive())
        {
			return;
		}

		if(TooltipReward.isOpen())
        {
			return;
		}
		
		// Only one actor can be linked at a time. A second Open is ignored until Close clears
		// actorLink.
		if(actorLink != null)
        {
			return;
		}
		
		actorLink = actor;
		
		if (visibleObject){visibleObject.SetActive(true);}
		
		if (actorLink)
        {
			Transform nodeHUD = actorLink.getNodeIfExist("HUD");
			// An actor without a "HUD" node closes the panel.
			if(nodeHUD == null)
            {
				Close();
				return;
			}
            Vector3 baseHUD = nodeHUD.position;
			transform.position = baseHUD;
			msgs.position = nodeHUD.position;
		}
        this.Level = heroInfo.level;		
        this.heroInfo = heroInfo;
		StartCoroutine("iUpdateTraining");
	}
	
	/// <summary>
	/// Keeps the panel on the HUD node. A missing node only skips that step, unlike in Open.
	/// </summary>
	public void FixedUpdate () 
    {
		if (actorLink)
        {
			Transform nodeHUD = actorLink.getNodeIfExist("HUD");
			if(nodeHUD == null)
            {
				return;
			}
            Vector3 baseHUD = nodeHUD.position;
			transform.position = baseHUD;
			msgs.position = nodeHUD.position;
		}
	}

    public void UpdateInfo(Core.Class.Heroes.HeroBasicInfo heroInfo)
    {
        if(heroInfo == null)
        {
            return;
        }

        this.Level = heroInfo.level;
        this.heroInfo = heroInfo;
        StopCoroutine("iUpdateTraining");
        StartCoroutine("iUpdateTraining");
    }

    /// <summary>
    /// Each pass asks the config for the XP that heroInfo.training would give at the hero's tier,
    /// level and xp. If the total passes nextXP, it sets LevelUP and exits. Otherwise it shows
    /// nextProgress as a percentage. The inputs change only when UpdateInfo swaps heroInfo.
    /// </summary>
    public IEnumerator iUpdateTraining()
	{
        yield return null;

        if (heroInfo == null)
        {
            yield break;
        }
        XPInfo xpInfo;
        int trainingTime = heroInfo.training;
        int xpGain;
		bool levelUp = false;
		while(!levelUp)
		{
            xpGain = Core.App.getGameConfigData().getXPTraining(trainingTime, heroInfo.tier, heroInfo.level, heroInfo.xp);
            xpInfo = Core.App.getGameConfigData().leveling.getInfo(heroInfo.tier, heroInfo.level, heroInfo.xp + xpGain);
			if(xpInfo.XP > xpInfo.nextXP)
			{
				levelUp = true;
				LevelUP = true;
			}
			else
			{
				LevelUP = false;
				XP = xpInfo.nextProgress;
			}
            yield return new WaitForSeconds(1.0f);
        }
	}
	
    public void Close()
    {
		if (visibleObject){visibleObject.SetActive(false);}
        actorLink = null;
        LevelUP = false;
        MaxLvl = false;
        StopCoroutine("iUpdateTraining");
    }
}
