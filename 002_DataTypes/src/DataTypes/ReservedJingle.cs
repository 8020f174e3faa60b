/*
 * Ties a keypad number to a single jingle path.
 */
namespace CYTEVIO.DataTypes
{
    public class ReservedJingle
    {
        public int Keypad { get; set; }

        public string Path { get; set; }
    }
}
