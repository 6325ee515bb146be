/*
 * Shows one tower floor. Init titles it, looks up its mission, spawns one enemy item per enemy and
 * sets their HP from the player's current tower floor. lightsON and lightsOFF switch the floor's
 * highlight, and Reset clears the spawned enemies.
 */
using UnityEngine;
using UnityEngine.UI;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using Core;
using Core.Class.Chapters;


public class TowerFloor : MonoBehaviour
{

    public Image floorON;

    public Transform enemiesContent;

    public Text floorTitle;

    public Animator animator;

    public Animator animatorAzotea;

    public GameObject particle;

    [HideInInspector]
    public ChapterMission floorDef = null;


    public bool IsRooftop { get; set; }

    public void Init(HeroSelectedItem enemyTemplate, Assets.Core.Class.Tower.Tower.Data tower, int floor)
    {
        // Floors are zero-based, so floor 0 is titled "Floor 1".
        floorTitle.text = App.T("floor") + " " + (floor + 1);

        floorDef = tower.floors.TryGetValue(floor);
        if (floorDef == null)
            return;

        if (floorDef.enemies == null)
            return;


        // With 5 floors, only floor 4 counts as the rooftop.
        IsRooftop = (floor >= tower.floors.Count-1);

        // For example, floor 3 gets the key "tower-3".
        floorDef.SetKey("tower-" + floor);


        // Init heroes
        var heroesHP = tower.enemies;
        
        for (int k = 0; k < floorDef.enemies.Length; k++)
        {
            HeroSelectedItem enemy = Instantiate(enemyTemplate);

            enemy.gameObject.SetActive(true);
            enemy.Init(floorDef.enemies[k]);
            enemy.transform.SetParent( enemiesContent,  false);

            // Floors below the current one show HP 0, and floors above it keep their default HP.
            // On the current floor, HP starts at 100 and a saved record overrides it, rounded up,
            // so 42.3 becomes 43.
            if (floor < tower.floor)
            {
                // all heroes disabled .. only can see them
                enemy.HP = 0;
            }
            else if (floor == tower.floor)
            {
                enemy.HP = 100;

                var h = heroesHP.TryGetValue(k);

                if (h != null)
                {
                    // default
                    enemy.HP = Mathf.CeilToInt(heroesHP[k].hp);
                }

                if (!App.getSaveGame().isTowerOpen())
                {
                    // While the tower is closed, current-floor enemies stay disabled until
                    // lightsON re-enables them.
                    enemy.Disabled = true;
                }
            }
        }
    }


    public void Reset()
    {
        lightsOFF();

        foreach (Transform t in enemiesContent)
        {
            // Only active children are destroyed, and inactive ones survive.
            if ( t.gameObject.activeInHierarchy)
                Destroy(t.gameObject);
        }
    }


    /// <summary>
    /// Does nothing once the tower is complete or closed.
    /// </summary>
    public void lightsON(bool animated = true)
    {
        // tower complete or closed.. ignore
        if (App.getTower().isTowerComplete() || !App.getSaveGame().isTowerOpen())
            return;

        if (animator)
            animator.enabled = animated;

        floorON.gameObject.SetActive(true);


        if (animatorAzotea)
            animatorAzotea.enabled = true;


        foreach (Transform t in enemiesContent)
        {
            HeroSelectedItem hero = t.GetComponent<HeroSelectedItem>();

            if (hero)
            {
                hero.Disabled = false;
            }
        }
    }


    public void lightsOFF()
    {
        floorON.gameObject.SetActive(false);
    }
}
