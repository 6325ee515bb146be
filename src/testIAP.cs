/*
 * Debug panel that lists every store product from the IAP object with its title, ID and localized
 * price, each with a Buy button that starts a consumable purchase by product ID.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;
using UnityEngine.Purchasing;

public class testIAP : MonoBehaviour
{
	public Vector2 scrollPosition = Vector2.zero;
	void OnGUI ()
	{
		IAP myIAP = Core.App.getNetworkManager().getIAP();
		// Returning here skips BeginScrollView, so the later EndScrollView is never left without
		// its matching begin.
		if (myIAP == null) return; // sin nada que mostrar
		Product[] prod = myIAP.getProducts();

		GUILayout.BeginVertical();
		GUILayout.Label("\n<b>      IAP Test </b>");
		GUILayout.EndVertical();
		GUILayout.Space(4);

		scrollPosition = GUI.BeginScrollView(
			new Rect(32, 32, 660, 400),
			scrollPosition,
			new Rect(0, 0, 580, 5000), false, true);

		for (int i = 0; i < prod.Length; ++i)
		{
			Product p = prod[i];
			GUILayout.Label("<b>Product:</b> " + p.metadata.localizedTitle);
			GUILayout.Label("<b>UID:</b> " + p.definition.id);
			GUILayout.Label("<b>Price:</b> " + p.metadata.localizedPriceString);
			if (GUILayout.Button("Buy"))
			{
				myIAP.DoBuyConsumableAsync(p.definition.id);
			}
			GUILayout.Space(32);
		}

		GUI.EndScrollView();
	}
}
