/// <summary>
/// Special rule of a mission (ChapterMission.specialFeatures.type).
/// </summary>
public enum SpecialFeaturesType
{
    heroesPowerUp,
    heroesWeakened
}
