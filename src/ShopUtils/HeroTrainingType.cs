namespace ShopUtils
{
    /// <summary>
    /// Gym action, sent as an int in the "train" parameter of heroTraining.
    /// </summary>
    public enum HeroTrainingType
    {
        Start,
        LevelUp,
        BackToInventory,
        Unlock
    }
}
