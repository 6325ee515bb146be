/*
 * Substance button data: key, tintable icon and toggled highlight.
 */
using UnityEngine;
using UnityEngine.UI;
using Core.Class.Heroes;

public class CollectionSustance : MonoBehaviour {

	public HeroSustance key;

	public Image icon;
	public GameObject highlight;
}
