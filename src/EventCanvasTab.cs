/*
 * Holds one event tab's selection marker, texts, tab index and event scene.
 */
using UnityEngine.UI;
using UnityEngine;
using SmartLocalization.Settings;
using Core;

public class EventCanvasTab : MonoBehaviour
{
    public GameObject selected;
    public Text label;
    public Text limits;
    public int tabID;
    public EventList.Item widgetScene;
}
