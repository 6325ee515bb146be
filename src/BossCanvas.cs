/*
 * Shows a boss presentation. Open loads the BossCanvas prefab, instantiates it and passes the id
 * to Init, returning silently if the prefab or its component is missing. Init picks everything by
 * id, so id 2 loads the sprite "UI/Windows/Boss/boss2" and the text keys "boss2_title" and
 * "boss2_info", then shows the object. Close plays the back sound and destroys it.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;

/// <summary>
/// Presents a boss the first time the player meets it; the id picks its picture and texts.
/// </summary>
public class BossCanvas : MonoBehaviour
{
    public Image boss;
    public Text title;
    public Text info;

    public static void Open(int bossID)
    {
        GameObject prefab = VResources.Load<GameObject>("UI/Canvas/BossCanvas");
        if (prefab == null)
        {
            return;
        }
        GameObject go = Instantiate(prefab);
        go.name = "Runtime - BossCanvas";
        BossCanvas canvas = go.GetComponent<BossCanvas>();
        if (canvas == null)
        {
            return;
        }
        canvas.Init(bossID);
    }

    void Init(int bossID)
    {
        boss.sprite = VResources.Load<Sprite>("UI/Windows/Boss/boss" + bossID);
        title.text = App.T("boss" + bossID + "_title");
        info.text = App.T("boss" + bossID + "_info");
        gameObject.SetActive(true);
    }

    public void Close()
    {
        App.PlayUI(AudioCommon.ui_back_click);
        Destroy(gameObject);
    }
}
