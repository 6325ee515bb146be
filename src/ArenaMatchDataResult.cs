using System;

/// <summary>
/// Result of an arena match as the server sends it (matchData): what the player won or lost and
/// who the rival was. A negative score is a defeat.
/// </summary>
[Serializable]
public class ArenaMatchDataResult
{
    public string mode;     // online, onlineRevenge, onlineNPC
    public int myGold;
    public int myGems;
    public int myScore;
    public int myHonor;
    public int myClanPoints;
    public string rivalID;
    public string rivalName;
    public int rivalLevel;
}
