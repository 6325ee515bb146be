/*
 * Animates a hero's XP bar after a battle. Setup stores level, tier, current XP and gained XP,
 * then starts a coroutine that adds the gain one frame at a time in counterSteps equal slices plus
 * a final remainder. After each slice the leveling table from the game config recomputes progress.
 * While XP is above the current level's requirement, the level rises, the overflow carries over,
 * and a flash and the level-up effect are shown. UpdateProgress writes the slider, percent text
 * and level label, and shows MAX when no further level exists.
 */
using static Core.Class.GameConfig;
using Core.GFX;
using Core;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class HeroTemplate : MonoBehaviour
{
    #region members
    [Header("References")]
    public Image Icon;
    public Text LevelText;
    public Text LevelInfo;
    public Slider LevelSlider;
    public GFXNode levelUpFX;
    public AudioClip soundProgress;

    int XP;
    int addXP;
    int Level = 1;
    int Tier = 1;

    [Range(10, 500)]
    public int counterSteps = 50;

    /// <summary>
    /// Makes the level text turn green only on the first level gained by this counter.
    /// </summary>
    bool leveledUp;
    #endregion
    #region methods
    void Start()
    {
        if (Icon == null || LevelText == null || LevelInfo == null || LevelSlider == null || levelUpFX == null)
        {
            Debug.LogWarning("<b>HeroTemplate</b>\nNo se ha establecido todas las referencias.");
        }

        if(levelUpFX != null)
            levelUpFX.gameObject.SetActive(false);
    }

    public void Setup(int _Level, int _Tier, int _XP, int _addXP, float _delayCounter, bool xpBoostActive = false)
    {
        Level = _Level;
        Tier = _Tier;
        XP = _XP;
        addXP = _addXP;
        if (xpBoostActive)
        {
            LevelInfo.color = new Color(1, 1, 0);
        }
        // The counter waits 0.75 s plus this delay before its first step.
        StartCoroutine(iXPCounter(_delayCounter));
    }

    IEnumerator iXPCounter(float _delayCounter)
    {
        
        Leveling lgc = App.getGameConfigData().leveling;
        XPInfo info = lgc.getInfo(Tier, Level, XP);

        UpdateProgress(info);

        // Pasos para incrementar XP
        int stepXP = addXP / counterSteps;
        // Example: with addXP 1234 and counterSteps 50, stepXP is 24 and remainingXP is 1234 −
        // 1200 = 34. The loop runs 51 times, 50 steps of 24 and a last step of 34, adding exactly
        // 1234.
        int remainingXP = addXP - (stepXP * counterSteps);

        yield return new WaitForSeconds(0.75f);

        //Colores de los flashes
        Color normalColor = new Color(0.1f, 0.1f, 0.1f, 1.0f);
        Color flashColor = new Color(0.3f, 0.3f, 0.3f, 1.0f);
        float delaySound = 1;

        // A delay of 0.01 s or less is treated as none.
        if (_delayCounter > 0.01f)
        {
            yield return new WaitForSeconds(_delayCounter);
        }

        for (int i = 0; i <= counterSteps; i++)
        {
            // Calcular de XP a incrementar
            if (i == counterSteps)
            {
                XP += remainingXP;
            }
            else
            {
                XP += stepXP;
            }

            info = lgc.getInfo(Tier, Level, XP, ref info);


            // When nextXP is not positive, as at max level, the sound and level checks are
            // skipped, although XP still accumulates.
            if (info.nextXP > 0)
            {

                // delaySound grows only in the steps before the last ten, so the progress sound
                // stops near the end. It starts at 1, so the first step plays at once.
                if (i<counterSteps - 10)
                {
                    delaySound += Time.deltaTime;
                }
                if(delaySound > 0.35f)
                {                    
                    App.PlaySound(soundProgress);
                    delaySound = 0;
                }
                
            
                //While to add more than one level in a row
                while (info.XP>info.nextXP)
                {
                    Level ++;
                    XP = info.XP - info.nextXP;
                    info = lgc.getInfo(Tier, Level, XP, ref info);

                    if (levelUpFX != null)
                    {
                        levelUpFX.gameObject.SetActive(true);
                    }
                    
                    //Flash
                    StartCoroutine(iFlash(Icon, flashColor, normalColor, 0.02f));
                
                    if (info.nextXP == -1)
                    {
                        //MAX
                        break;
                    }
                    else
                    {
                        if (!leveledUp)
                        {
                            LevelText.color = new Color(0.1f, 1f, 0.06f);
                            leveledUp = true;
                        }
                        // Yields one frame between consecutive level-ups so each one is seen.
                        yield return null;
                    }
                }
            }

            // The UI refreshes once per step, after all the level-ups of that step.
            UpdateProgress(info);
            
            yield return null;
        }
    }

    IEnumerator iFlash(Image Icon, Color flashColor, Color normalColor, float timeStep)
    {
        //Encender a color luz
        Icon.color = flashColor;

        float t = 0;
        // With timeStep 0.02 the fade takes about 51 frames, so its length depends on the frame
        // rate.
        while (t <= 1)
        {
            Icon.color = Color.Lerp(flashColor, normalColor, t);
            t += timeStep;
            yield return null;
        }

        //volver a color original
        Icon.color = normalColor;
        yield break;
    }

    void UpdateProgress(XPInfo info)
    {
        //Update UI
        if (info.nextXP > 0)
        {
            LevelSlider.value = info.nextProgress;
            LevelInfo.text = string.Format("{0} %", info.nextProgress);
        }
        else
        {
            // The max branch writes 100, the same scale as nextProgress, which is printed as a
            // percentage.
            LevelSlider.value = 100;
            LevelInfo.text = "MAX";
        }

        LevelText.text = string.Format("{0} {1}", App.T("level"), info.level);
    }
    #endregion
}
