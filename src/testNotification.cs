/*
 * Debug panel for push notifications. It shows the current push token and offers three buttons,
 * each of which sends a "test" event with a different command. The retry and push commands carry
 * the push token as params, while the events command sends an empty string. The result text is
 * drawn inside the scroll view.
 */
using System.Collections.Generic;
using UnityEngine;
using Core;
using Core.Network;

public class testNotification : Runner
{
    public Vector2 scrollPosition = Vector2.zero;
    public string myParam = string.Empty;
    public string result;

    void OnStart()
    {

    }

    private void OnGUI()
    {
        DrawDEV_GUI();

        GUILayout.BeginVertical();
        GUILayout.Label("\n<b>  Notification Test </b>");
        // The token is read on every OnGUI call, so the label reflects any change to pushToken on
        // the next frame.
        GUILayout.Label("\n  Firebase Token: " + Core.App.getNetworkManager().pushToken);
        GUILayout.EndVertical();
        GUILayout.Space(2);

        // Unlike the other panels, this one has no IAP check, so the scroll view opens on every
        // frame.
        scrollPosition = GUI.BeginScrollView(new Rect(32, 32, 640, 400),
                                             scrollPosition,
                                             new Rect(0, 0, 580, 5000), false, true);

        if (GUILayout.Button("test: Retry"))
        {
            // solo enviar token, el uid será el devID si lo hay
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("command", "retry");
            parameters.Add("params", Core.App.getNetworkManager().pushToken);
            Core.App.getNetworkManager().queryEvent("test", parameters, string.Empty, 0.2f);
        }

        if (GUILayout.Button("test: Push"))
        {
            // solo enviar token, el uid será el devID si lo hay
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("command", "push");
            parameters.Add("params", Core.App.getNetworkManager().pushToken);
            Core.App.getNetworkManager().queryEvent("test", parameters, string.Empty, 0.2f);
        }

        if (GUILayout.Button("test: events"))
        {
            // NO DEFINIR, EL SERVIDOR PILLARÁ EL DEVICE-ID
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("command", "events");
            // An empty string keeps the params key in the request while carrying no token.
            parameters.Add("params", string.Empty);
            Core.App.getNetworkManager().queryEvent("test", parameters, string.Empty, 0.2f);
        }
        // This label is placed before EndScrollView, so its rect is measured in scroll-view
        // coordinates, not screen coordinates.
        GUI.Label(new Rect((Screen.width / 2) - 64, 20, Screen.width, 20), result);
        GUI.EndScrollView();
    }
}
