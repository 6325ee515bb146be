/*
 * Fills one ranking row from an arena player entry: name, level, MMR, and rank formatted with the
 * app culture. It marks the row as the local player's when the entry's user id matches the save
 * game's id, or when a clan entry matches the current clan's team id.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;
using static Core.Class.ArenaPlayer;

public class RankingItemScript : MonoBehaviour
{
	public Image avatar, badge;
	public Text userName, level, mmr, rankText;
    public GameObject panel, meMark;

    public bool isMyScore = false;
	
    int rank;
    /// <summary>
    /// Setting the rank also refreshes its label. The badge shows only for ranks 1 to 3, so 0 or a
    /// negative rank shows none.
    /// </summary>
    public int Rank
    {
        get { return rank; }
        set
        {
            rank = value;

            rankText.text = rank.ToString("N0", App.getCultureInfo());
            badge.enabled = (rank > 0 && rank <=3);
        }
    }


	public void Init(ArenaPlayerInfo info)
	{
        // Any exception is swallowed, which stops filling at that point and leaves the remaining
        // fields unchanged.
        try
        {
            userName.text = info.name;
            level.text = App.T("level") + " " + info.level;

            Rank = info.rank;

		    bool iamme = false;
		    // A player entry matches on the save game id, and a clan entry matches on the current
		    // clan's teamId.
		    if (info.isClan == false && info.userID == App.getSaveGame ().getGameSparkID ())
			    iamme = true;

		    if (ClanManager.clan != null)
            {
                if(ClanManager.clan.teamId != null)
                {
                    if (info.isClan && info.userID == ClanManager.clan.teamId)
                        iamme = true;
                }
            }
		
            if(iamme)
            {
                isMyScore = true;
                if (meMark)
                    meMark.SetActive(true);
                mmr.text = info.mmr.ToString("N0", App.getCultureInfo());
            }else
            {
                isMyScore = false;
                if (meMark)
                    meMark.SetActive(false);
                mmr.text = info.mmr.ToString("N0", App.getCultureInfo());
            }
        }catch (System.Exception) { }
	}
}
