/*
 * Runs the alliance creation form. It keeps the chosen emblem and a name-validity flag, and shows
 * the creationDisableGO blocker whenever a field is missing or the name is not confirmed valid.
 * Each enable picks a random emblem. CheckName sends the name to ClanManager, and CheckValidName
 * stores the answer and updates the hint. Every change re-runs checkFieldsFilled. CreateAlliance
 * reads the blocker to choose an error, then checks gold before sending the create query. Close
 * clears the form and hides the object.
 */
using Core;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class AllianceCreateManager : MonoBehaviour
{
    public AllianceManager allianceManager;

    public InputField nameInput;
    public Text nameCheck;
    public Image emblemImg;
    public InputField infoInput;
    public Toggle joinRequest;
    public Text requestText;
    public Toggle openRequest;
    public Text openText;
    public Text creationCostText;
    public GameObject creationDisableGO;

    /// <summary>
    /// Zero means no emblem is chosen. checkFieldsFilled and CreateAlliance treat it as a missing
    /// field, and Close resets it to zero.
    /// </summary>
    private int emblemID;
    private Color typeSelectedColor;

    /// <summary>
    /// Starts false, so creation stays blocked until CheckValidName(true) arrives.
    /// </summary>
    private bool validName;

    #region LifeCycle

    public void Start()
    {
        typeSelectedColor = new Color(0.98f, 0.78f, 0);

        // "N0" adds thousands separators and no decimals, so a cost of 25000 reads "25,000" under
        // an English culture.
        creationCostText.text = Core.App.getGameConfigData().clan.creationCost.ToString("N0", App.getCultureInfo());
    }

    public void OnEnable()
    {
        allianceManager.SyncTitle("create");

        // The int overload of Random.Range excludes its maximum, so the +1 makes the range 1 to
        // EMBLEMS_LAST_INDEX. It never picks 0, which would mean "no emblem".
        SyncEmblem(Random.Range(1, Constants.EMBLEMS_LAST_INDEX + 1));
    }
    #endregion LifeCycle

    #region Public Methods

    public void OpenEmblems()
    {
        allianceManager.OpenEmblems(emblemID, true);
    }

    public void SyncEmblem(int emblemID)
    {
        this.emblemID = emblemID;
        emblemImg.sprite = Util.getEmblemSprite(emblemID);

        // A new emblem may complete the form, so the blocker is re-evaluated.
        checkFieldsFilled();
    }
    #endregion Public Methods

    public void CheckName(string teamName)
    {
        // An empty name sends no query and leaves validName and the hint as they were.
        if (string.IsNullOrEmpty(teamName)) return;

        ClanManager.queryCheckName(teamName);
    }

    public void CheckValidName(bool valid)
    {
        validName = valid;
        if (valid)
        {
            nameCheck.text = App.T("tutorialArenaNameAvailable");
            nameCheck.color = new Color(0f, 0.9f, 0f);
        }
        else
        {
            nameCheck.text = App.T("tutorialArenaNameTaken");
            nameCheck.color = new Color(1f, 0.35f, 0.35f);
        }
        nameCheck.gameObject.SetActive(true);
        var animator = nameCheck.GetComponent<Animator>();
        if (animator)
            animator.SetTrigger("Enter");

        checkFieldsFilled();
    }

    public void checkFieldsFilled()
    {
        // The blocker is on if any of the four checks fails. For example, with name and info
        // filled and emblem 5 but validName false, it stays active.
        creationDisableGO.SetActive(string.IsNullOrEmpty(nameInput.text) || emblemID == 0 || string.IsNullOrEmpty(infoInput.text) || !validName);
    }

    public void CreateAlliance()
    {
        // The blocker being active means something is wrong. Missing fields are reported before an
        // invalid name, and the invalid-name dialog refocuses the name input through SelectName.
        if (creationDisableGO.activeInHierarchy)
        {
            if (string.IsNullOrEmpty(nameInput.text) || emblemID == 0 || string.IsNullOrEmpty(infoInput.text))
            {
                App.ShowModalPanel(App.T("alliance"), App.T("allianceWrongFields"), ModalPanelManager.Avatar.COLONELERROR, string.Empty);
                return;
            }
            else if (!validName)
            {
                App.ShowModalPanel(App.T("alliance"), App.T("allianceInvalidName"), App.T("ok"), SelectName, ModalPanelManager.Avatar.COLONELERROR);
                return;
            }
        }

        // Gold is checked only once the form passes. A shortfall offers the gold recharge shop
        // instead of sending anything.
        if (App.getSaveGame().getGold() < App.getGameConfigData().clan.creationCost)
        {
            App.ShowModalPanel(App.T("error"), App.T("rechargeGold"), App.T("ok"), () => { ShopManager.Open("gold_recharge", true); },
            App.T("no"), null, ModalPanelManager.Avatar.COLONELERROR, "gold");
            return;
        }

        App.PlayUI(AudioCommon.ui_generic_click);

        // Only joinRequest decides the mode: on means a closed clan, off means open. openRequest
        // is not read here.
        ClanType mode = ClanType.clanOpen;
        if (joinRequest.isOn)
            mode = ClanType.clanClosed;
        ClanManager.queryCreateClan(nameInput.text, emblemID, infoInput.text, mode);
    }

    public void SelectName()
    {
        nameInput.Select();
    }

    /// <summary>
    /// isOn highlights the request label and resets the open label to white; off does the reverse.
    /// </summary>
    public void OnValueChanged(bool isOn)
    {
        App.PlayUI(AudioCommon.sfx_shw_ui_light_click);
        if (isOn)
        {
            requestText.color = typeSelectedColor;
            openText.color = Color.white;
        }
        else
        {
            openText.color = typeSelectedColor;
            requestText.color = Color.white;
        }
    }

    public void Close()
    {
        nameInput.text = string.Empty;
        nameCheck.gameObject.SetActive(false);
        infoInput.text = string.Empty;
        emblemID = 0;
        emblemImg.sprite = Util.getEmblemSprite(emblemID);
        // The blocker is hidden here. The next enable sets it again through SyncEmblem and
        // checkFieldsFilled, using whatever validName holds.
        creationDisableGO.SetActive(false);
        gameObject.SetActive(false);
    }
}
