/*
 * Serializable data for one ranking type: its panel, content root, scroll focus helper, row
 * template, tab objects, and the lookups of rows and user images by string key.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class RankDataView
{
    public RankType rankType;
    public bool isFilled = false;

    [Header("MAIN PANEL")]
    public GameObject panel;
    public Transform rankingContent;
    public ScrollRectEnsureVisible scrollFocus;
    public GameObject itemTemplate;

    [Header("TABS")]
    public GameObject tab, tabSelected;


    public Dictionary<string, RankingItemScript> mRankingDictionary;
    public Dictionary<string, Image> mUserDictionary;
}
