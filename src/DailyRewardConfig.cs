using System;
using Core;

/// <summary>
/// The daily reward calendar of the month and the beginner rewards, as the server sends them
/// (dailyReward.pak). There is no bundled default.
/// </summary>
public class DailyRewardConfig
{
    [Serializable]
    public class Property
    {
        public RewardItem[] rewards;
        public RewardItem[] beginnerRewards;
    }

    private Property _data;
    public string md5;

    public DailyRewardConfig()
    {
        this.md5 = "0";
    }

    public bool Load(string json, string _md5)
    {
        try
        {
            _data = Util.JSON_Deserialize<Property>(json);
            md5 = Util.CalculateHASH(_md5, json);
            return true;
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogWarning("<b><color=red>Corrupted File: DailyReward</color></b>\n" + e.ToString());
            return false;
        }
    }

    public Property get()
    {
        return _data;
    }
}
