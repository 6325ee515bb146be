using UnityEngine;

/// <summary>
/// Badge shown over a button when something waits for the player.
/// </summary>
public class NotificationMark : MonoBehaviour
{
    public bool Show
    {
        get { return gameObject.activeSelf; }
        set { gameObject.SetActive(value); }
    }

    /// <summary>
    /// Moves the badge to another corner of its parent (anchor and pivot in 0..1).
    /// </summary>
    public void ChangeAnchor(Vector2 anchor)
    {
        RectTransform rt = transform as RectTransform;
        if (rt == null) { return; }
        rt.anchorMin = anchor;
        rt.anchorMax = anchor;
        rt.pivot = anchor;
        rt.anchoredPosition = Vector2.zero;
    }
}
