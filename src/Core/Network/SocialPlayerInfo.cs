/*
 * Serializable record of a player's public profile figures.
 */
namespace Core.Network

{
    using Core.Class;

    [System.Serializable]
    public class SocialPlayerInfo 
    {
        public string displayName;
        public long level;
        public long gold;
        public long gems;
        public long heroesCount;
    }
}
