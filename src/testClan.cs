/*
 * Debug panel that sends clan requests through the static query methods of ClanManager. It passes
 * the inspector fields clanName, clanID, playerID, chatText, responseMode and playerAction as
 * arguments. The buttons are grouped into clan management, join requests and chat, and each button
 * label echoes the values it will send. Like the other test panels, it draws nothing until the IAP
 * object exists.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;
using UnityEngine.Purchasing;

public class testClan : MonoBehaviour
{
    public Vector2 scrollPosition = Vector2.zero;
    public string clanName = "DEV_CLAN_002";
    public string clanID = "0";
    public string playerID = "0";
    public string chatText = "Texto de Chat de Prueba";
    public ClanJoinResponseMode responseMode = ClanJoinResponseMode.denied;
    public ClanPlayerAction playerAction = ClanPlayerAction.kick;

    private void OnGUI()
    {
        IAP myIAP = Core.App.getNetworkManager().getIAP();
        // Returning before BeginScrollView means no scroll view is left unclosed on this frame.
        if (myIAP == null) return; // sin nada que mostrar
        Product[] prod = myIAP.getProducts();
        // The 5000-high content rect lets the stacked buttons scroll, and only the vertical bar is
        // always shown.
        scrollPosition = GUI.BeginScrollView(new Rect(32, 32, 660, 500),
                                             scrollPosition,
                                             new Rect(0, 0, 580, 5000), false, true);

        GUILayout.Space(15);
        GUILayout.BeginVertical();
        GUILayout.Label("<b><color=yellow> CLAN TESTS</color></b>");
        GUILayout.EndVertical();
        GUILayout.Space(5);

        if (GUILayout.Button("  <b>GET CLAN</b>"))
        {
            ClanManager.queryGetClan();
        }
        GUILayout.Space(4);
        if (GUILayout.Button($"  <b>CREATE CLAN</b>\nName: <{clanName}>  "))
        {
            // A fixed MMR is sent with the create request, and the description and clan type are
            // fixed as well.
            int mmr = 123;
            ClanManager.queryCreateClan(clanName, mmr, "Clan de test", ClanType.clanOpen);
        }
        GUILayout.Space(4);
        if (GUILayout.Button($"  <b>UPDATE CLAN</b>\nclanID: <{clanID}>  "))
        {
            // Keeps the name but randomizes the MMR in 500–999 and the description number in
            // 100000–199999, since the int form of Random.Range excludes its upper bound; each
            // press therefore sends different data.
            string newName = clanName;
            int newMMR = Random.Range(500, 1000);
            string newDescription = $"Clan Info Random #{Random.Range(100000, 200000)}";
            ClanManager.queryUpdateClan(clanID, newName, newMMR, newDescription, ClanType.clanOpen);
        }
        GUILayout.Space(4);
        if (GUILayout.Button("  <b>EXIT CLAN</b>  "))
        {
            ClanManager.queryExitClan();
        }

        GUILayout.Space(15);
        GUILayout.BeginVertical();
        GUILayout.Label("<b><color=yellow> CLAN JOIN-REQUESTS</color></b>");
        GUILayout.EndVertical();
        GUILayout.Space(5);

        if (GUILayout.Button($"  <b>JOIN CLAN</b>\nteamID <{clanID}>  "))
        {
            ClanManager.queryJoinClan(clanID);
        }

        GUILayout.Space(4);

        // Sends the chosen responseMode for playerID's request to join clanID; responseMode
        // defaults to denied.
        if (GUILayout.Button($"  <b>JOIN-REQUEST RESPONSE</b>\nplayerID:<{playerID}>\nteamID <{clanID}>\nmode <{responseMode}> "))
        {
            ClanManager.queryJoinRequestResponse(clanID, playerID, responseMode);
        }
        GUILayout.Space(4);

        if (GUILayout.Button("  <b>CLEAR JOIN-REQUEST</b>"))
        {
            ClanManager.queryCleanJoinRequest(false);
        }
        GUILayout.Space(4);


        if (GUILayout.Button($"  <b>PLAYER-ACTION</b>\nplayerID:<{playerID}>\nteamID <{clanID}>\naction <{playerAction}> "))
        {
            ClanManager.queryPlayerAction(clanID, playerID, playerAction);
        }

        GUILayout.Space(15);
        GUILayout.BeginVertical();
        GUILayout.Label("<b><color=yellow> CLAN CHAT</color></b>");
        GUILayout.EndVertical();
        GUILayout.Space(5);

        // The button label marks playerID 0 as everyone, and "0" is the field's default value.
        if (GUILayout.Button($"  <b>CHAT</b>\nteamID <{clanID}>\nplayerID <{playerID}> (0=All)\ntext <{chatText}>"))
        {
            ClanManager.queryChat(clanID, playerID, chatText);
        }

        if (GUILayout.Button($"  <b>OPEN CHAT</b>"))
        {
            // Opens the chat canvas directly, without sending any request.
            ChatCanvas.Open();
        }

        GUI.EndScrollView();
    }
}
