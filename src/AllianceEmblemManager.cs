/*
 * Controls the emblem picker dialog in two modes. When opened from creation, a click only moves
 * the local selection, which is handed back to allianceManager on Close. Otherwise a click sends a
 * clan update query and keeps the pick as pending until SyncUI makes it the selection. The emblem
 * grid is built once, on the first open, and is reused after that.
 */
using UnityEngine;
using Core;

//Controlador de logica del dialogo de emblemas
public class AllianceEmblemManager : MonoBehaviour
{

    public AllianceManager allianceManager;

    public Transform emblemsContent;
    public GameObject emblemTemplate;

    /// <summary>
    /// This is the value reported to allianceManager.ClosingEmblems. Outside creation it changes
    /// only in SyncUI.
    /// </summary>
    private int _emblemID;
    private bool _fromCreation;
    private bool emblemsInitialized;
    private EmblemScript emblemSelected;
    /// <summary>
    /// Holds the emblem sent in the last update query until SyncUI promotes it.
    /// </summary>
    private EmblemScript emblemSelectedTemp;

    //Llamado desde AllianceManager.
    public void OpenDialog(int emblemID, bool fromCreation)
    {
        _emblemID = emblemID;
        _fromCreation = fromCreation;
        gameObject.SetActive(true);
        FillEmblems();
    }

    #region Local methods
    private void FillEmblems()
    {
        // Later opens reuse the grid and only restore the highlight on emblemSelected. The
        // emblemID passed to those opens does not move it.
        if (emblemsInitialized)
        {
            if (emblemSelected)
                emblemSelected.Selected = true;

            return;
        }

        bool foundSelected = false;
        for (int i = 1; i <= Constants.EMBLEMS_LAST_INDEX; i++)
        {
            int index = i;
            GameObject emblemGO = Instantiate(emblemTemplate);
            EmblemScript emblem = emblemGO.GetComponent<EmblemScript>();
            emblemGO.GetComponent<ButtonEx>().onClick.AddListener(() => { SetEmblem(emblem); });

            emblem.Init(index);
            emblem.transform.SetParent(emblemsContent, false);

            // Only an id from 1 to EMBLEMS_LAST_INDEX matches, so an id of 0 opens with nothing
            // highlighted.
            if (!foundSelected && _emblemID > 0 && _emblemID == index)
            {
                emblem.Selected = true;
                emblemSelected = emblem;
                foundSelected = true;
            }
        }

        // The template is hidden only after every clone exists, so all the clones are created
        // active.
        emblemTemplate.SetActive(false);
        emblemsInitialized = true;
    }

    public void SetEmblem(EmblemScript emblem)
    {
        // Clicking the emblem already selected does nothing: no sound, no query, no analytics.
        if (emblemSelected != null && emblemSelected.emblemID == emblem.emblemID)
            return;

        App.PlayUI(AudioCommon.ui_generic_click);

        int id = emblem.emblemID;
        if (_fromCreation)
        {
            _emblemID = id;
            if (emblemSelected != null)
                emblemSelected.Selected = false;
            emblemSelected = emblem;
            emblemSelected.Selected = true;
        }
        else
        {
            emblemSelectedTemp = emblem;
            Analytics.newClanEmblem = emblem.emblemID;
            ClanManager.queryUpdateClan(ClanManager.clan.teamId, ClanManager.clan.teamName, emblem.emblemID, ClanManager.clan.extraData.info, ClanManager.clan.extraData.mode);
        }

        Analytics.Send_GuiInteraction(Analytics.paramGuiAction.change, "emblem-" + id);
    }

    public void SyncUI()
    {
        // The old highlight is cleared first. If nothing is pending, no emblem stays highlighted.
        if (emblemSelected != null)
            emblemSelected.Selected = false;

        // emblemSelectedTemp is not cleared, so a later call re-promotes the same emblem.
        if (emblemSelectedTemp != null)
        {
            emblemSelected = emblemSelectedTemp;
            emblemSelected.Selected = true;

            _emblemID = emblemSelected.emblemID;

            Analytics.Send_ClanEdit();
        }
    }
    #endregion Local methods

    public void Close(bool playUI = false)
    {
        if (playUI)
            App.PlayUI(AudioCommon.ui_back_click);

        // During edit mode this reports the last emblem confirmed by SyncUI, not a pick still
        // pending.
        allianceManager.ClosingEmblems(_emblemID);
        gameObject.SetActive(false);
    }
}
