/*
 * Shows a non-cancelable dialog with yes and no buttons and lets an async caller await which one
 * was pressed, true for yes. A thread-pool thread blocks on an AutoResetEvent while the UI thread
 * shows the dialog. Each button handler records the choice and sets the event, and the dialog is
 * disposed once the wait returns.
 */
using Android.App;
using Android.Content;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace VirtualBuzzer.Android.Helper
{
    static class AlertHelper
    {
        public static async Task<bool> DisplayAlertAsync(
            Activity activity, string title, string message, string yesText, string noText)
        {
            var objDialog = new AlertDialog.Builder(activity).SetTitle(title).SetMessage(message).SetCancelable(false).Create();

            var result = false;
            await Task.Run(() =>
            {
                var waitHandle = new AutoResetEvent(false);

                // Null button texts fall back to "yes" and "no".
                objDialog.SetButton((int)DialogButtonType.Positive, yesText ?? "yes", (object sender, DialogClickEventArgs e) =>
                {
                    result = true;
                    waitHandle.Set();
                });

                objDialog.SetButton((int)DialogButtonType.Negative, noText ?? "no", (object sender, DialogClickEventArgs e) =>
                {
                    result = false;
                    waitHandle.Set();
                });

                activity.RunOnUiThread(() => { objDialog.Show(); });

                waitHandle.WaitOne();
            });
            objDialog.Dispose();

            return result;
        }
    }
}
