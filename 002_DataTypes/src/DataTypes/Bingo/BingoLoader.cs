/*
 * Reads the whole file as text and deserializes it from JSON into a BingoCard.
 */
using System.IO;
using Newtonsoft.Json;

namespace CYTEVIO.DataTypes.Bingo
{
    public static class BingoLoader
    {
        public static BingoCard Load(string fileName)
        {
            return JsonConvert.DeserializeObject<BingoCard>(File.ReadAllText(fileName));
        }
    }
}
