/// <summary>
/// How players join an alliance; the number picks the text allianceType0/allianceType1.
/// </summary>
public enum ClanType
{
    clanOpen,
    clanClosed,
}
