using UnityEngine;

/// <summary>
/// Places a hero model shown in the UI; each hero has its own offset and scale, kept in
/// heroOffsets by hero key (the part before the first '-').
/// </summary>
public class CharacterPositionUI : MonoBehaviour
{
    [System.Serializable]
    public class HeroOffset
    {
        public string key;
        public Vector3 position;
        public float scale = 1f;
    }

    public HeroOffset[] heroOffsets;

    private Vector3 basePosition;
    private Vector3 baseScale;
    private bool initialized;

    public void SetHeroKey(string key)
    {
        if (!initialized)
        {
            basePosition = transform.localPosition;
            baseScale = transform.localScale;
            initialized = true;
        }

        transform.localPosition = basePosition;
        transform.localScale = baseScale;
        if (string.IsNullOrEmpty(key) || heroOffsets == null)
        {
            return;
        }

        string heroKey = key.Split('-')[0];
        foreach (HeroOffset offset in heroOffsets)
        {
            if (offset != null && offset.key == heroKey)
            {
                transform.localPosition = basePosition + offset.position;
                transform.localScale = baseScale * offset.scale;
                return;
            }
        }
    }
}
