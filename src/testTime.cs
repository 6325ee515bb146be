/*
 * Debug panel that reads the network clock and the saved inventory on every frame and prints the
 * server time, the elapsed seconds and sample countdowns. SecondsTo is called with targets one
 * hour, one day and two days past the server sync, each plus ten seconds, and writes formatted
 * text into result. The panel also shows the energy count and the countdown to the nextEnergy
 * timer. A button requests a syncPlayer event.
 */
using Core;
using Core.Class;
using UnityEngine;

public class testTime : MonoBehaviour
{

    void OnGUI()
    {
        SavedInventory inv = App.getSaveGame().getSavedInventoryInfo();
        NetworkTime networkTime = Core.App.getTime();
        GUILayout.BeginArea(new Rect(64, 64, 400, Screen.height - 128));
        GUILayout.Label("<b>---------- Time Test Info ----------</b>");
        GUILayout.Label(networkTime.Log());
        GUILayout.Label("Server Time " + networkTime.TimestampToString(networkTime.Now()));
        GUILayout.Label("Elapsed Seconds " + networkTime.getElapsedMS() / 1000);
        GUILayout.Space(16);
        GUILayout.Label("<b>SecondsTo Examples:</b>");
        string result = "--";
        // The targets are built in seconds: 60*60+10 = 3610 past the sync point, then 86410 for
        // one day and 172810 for two days.
        networkTime.SecondsTo(networkTime.GetServerSyncInSeconds() + (60 * 60) + 10, ref result, true);
        GUILayout.Label($"TimeTo (60 min,10 secs.) >> {result}");
        networkTime.SecondsTo(networkTime.GetServerSyncInSeconds() + (60 * 60 * 24) + 10, ref result, true);
        GUILayout.Label($"TimeTo (1 day,10 secs.) >> {result}");
        networkTime.SecondsTo(networkTime.GetServerSyncInSeconds() + (60 * 60 * 24 * 2) + 10, ref result, true);
        GUILayout.Label($"TimeTo (2 day, 10 secs.) >> {result}");
        GUILayout.Space(16);
        GUILayout.Label("<b>Energy Timer:</b>");
        // Obtenemos timer y Actualizar timers
        long mySeconds = networkTime.SecondsTo((long)App.getSaveGame().getTimer("nextEnergy", false), ref result, true);
        GUILayout.Label($"Energy Counter: {inv.energy} / {inv.maxEnergy}");
        GUILayout.Label($"NextEnergy: {result} / Result: {mySeconds}");
        GUILayout.Space(8);
        if (GUILayout.Button("Sync Player Timers"))
        {
            App.getNetworkManager().queryEvent("syncPlayer", null, string.Empty, 0.2f);
        }
        GUILayout.EndArea();

    }//OnGUI

}//testTime
