/*
 * Shows a popup announcing a new arena rank or a season championship. Open fills the badge and
 * localized texts from the division number, reports quest and analytics events, and starts a
 * coroutine. That coroutine plays a sound, reveals the champion rays and finally shows the
 * tap-to-continue prompt. Close hides the popup so it can be opened again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Core;
using UnityEngine;
using UnityEngine.UI;

public class RankPopup : MonoBehaviour
{
    public Image icon;
    public Text header, label;

    public GameObject championGO,championRAYS;
    public GameObject tapContinueGO;

    public AudioClip soundFX;

    
    public void Open(bool isChampion, int divID = 0)
    {
        try {
            // Localization key and quest argument; for example, divID 3 gives seasonDivision3.
            string strDiv = "seasonDivision" + divID;
            icon.sprite = Util.getDivisionBadge(divID);
            label.text = App.T(strDiv);

            championRAYS.SetActive(false);
            if (isChampion)
            {
                header.text = App.T("seasonChampion");
                championGO.SetActive(true);
                gameObject.SetActive(true);
                
                App.getQuests().OnEvent("arenaTitle", strDiv, 1);
                // A champion also counts as promoted from the division below. divID 3 reports
                // arenaTitle for seasonDivision3 and arenaPromo for seasonDivision2, while divID 0
                // reports only the title.
                int prevChampion = divID - 1;
                if (prevChampion>=0)
                {
                    strDiv = "seasonDivision" + prevChampion;
                    App.getQuests().OnEvent("arenaPromo", strDiv, 1);
                }

            }
            else
            {
                header.text = App.T("seasonNewRank");
                championGO.SetActive(false);
                gameObject.SetActive(true);
                
                App.getQuests().OnEvent("arenaPromo", strDiv, 1);
            }


            tapContinueGO.SetActive(false);
            StartCoroutine(iShowTap(isChampion));

            Analytics.Send_LeagueCompleted(isChampion, divID);
        }
        catch (Exception ex)
        {
            // Any failure is only logged, and the steps after it, such as starting the tap prompt,
            // are skipped.
            Debug.LogWarning("ERROR OPEN RANKPOPUP:" + ex);    
        }
    }

    private IEnumerator iShowTap( bool isChampion)
    {
        yield return new WaitForSeconds(0.25f);
        App.PlayUI(soundFX);
        
        if (isChampion)
        {
            yield return new WaitForSeconds(0.15f);
            championRAYS.SetActive(true);  
        }
        
        // The prompt appears 2.05 seconds after opening, or 2.2 seconds for a champion.
        yield return new WaitForSeconds(1.8f);
        tapContinueGO.SetActive(true);
    }

    public void Close()
    {
        App.PlaySound(AudioCommon.sfx_shw_ui_close_click);
        gameObject.SetActive(false);
    }
}
