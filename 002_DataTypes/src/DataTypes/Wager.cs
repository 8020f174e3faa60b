/*
 * Holds only an enum of wager types, which has a single None value.
 */
namespace CYTEVIO.DataTypes
{
    public class Wager
    {
        public enum WagerType
        {
            None = 0
        }
    }
}
