/*
 * Reports an emulator when Build.Fingerprint contains "vbox" or "generic", computing the result
 * once and caching it. A null fingerprint counts as not an emulator.
 */
using System;
using Android.Content;
using Android.Media;
using Android.OS;
using AndroidHUD;

namespace VirtualBuzzer.Android
{
    static class EmulatorDetection
    {
        static bool? cache = null;
        public static bool isEmulator(bool LicensedPlayers = false)
        {
            if (!cache.HasValue)
            {
                cache = Build.Fingerprint != null
                        && (Build.Fingerprint.Contains("vbox") || Build.Fingerprint.Contains("generic"));
            }
            return cache.Value;
        }
    }
}
