/*
 * Android implementation of the shared BuzzerGame. It keeps settings in the main activity's
 * private preferences, shows the connection spinner, toasts and localized messages, opens the game
 * activity and drives the ticket dialog. The base class calls OnGetTicket, which stores the
 * groups. A ticket-in-use or invalid-ticket reply resets the connecting flag, shows a message and,
 * 1500 ms later, reopens the dialog with those stored groups.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidHUD;
using AndroidX.RecyclerView.Widget;
using CYTEVIO.Client.Shared;
using CYTEVIO.Client.Shared.Helpers;
using Xamarin.Essentials;
using App = Android.App;
using Bundle = Android.OS.Bundle;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;
using FragmentTransaction = AndroidX.Fragment.App.FragmentTransaction;
using Resource = VirtualBuzzer.Android.Resource;
using VirtualBuzzer.Android.Dialogs;
using VirtualBuzzer.Android.Helper;

namespace VirtualBuzzer.Android
{
    public class BuzzerGameAndroid : BuzzerGame
    {
        /// <summary>
        /// Maps each shared message type to an Android string resource. A type missing here makes
        /// ShowLocalizedMessage throw KeyNotFoundException.
        /// </summary>
        static readonly Dictionary<MessageType, int> MessageMap = new Dictionary<MessageType, int>
        {
            { MessageType.MsgNickInUse, Resource.String.nick_in_use },
            { MessageType.MsgConnectingTo, Resource.String.connecting},
            { MessageType.MsgInvalidPin, Resource.String.invalid_pin },
            { MessageType.MsgFailedToConnect, Resource.String.failed_to_connect },
            { MessageType.MsgNoMoreSlots, Resource.String.no_more_slots },
            { MessageType.MsgTooManyAttempts, Resource.String.too_many_attempts },
            { MessageType.MsgOldServer, Resource.String.old_server },
            { MessageType.MsgStillConnecting, Resource.String.still_connecting },
        };

        /// <summary>
        /// Groups from the last OnGetTicket call, reused when the ticket dialog is reopened after a
        /// ticket error. The field is null until OnGetTicket runs.
        /// </summary>
        string[] _groups;

        protected override string GetSettingsValue(string key, string defaultValue)
        {
            var settings = MainActivity.Current.GetPreferences(FileCreationMode.Private);
            return settings.GetString(key, defaultValue);
        }

        protected override void SetSettingsValue(string key, string newValue)
        {
            var settings = MainActivity.Current.GetPreferences(FileCreationMode.Private);
            // Commit writes synchronously, so the value is stored by the time this returns.
            settings.Edit().PutString(key, newValue).Commit();
        }
        
        protected override void ShowConnectionSpinner()
        {
            try
            {
                // Failures are only logged, so a HUD problem does not stop the connection flow.
                AndHUD.Shared.Show(MainActivity.Main, MainActivity.Main.Resources.GetString(Resource.String.connecting), -1, MaskType.Clear);
            }
            catch (Exception exc)
            {
                Logger.LogException(exc);
            }
        }

        protected override void CancelConnectionSpinner()
        {
            try
            {
                // The HUD is dismissed on the main thread. From any other thread this method posts
                // itself to the main thread and returns.
                if (MainThread.IsMainThread)
                {
                    AndHUD.Shared.Dismiss(MainActivity.Main);
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(CancelConnectionSpinner);
                }
            }
            catch (Exception exc)
            {
                Logger.LogException(exc);
            }
        }

        public override void ShowMessage(string message)
        {
            // On API 26 and later the toast is shown at once. Older versions wait 500 ms before
            // showing it.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                Runner.RunWithLogOnUIThread(MainActivity.Current, () => { Toast.MakeText(MainActivity.Current, message, ToastLength.Short).Show(); });
            else
            {
                Runner.DelayAsync(500, () => Runner.RunWithLogOnUIThread(MainActivity.Current, () => { Toast.MakeText(MainActivity.Current, message, ToastLength.Short).Show(); }));
            }
        }

        public override void ShowLocalizedMessage(MessageType msgType, params object[] args)
        {
            // With arguments, the resource string is used as a format pattern, so an argument such
            // as "x" fills {0}. Without arguments the string is shown as is.
            if(args.Length != 0)
                ShowMessage(string.Format(MainActivity.Current.Resources.GetString(MessageMap[msgType]), args));
            else
                ShowMessage(MainActivity.Current.Resources.GetString(MessageMap[msgType]));
        }
        
        protected override void StartGameScreen()
        {
            // The activity is started on the UI thread. A failure shows a short toast with the
            // exception message and is logged.
            MainActivity.Current.RunOnUiThread(() =>
            {
                try
                {
                    MainActivity.Current.StartActivity(typeof(GameActivity));
                }
                catch (Exception exc)
                {
                    Toast.MakeText(MainActivity.Main, "Failed to start game: " + exc.Message, ToastLength.Short).Show();
                    Logger.LogException(exc);
                }
            });
        }

        protected override void OnTicketInUse(string name, int device)
        {
            // Example: for "Ann" on device 2, the message is filled with both values. After 1500
            // ms the dialog reopens with getTicket true and the stored groups. resetConnectionFlag
            // is false because the flag was already reset here.
            ResetConnectingFlag();
            ShowMessage(string.Format(MainActivity.Current.Resources.GetString(Resource.String.ticket_in_use), name, device));
            Runner.DelayAsync(1500, () => { GetTicketImpl(true, _groups, false); });
        }

        protected override void OnInvalidTicket()
        {
            ResetConnectingFlag();
            ShowMessage(MainActivity.Current.Resources.GetString(Resource.String.invalid_ticket));
            Runner.DelayAsync(1500, () => { GetTicketImpl(true, _groups, false); });
        }

        protected override void OnGetTicket(bool getTicket, string[] groups)
        {
            // The groups are stored before the dialog opens so the error handlers above can reopen
            // it with the same list.
            _groups = groups;
            GetTicketImpl(getTicket, groups, true);
        }

        /// <summary>
        /// Builds and shows the ticket dialog on the UI thread. resetConnectionFlag is false when
        /// the caller has already reset the connecting flag.
        /// </summary>
        void GetTicketImpl(bool getTicket, string[] groups, bool resetConnectionFlag)
        {
            Runner.RunWithLogOnUIThread(MainActivity.Current, () =>
            {
                if (resetConnectionFlag)
                    ResetConnectingFlag();

                // When Protocol is null, no current ticket is passed to the dialog.
                var dialog = TicketDialog.Create(getTicket, Protocol?.Ticket, groups);

                dialog.OnConnect += async (ticket, group) =>
                {
                    try
                    {
                        // Reconnects with the URL, pin and nickname of the current protocol plus
                        // the chosen ticket and group. The dialog closes only after Connect
                        // completes.
                        string url = Protocol.Url;
                        string pin = Protocol.Pin;
                        string name = Protocol.Nickname;
                        await Connect(url, pin, name, null, ticket, group);
                        dialog.Dismiss();
                    }
                    catch (Exception exc)
                    {
                        // On failure the dialog is closed, ignoring errors from Dismiss. The
                        // connecting flag is reset, and the error is logged and shown with all its
                        // nested messages.
                        try { dialog.Dismiss(); } catch { }
                        ResetConnectingFlag();
                        Logger.LogException(exc);
                        ShowLocalizedMessage(MessageType.MsgFailedToConnect, GetAllMessages(exc));
                    }
                };

                dialog.Show(MainActivity.Current.SupportFragmentManager, "getticket");
            });
        }

    }
}
