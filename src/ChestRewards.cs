using System;
using System.Collections.Generic;
using Core;

/// <summary>
/// The rewards of one chest level (alliance) or division (arena): what always comes, and the pool
/// from which a number of items is drawn.
/// </summary>
[Serializable]
public class ChestRewards
{
    public List<RewardItem> guaranted;
    public List<RewardItem> random;
    public int items;   // how many are drawn from random
}
