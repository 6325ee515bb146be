/*
 * Holds the UI references for one skill entry, including its locked image.
 */
using UnityEngine;
using UnityEngine.UI;
using Core.Class.Heroes;

public class CharacterSkillItem : MonoBehaviour 
{
    public Animator		animator;
    public Image		background;
    public GameObject	highlight;
    public Image		icon;
    public Image        Locked;
}
