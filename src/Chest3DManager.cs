/*
 * Plays the chest-opening sequence. The static Open instantiates the chest prefab under a parent,
 * stores the rewards and the currency flag in static fields and, for non-common chests, swaps the
 * mesh and texture by type and level. The instance's Start coroutine then reads those statics. It
 * plays the open sound, shows each valid reward one tooltip at a time with click animations,
 * cycling sounds and tutorial hooks, and waits until each tooltip is gone. It then plays the exit
 * animation, hides the parent, sends the runner "close chest3D" and destroys itself. A later Open
 * replaces the static list that a running sequence reads.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Core;

public class Chest3DManager : MonoBehaviour
{
    private GameObject prefabTooltipReward;
    public Animator anim;

    //RECOMPENSAS
    private static List<RewardItem> _rewards;
    /// <summary>
    /// Together with _rewards, this is set in Open right after instantiation. That still comes
    /// before Start, which Unity calls later, while Awake has already run.
    /// </summary>
    private static bool _showCurrencies;
    public List<AudioClip> soundRewardsList;


    public AudioClip soundChestOpen;
    public GameObject clickParticle;

    [RangeAttribute(0, 5)]
    public float chestPremiumDelay;

    [RangeAttribute(0, 5)]
    public float chestCloseDelay;

    [HeaderAttribute("Meshes")]
    public MeshFilter chestMainMesh;
    public MeshRenderer chestMainMeshRenderer;
    public SkinnedMeshRenderer chestCover;

    public static void Open(Transform parent, List<RewardItem> rewards, int chestLvl = 1, string type = "common", bool showCurrencies = false)
    {
        GameObject myChest = null;
        myChest = (GameObject)Instantiate(VResources.Load<GameObject>("Chests/Cofre"));
        if (myChest == null)
        {
            return;
        }

        myChest.name = "Runtime - Chest3D";
        myChest.transform.SetParent(parent, false);

        _rewards = rewards;
        _showCurrencies = showCurrencies;

        // Common chests keep the prefab's own mesh and texture.
        if (type.CompareTo("common") == 0)
        {
            return;
        }

        int iChestLvl = 1;
        if (chestLvl > 0)
        {
            iChestLvl = chestLvl;
        }

        Chest3DManager cchest = myChest.GetComponent<Chest3DManager>();
        if (cchest == null)
        {
            Destroy(myChest);
            return;
        }

        Texture2D chestTex = null;
        string chestMesh = "Cofre_S";
        bool IsLevelExtra = false;

        // Alliance levels 1 to 5 grow from small to large, and arena levels 0 to 3 go from large
        // to small. Alliance level 0, out-of-range levels and unknown types leave chestTex null
        // and the mesh name "Cofre_S".
        switch (type)
        {
            case "alliance":
                switch (chestLvl)
                {
                    case 0:
                        break;

                    case 1:
                        chestTex = VResources.Load<Texture2D>("Chests/Cofre_S");
                        break;

                    case 2:
                        chestTex = VResources.Load<Texture2D>("Chests/Cofre_S2");
                        break;

                    case 3:
                        chestTex = VResources.Load<Texture2D>("Chests/Cofre_M");
                        chestMesh = "Cofre_M";
                        break;

                    case 4:
                        chestTex = VResources.Load<Texture2D>("Chests/Cofre_M2");
                        chestMesh = "Cofre_M";
                        break;

                    case 5:
                        chestTex = VResources.Load<Texture2D>("Chests/Cofre_L");
                        chestMesh = "Cofre_L";
                        IsLevelExtra = true;
                        break;

                    default:
                        break;
                }
                break;

            case "arena":
                switch (chestLvl)
                {
                    case 0:
                        chestTex = VResources.Load<Texture2D>("Chests/Cofre_L3");
                        chestMesh = "Cofre_L";
                        IsLevelExtra = true;
                        break;

                    case 1:
                        chestTex = VResources.Load<Texture2D>("Chests/Cofre_M3");
                        chestMesh = "Cofre_M";
                        break;

                    case 2:
                        chestTex = VResources.Load<Texture2D>("Chests/Cofre_SL3");
                        chestMesh = "Cofre_SL";
                        break;

                    case 3:
                        chestTex = VResources.Load<Texture2D>("Chests/Cofre_S3");
                        chestMesh = "Cofre_S";
                        break;

                    default:
                        break;
                }

                break;

            default:
                break;

        }

        // Loads every mesh at that path and picks them by name prefix; when none matches, the
        // prefab's meshes stay.
        Mesh[] chestMeshes = Resources.LoadAll<Mesh>("Chests/" + chestMesh);
        foreach (Mesh meshChest in chestMeshes)
        {
            if (meshChest.name.StartsWith("Cofre"))
            {
                cchest.chestMainMesh.mesh = meshChest;
            }
            else if (meshChest.name.StartsWith("Tapa"))
            {
                cchest.chestCover.sharedMesh = meshChest;
            }
        }

        // A null chestTex, from an unmatched case, is assigned as is to both renderers.
        cchest.chestMainMeshRenderer.material.mainTexture = chestTex;
        cchest.chestCover.materials[0].mainTexture = chestTex;

        if (IsLevelExtra == true)
        {
            Material chestMaterial = Resources.Load<Material>("Chests/Materials/Cofre_L_Extra");
            // Renderer.materials returns a copy, so the changed array must be assigned back; the
            // cover needs at least two material slots.
            Material[] materialsArray = cchest.chestCover.materials;
            materialsArray[1] = chestMaterial;
            cchest.chestCover.materials = materialsArray;
        }
    }

    public void Awake()
    {
        // The tooltip prefab is loaded once per chest and instantiated for every shown reward.
        prefabTooltipReward = VResources.Load<GameObject>("RewardCanvas");
        clickParticle.SetActive(false);
    }

    public void Start()
    {
        StartCoroutine(iOpenChest3D());
    }

    public IEnumerator iOpenChest3D()
    {
        // The opening pauses use real time, while the per-reward waits below are scaled by
        // Time.timeScale.
        yield return new WaitForSecondsRealtime(0.4f);

        App.PlaySound(soundChestOpen);

        yield return new WaitForSecondsRealtime(0.1f);

        int numOpen = 0;
        int soundID = 0;
        for (int i = 0; i < _rewards.Count; i++)
        {
            yield return 0;

            RewardItem myReward = _rewards[i];

            if (myReward == null)
            {
                continue;
            }

            // Null rewards and those Util.isValidReward rejects are skipped with no animation or
            // sound.
            if (!Util.isValidReward(myReward, _showCurrencies))
            {
                continue;
            }

            // The first shown reward gets no click animation. Later premium rewards play
            // "ClickPremium" and wait chestPremiumDelay before the particle; other rewards play
            // "ClickAnim" and show the particle at once.
            if (numOpen > 0)
            {
                if (myReward.isPremium())
                {
                    if (anim != null)
                    {
                        anim.Play("ClickPremium", -1, 0);
                    }

                    yield return new WaitForSeconds(chestPremiumDelay);
                    clickParticle.SetActive(true);
                }
                else
                {
                    if (anim != null)
                    {
                        anim.Play("ClickAnim", -1, 0);
                    }

                    clickParticle.SetActive(true);
                }
            }

            GameObject newToolTipReward = (GameObject)Instantiate(prefabTooltipReward);
            if (newToolTipReward != null)
            {
                yield return new WaitForSeconds(0.25f);

                Canvas cv = newToolTipReward.GetComponent<Canvas>();
                if (cv != null)
                {
                    cv.worldCamera = Camera.main;
                }

                // The wait loop below searches for this name.
                newToolTipReward.name = "TMP-CanvasToolTipReward";

                TooltipReward script = newToolTipReward.GetComponent<TooltipReward>();
                if (script == null)
                {
                    // Without a TooltipReward, the reward is not counted and the dismissal wait is
                    // skipped.
                    continue;
                }
                script.data = myReward;
                script.Preload();

                // Sounds cycle through the list; with three clips, successive rewards play clips
                // 0, 1, 2, 0, and so on.
                App.PlaySound(Util.TryGetValue(soundRewardsList, soundID++));

                if (soundID >= soundRewardsList.Count)
                {
                    soundID = 0;
                }

                //Truco
                newToolTipReward.SetActive(false);
                yield return new WaitForSeconds(0.1f);
                newToolTipReward.SetActive(true);
                numOpen++;

                // Each of the two tutorial steps shows its message when its specific hero reward
                // appears.
                if (App.getTutorialManager().TutorialStepInProgress(TutorialManager.MainSteps.BasicHero)
                    && myReward.key.CompareTo("hero") == 0
                    && myReward.sub.CompareTo("perro1.red") == 0
                    )
                {
                    App.getTutorialManager().showMsg();
                }

                if (App.getTutorialManager().TutorialStepInProgress(TutorialManager.MainSteps.BackToBattleConfirm)
                    && myReward.key.CompareTo("hero") == 0
                    && myReward.sub.CompareTo("bowman.blue") == 0
                    )
                {
                    App.getTutorialManager().showMsg();
                }

                // Polls every 0.25 seconds until no object with the tooltip's name exists, so the
                // next reward waits for this one to be dismissed.
                while (true)
                {
                    GameObject found = GameObject.Find("TMP-CanvasToolTipReward");
                    if (found != null)
                    {
                        yield return new WaitForSeconds(0.25f);
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        if (anim != null)
        {
            anim.Play("ExitAnim");
        }

        yield return new WaitForSecondsRealtime(chestCloseDelay);

        // Deactivating the parent makes this object inactive, but no yield follows, so the runner
        // call and Destroy still run in this step.
        transform.parent.gameObject.SetActive(false);

        Runner myRunner = App.getNetworkManager().GetRunner();
        if (myRunner)
        {
            myRunner.OnOverlayEvent("close", "chest3D");
        }

        Destroy(gameObject);
    }

    public void Click()
    {

    }
}
