/*
 * Shows one toast at a time: any canvas found under the runtime name is destroyed before a fresh
 * prefab is instantiated and given the text.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToastManager : MonoBehaviour {

	public Text msg;

	public static void Show(string text)
	{
        // Destruimos Toast anterior?
        GameObject o = GameObject.Find("Runtime - ToastCanvas");
        if(o) Destroy(o);
        GameObject toast = Instantiate(VResources.Load<GameObject>("UI/Windows/Toast/ToastCanvas"));
        ToastManager instance = toast.GetComponent<ToastManager>();
        // Renaming the instance lets the next Show call find and destroy this canvas.
        instance.name = "Runtime - ToastCanvas";
        instance.msg.text = text;
    }//Show
}//class
