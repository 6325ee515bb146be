/*
 * Opens a report window for a team, takes the user's text and sends it as a clan report. Open
 * instantiates the window prefab and stores the team's ID and name on it. OnEndEdit shows the
 * disabled overlay while the input is empty. Report sends only when there is text and that overlay
 * is inactive, then destroys the window.
 */
using System;
using Core;
using UnityEngine;
using UnityEngine.UI;

public class ReportManager : MonoBehaviour
{
    public InputField reportInput;

    public GameObject disabled;

    private string teamID, teamName;

    public static void Open(string teamID, string teamName)
    {
        GameObject window = Instantiate(VResources.Load<GameObject>("UI/Windows/Report/ReportCanvas"));
        if (window == null)
        {
            return;
        }

        App.PlayUI(AudioCommon.ui_appear_panel);
        window.name = "Runtime - ReportCanvas";

        ReportManager compReport = window.GetComponent<ReportManager>();
        if (compReport != null)
        {
            compReport.teamID = teamID;
            compReport.teamName = teamName;
        }
    }

    public void OnEndEdit()
    {
        disabled.SetActive(String.IsNullOrEmpty(reportInput.text));
    }

    public void Report()
    {
        if (String.IsNullOrEmpty(reportInput.text) || disabled.activeInHierarchy)
        {
            return;
        }
        ClanManager.queryReportClan(teamID, teamName, reportInput.text);
        Close();
    }

    public void Close()
    {
        Destroy(gameObject);
    }
}
