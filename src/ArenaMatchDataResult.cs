using System;

/// <summary>
/// An arena match as the server sends it (matchData): the match and rival when it is entered,
/// and afterwards what the player won or lost. A negative score is a defeat.
/// </summary>
[Serializable]
public class ArenaMatchDataResult
{
    public string mode;     // online, onlineRevenge, onlineNPC
    public string arenaMatchID;
    public int myGold;
    public int myGems;
    public int myScore;
    public int myHonor;
    public int myClanPoints;
    public string rivalID;
    public string rivalName;
    public int rivalLevel;
}
