/*
 * Drives a small preview bubble for the latest chat message. ShowMessage parses the payload,
 * relabels the local player's own messages and restarts a coroutine that fills the texts, grows
 * the bubble over ten frames, holds it for 35 seconds and shrinks it back. HideMessage stops that
 * and collapses the bubble's width to 0. While filling the text, membership and rank events naming
 * the local player set MenuManager.s_pendingCheckStatus.
 */
using UnityEngine;
using System.Collections;
using Core;
using Core.Class.Heroes;
using UnityEngine.UI;

public class ChatIcon : MonoBehaviour
{
    public GameObject LastMessage;
    public Text Who;
    public Text Message;


    public void OnEnable()
    {
        // Each enable restores the small visible scale; only Start collapses the width, and Start
        // runs once.
        LastMessage.transform.localScale = new Vector3(0.025f, 0.025f, 1);
    }

    // Use this for initialization
    void Start()
    {
        HideMessage();
    }

    public void ShowMessage(ChatLog.Item newItem)
    {
        // Stops a running animation so a new message restarts it instead of running alongside it.
        StopAllCoroutines();
        ChatCanvas.ChatMessageEx msgEx = null;

        msgEx = Util.JSON_DeserializeSafe<ChatCanvas.ChatMessageEx>(newItem.Message);

        if (IsFromMe(newItem))
        {
            // Writes into the caller's item, so that item's Who stays replaced by the green "me"
            // label.
            newItem.Who = string.Format("<i><color=#00FF2BFF>{0}</color></i>", App.T("chatMe"));
        }

        StartCoroutine(iOpenMessage(newItem, msgEx));
    }

    public void HideMessage()
    {
        StopAllCoroutines();
        LastMessage.transform.localScale = new Vector3(0, 0.025f, 1);
    }

    public bool IsFromMe(ChatLog.Item newItem)
    {
        if (newItem == null)
        {
            return false;
        }

        if (string.IsNullOrEmpty(newItem.Who))
        {
            return false;
        }

        if (newItem.Who.CompareTo(App.getNetworkManager().displayName) == 0)
        {
            return true;
        }
        return false;
    }

    public bool IsRelatedToMe(ChatCanvas.ChatMessageEx msgEx)
    {
        if (msgEx == null)
        {
            return false;
        }

        if (string.IsNullOrEmpty(msgEx.u))
        {
            return false;
        }

        if (msgEx.u.CompareTo(App.getNetworkManager().displayName) == 0)
        {
            return true;
        }
        return false;
    }

    public void UpdateText(ChatLog.Item newItem, ChatCanvas.ChatMessageEx msgEx)
    {
        string message = newItem.Message;
        Who.text = newItem.Who;

        if (msgEx != null)
        {
            if (msgEx.l != null)
            {
                // A payload with l replaces the raw text, using the current language first, then
                // "xx".
                string localizedString = null;
                if (!msgEx.l.TryGetValue(Util.getLanguageCode(), out localizedString))
                {
                    msgEx.l.TryGetValue("xx", out localizedString);
                }
                message = localizedString;
            }

            if (msgEx.s == "join" || msgEx.s == "leave" || msgEx.s == "kick" ||
                msgEx.s == "action_commander"
                || msgEx.s == "action_officer"
                || msgEx.s == "action_soldier"
                )
            {
                if (IsRelatedToMe(msgEx))
                {
                    Debug.Log("Detected CLAN-EVENT (SELF)...");
                    // The flag is set only for these six event kinds, and only when u equals the
                    // display name.
                    MenuManager.s_pendingCheckStatus = true;
                }
            }

            if (msgEx.hero != null)
            {
                HeroBasicInfo myInfoHero = new HeroBasicInfo();
                if(myInfoHero.Create(msgEx.hero) && message != null)
                {
                    string strHero = string.Format("<i><color=yellow>{0}</color></i>", App.T(myInfoHero.name).ToUpper());
                    message = message.Replace("${heroInfo}", strHero);
                }
            }

            if (msgEx.m == "system")
            {
                Who.text = App.T("clanSystemChat");
            }
        }

        // Empty or null text leaves the previous message in place, although Who has already been
        // updated.
        if (string.IsNullOrEmpty(message))
        {
            return;
        }
        
        Message.text = message;
    }

    IEnumerator iOpenMessage(ChatLog.Item newItem, ChatCanvas.ChatMessageEx msgEx)
    {
        // Both vectors are 0.025 on x and y, so the closing steps shrink back to this small scale,
        // not to HideMessage's zero width.
        Vector3 ysc = new Vector3(0.025f, 0.025f, 1);
        Vector3 yhidden = new Vector3(0.025f, 0.025f, 1);
        LastMessage.transform.localScale = ysc;

        UpdateText(newItem, msgEx);

        yield return new WaitForSeconds(0.1f);

        for (int i = 0; i < 10; i++)
        {
            // Each frame halves the distance to full size; after 10 frames the scale is about
            // 0.999.
            ysc = Vector3.Lerp(ysc, Vector3.one, 0.5f);
            LastMessage.transform.localScale = ysc;
            yield return 0;
        }

        // Stays open for 35 seconds unless ShowMessage or HideMessage stops the coroutine first.
        yield return new WaitForSeconds(35);

        for (int i = 0; i < 10; i++)
        {
            ysc = Vector3.Lerp(ysc, yhidden, 0.5f);
            LastMessage.transform.localScale = ysc;
            yield return 0;
        }
    }
}
