using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Core;

/// <summary>
/// A place on the campaign map: a chapter (isChapter) or a special map such as the arena, the
/// tower or the flying island. The GameObject's name is the map key. MapManager sets its state.
/// </summary>
public class MapButton : MonoBehaviour
{
    public Button Button;
    public Text Title;
    public Image Highlight;
    public Animator animator;
    public bool isChapter;

    [Header("State")]
    public GameObject LockObject;
    public GameObject NewObject;
    public GameObject StarsPanel;
    public GameObject[] StarObjects;

    [Header("Timer")]
    public GameObject TimerObject;
    public Text TimerText;

    // Position in MapManager.ChapterMapList; a chapter's index is its chapter number.
    [HideInInspector]
    public int index;

    private bool _locked;
    public bool Locked
    {
        get { return _locked; }
        set
        {
            _locked = value;
            LockObject.SetActive(_locked);
            if (_locked)
            {
                IsNew = false;
            }
        }
    }

    private bool _isNew;
    public bool IsNew
    {
        get { return _isNew; }
        set
        {
            _isNew = value;
            NewObject.SetActive(_isNew);
        }
    }

    private int _stars = -1;
    /// <summary>
    /// Stars won in the chapter; -1 hides them (chapter not played yet).
    /// </summary>
    public int Stars
    {
        get { return _stars; }
        set
        {
            _stars = value;
            StarsPanel.SetActive(_stars >= 0);
            for (int i = 0; i < StarObjects.Length; i++)
            {
                StarObjects[i].SetActive(i < _stars);
            }
        }
    }

    /// <summary>
    /// The flying island's countdown to its next opening or closing. When it runs out the map is
    /// told to sink or raise the island ("sinkFlyingIsland").
    /// </summary>
    public IEnumerator iUpdateTimer()
    {
        bool counting = false;
        while (true)
        {
            string diff = string.Empty;
            long secs = App.getTime().SecondsTo(App.getSaveGame().getFlyingTimer(), ref diff, true);
            if (secs > 0)
            {
                counting = true;
                if (diff.Length >= 8)
                {
                    diff = diff.Substring(diff.Length - 8);
                }
                TimerText.text = diff;
            }
            else
            {
                TimerText.text = string.Empty;
                if (counting)
                {
                    Runner runner = Runner.getActiveRunner();
                    if (runner)
                    {
                        runner.OnAction("sinkFlyingIsland", gameObject);
                    }
                    yield break;
                }
            }
            yield return new WaitForSeconds(1f);
        }
    }
}
