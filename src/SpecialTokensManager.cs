/*
 * Runs the special-token hero creation panel. On enable it asks the server for special creations
 * when the save holds none; otherwise it fills the panel from the current special-token data. The
 * first successful UpdateInfo builds one CharacterMenuItem per offered hero plus the cost label.
 * Every call refreshes the token count and starts a once-a-second countdown to the offer's end
 * time. CreateHero checks the tutorial, the token balance and free hero slots before sending a
 * claimHero event and hiding the creation screens. The hero-info and help modals hide the creation
 * back button while open, and Close removes them one at a time.
 */
using UnityEngine;
using System.Collections;
using Core;
using UnityEngine.UI;
using System.Collections.Generic;
using Core.Class.SaveGame;

public class SpecialTokensManager : MonoBehaviour {
    public CreationManager creationManager;
    public CharacterInfoModal heroInfoModal;
    public InfoModal infoModal;

    public GameObject help;

    public CharacterMenuItem template;
    public Transform heroContent;

    public Text timer;
    public Text creationCost;

    public GameObject panelInfo;
    public GameObject panelDisabled;

    private bool active;
    public bool Active {
        get { return active; }
        set { active = value; }
    }
    private bool disabled;

    public bool Disabled {
        get { return disabled; }
        set {
            disabled = value;
            this.panelInfo.SetActive(!disabled);
            this.panelDisabled.SetActive(disabled);
        }
    }

    public GameObject specialCreationDisabled;

    public Text tokensAmountText;

    private int specialTokens;
    /// <summary>
    /// Example: 80 tokens against a special cost of 100 shows the specialCreationDisabled overlay.
    /// N0 formats the number with group separators from the app's culture.
    /// </summary>
    public int SpecialTokens {
        get { return specialTokens; }
        set {
            specialTokens = value;
            this.tokensAmountText.text = App.T("youHave") + ": <color=#17D003FF>" + specialTokens.ToString("N0", App.getCultureInfo()) + "</color>";
            this.specialCreationDisabled.SetActive(this.specialTokens < App.getGameConfigData().creationTokens.getSpecialCost());
        }
    }

    public void Awake() {
        this.template.gameObject.SetActive(false);
    }


    public void OnEnable() {
        List<Core.Class.SaveGame.SpecialTokens> tokens = App.getSaveGame().getAllSpecialTokens();
        if (tokens == null) {
            // Only sends the query; nothing in this branch fills the panel.
            App.getNetworkManager().queryEvent("getSpecialCreations", null, string.Empty, 0);
        } else {
            this.UpdateInfo(App.getSaveGame().getCurrentSpecialTokens());
        }
    }

    private SpecialTokens _specialTokensCreation;

    private bool _initialized;

    public void UpdateInfo(SpecialTokens specialCreations) {
        // Missing data or a missing hero list shows the disabled panel and leaves the token count
        // and timer untouched.
        if (specialCreations == null) {
            this.Disabled = true;
            return;
        }
        if (specialCreations.heroes == null) {
            this.Disabled = true;
            return;
        }
        this.active = true;
        this.SpecialTokens = App.getSaveGame().getSpecialTokens();
        // Heroes and cost are built only once. Later calls only refresh the count and start
        // another countdown, and they keep the first call's data for the end time.
        if (!_initialized) {
            this.Disabled = false;
            this._specialTokensCreation = specialCreations;

            foreach (var hero in specialCreations.heroes) {
                CharacterMenuItem heroItem = GameObject.Instantiate(template);
                heroItem.gameObject.SetActive(true);
                heroItem.transform.SetParent(this.heroContent, false);
                heroItem.Init(hero);
                // heroItem is declared inside the loop, so each listener opens its own hero.
                heroItem.button.onClick.AddListener(() => {
                    this.OnClickHero(heroItem);
                });
            }
            this.creationCost.text = App.getGameConfigData().creationTokens.getSpecialCost().ToString("N0", App.getCultureInfo());
            _initialized = true;
        }
        StartCoroutine(this.iUpdateTimer());
    }

