/*
 * Fills one chat row. Set writes the sender and text, replacing a sender equal to the player's
 * display name with the green "me" label. SetHero then initializes the hero view and replaces
 * ${heroInfo} in the text already set, so it must be called after Set.
 */
using UnityEngine;

using UnityEngine.UI;
using Core;
using Core.Class.SaveGame;
using Core.Class.Heroes;

public class ChatItem : MonoBehaviour
{
    public Text playerName;
    public Text message;
    public HeroSelectionItem heroItem;

    // Use this for initialization
    void Start()
    {

    }

    public void Set(string _who, string _message)
    {
        if (_who != null)
        {
            if (_who.CompareTo(App.getNetworkManager().displayName) == 0)
            {
                _who = string.Format("<i><color=#00FF2BFF>{0}</color></i>", App.T("chatMe"));
            }
        }

        if (playerName)
        {
            playerName.text = _who;
        }
        if (message)
        {
            message.text = _message;
        }
    }

    public void SetHero(SavedHeroInfo myHero)
    {
        heroItem.Init("ui", myHero);
        HeroBasicInfo myInfoHero = new HeroBasicInfo();

        if (myInfoHero.Create(myHero))
        {
            string strHero = string.Format("<i><color=yellow>{0}</color></i>", App.T(myInfoHero.name).ToUpper());
            message.text = message.text.Replace("${heroInfo}", strHero);
        }
        else {
            // Unreadable hero data still removes the placeholder, which then shows as "???".
            message.text = message.text.Replace("${heroInfo}", "???");
        }
    }
}
