using CYTEVIO.Client.Shared.Helpers;
using Sentry;
using System;

namespace VirtualBuzzer.Android.Helper
{
    static class Logger
    {
        /// <summary>
        /// Sends exc to Sentry unless ExceptionHelper.Capture returns false for it.
        /// </summary>
        public static void LogException(Exception exc)
        {
            //! exceptions that have already been sent can be excluded from future logging
            if (!ExceptionHelper.Capture(exc))
            {
                return;
            }

            SentrySdk.CaptureException(exc);
        }

        public static void TrackEvent(string message)
        {
            // Events go at Info level.
            SentrySdk.CaptureMessage(message, SentryLevel.Info);
        }
    }
}
