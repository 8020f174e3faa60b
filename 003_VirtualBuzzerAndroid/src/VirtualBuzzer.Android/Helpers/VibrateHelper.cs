/*
 * Vibrates the device for the given number of seconds and swallows any exception, including an
 * unsupported device, so callers carry on without vibration.
 */
using System;

namespace VirtualBuzzer.Android.Helper
{
    public class VibrateHelper
    {
        public static void Vibrate(double seconds)
        {
            try
            {
                Xamarin.Essentials.Vibration.Vibrate(TimeSpan.FromSeconds(seconds));
            }
            catch (Xamarin.Essentials.FeatureNotSupportedException)
            {
            }
            catch (Exception)
            {
            }
        }
    }
}
