/// <summary>
/// The leaderboards; the name is sent to the server as getRanking_&lt;name&gt;.
/// </summary>
public enum RankType
{
    MyAllies,
    MyRank,
    Top50,
    TopAlliances,
}
