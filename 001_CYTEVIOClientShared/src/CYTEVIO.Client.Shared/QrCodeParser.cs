/*
 * Splits and builds codes of the form token_name; Parse accepts only codes starting with "CYTEVIO"
 * that contain an underscore, and code must not be null.
 */
using System;

namespace CYTEVIO.Client.Shared
{
    public static class QrCodeParser
    {
        #region Methods

        public static bool Parse(string code, out string token, out string name)
        {
            token = string.Empty;
            name = string.Empty;

            if (!code.StartsWith("CYTEVIO")) return false;
            if (!code.Contains("_")) return false;

            // Splitting at the first underscore keeps the prefix in the token and later
            // underscores in the name: "CYTEVIOab_My_Quiz" gives "CYTEVIOab" and "My_Quiz".
            var values = code.Split(new char[] { '_' }, 2);
            token = values[0];
            name = values[1];

            return true;
        }

        public static string Combine(string token, string name) => token + "_" + name;

        #endregion Methods
    }
}
