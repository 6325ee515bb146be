/*
 * Shows the remaining time of the save game's clock offer and hides itself when there is no offer
 * or its time is negative. OnEnable starts a loop that refreshes the text every second until
 * UpdateInfo fails.
 */
using Core;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ClockOfferMenuManager : MonoBehaviour
{
	public Text textTimer;

	void OnEnable ()
	{
		if (UpdateInfo()) StartCoroutine(iClock());
	}

	//
	// Actualiza los textos dependiendo de lo disponible o no
	//
	public bool UpdateInfo()
	{
		// Starting at -1 makes a missing save game fall through to the negative check and hide the
		// panel.
		int _remainingSeconds = -1;
		if (App.getSaveGame() != null && App.getSaveGame().getClockOffer(out _remainingSeconds) == null)
		{
			this.gameObject.SetActive(false);
			return false;
		}

		if (_remainingSeconds < 0)
		{
			this.gameObject.SetActive(false);
			return false;
		}

		textTimer.text = App.getTime().SecondsToString(_remainingSeconds);
		if (!this.gameObject.activeSelf) this.gameObject.SetActive(true);

		return true;
	}

	IEnumerator iClock()
	{
		while (true)
		{
			if (!UpdateInfo()) yield break;
			yield return new WaitForSeconds(1f);
		}
	}
}
