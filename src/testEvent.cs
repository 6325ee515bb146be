/*
 * Debug panel that hides both canvases on Awake, then offers buttons to open the event canvas or
 * the boss canvas for ID 0.
 */
using SmartLocalization;
using UnityEngine;


public class testEvent : MonoBehaviour
{
    public EventCanvas eventCanvas;
    public BossCanvas bossCanvas;
    
    private void Awake() {
        eventCanvas.gameObject.SetActive(false);
        bossCanvas.gameObject.SetActive(false);
    }
    void OnGUI()
    {
        if (GUILayout.Button("Instance Canvas: EVENT", GUILayout.Width(250))) {
            // The bundled test events are loaded into the app before the event canvas is opened.
            var json = Core.Util.LoadBundledText( "testEvents");
            Core.App.loadEvents(json);
            // Create
            EventCanvas.Open(null);
        }
        if (GUILayout.Button("Instance Canvas: BOSS (ID 0)", GUILayout.Width(250))) {
            BossCanvas.Open(0);
        }
    }//OnGUI
}//class testEvent
