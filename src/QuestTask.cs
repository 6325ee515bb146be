/*
 * Drives a small dialog that describes one quest chosen by uid and adds a tutorial selection arrow
 * while that quest is completed but unclaimed. Setting QUID looks the quest up, fills Info, and
 * calls Show. An empty or unknown value hides the whole object instead.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;

public class QuestTask : MonoBehaviour
{
	public Text info;
	public GameObject dialog;

	SelectionArrow mark;
	GameObject _prefab;

	string _info;
	string _quid;

	/// <summary>
	/// An empty value hides the object and keeps the previous text and _info.
	/// </summary>
	public string Info {
		set {
			if (string.IsNullOrEmpty (value)) {
				gameObject.SetActive (false);
			} else {
				_info = value;
				info.text = _info;
			}
		}
		get {
			return _info;
		}
	}

	public string QUID {
		set {
			if(string.IsNullOrEmpty(value))
			{
				gameObject.SetActive (false);
			} else
			{
				_quid = value;
				Core.Class.Quests.Quests quests = App.getQuests();
				if (quests == null) {
					gameObject.SetActive (false);
				} else {
					Core.Class.Quests.QuestItem qi = App.getQuests().GetQuest(_quid);
					if (qi == null) {
						gameObject.SetActive (false);
					} else {
						Info = qi.getInfo();
						// The arrow is wanted only while the quest is completed and not yet
						// claimed.
						Show( quests.isCompleted(_quid) && !quests.isClaimed(_quid));
					}
				}
			}
		}

		get {
			return _quid;
		}
	}

    public void Awake()
    {
        // Show needs this prefab, so Awake must run before the first Show(true).
        _prefab = Resources.Load<GameObject>("Globals/TutorialSelection");
    }

	/// <summary>
	/// true creates the arrow at most once, and only after the ThirdMissionConfirm tutorial step is
	/// done. It is attached to the dialog with a horizontal offset of -210. false destroys any
	/// existing arrow.
	/// </summary>
	public void Show(bool flag)
	{
		if (flag)
		{
			if (!mark && App.getTutorialManager().TutorialStepCompleted(TutorialManager.MainSteps.ThirdMissionConfirm))
			{
                mark = Instantiate(_prefab).GetComponent<SelectionArrow>();
                mark.name = "QuestTaskArrow";
                mark.reParent(dialog, SelectionArrow.AxisMovement.Horizontal, -210, 0);
                mark.transform.localScale = new Vector3(1, 1, 1);
			}

        } else
		{
			if (mark)
			{
				Destroy(mark.gameObject);
			}		
		}
	}

	/// <summary>
	/// Asks the runner to refresh this dialog. It does nothing when there is no runner.
	/// </summary>
	public void SyncUI()
	{
		Runner runner = App.getNetworkManager().GetRunner();
		if (runner)
		{			
			runner.OnAction("refreshQuestTask", gameObject);
		}
	}
}
