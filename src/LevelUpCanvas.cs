/*
 * Shows a level-up popup. Open loads the prefab, instantiates it under a fixed name and binds it
 * to the main camera. It then fills in the energy, gem and gold bonuses from the player leveling
 * config, the new level and an optional unlock message. The network runner, when present, is told
 * when the overlay opens and closes. Close fires the exit trigger and enables AutoDestroy to
 * remove the object, and FindAndClose finds the instance by its fixed name.
 */
using Core;
using Core.GFX;
using Core.UI.Windows.victory;
using Core.Network;
using UnityEngine;
using UnityEngine.UI;

public class LevelUpCanvas : MonoBehaviour
{
    #region members
    [Header("Text UI")]
    public Text textMaxEnergy;
    public Text textGems;
    public Text textGold;
    public Text textLevel;
    public Text unlocked;
    public GameObject tab;
    public AutoDestroy autoDestroyer;
    Animator animator;


    #endregion

    #region methods

    /// <summary>
    /// Loads ahead of time the same resource path that Open uses.
    /// </summary>
    public static void Preload()
    {
        VResources.Load<GameObject>("UI/Windows/LevelUp/LevelUpCanvas");
    }

    void Awake()
    {
        this.animator = GetComponent<Animator>();
    }

    public static void Open(int level)
    {
        GameObject prefab = VResources.Load<GameObject>("UI/Windows/LevelUp/LevelUpCanvas");
        GameObject go = Instantiate<GameObject>(prefab);
        LevelUpCanvas canvas = go.GetComponent<LevelUpCanvas>();
        Canvas cv = go.GetComponent<Canvas>();

        // FindAndClose looks the popup up by this exact name, so the two must match.
        go.name = "Runtime - LevelUp";
        cv.worldCamera = Camera.main;
        cv.planeDistance = 4f;

        //ponemos los textos
        try
        {
            canvas.textMaxEnergy.text = "MAX + " + App.getGameConfigData().playerLeveling.incEnergy.ToString();
            canvas.textGems.text = "+ " + App.getGameConfigData().playerLeveling.gems.ToString();
            canvas.textGold.text = "+ " + App.getGameConfigData().playerLeveling.gold.ToString("N0", App.getCultureInfo());
            canvas.textLevel.text = level.ToString();

            canvas.SetUnlockedText(level);
        }
        catch (System.Exception err)
        {
            Debug.LogWarning("<b>LevelUpCanvas ERROR!</b>\n" + err.ToString());
        }

        go.SetActive(true);

        Runner runner = App.getNetworkManager().GetRunner();
        if (runner != null) runner.OnOverlayEvent("open", "lvlUp");
    }

    private void SetUnlockedText(int level)
    {
        string unlockedText = string.Empty;

        unlockedText = App.T("lvlUp-" + level);

        // An empty translation, or one that starts with '[', hides the unlock line instead of
        // showing it.
        if(string.IsNullOrEmpty(unlockedText) || unlockedText.StartsWith("["))
            unlocked.gameObject.SetActive(false);
        else             
            unlocked.text = unlockedText;
    }

    public void Close ()
    {
        // This acts once: after the first call autoDestroyer is enabled and later calls do
        // nothing. It also does nothing while tab is inactive.
        if (tab.activeInHierarchy && !this.autoDestroyer.enabled)
        {
            if (this.animator)
            {
                this.animator.SetTrigger("exit");
            }

            NetworkManager network = App.getNetworkManager();
            if (network)
            {
                Runner runner = network.GetRunner();
                if (runner) runner.OnOverlayEvent("close", "lvlUp");
            }

            this.autoDestroyer.enabled = true; //Auto-Destroy by animation
        }
    }

    /// <summary>
    /// Este método busca el gameObject que coontiene este componente y ejecuta el método CLOSE
    /// EN caso de no encotnrarlo, no hace nada!
    /// </summary>
    internal static void FindAndClose()
    {
        GameObject obj = GameObject.Find("Runtime - LevelUp");
        if (obj)
        {
            LevelUpCanvas scr = obj.GetComponent<LevelUpCanvas>();
            if (scr)
            {
                scr.Close();
            }
        }
    }

    #endregion
}
