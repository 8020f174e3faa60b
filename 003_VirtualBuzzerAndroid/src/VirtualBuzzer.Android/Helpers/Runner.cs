/*
 * Runs actions so that any exception goes to Logger.LogException instead of being thrown, either
 * directly, on an activity's UI thread, or after a delay. DelayAsync is async void, so callers
 * cannot await it; if the delay or the action fails, the error is logged.
 */
using Android.App;
using System;
using System.Threading.Tasks;

namespace VirtualBuzzer.Android.Helper
{
    static class Runner
    {
        public static void RunWithLog(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }

        public static void RunWithLogOnUIThread(Activity activity, Action action) => 
            activity.RunOnUiThread(() => RunWithLog(action));

        public static async void DelayAsync(int delay, Action action)
        {
            try
            {
                await Task.Delay(delay);
                action();
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }

    }
}
