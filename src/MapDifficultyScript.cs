/*
 * Drives the normal, hard and hell difficulty picker. UpdateStatus sets the hard and hell locks
 * from whether chapter 0 of history_1 and history_2 has saved info. It then reapplies the saved
 * difficulty without a toast. SelectDifficulty highlights the chosen mode, greys the others and
 * toggles their particles, or shows a locked modal, and its return value tells whether the choice
 * was usable.
 */
using Core.Class.SaveGame;
using UnityEngine;
using UnityEngine.UI;
using Core;

public class MapDifficultyScript : MonoBehaviour
{
	public Image normal;
	public GameObject normalParticle;
	public Image hard;
	public GameObject hardParticle;
	public GameObject hardLock;
	public NotificationMark hardMark;
	public Image hell;
	public GameObject hellParticle;
	public GameObject hellLock;
	public NotificationMark hellMark;

	/// <summary>
	/// Setting the lock also toggles the padlock and the particles. Unlocking shows the
	/// notification mark while getMission for history_1 with 0, 1 returns null.
	/// </summary>
	public bool HardLocked
	{
		get { return hardLocked; }
		set 
		{
			hardLocked = value;
			hardLock.SetActive(hardLocked);
			hardParticle.SetActive(!hardLocked);
			if(hardLocked)
			{
				hard.color = Color.gray;
			}
			else
			{
				hard.color = Color.white;
				SavedMissionInfo mission = App.getSaveGame().getMission("history_1", 0, 1);
				hardMark.Show = mission == null;
			}
		}
	}
	/// <summary>
	/// Works like HardLocked, using history_2 and the hell visuals.
	/// </summary>
	public bool HellLocked
	{
		get { return hellLocked; }
		set 
		{
			hellLocked = value;
			hellLock.SetActive(hellLocked);
			hellParticle.SetActive(!hellLocked);
			if(hellLocked)
			{
				hell.color = Color.gray;
			}
			else
			{
				hell.color = Color.white;

				SavedMissionInfo mission = App.getSaveGame().getMission("history_2", 0, 1);
				hellMark.Show = mission == null;
			}
		}
	}

	private bool hardLocked;
	private bool hellLocked;

	public void UpdateStatus()
	{
		Core.Class.SaveGame.SavedChapterInfo info;
		info = App.getSaveGame ().getChapterInfo ("history_1", 0);
		if (info != null)
			HardLocked = false;
		else
			HardLocked = true;

		info = App.getSaveGame ().getChapterInfo ("history_2", 0);
		if (info != null)
			HellLocked = false;
		else
			HellLocked = true;

		SelectDifficulty(App.getSaveGame().getDifficulty(), false);
	}

	/// <summary>
	/// Case 0 always succeeds. For 1 and 2, a locked mode shows a modal with the unlock text,
	/// leaves the visuals unchanged and returns false; an unlocked one is highlighted and its mark
	/// cleared. Any other value changes nothing and returns false.
	/// </summary>
	public bool SelectDifficulty(int difficulty, bool showToast = true)
	{
		switch(difficulty)
		{
		case 0:
			normal.color = Color.white;
			normalParticle.SetActive (true);
			hard.color = Color.gray;
			hardParticle.SetActive(false);
			hell.color = Color.gray;
			hellParticle.SetActive(false);
			if (showToast) {
				ToastManager.Show (App.T ("normalModeToast"));
			}
			return true;
		case 1:
			if(isDifficultyLock(difficulty))
			{
				App.ShowModalPanel (App.T ("oops"), App.T ("hardModeLocked").Replace("{level}", App.getGameConfigData().getUnlockText("hardMode")), ModalPanelManager.Avatar.COLONELERROR, string.Empty);
			}
			else
			{
				normal.color = Color.gray;
				normalParticle.SetActive(false);
				hell.color = Color.gray;
				hellParticle.SetActive(false);
				hard.color = Color.white;
				hardParticle.SetActive (true);
				if (showToast) {
					ToastManager.Show (App.T ("hardModeToast"));
				}
				hardMark.Show = false;
			}
			return !HardLocked;
		case 2:
			if(isDifficultyLock(difficulty))
			{
				App.ShowModalPanel (App.T ("oops"), App.T ("hellModeLocked").Replace("{level}", App.getGameConfigData().getUnlockText("hellMode")), ModalPanelManager.Avatar.COLONELERROR, string.Empty);
			}
			else
			{
				normal.color = Color.gray;
				normalParticle.SetActive(false);
				hard.color = Color.gray;
				hardParticle.SetActive(false);
				hell.color = Color.white;
				hellParticle.SetActive (true);
				if (showToast) {
					ToastManager.Show (App.T ("hellModeToast"));
				}
				hellMark.Show = false;
			}
			return !HellLocked;
		default:
			return false;
		}
	}

	/// <summary>
	/// Difficulties outside 0 to 2 count as locked.
	/// </summary>
	public bool isDifficultyLock(int difficulty)
	{
		switch(difficulty)
		{
		case 0:
			return false;
		case 1:
			return HardLocked;
		case 2:
			return HellLocked;
		default:
			return true;
		}
	}
}
