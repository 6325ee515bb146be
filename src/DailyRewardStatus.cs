/// <summary>
/// Status of one day of the daily reward calendar as the save game stores it.
/// </summary>
public enum DailyRewardStatus
{
    availableToClaim = 1,
    clamed = 2,
}
