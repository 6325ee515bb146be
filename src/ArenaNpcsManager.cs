using System.Collections.Generic;
using UnityEngine;
using Core;
using static Core.Class.ArenaPlayer;

/// <summary>
/// The arena's NPC rivals panel: asks the server for the rivals when opened and lists them; a
/// rival that is unlocked and off cooldown opens the team selection against it.
/// </summary>
public class ArenaNpcsManager : MonoBehaviour
{
    public ArenaManager arenaManager;
    public Transform content;
    public OpponentItemScript template;

    private List<OpponentItemScript> _list = new List<OpponentItemScript>();

    public void OnEnable()
    {
        var args = new Dictionary<string, object>();
        args.Add("command", "getNPCRivals");
        App.getNetworkManager().queryEvent("ArenaManager", args, "getNPCRivals");
    }

    public void Init(List<ArenaNPCRival> npcs)
    {
        template.gameObject.SetActive(false);
        foreach (OpponentItemScript item in _list)
        {
            Destroy(item.gameObject);
        }
        _list.Clear();

        if (npcs == null)
            return;

        foreach (ArenaNPCRival rival in npcs)
        {
            if (rival == null)
                continue;
            OpponentItemScript item = Instantiate(template);
            item.gameObject.SetActive(true);
            item.transform.SetParent(content, false);
            item.Init(rival);
            item.button.onClick.AddListener(delegate { OnClickRival(item); });
            _list.Add(item);
        }
    }

    private void OnClickRival(OpponentItemScript item)
    {
        App.PlayUI(AudioCommon.ui_generic_click);
        if (item.LockedNPC || !item.Open)
            return;

        gameObject.SetActive(false);
        arenaManager.OpenHeroSelection(item.rivalInfo);
    }
}
