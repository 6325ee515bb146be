/*
 * Debug component that opens victory windows with sample rewards read from bundled text and heroes
 * taken from the current save. The first OnGUI button hides every hideList object, deserializes a
 * reward list, attaches all saved heroes and a new SyncDB, then activates and opens victoryCanvas.
 * The second deserializes a full ServerRewards and swaps its heroes for at most three saved ones
 * before opening the online window. onDropCoins separately spawns a coin prefab and hands it the
 * given counter.
 */
using Core;
using Core.Class.Heroes;
using Core.Class.SaveGame;
using Core.UI.Windows.victory;
using System.Collections.Generic;
using UnityEngine;
using Objects;

public class testVictory : MonoBehaviour
{
	public List<GameObject> hideList;

	public VictoryWindow victoryCanvas;

	public VictoryWindow victoryCanvasOnline;

	public void onDropCoins( UI.HUDCoinCounter cc)
	{
		GameObject go = Instantiate( Resources.Load("Objects/coin/coinSpawn")) as GameObject;
		go.transform.position = new Vector3( 40f, 5, 40f);

		// Setup gets 16 and the counter only when the spawned prefab carries a coinSpawner.
		coinSpawner sp = go.GetComponent<coinSpawner>();
		if(sp)
		{
			sp.Setup( 16, cc);
		}
    }
	public void OnGUI()
	{
		if(GUI.Button(new Rect(Screen.width - 140, 50, 150,40), "Victory Test"))
		{
			foreach(GameObject v in hideList)
			{
				v.SetActive(false);
			}

			//Example Rewards
			string txt = Util.LoadBundledText("testEndLevel_Defeat");
			ServerRewards myRwd = new ServerRewards();
			
			List<RewardItem> _rewards = Util.JSON_Deserialize<List<RewardItem>>(txt);

			// the server sends all participant heroes to show their exp, 
			// this is EXACTLY what a battleReward Class does to server json
			List<string> _keys = new List<string>();
			Dictionary<string, SavedHeroInfo> _heroes = App.getSaveGame().getSavedHeroesInfo(false);
			
			foreach (KeyValuePair<string, SavedHeroInfo> H in _heroes)
			{
				SavedHeroInfo _hero = H.Value;
				if (_hero == null)
					continue;
				//Real hero info == level, exp
				_keys.Add(H.Key);
			}
			
			myRwd.rewards = _rewards;
			myRwd.heroes = _heroes;
			myRwd.syncDB = new SyncDB();
			victoryCanvas.gameObject.SetActive(true);
			victoryCanvas.Open((ServerRewards)myRwd, "test");
		}
		if(GUI.Button(new Rect(Screen.width - 140, 100, 150,40), "Victory Test (Online)"))
		{
			//Example Rewards
			string txt = Util.LoadBundledText("testMatchOnline");
			ServerRewards myRwd = Util.JSON_Deserialize<ServerRewards>(txt);
			//fake heroes
			var dic = new Dictionary<string, SavedHeroInfo>();
			Dictionary<string, SavedHeroInfo> _heroes = App.getSaveGame().getSavedHeroesInfo(false);
			int count=0;
			// count rises before the check, so the fourth entry breaks the loop; null heroes still
			// use up one of the three slots.
			foreach (KeyValuePair<string, SavedHeroInfo> H in _heroes)
			{
				count++;
				if(count >= 4) // only first 3
					break;
				SavedHeroInfo _hero = H.Value;
				if (_hero == null)
					continue;
				//Real hero info == level, exp
				dic[H.Key] = _hero;
			}
			myRwd.heroes = dic;

			victoryCanvasOnline.Open((ServerRewards)myRwd, Constants.LEVELKEY_ONLINE);
		}
	}
}
