/*
 * Checks pins and stores a server number from 0 to 9 in a pin's fourth digit; Decode recovers that
 * number, and UrlFromServerCode turns it into a base address.
 */
using System;
using System.Text;

namespace CYTEVIO.DataTypes
{
    public class PinCode
    {
        /// <summary>
        /// Returns true only for strings of five or more ASCII digits; null or empty input returns
        /// false.
        /// </summary>
        public static bool IsValid(string pincode)
        {
            if (string.IsNullOrEmpty(pincode))
                return false;
            if (pincode.Length < 5)
                return false;
            foreach (char c in pincode)
            {
                if (c < '0' || c > '9')
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Example: for pin 18345 and serverId 5, the second digit 8 plus 5 is 13, which wraps to 3
        /// and gives 18335; pins below 10000 throw.
        /// </summary>
        public static string Encode(int pin, int serverId)
        {
            if (pin < 10000)
                throw new ArgumentException();
            StringBuilder sb = new StringBuilder(pin.ToString());
            int serverDigit = int.Parse(sb[1].ToString()) + serverId;
            if (serverDigit > 9)
                serverDigit -= 10;
            sb[3] = serverDigit.ToString()[0];
            return sb.ToString();            
        }

        /// <summary>
        /// Expects digits at indexes 1 and 3; for 18335 the digit 3 is below 8, so 13 minus 8 gives
        /// back 5.
        /// </summary>
        public static int Decode(string pin)
        {
            int baseDigit = int.Parse(pin[1].ToString());
            int serverDigit = int.Parse(pin[3].ToString());
            if (serverDigit < baseDigit)
                serverDigit += 10;
            return serverDigit - baseDigit;
        }

        /// <summary>
        /// Code 8, and any code outside 0 to 9, returns null.
        /// </summary>
        public static string UrlFromServerCode(int code)
        {
            switch (code)
            {
                case 0: return "https://dev.quizserver.example";
                case 1: return "https://www.quizserver.example";
                case 2: return "https://eu.quizserver.example";
                case 3: return "https://uk.quizserver.example";
                case 4: return "https://au.quizserver.example";
                case 5: return "https://us.quizserver.example";
                case 6: return "https://www.partnerquiz.example";
                case 7: return "https://asia.quizserver.example";                
                case 9: return "https://live.quizserver.example";
                default: return null;
            }
        }
    }
}
