/*
 * Shows a star rating: FillStars sets every child Image to the empty sprite, gives the first N
 * children the filled sprite, then shows the object; Deactivate hides it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    [AddComponentMenu("[ PeltaVex ]/MapManager/StarManager", 2)]
    [DisallowMultipleComponent]
    public class StarManager : MonoBehaviour
    {
        public Sprite filledStar;
        public Sprite emptyStar;

        public void FillStars(int stars)
        {
            // Resetting first clears stars left filled by an earlier, higher count. stars must not
            // exceed the child count, because children are indexed directly.
            resetStars();
            for(int i = 0 ; i < stars; i++)
            {
                gameObject.transform.GetChild(i).GetComponent<Image>().sprite = filledStar;
            }
            gameObject.SetActive(true);
        }
        void resetStars()
        {
            Image[] images = GetComponentsInChildren<Image>();
            foreach (Image item in images)
            {
                item.sprite = emptyStar;
            }
        }
        public void Deactivate()
        {
            gameObject.SetActive(false);
        }
    }
}
