/*
 * Turns a positive integer into an English ordinal such as 1st, 22nd or 113th; zero and negative
 * numbers come back as plain digits.
 */
namespace CYTEVIO.Client.Shared.Helpers
{
    public static class Ordinal
    {
        public static string ToString(int number)
        {
            if (number <= 0) return number.ToString();

            // The last two digits are checked first, so 111, 112 and 113 end in th rather than st,
            // nd or rd.
            switch (number % 100)
            {
                case 11:
                case 12:
                case 13:
                    return number + "th";
            }

            switch (number % 10)
            {
                case 1:
                    return number + "st";
                case 2:
                    return number + "nd";
                case 3:
                    return number + "rd";
                default:
                    return number + "th";
            }
        }
    }
}
