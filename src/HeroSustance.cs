/// <summary>
/// Hero substance (element). Util.getSustanceKey/getSustanceByKey map it to the data keys.
/// </summary>
public enum HeroSustance
{
    blue,
    dark,
    green,
    light,
    red,
    unknown
}
