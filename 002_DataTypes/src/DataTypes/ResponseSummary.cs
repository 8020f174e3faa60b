/*
 * Per-answer response counts alongside an array of labels.
 */
namespace CYTEVIO.DataTypes
{
    public class ResponseSummary
    {
        public int[] ResponseCountPerAnswer { get; set; }
        public string[] Labels { get; set; }
    }
}
