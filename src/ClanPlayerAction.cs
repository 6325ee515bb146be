/// <summary>
/// What an officer does to a member; sent by name.
/// </summary>
public enum ClanPlayerAction
{
    kick,
    officer,
    soldier,
}
