/*
 * Raises tutorial highlight objects above other UI by giving them an override-sorting Canvas on
 * the "Modal" layer. The component's own object gets order 200, and focused targets get 300 so
 * they sit on top of it. On enable, a named overlayItem is looked up by name after 0.1 s and
 * focused.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class TutorialCanvasOrder : MonoBehaviour {

    public string overlayItem;

    // Use this for initialization
    void Start () {
		Image g = this.GetComponent<Image>();
		if(g != null)
		{
			// Tints the object's own image half-transparent blue.
			g.color = new Color32(0, 0, 255, 128);
		}
		Canvas c = this.gameObject.GetComponent<Canvas>();
		if(c == null)
		{
			c = this.gameObject.AddComponent<Canvas>();
		}
        c.overrideSorting = true;
        c.sortingLayerName = "Modal";
        c.sortingOrder = 200;
	}
	
	public IEnumerator iFocusByName(string name)
	{
		yield return new WaitForSeconds(0.1f);
		if(string.IsNullOrEmpty(name))
		{
			yield break;
		}
		yield return StartCoroutine(iFocus(GameObject.Find(name)));
	}
	
    public IEnumerator iFocus(GameObject go)
	{
		yield return null;
		if(go == null)
		{
			yield break;
		}
		Canvas c = go.GetComponent<Canvas>();
		if(c == null)
		{
			c = go.AddComponent<Canvas>();
		}
        c.overrideSorting = true;
        c.sortingLayerName = "Modal";
        c.sortingOrder = 300;

        // A nested Canvas needs its own GraphicRaycaster to receive UI clicks.
        if(go.GetComponent<UnityEngine.UI.GraphicRaycaster>() == null)
        {
            go.AddComponent<UnityEngine.UI.GraphicRaycaster>();
        }
	}
	public void FocusParent(GameObject go)
	{
        if (go != null)
        {
            if (go.transform.parent != null)
            {
                StartCoroutine(iFocus(go.transform.parent.gameObject));
            }
        }
	}
	
	void OnEnable()
	{
		// A null name passes this check, but iFocusByName then ends without focusing anything.
		if(this.overlayItem == string.Empty)
		{
			return;
		}
		
		StartCoroutine(iFocusByName(this.overlayItem));
	}
}
