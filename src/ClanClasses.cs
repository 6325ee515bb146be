/*
 * Serializable data shapes for clan and social data: players with shared profile info, officer
 * timestamps, extra clan settings and season info. ClanSeasonInfo.clanPoints feeds the season info
 * rows that ChestRewardManager.ShowInfo builds.
 */
using System;
using System.Collections.Generic;

[Serializable()]
public class PlayerScriptData
{
    public PlayerSharedInfo sharedInfo;
}

[Serializable()]
public class PlayerSharedInfo
{
    public string avatar;
    public int level;
    public int clanPoints;
    public bool hacker;
}

[Serializable()]
public class SocialPlayer
{
    public string id;
    public string displayName;
    public AllianceManager.AllianceRanks rank;
    public bool online;
    public PlayerScriptData scriptData;

    public SocialPlayer()
    {
        this.scriptData = new PlayerScriptData();
    }

    /// <summary>
    /// Replaces a null scriptData, but sharedInfo itself has no initializer here, so this can still
    /// return null.
    /// </summary>
    public PlayerSharedInfo getSharedInfo()
    {
        if(this.scriptData == null)
            this.scriptData = new PlayerScriptData();
        return this.scriptData.sharedInfo;
    }
}

[Serializable()]
public class ClanOfficerData
{
    public int ts;

    public ClanOfficerData(int ts)
    {
        this.ts = ts;
    }
}

[Serializable()]
public class ClanExtraData
{
    public string _id;
    public int emblemID;
 	public ClanType mode;
	public string teamName;
    public string info;
    public int cachedMembers;
    public Dictionary<string, SocialPlayer> joinRequests;
    public Dictionary<string, ClanOfficerData> officers;
    public int points;

    /// <summary>
    /// Copies only emblemID, mode and info; a null source leaves every field at its default.
    /// </summary>
    public ClanExtraData(ClanExtraData src)
    {
        if(src == null)
            return;
        this.emblemID = src.emblemID;
        this.mode = src.mode;
        this.info = src.info;
    }

    /// <summary>
    /// Only this constructor creates joinRequests; the other two leave it null.
    /// </summary>
    public ClanExtraData(int _emblemID, string _info, ClanType _mode)
    {
        this.emblemID = _emblemID;
        this.mode = _mode;
        this.info = _info;
        this.joinRequests = new Dictionary<string, SocialPlayer>();
    }

	public ClanExtraData(int _emblemID, string _teamName)
	{
		this.emblemID = _emblemID;
		this.teamName = _teamName;
	}
}

[Serializable()]
public class ClanSeasonInfo
{
    public int seasonCount;
    public int seasonID;
    public float days;
    public float wait;
    /// <summary>
    /// Each key becomes one season info row, and the same key is what ChestRewardManager.GoTo
    /// dispatches on.
    /// </summary>
    public Dictionary<string, List<int>> clanPoints;
}
