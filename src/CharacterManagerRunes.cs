using UnityEngine;
using Core;
using Core.Class.SaveGame;
using Assets.Core.Class.SaveGame;

/// <summary>
/// The nanochip tab of the character screen: the chips the selected hero wears, one per slot. A
/// slot opens the nanochip manager for that hero and slot.
/// </summary>
public class CharacterManagerRunes : MonoBehaviour
{
    public CharacterManager characterManager;
    public RuneManager runeManager;
    public NanobotItem[] nanobots;
    public GameObject[] emptySlots;

    private string heroUID;

    public void UpdatePanel(string uid)
    {
        heroUID = uid;
        SavedRuneInfo[] runes = App.getSaveGame().getHeroRunes(uid);
        for (int i = 0; i < nanobots.Length; i++)
        {
            SavedRuneInfo rune = Util.TryGetValue(runes, i);
            nanobots[i].gameObject.SetActive(rune != null);
            if (i < emptySlots.Length)
            {
                emptySlots[i].SetActive(rune == null);
            }
            if (rune != null)
            {
                nanobots[i].Init(rune);
            }
        }
    }

    public void SelectNanobot(int pos)
    {
        if (string.IsNullOrEmpty(heroUID))
        {
            return;
        }
        App.PlayUI(AudioCommon.ui_generic_click);
        characterManager.CharacterUI.SetActive(false);
        characterManager.ScenarioUI.SetActive(false);
        runeManager.InitSetup();
        runeManager.UpdateInfo(heroUID, pos);
    }
}
