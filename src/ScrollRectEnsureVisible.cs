using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scrolls a vertical list so that one of its rows comes to the middle of the view.
/// </summary>
public class ScrollRectEnsureVisible : MonoBehaviour
{
    public ScrollRect scrollRect;

    /// <summary>
    /// The row's place among the rows of the list sets the scroll position: the first row is the
    /// top (1), the last the bottom (0).
    /// </summary>
    public void CenterOnItem(RectTransform target)
    {
        if (target == null || scrollRect == null || target.parent == null)
        {
            return;
        }
        int count = target.parent.childCount;
        if (count < 2)
        {
            return;
        }
        float index = target.GetSiblingIndex();
        scrollRect.verticalNormalizedPosition = Mathf.Clamp01(1f - index / (count - 1));
    }
}
