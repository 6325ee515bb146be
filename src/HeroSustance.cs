/// <summary>
/// Hero substance (element). Util.getSustanceKey/getSustanceByKey map it to the data keys. unknown is the
/// default value (0): HeroList.getHeroCollection reads a substance of 0 as "every substance".
/// </summary>
public enum HeroSustance
{
    unknown,
    blue,
    dark,
    green,
    light,
    red
}
