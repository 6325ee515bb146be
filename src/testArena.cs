/*
 * Debug panel for arena matchmaking. A button sends a getMatches command to the ArenaManager
 * event, and OnNetworkResponse parses the ArenaManager reply into an ArenaPlayer, which OnGUI then
 * lists with the MMR of each match. Replies to any other query are stored in result as raw text.
 * Once result is non-empty, it replaces the match list on screen. The panel draws nothing until
 * the IAP object exists.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Purchasing;

using Core;
using Core.Network;
using Core.Class;

public class testArena : Runner
{
    public Vector2 scrollPosition = Vector2.zero;
    public string myParam = string.Empty;
    public ArenaPlayer myArenaPlayer;
    public string result;

    private void OnGUI()
    {
        IAP myIAP = Core.App.getNetworkManager().getIAP();
        if (myIAP == null) return; // sin nada que mostrar
        Product[] prod = myIAP.getProducts();

        GUILayout.BeginVertical();
        GUILayout.Label("\n<b>  Arena Test </b>");
        GUILayout.EndVertical();
        GUILayout.Space(2);

        // The content rect is 5000 high so that the view scrolls vertically, and only the vertical
        // bar is forced on.
        scrollPosition = GUI.BeginScrollView(
            new Rect(32, 32, 640, 400),
            scrollPosition,
            new Rect(0, 0, 580, 5000), false, true);

        if (GUILayout.Button("getMatches"))
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("command", "getMatches");
            // OnNetworkResponse turns an "ArenaManager" reply into myArenaPlayer, which feeds the
            // list below.
            Core.App.getNetworkManager().queryEvent("ArenaManager", parameters, string.Empty, 0.2f);
        }
        GUILayout.Space(10);

        GUILayout.BeginHorizontal();
        myParam = GUILayout.TextArea(myParam, GUILayout.Width(200));
        GUILayout.EndHorizontal();

        if (result != null && result.Length > 0)
        {
            GUI.Label(new Rect((Screen.width / 2) - 64, 20, Screen.width, 20), result);
        }
        else
        {
            if (myArenaPlayer != null && myArenaPlayer.data.matches != null)
            {
                string s = "My MMR:" + myArenaPlayer.data.info.mmr;
                GUI.Label(new Rect(Screen.width / 2, 0, Screen.width, 20), s);
                {
                    for (int i = 0; i < myArenaPlayer.data.matches.Count; ++i)
                    {
                        ArenaPlayer.MatchData m = myArenaPlayer.data.matches[i];
                        // Pads the rank to width 2 and left-aligns the name in 20 characters, so i
                        // = 8 gives " 9.- " followed by the padded name.
                        s = $"{i + 1,2}.- {m.info.name,-20}";
                        var s2 = $"MMR: {m.info.mmr}";
                        // Each row sits 20 pixels below the previous one, so the first match is at
                        // y = 20, just under the MMR header at y = 0.
                        GUI.Label(new Rect(Screen.width / 2 - 64, (i + 1) * 20, Screen.width, (i + 2) * 20 - 1), s);
                        GUI.Label(new Rect(Screen.width / 2 + 150, (i + 1) * 20, Screen.width, (i + 2) * 20 - 1), s2);
                    }
                }
            }
        }
        GUI.EndScrollView();
    }//OnGUI

    public override bool OnNetworkResponse(string query,
                                           NetworkManager.NetworkResponse response,
                                           string uid,
                                           ServerRewards sReward)
    {
        Debug.LogFormat("<b>TestArena: Recibido el evento de peticion {0}</b>:\n{1}", query, response.Data);
        switch (query)
        {
            case "ArenaManager":
                myArenaPlayer = new ArenaPlayer(response.Data);

                break;
            default:
                result = response.Data;
                break;
        }

        return true;
    }
}
