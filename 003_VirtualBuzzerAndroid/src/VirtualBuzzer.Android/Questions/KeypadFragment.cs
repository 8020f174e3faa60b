/*
 * Shows six letter buttons and a hand button, and each click sends its KeypadKey through the
 * protocol's Buzz. _sending makes Send ignore clicks while a send is in progress. The hand button
 * also vibrates briefly. The question lifecycle overrides have no work to do for a keypad and are
 * left empty.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using static CYTEVIO.Client.Shared.KeypadProtocol;
using VirtualBuzzer.Android.Helper;

namespace VirtualBuzzer.Android.Questions
{
    class KeypadFragment : QuestionFragment
    {
        Button[] _buttons;
        ImageButton _buttonHand;
        bool _sending;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // If inflation fails, the error is reported and no view is returned.
            try
            {
                return inflater.Inflate(Resource.Layout.fragment_question_keypad_android, container, false);
            }
            catch (Exception exception)
            {
                ReportException(exception);
                return null;
            }
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            _buttons = new []
            {
                view.FindViewById<Button>(Resource.Id.keypad_button_a),
                view.FindViewById<Button>(Resource.Id.keypad_button_b),
                view.FindViewById<Button>(Resource.Id.keypad_button_c),
                view.FindViewById<Button>(Resource.Id.keypad_button_d),
                view.FindViewById<Button>(Resource.Id.keypad_button_e),
                view.FindViewById<Button>(Resource.Id.keypad_button_f)
            };

            _buttonHand = view.FindViewById<ImageButton>(Resource.Id.keypad_hand);

            _buttonHand.Click += (sender, args) =>
            {
                Send(sender, KeypadKey.KeyFF);
                // Any exception from vibration is swallowed. Send is async void and is not
                // awaited, so the key has already been passed to Send before this runs.
                try
                {
                    Xamarin.Essentials.Vibration.Vibrate(100);
                }
                catch { }
            };

            // The array order maps indexes 0 to 5 onto keys A to F.
            _buttons[0].Click += (sender, args) => { Send(sender, KeypadKey.KeyA); };
            _buttons[1].Click += (sender, args) => { Send(sender, KeypadKey.KeyB); };
            _buttons[2].Click += (sender, args) => { Send(sender, KeypadKey.KeyC); };
            _buttons[3].Click += (sender, args) => { Send(sender, KeypadKey.KeyD); };
            _buttons[4].Click += (sender, args) => { Send(sender, KeypadKey.KeyE); };
            _buttons[5].Click += (sender, args) => { Send(sender, KeypadKey.KeyF); };

            base.OnViewCreated(view, savedInstanceState);
        }

        public override void ApplyQuestionToLoadedFragment(){}

        public override void EndQuestion() {}

        public override void RevealAnswerToLoadedFragment(CYTEVIO.DataTypes.CorrectAnswer answer) {}

        async void Send(object sender, KeypadKey key)
        {
            try
            {
                // A click during an unfinished send is dropped here without a press animation or a
                // buzz.
                if (_sending)
                {
                    return;
                }

                _sending = true;

                AnimatorHelper.ButtonPress((View)sender, 100, 0.95f);

                await GameActivity.Game.Protocol.Buzz(key);
            }
            catch (Exception exception)
            {
                ReportException(exception);
            }
            finally
            {
                // This clears the flag even when Buzz throws, so the next press can send again.
                _sending = false;
            }
        }
    }
}
