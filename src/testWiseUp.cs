using UnityEngine;
using Core;

/// <summary>
/// Debug runner that shows the WiseUp hint popup for heroKey from an IMGUI button.
/// </summary>
public class testWiseUp : Runner {
	public WiseUp wiseUp_prefab;
	public string heroKey = "bowman.green";

	public override void Start()
	{
		base.Start();
		// The prefab starts hidden so it only appears when the button calls Show.
		wiseUp_prefab.gameObject.SetActive(false);
	}

	public void OnGUI()
	{
		if( GUI.Button(new Rect(Screen.width - 140, 50, 130,40), "WiseUp Test")){
			// Show runs its animation as a coroutine, which an inactive object cannot start.
			wiseUp_prefab.gameObject.SetActive(true);
			wiseUp_prefab.Show(heroKey);
		}
	}
	
}
