/*
 * Holds a saved record of plain public fields that the default constructor leaves at defaults, and
 * Clone returns a separate copy whose array is duplicated so that editing it leaves the source
 * alone.
 */
namespace Assets.Core.Class.SaveGame
{
    public class SavedRuneInfo
    {
        public string uid;
        public string s;
        public int p;
        public int l;
        public int t;
        public string[] o;

        public SavedRuneInfo()
        {
            
        }

        public SavedRuneInfo(string s, int p, int rarity)
        {
            this.s = s;
            this.p = p;
            // The array starts with rarity null entries, for example three slots when rarity is 3.
            this.o = new string[rarity];
        }

        internal SavedRuneInfo Clone()
        {
            var copy = new SavedRuneInfo();
            copy.uid = this.uid;
            copy.s = this.s;
            copy.p = this.p;
            copy.l = this.l;
            copy.t = this.t;
            // o must be non-null here, which the parameterless constructor alone does not ensure.
            copy.o = (string[])this.o.Clone();

            return copy;
        }
    }
}
