/// <summary>
/// Campaign stage values. The difficulties are the numbers the save game stores (0 normal,
/// 1 hard "history_1", 2 hell "history_2").
/// </summary>
public class StageClass
{
    public class MissionData
    {
        public static class defaultDifficulty
        {
            public const int normal = 0;
            public const int hard = 1;
            public const int hell = 2;
        }
    }
}
