/*
 * Request data that pairs a keypad number with a name and a group.
 */
namespace CYTEVIO.DataTypes
{
    public class UpdateKeypadRequest
    {
        public string Name { get; set; }

        public int Keypad { get; set; }

        public string Group { get; set; }
    }
}
