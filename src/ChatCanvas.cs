/*
 * Runs one team chat window at a time. Open reuses a scene object or instantiates the prefab,
 * stores it in the static runtimeChatCanvas and calls Init, which hides the row templates, picks
 * the team id and requests the chat log. The static OnNewMessage and OnNewMessageList entry points
 * forward items to that instance and ignore them when no window is open. Each item passes through
 * AddNewChatItem, which drops an immediate repeat, reads an optional JSON payload to choose a
 * template and localized text, clones the template and tags the sender with a relative time. Close
 * destroys the window and sends the runner a "closeChat" action.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameSparks.Api.Messages;
using Core;
using Core.Network;
using SmartLocalization;
using Core.Class.Heroes;
using Core.Class.SaveGame;
using UnityEngine.UI;

public class ChatCanvas : MonoBehaviour
{
    /// <summary>
    /// Row templates that Init hides and that are cloned for every shown message; the sender and
    /// the payload decide which one is cloned.
    /// </summary>
    public ChatItem templateMe;
    public ChatItem templateOther;
    public ChatItem templateOtherNews;
    public ChatItem templateSystem;
    public InputField inputBox;
    public ScrollRect scrollRect;

    [HeaderAttribute("RUNTIME")]
    public string teamID;

    // To Debug
    public string debug_teamID = "5a6750350340620533191891";

    /// <summary>
    /// The single open window, or null when none is open. Every static method routes through it,
    /// and Unity's overloaded bool check treats a destroyed instance as absent.
    /// </summary>
    public static ChatCanvas runtimeChatCanvas = null;
    /// <summary>
    /// Copy of the last accepted message, compared with each new one to drop consecutive
    /// duplicates.
    /// </summary>
    public ChatLog.Item lastMessage = null;

    public static void OpenDebug(ChatCanvas c)
    {
        Debug.Log("OPEN CANVAS DEBUG");
        runtimeChatCanvas = c;
        runtimeChatCanvas.Init();
    }
    /// <summary>
    /// Looks for an object named "Runtime - ChatCanvas" before instantiating the prefab, and calls
    /// Init every time, so opening again re-queries the log.
    /// </summary>
    public static void Open()
    {
        Debug.Log("OPEN CANVAS");
        GameObject g = null;
        g = GameObject.Find("Runtime - ChatCanvas");
        if (g == null)
        {
            g = (GameObject)Instantiate(Resources.Load<GameObject>("UI/ChatCanvas"));
        }
        runtimeChatCanvas = g.GetComponent<ChatCanvas>();
        runtimeChatCanvas.Init();
    }

    public void CloseMe()
    {
        Close();
    }

    public static void Close()
    {
        if (runtimeChatCanvas)
        {
            if (runtimeChatCanvas.gameObject == null)
            {
                return;
            }
            Destroy(runtimeChatCanvas.gameObject);
            runtimeChatCanvas = null;
        }

        Runner myRunner = App.getNetworkManager().GetRunner();
        if (myRunner)
        {
            myRunner.OnAction("closeChat", null);
        }
    }

    /// <summary>
    /// Live messages are converted to ChatLog.Item and always scrolled to the bottom; errors are
    /// logged, not thrown.
    /// </summary>
    public static void OnNewMessage(TeamChatMessage message)
    {
        if (!runtimeChatCanvas)
        {
            return;
        }
        runtimeChatCanvas.AddNewChatItem(message, true);
    }

    public static void OnNewMessage(ChatLog.Item message)
    {
        if (!runtimeChatCanvas)
        {
            return;
        }
        runtimeChatCanvas.AddNewChatItem(message);
        runtimeChatCanvas.ScrollToBottom();
    }

    /// <summary>
    /// Returns true only after a network error, when the window is closed and the current request
    /// cleared, or after a caught exception. A null log or a closed window returns false.
    /// </summary>
    public static bool OnNewMessageList(ChatLog chatLog, NetworkManager.NetworkResponse nr)
    {
        if (nr != null && nr.HasErrors)
        {
            Close();
            App.getNetworkManager().ClearCurrentRequest();
            return true;
        }

        try
        {
            if (chatLog == null)
            {
                return false;
            }

            if (!runtimeChatCanvas)
            {
                return false;
            }

            for (int i = 0; i < chatLog.items.Count; i++)
            {
                if (!runtimeChatCanvas)
                {
                    return false;
                }
                runtimeChatCanvas.AddNewChatItem(chatLog.items[i]);
            }
            runtimeChatCanvas.ScrollToBottom();
        }
        catch (System.Exception e)
        {
            Debug.LogError(e.ToString());
            return true;
        }
        return false;
    }

    /// <summary>
    /// Optional JSON payload carried in a message's text. Below, m equal to "system" selects the
    /// system template, s names an event such as "join", u is compared with the player's display
    /// name, l maps language codes to text, and a non-null hero selects the news template.
    /// </summary>
    [System.Serializable]
    public class ChatMessageEx
    {
        public string m;
        public string s;
        public string u;
        public Dictionary<string, string> l;
        public SavedHeroInfo hero;
    }


    private void AddNewChatItem(TeamChatMessage message, bool forceScroll = false)
    {
        try
        {
            AddNewChatItem(new ChatLog.Item(message));
            if (forceScroll)
            {
                ScrollToBottom();
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError(e.ToString());
        }
    }


    /// <summary>
    /// Works in two guarded phases. The first classifies the message (duplicate check, template,
    /// text), and any exception there silently drops it. The second builds the row, and an
    /// exception there is logged and the partial clone destroyed.
    /// </summary>
    private void AddNewChatItem(ChatLog.Item message)
    {
        if (message == null)
        {
            return;
        }

        ChatItem newChat = null;
        ChatItem template = templateOther;
        ChatMessageEx msgX = null;
        string lmsg = null;

        bool isMe = false;

        try
        {

            // A null sender throws here, and the first catch drops the message.
            if (message.Who.CompareTo(App.getNetworkManager().displayName) == 0)
            {
                isMe = true;
            }

            if (lastMessage != null)
            {
                // Only consecutive repeats are dropped. "hi" from A followed by "hi" from A shows
                // once, but "hi" from A followed by "hi" from B shows both. A dropped message from
                // the local player still clears the input box.
                if (message.Message.CompareTo(lastMessage.Message) == 0)
                {
                    bool descartado = false;
                    if (message.Who.CompareTo(lastMessage.Who) == 0)
                    {
                        descartado = true;
                    }

                    if (descartado)
                    {
                        Debug.Log("DESCARTADO POR DUPLICADO = " + lastMessage.Message);
                        if (isMe)
                        {
                            if (inputBox)
                            {
                                inputBox.text = string.Empty;
                            }
                        }
                        return;
                    }
                }
            }

            // Stored before rendering, so a message that later fails to render still counts as the
            // last one for duplicate checks.
            lastMessage = new ChatLog.Item(message);

            if (isMe)
            {
                template = templateMe;
            }

            lmsg = message.Message;

            // Text that deserializes into ChatMessageEx drives the template and text below;
            // otherwise the raw text is shown with the sender's template.
            msgX = Util.JSON_DeserializeSafe<ChatMessageEx>(message.Message);
            if (msgX != null)
            {
                bool isActionMe = false;
                if (msgX.u != null)
                {
                    if (msgX.u.CompareTo(App.getNetworkManager().displayName) == 0)
                    {
                        isActionMe = true;
                    }
                }

                if (msgX.m == "system")
                {
                    template = templateSystem;
                }

                if (msgX.l != null)
                {
                    string localizedString = null;
                    // Tries the current language first, then "xx"; when neither key exists, the
                    // shown text becomes null.
                    if (!msgX.l.TryGetValue(Util.getLanguageCode(), out localizedString))
                    {
                        msgX.l.TryGetValue("xx", out localizedString);
                    }
                    lmsg = localizedString;
                }

                // A system "join" event whose u is the local player replaces the text with the
                // welcome string.
                if (isActionMe)
                {
                    if (msgX.m == "system")
                    {
                        if (msgX.s == "join")
                        {
                            lmsg = App.T("clanWelcome");
                        }
                    }
                }

                // Assigned last, so a hero payload overrides both the own-message and the system
                // template.
                if (msgX.hero != null)
                {
                    template = templateOtherNews;
                }
            }
        }
        catch (System.Exception)
        {
            return;
        }

        try
        {
            if (template == templateOtherNews)
            {
                if (msgX == null)
                {
                    return;
                }

                if (msgX.hero == null)
                {
                    return;
                }
            }

            newChat = (ChatItem)Instantiate(template, template.transform.parent, true);
            if (newChat == null)
            {
                return;
            }

            newChat.gameObject.SetActive(true);

            // When is in milliseconds and becomes whole seconds before the elapsed time is
            // measured; for example, 12345 becomes 12.
            int tWhen = (int)(message.When / 1000);
            string guessName = message.Who;
            string _who = message.Who;

            if (templateMe == template)
            {
                guessName = App.T("chatMe");
            }

            // Under 5 seconds the name gets a grey "now" tag. Otherwise it gets the "timeAgo" text
            // with {time} filled in from the elapsed seconds; both tags use size-18 rich text.
            long elapsed = App.getTime().SecondsElapsed(tWhen);
            if (elapsed < 5)
            {
                _who = string.Format("{0} <size=18><color=#aaaaaa>({1})</color></size>", guessName, App.T("chatNow"));
            }
            else
            {
                _who = string.Format("{0} <size=18><color=#aaaaaa>({1})</color></size>", guessName, App.T("timeAgo").Replace("{time}", App.getTime().SecondsElapsedToString(tWhen)));
            }

            newChat.Set(_who, lmsg);

            if (msgX != null)
            {
                if (msgX.hero != null)
                {
                    newChat.SetHero(msgX.hero);
                }
            }

            // Apart from the duplicate path, the input box is cleared only here, when a message
            // from the local player is added.
            if (isMe)
            {
                inputBox.text = string.Empty;
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError("ERR:" + e.ToString());

            if (newChat)
            {
                Destroy(newChat.gameObject);
            }
        }
    }

    public void ScrollToBottom()
    {
        if (scrollRect)
        {
            StartCoroutine(iScrollToBottom());

        }
    }

    /// <summary>
    /// Each frame moves the view 75% of the remaining way to the bottom (0), for 10 frames.
    /// Starting from 1 it goes to 0.25, then 0.0625, and ends near 0.000001.
    /// </summary>
    IEnumerator iScrollToBottom()
    {
        for (int i = 0; i < 10; i++)
        {
            scrollRect.verticalNormalizedPosition = Mathf.Lerp(scrollRect.verticalNormalizedPosition, 0f, 0.75f);
            yield return 0;
        }
    }

    public void Init()
    {
        templateMe.gameObject.SetActive(false);
        templateOther.gameObject.SetActive(false);
        templateSystem.gameObject.SetActive(false);
        templateOtherNews.gameObject.SetActive(false);

        // The team id comes from the current clan, else from a pending join request, else it stays
        // null; the log query is sent in every case.
        teamID = null;
        if (ClanManager.clan != null && ClanManager.clan.teamId != null)
        {
            teamID = ClanManager.clan.teamId;
        }
        else
        {
            SaveGame.ClanJoinRequest request = App.getSaveGame().getClanRequest();
            if (request != null)
            {
                teamID = request.teamID;
            }
        }

        ClanManager.queryChatLog(teamID);
    }

    public void Chat(string message)
    {
        if (string.IsNullOrEmpty(message))
        {
            return;
        }

        ClanManager.queryChat(teamID, "0", message);
    }

    public static bool FindAndClose()
    {
        if (runtimeChatCanvas == null)
        {
            return false;
        }
        Close();
        return true;
    }
}
