/*
 * Fills one arena log row from a history entry. Init writes the opponent, level and elapsed time.
 * For attacks it adds honor, score, gold and a success or failure label. For defenses it adds the
 * result plus either a revenge-back marker or a bounty with a revenge button. Locked swaps the
 * revenge label and shows the disabled overlay once a revenge result exists.
 */
using Core.Class;
using UnityEngine;
using UnityEngine.UI;

using ResultType = LogManager.ResultType;
using ArenaPlayerHistoryDetail = Core.Class.ArenaPlayer.ArenaPlayerHistoryDetail;
using Core;

public class LogItemScript : MonoBehaviour
{
	public ArenaPlayerHistoryDetail logInfo;
	public Image avatar;
	public Text opponentName;
	public Text lvl;
	public Text battleResult;
	public Text timeAgo;
	public Image watermark;
	public GameObject revenge;
	public GameObject rewards;
	public GameObject revengeBack;
	public ButtonEx revengeBtn;
	public Text revengeBtnText;
	public GameObject result;
	public GameObject panel;

	public Text bountyHonor;

	public Text honor;
	public Text mmr;
	public Text gold;

	public ResultType type;
	public GameObject disabled;

	private bool locked = false;

	/// <summary>
	/// Setting true reads logInfo.revengeResult, so Init must have assigned logInfo first; "W"
	/// gives the success label and any other value the failed one. The disabled overlay and the
	/// rewards block are always set opposite to each other.
	/// </summary>
	public bool Locked
	{
		set
		{
			locked = value;
			if(locked)
			{
				if(logInfo.revengeResult.CompareTo("W") == 0)
				{
					revengeBtnText.text = App.T("revengeSuccessful");
				}
				else
				{
					revengeBtnText.text = App.T("revengeFailed");
				}
			}
			else
			{
				revengeBtnText.text = App.T("revenge");
			}
			disabled.SetActive(locked);
			rewards.SetActive(!locked);
		}
		get { return locked; }
	}

	public void Init(ArenaPlayerHistoryDetail logInfo, ResultType logType)
	{
		this.logInfo = logInfo;
		this.type = logType;
		opponentName.text = logInfo.rivalName;
		lvl.text = App.T("level")+" "+logInfo.rivalLevel;
		// Rows without a closed record keep the template's text; LogManager.FillLogItem returns
		// before building such rows.
		if(logInfo.closed != null)
		{
			timeAgo.text = App.T("timeAgo").Replace("{time}", App.getTime().SecondsElapsedToString(logInfo.closed.ts));
			if(logType == ResultType.Attack)
			{
				honor.text = logInfo.closed.honor.ToString();
				mmr.text = logInfo.closed.score.ToString("N0", App.getCultureInfo());
				gold.text = logInfo.closed.gold.ToString("N0", App.getCultureInfo());
				result.SetActive(true);
				if(logInfo.closed.result.CompareTo("W") == 0)
				{
					battleResult.text = App.T("attackSuccessful");
					battleResult.color = Constants.COLOR_ARENA_SUCCESS;
				}
				else
				{
					battleResult.text = App.T("attackFailed");
					battleResult.color = Constants.COLOR_ARENA_FAILED;
					mmr.text = mmr.text;
				}
			}
			else if (logType == ResultType.Defense)
			{
				if(logInfo.closed.result.CompareTo("W") == 0)
				{
					battleResult.text = App.T("defenseSuccessful");
					battleResult.color = Constants.COLOR_ARENA_SUCCESS;
				}
				else
				{
					battleResult.text = App.T("defenseFailed");
					battleResult.color = Constants.COLOR_ARENA_FAILED;
				}

				// Match IDs starting with "R" show only the revenge-back marker; all others show
				// the bounty count and the revenge button.
				if (logInfo.arenaMatchID.StartsWith("R"))
				{
					revengeBack.SetActive(true);
				}
				else
				{
					bountyHonor.text = "x" + logInfo.bountyHonor;
					revenge.SetActive(true);
				}
				// Any non-empty revengeResult locks the row, and OnClickRevenge then refuses a
				// second revenge.
				Locked = !string.IsNullOrEmpty(logInfo.revengeResult);
			}
		}
	}
}
