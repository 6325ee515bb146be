/// <summary>
/// The answer to a join request; sent by name.
/// </summary>
public enum ClanJoinResponseMode
{
    accepted,
    denied,
}
