/*
 * Shows a shield sphere when spawned, when hit and when destroyed, firing the matching Animator
 * trigger on hit and destroy, and hides it again after hideTime seconds. Destroy may come before
 * Start; the isStarted and isDestroyMode flags then make Start run the destroy sequence instead.
 */
using UnityEngine;
using System.Collections;

public class ShieldController : MonoBehaviour {

	public Animator animator;
	public Transform sphere;
	bool isStarted = false;
	bool isDestroyMode = false;

	[Range(0.1f, 2f)]
	public float hideTime = 1f;
	
	void Start () {
		isStarted = true;
		if (isDestroyMode) {
			StartCoroutine (iDestroy ());
		} else {
			StartCoroutine (iStart ());
		}
	}

	public void OnHit()
	{
		sphere.gameObject.SetActive (true);
		StartCoroutine (iHit ());
	}

	public void Destroy()
	{
		isDestroyMode = true;
		if (isStarted) {
			// Stops a pending start or hit hide so it cannot hide the sphere during the destroy
			// animation.
			StopAllCoroutines();
			StartCoroutine(iDestroy());
		}
	}

	IEnumerator iStart()
	{
		yield return new WaitForSeconds(hideTime);
		sphere.gameObject.SetActive(false);
	}

	IEnumerator iHit()
	{
		sphere.gameObject.SetActive (true);
		yield return null; //wait a frame
		animator.SetTrigger ("hit");
		yield return new WaitForSeconds(hideTime);
		sphere.gameObject.SetActive(false);
	}

	IEnumerator iDestroy()
	{
		yield return null; //sometime this is not active
		sphere.gameObject.SetActive (true); 	//but it needs to be active to end the animation @HIDE
		yield return null; //wait a frame
		animator.SetTrigger("destroy");
		yield return new WaitForSeconds(hideTime);
		sphere.gameObject.SetActive(false);
	}
}
