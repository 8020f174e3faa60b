/*
 * Fills the text answer buttons of a multiple choice question and saves and restores their texts
 * and sizes across instance state. AddAnswerViews registers up to six buttons for keys A to F and
 * skips any that the layout lacks, so indices in _answerViews match answer indices.
 * ApplyQuestionToLoadedFragment writes answer texts only when no saved state exists, because
 * LoadInstanceState has already put the saved ones back. AnimateIn then slides the buttons in one
 * after another.
 */
using Android.OS;
using Android.Widget;
using AndroidX.AppCompat.Content.Res;
using static CYTEVIO.Client.Shared.KeypadProtocol;
using System;
using VirtualBuzzer.Android.Helper;

namespace VirtualBuzzer.Android.Questions
{
    public abstract class MultipleChoiceTextFragment : MultipleChoiceBaseFragment
    {
        /// <summary>
        /// Restores only when the bundle carries the flag keyed by this type's name, which
        /// OnSaveInstanceState writes. The arrays are read by index, so they must hold at least as
        /// many entries as there are buttons. Any error is logged, and the base restore still runs.
        /// </summary>
        protected override void LoadInstanceState()
        {
            try
            {
                if (_savedInstance is not null && _answerViews is not null && _savedInstance.ContainsKey(GetType().Name))
                {
                    var text = _savedInstance.GetStringArray("text");
                    var textSize = _savedInstance.GetFloatArray("textSize");

                    for (var i = 0; i < _answerViews.Count; i++)
                    {
                        var button = (Button)_answerViews[i];
                        if (button is null)
                        {
                            Logger.TrackEvent("Button is null in MultipleChoiceTextFragment.LoadInstanceState");
                            continue;
                        }
                        button.Text = text[i];
                        button.TextSize = textSize[i];
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.LogException(exc);
            }
            base.LoadInstanceState();
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            var textSizes = new float[_answerViews.Count];
            var texts = new string[_answerViews.Count];

            for (var i = 0; i < _answerViews.Count; i++)
            {
                var button = (Button)_answerViews[i];
                texts[i] = button.Text;
                textSizes[i] = button.TextSize;
            }
            // The type-name flag tells LoadInstanceState that the text arrays in this bundle were
            // written by this fragment type.
            outState.PutBoolean(GetType().Name, true);
            outState.PutStringArray("text", texts);

            outState.PutFloatArray("textSize", textSizes);
            base.OnSaveInstanceState(outState);
        }

        protected override void AddAnswerViews()
        {
            AddButton(Resource.Id.answer_button_one, KeypadKey.KeyA, Resource.Id.answer_state_one, Resource.Id.answer_order_one, Resource.Id.answer_correct_order_one);
            AddButton(Resource.Id.answer_button_two, KeypadKey.KeyB, Resource.Id.answer_state_two, Resource.Id.answer_order_two, Resource.Id.answer_correct_order_two);
            AddButton(Resource.Id.answer_button_three, KeypadKey.KeyC, Resource.Id.answer_state_three, Resource.Id.answer_order_three, Resource.Id.answer_correct_order_three);
            AddButton(Resource.Id.answer_button_four, KeypadKey.KeyD, Resource.Id.answer_state_four, Resource.Id.answer_order_four, Resource.Id.answer_correct_order_four);
            AddButton(Resource.Id.answer_button_five, KeypadKey.KeyE, Resource.Id.answer_state_five, Resource.Id.answer_order_five, Resource.Id.answer_correct_order_five);
            AddButton(Resource.Id.answer_button_six, KeypadKey.KeyF, Resource.Id.answer_state_six, Resource.Id.answer_order_six, Resource.Id.answer_correct_order_six);
        }

        private void AddButton(int resourceId, KeypadKey code, int rightAnswerId, int orderId, int correctOrderId)
        {
            // A layout without this button leaves it unregistered, so _answerViews holds only the
            // buttons present, in key order.
            if (View.FindViewById<Button>(resourceId) is not Button button)
            {
                return;
            }
            button.Focusable = false; // prevent taking focus
            var stateImage = View.FindViewById<ImageView>(rightAnswerId);
            stateImage.Alpha = 0F; // transparent
            var order = View.FindViewById<TextView>(orderId);
            order.Alpha = 255F;
            order.Text = string.Empty;
            var correctOrder = View.FindViewById<TextView>(correctOrderId);
            correctOrder.Alpha = 0F; // transparent
            correctOrder.Text = string.Empty;

            // Each button reports its own keypad key, captured per call, when clicked.
            button.Click += (sender, eventArgs) => MultipleChoiceAnswerClick(sender as global::Android.Views.View, code);
            _answerViews.Add(button);
            _answerButtonDict.Add(code, button);
            _answerStateImage.Add(button, stateImage);
            _answerOrder.Add(button, order);
            _answerCorrectOrder.Add(button, correctOrder);
        }

        public override void ApplyQuestionToLoadedFragment()
        {
            base.ApplyQuestionToLoadedFragment();

            for (var i = 0; i < _answerViews.Count; i++)
            {
                var button = (Button)_answerViews[i];

                // Only the first _numberOfAvailableAnswers buttons get text.
                if (i < _numberOfAvailableAnswers && _savedInstance is null)
                {
                    button.Text = Question.Answers?[i];
                }
            }
        }

        public override void AnimateIn(int delayMs)
        {
            // Null answers count as zero, so no button slides in. The count is stored in the field
            // that ApplyQuestionToLoadedFragment reads.
            _numberOfAvailableAnswers = Question.Answers?.Length ?? 0;

            for (var i = 0; i < _answerViews.Count && i < _numberOfAvailableAnswers; i++)
            {
                // Staggers the buttons by 100 ms each, e.g. delayMs 200 starts them at 200, 300
                // and 400 ms, and each slides for 350 ms.
                AnimatorHelper.SlideIn(_answerViews[i], 350, delayMs + 100 * i);
            }
        }
    }
}
