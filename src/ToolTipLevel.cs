using UnityEngine;


/// <summary>
/// Hides its object at start once the player level reaches hideOnLevel.
/// </summary>
public class ToolTipLevel : MonoBehaviour
{
    public int hideOnLevel = 3;

    // Start is called before the first frame update
    void Start()
    {
        int level = Core.App.getSaveGame().getPlayerLevel();

        // Checked only once in Start, so a level-up while the tooltip is showing does not hide it.
        if (level >= hideOnLevel)
        {
            gameObject.SetActive(false);
        }
    }

}
