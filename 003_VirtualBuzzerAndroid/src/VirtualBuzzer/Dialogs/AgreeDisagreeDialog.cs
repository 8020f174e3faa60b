/*
 * Dialog that shows a title, a question and a countdown, then sends the player's agree or disagree
 * answer through the game protocol. Create packs the request into Arguments. OnCreateView reads
 * them, restores the remaining seconds after recreation and starts a one-second timer. The timer
 * counts down and dismisses the dialog at zero. Either button stops the timer before the answer is
 * sent.
 */
using System;
using System.Timers;
using CYTEVIO.DataTypes;
using CYTEVIO.Client.Shared.Helpers;
using Sentry;
using Xamarin.Essentials;
using VirtualBuzzer.Android;
using Activity = Android.App.Activity;
using Bundle = Android.OS.Bundle;
using LayoutInflater = Android.Views.LayoutInflater;
using View = Android.Views.View;
using ViewGroup = Android.Views.ViewGroup;
using Widget = Android.Widget;
using Resource = VirtualBuzzer.Android.Resource;

namespace VirtualBuzzer.Dialogs
{
    internal class AgreeDisagreeDialog : DialogFragmentBase
    {
        Widget.TextView _questionView;
        Widget.TextView _titleView;
        Widget.TextView _countdownView;
        /// <summary>
        /// Seconds left on the countdown. It is saved in OnSaveInstanceState so a recreated dialog
        /// resumes the count.
        /// </summary>
        int _timeout;
        Timer _timer;

        /// <summary>
        /// Only the title, question and timeout in seconds are kept. They go into Arguments, which
        /// survive fragment recreation.
        /// </summary>
        public static AgreeDisagreeDialog Create(AgreeOrDisagreeRequest request)
        {
            var args = new Bundle();
            args.PutString("title", request.Title);
            args.PutString("question", request.Question);
            args.PutInt("timeout", request.TimeoutSec);
            return new AgreeDisagreeDialog() { Arguments = args };
        }

        public override void Show(AndroidX.Fragment.App.FragmentManager manager, string tag)
        {
            try
            {
                // The fragment is added through its own transaction. If that throws, the error is
                // tracked before DialogFragment.Show is tried.
                var ft = manager.BeginTransaction();
                ft.Add(this, tag);
                ft.Commit();
            }
            catch(Exception exc)
            {
                TrackError(exc);
                // Just a safe fallback
                base.Show(manager, tag);
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.dlg_agree_disagree, container, false);
            _titleView = view.FindViewById<Widget.TextView>(Resource.Id.agree_disagree_title);
            _questionView = view.FindViewById<Widget.TextView>(Resource.Id.agree_disagree_question);
            _countdownView = view.FindViewById<Widget.TextView>(Resource.Id.agree_disagree_countdown);

            // Saved state holds the seconds left at save time. For example, 7 of 10 means the
            // countdown continues from 7.
            if(null == savedInstanceState)
            {   // New run
                _timeout = Arguments.GetInt("timeout");
            }
            else
            {   // Restore
                _timeout = savedInstanceState.GetInt("timeout");
            }
            
            string title = Arguments.GetString("title");
            string question = Arguments.GetString("question");

            _titleView.Text = title;
            _questionView.Text = question;
            _countdownView.Text = _timeout.ToString();

            var agreeBtn = view.FindViewById<Widget.ImageButton>(Resource.Id.agree_disagree_btn_agree);
            var disagreeBtn = view.FindViewById<Widget.ImageButton>(Resource.Id.agree_disagree_btn_disagree);
            agreeBtn.Click += (object s, EventArgs e) => { Agree(true); };
            disagreeBtn.Click += (object s, EventArgs e) => { Agree(false); };

            // System.Timers.Timer raises Elapsed on a thread pool thread, so the handler posts the
            // text update to the UI thread.
            _timer = new Timer();
            _timer.Interval = 1000;
            _timer.Elapsed += _timer_Elapsed;
            _timer.Enabled = true;

            return view;
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            outState.PutInt("timeout", _timeout);
            base.OnSaveInstanceState(outState);
        }

        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (null == Activity)
            {   // Dialog is dismissed and Stop is not called, cancel the timer and exit
                _timer.Stop();
                return;
            }

            // Example: a timeout of 3 shows 2, 1 and 0 on successive ticks, and the dialog is
            // dismissed on the third tick.
            _timeout--;
            Activity?.RunOnUiThread(() => { _countdownView.Text = _timeout.ToString(); });

            if (_timeout == 0)
            {   // Stop the timer and dismiss the dialog
                _timer.Stop();
                Dismiss();
            }
        }

        async void Agree(bool agree)
        {
            try
            {
                // The countdown stops before the answer is sent. The dialog closes only when the
                // call succeeds; on failure the error is reported and the dialog stays open.
                _timer.Stop();
                await GameActivity.Game.Protocol.AgreeOrDisagree(agree);
                Dismiss();
            }
            catch (Exception e)
            {
                ReportException(e);
            }
        }
    }
}
