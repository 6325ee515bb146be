using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Core;
using Core.Class.Chapters;

/// <summary>
/// Progress of a campaign chapter toward its reward: one segment per mission won. A mission just
/// won for the first time is kept back as the pending segment and appears with
/// DoAppearPendingSegment.
/// </summary>
public class ChapterProgressReward : MonoBehaviour
{
    public GameObject[] segments;
    public Text progressText;
    public RewardItemScript reward;

    private int pendingSegment = -1;

    /// <summary>
    /// difficulty 0 is the normal campaign, 1 and 2 the history_1 and history_2 tiers;
    /// newMissionID is the mission just won for the first time, or -1. Returns true when that
    /// mission adds a segment to show.
    /// </summary>
    public bool UpdateInfo(int chapterID, int difficulty, int newMissionID)
    {
        pendingSegment = -1;
        ChapterDefinition chapter = App.getChapterList().getHistoryDefinition(difficulty).TryGetValue(chapterID);
        if (chapter == null || chapter.missions == null)
        {
            return false;
        }

        string group = difficulty == 0 ? "history" : "history_" + difficulty;
        int total = chapter.missions.Length;
        int done = 0;
        for (int i = 0; i < total; i++)
        {
            bool won = App.getSaveGame().getMissionStars(group, chapterID, i) > 0;
            if (won)
            {
                done++;
            }
            if (i < segments.Length)
            {
                segments[i].SetActive(won && i != newMissionID);
            }
        }
        for (int i = total; i < segments.Length; i++)
        {
            segments[i].SetActive(false);
        }

        progressText.text = done + "/" + total;
        RewardItem runeReward = App.getChapterList().getChapterRuneReward(group + "-" + chapterID + "-0");
        reward.gameObject.SetActive(runeReward != null);
        if (runeReward != null)
        {
            reward.Init(runeReward);
        }

        if (newMissionID >= 0 && newMissionID < total)
        {
            pendingSegment = newMissionID;
            return true;
        }
        return false;
    }

    public void DoAppearPendingSegment(float delay)
    {
        if (pendingSegment < 0 || pendingSegment >= segments.Length)
        {
            return;
        }
        StartCoroutine(iAppearSegment(segments[pendingSegment], delay));
        pendingSegment = -1;
    }

    IEnumerator iAppearSegment(GameObject segment, float delay)
    {
        yield return new WaitForSeconds(delay);
        segment.SetActive(true);
        App.PlayUI(AudioCommon.sfx_shw_ui_light_click);
    }
}
