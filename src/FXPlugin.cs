using UnityEngine;
using Core;

/// <summary>
/// This is an empty component with no behaviour.
/// </summary>
public class FXPlugin : MonoBehaviour {
    // Use this for initialization
    void Start () {

	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
