/*
 * Renders one arena opponent row for either a ranked match or an NPC rival. The Locked, LockedNPC
 * and Open setters all write the button text and the disabled overlay, so the setter called last
 * decides them. The rival Init sets LockedNPC before it checks the cooldown. While a rival is
 * resting, iUpdateTimer polls its save game timer every second and updates the countdown. When the
 * timer expires, it sets Open, which ends the loop.
 */
using System.Collections;
using Core;
using static Core.Class.ArenaPlayer;
using UnityEngine;
using UnityEngine.UI;

public class OpponentItemScript : MonoBehaviour
{
	public Image avatar;
	public Text opponentName;
	public Text lvl;
	public Text mmr;
	public Text honor;
	public GameObject timerObject;
	public Text timer;

	public GameObject rewards;
	public GameObject rewardTemplate;

	public ButtonEx button;
	public Image buttonImage;
	public Text buttonText;
	public GameObject disabled;
	public GameObject lockedGO;
	public CanvasGroup canvasGroup;

	[HideInInspector]
	public MatchData matchInfo;

	private string enemyName;
	private bool locked;
	private bool lockedNPC;
	private bool open;

	[HideInInspector]
	public ArenaNPCRival rivalInfo;

	#region Properties
	public string EnemyName
	{
		get
		{
			return enemyName;
		}
		set
		{
			enemyName = value;
			opponentName.text = enemyName;
		}
	}

	/// <summary>
	/// Reads matchInfo.result when locking, so matchInfo must be set first. A result of "W" shows
	/// victory; any other value shows defeat.
	/// </summary>
	public bool Locked
	{
		get
		{
			return locked;
		}
		set
		{
			locked = value;

			if (locked)
			{
				if (matchInfo.result.CompareTo("W") == 0)
				{
					buttonText.text = App.T("levelVictory");
				}
				else
				{
					buttonText.text = App.T("levelDefeat");
				}
			}
			else
			{
				buttonText.text = App.T("battle");
			}

			disabled.SetActive(locked);
			rewards.SetActive(!locked);
		}
	}

	/// <summary>
	/// Locking dims the row to 60 percent alpha, shows the lock icon and hides the rewards.
	/// </summary>
	public bool LockedNPC
	{
		get
		{
			return lockedNPC;
		}
		set
		{
			lockedNPC = value;

			if (lockedNPC)
			{
				buttonText.text = App.T("lockedFeature");
				canvasGroup.alpha = 0.6f;
			}
			else
			{
				buttonText.text = App.T("battle");
				canvasGroup.alpha = 1f;
			}

			disabled.SetActive(lockedNPC);
			rewards.SetActive(!lockedNPC);
			lockedGO.SetActive(lockedNPC);
		}
	}

	/// <summary>
	/// Keeps the locked-feature text while LockedNPC is set, but still toggles the timer and the
	/// overlay.
	/// </summary>
	public bool Open
	{
		get
		{
			return open;
		}

		set
		{
			open = value;

			timerObject.SetActive(!open);
			disabled.SetActive(!open);

			if (!lockedNPC)
			{
				if (open)
					buttonText.text = App.T("battle");
				else
					buttonText.text = App.T("resting");
			}
		}
	}
	#endregion

	#region Public methods
	/// <summary>
	/// Coroutines stop when the object is disabled, so the countdown restarts here if the timer is
	/// visible.
	/// </summary>
	public void OnEnable()
	{
		if (timerObject && timerObject.activeInHierarchy)
			StartCoroutine (iUpdateTimer());
	}

	public void Init(MatchData match)
	{
		if (match == null)
		{
			return;
		}

		matchInfo = match;

		EnemyName = match.info.name;

		lvl.text = App.T("level") + " " + match.info.level;
		mmr.text = match.info.mmr.ToString("N0", App.getCultureInfo());
		honor.text = "x" + match.bountyHonor;

		// Any non-empty result counts as played and locks the row.
		Locked = !string.IsNullOrEmpty(match.result);
	}
		
	public void Init(ArenaNPCRival rival)
	{
		if (rival == null)
		{
			return;
		}

		rivalInfo = rival;

		EnemyName = App.T(rival.key);
		lvl.text = App.T("level") + " " + rival.level;

		this.avatar.sprite = Util.getRivalAvatar(rival.key);

		foreach (RewardItem reward in rival.rewards)
		{
			// An honor reward is shown under the MojoCoin key, and this changes the reward object
			// itself.
			if (reward.sub.CompareTo("honor") == 0)
				reward.sub = "MojoCoin";

			GameObject go = GameObject.Instantiate(rewardTemplate);
			go.SetActive(true);

			QuestRewardScript qr = go.GetComponent<QuestRewardScript>();
			qr.Init(reward);

			qr.transform.SetParent(rewards.transform, false);
		}

		// The level check runs first, so a rival that is locked by level never enters the cooldown
		// and timer path.
		CheckNPCLocked(rival.levelRequired);

		if (!LockedNPC)
		{
			CheckOpen(rival.key);

			// The coroutine is only started when the rival is resting and the object is active;
			// otherwise OnEnable starts it later.
			if (!open && isActiveAndEnabled)
			{
				StopAllCoroutines();
				StartCoroutine(iUpdateTimer());
			}
		}
	}

	/// <summary>
	/// A rival with one second or less left counts as open: 1 second opens it, while 2 seconds
	/// keeps it resting.
	/// </summary>
	private void CheckOpen(string rivalKey)
	{
		string str = string.Empty;
		int timer = App.getSaveGame().getTimer(rivalKey);
		long seconds = App.getTime().SecondsTo(timer, ref str);

		Open = seconds <= 1;
	}

	private void CheckNPCLocked(int levelRequired)
	{
		if (App.getSaveGame().getPlayerLevel() < levelRequired)
		{
			LockedNPC = true;
		}
	}
	#endregion

	#region Private methods
	public IEnumerator iUpdateTimer()
	{
		string tmp = string.Empty;

		while (!open)
		{
			int time = App.getSaveGame().getTimer(rivalInfo.key);
			long seconds = App.getTime().SecondsTo(time, ref tmp);

			if (seconds < 1)
			{
				Open = true;
			}

			// Shows the last eight characters of the formatted text. The text is updated once more
			// in the tick that opens the rival, and then the loop ends.
			timer.text = tmp.Substring(tmp.Length - 8);
			yield return new WaitForSeconds(1f);
		}
	}
	#endregion
}
