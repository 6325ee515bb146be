/*
 * Keeps a single persistent splash canvas: the first instance becomes Instance and survives scene
 * loads, later copies destroy themselves, and ShowSplash or HideSplash changes the canvas only
 * when its state differs.
 */
using UnityEngine;

public class LoadingSplash : MonoBehaviour {

	public Canvas loadingCanvas;
	public static LoadingSplash Instance;

	private void Awake()
	{
		if(Instance == null)
		{
			Instance = this;
		}
		else
		{
			Destroy(gameObject);
		}
	}

	// Use this for initialization
	void Start () {
		DontDestroyOnLoad(gameObject);
		HideSplash();
	}

	public void ShowSplash()
	{
		if(!loadingCanvas.isActiveAndEnabled)
			loadingCanvas.gameObject.SetActive(true);
	}

	public void HideSplash()
	{
		if(loadingCanvas.isActiveAndEnabled)
			loadingCanvas.gameObject.SetActive(false);
	}
}
