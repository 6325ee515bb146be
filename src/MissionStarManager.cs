/*
 * Shows a mission's star rating by swapping child Image sprites between empty and filled sets.
 */
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class MissionStarManager : MonoBehaviour
{
    public Sprite[] filledStars;
    public Sprite[] emptyStars;

    public void FillStars(int stars)
    {
        resetStars();
        // Child i gets filledStars[i], so stars = 2 fills the first two children after all were
        // reset to empty.
        for (int i = 0; i < stars; i++)
        {
            this.gameObject.transform.GetChild(i).GetComponent<Image>().sprite = this.filledStars[i];
        }

        this.gameObject.SetActive(true);
    }

    private void resetStars()
    {
        Image[] images = GetComponentsInChildren<Image>();
        for (int i = 0; i < images.Length; i++)
        {
            images[i].sprite = this.emptyStars[i];
        }
    }

    public void Deactivate()
    {
        this.gameObject.SetActive(false);
    }
}