    public void CreateHero() {
        if (!App.getTutorialManager().expectedEvent(TutorialManager.Events.CreationXToken)) {
            return;
        }
        Analytics.Send_GuiInteraction(Analytics.paramGuiAction.buy, "create");

        var creationInfo = this.creationManager.GetSpecialCreationInfo();

        // This check runs before the slot check, so a player short of tokens sees the recharge
        // message even when slots are full.
        if (creationInfo.amount < creationInfo.tokensNeeded) {
            App.ShowModalPanel(App.T("error"), App.T("rechargeSpecialTokens"), App.T("ok"), ModalPanelManager.Avatar.COLONELERROR, "token_" + creationInfo.key);
            return;
        }

        // The count includes the hero about to be made. With 10 slots, 9 owned heroes give 10 and
        // creation goes ahead; 10 owned give 11 and open the slot expansion instead.
        int heroes = App.getSaveGame().getHeroesCount() + 1;
        int slots = App.getSaveGame().getHeroSlots();

        if (heroes <= slots) {
            App.PlayUI(AudioCommon.ui_spend_click);

            // Booleans are sent as 0 or 1 integers.
            int tutorial = App.getTutorialManager().isActive() ? 1 : 0;
            int free = creationInfo.free ? 1 : 0;

            Dictionary<string, object> eventData = new Dictionary<string, object>();
            eventData.Add("source", creationInfo.key);
            eventData.Add("currency", creationInfo.currency);
            eventData.Add("tutorial", tutorial);
            eventData.Add("free", free);

            int multiple = creationInfo.multiple ? 1 : 0;
            eventData.Add("multiple", multiple);

            System.GC.Collect();
            App.getNetworkManager().queryEvent("claimHero", eventData, string.Empty, 2);
            this.gameObject.SetActive(false);
            this.creationManager.creationGroup.SetActive(false);
            this.creationManager.backButton.SetActive(false);
        } else {
            App.ShowExpandSlots();
        }
    }

    public IEnumerator iUpdateTimer() {
        string tmp = string.Empty;
        while (active) {
            // Reads the end time stored by the first UpdateInfo. Once SecondsTo reports under 1
            // the field turns false; the text is still written once, and then the loop ends.
            int seconds = _specialTokensCreation.endTS;
            if (App.getTime().SecondsTo(seconds, ref tmp, true) < 1) {
                this.Active = false;
            }
            this.timer.text = tmp;
            yield return new WaitForSeconds(1f);
        }
    }

    private void OnClickHero(CharacterMenuItem item) {        
        App.PlayUI(AudioCommon.ui_appear_panel);
        // The sound plays even when the tutorial blocks the click.
        if (!App.getTutorialManager().expectedEvent(TutorialManager.Events.Hero)) {
            return;
        }
        this.creationManager.backButton.SetActive(false);
        this.heroInfoModal.gameObject.SetActive(true);
        this.heroInfoModal.Init(item.heroInfo);
        Analytics.Send_GuiInteraction(Analytics.paramGuiAction.info, "hero-" + item.key);
    }

    #region help

    public void OnClickHelp() {
        App.PlayUI(AudioCommon.ui_appear_panel);
        if (!App.getTutorialManager().expectedEvent(TutorialManager.Events.Help)) {
            return;
        }
        this.creationManager.backButton.SetActive(false);
        this.infoModal.Show("token_special");
        Analytics.Send_GuiInteraction(Analytics.paramGuiAction.info, "specialCreationHelp");
    }

    public void CloseHeroInfoModal() {
        this.heroInfoModal.gameObject.SetActive(false);
        this.creationManager.backButton.SetActive(true);
    }

    public void CloseInfoModal() {
        this.infoModal.Close();
        this.creationManager.backButton.SetActive(true);
    }

    #endregion
    /// <summary>
    /// Returns false when it only closed the help or hero-info layer, checked in that order, and
    /// true when it hid the panel itself.
    /// </summary>
    public bool Close() {
        if (this.help.activeInHierarchy) {
            CloseInfoModal();
            return false;
        }
        if (this.heroInfoModal.gameObject.activeInHierarchy) {
            CloseHeroInfoModal();
            return false;
        }
        this.gameObject.SetActive(false);
        return true;
    }
}
