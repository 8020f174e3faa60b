/*
 * Runs a multiple-choice question screen on a buzzer keypad in one of three answering modes: a
 * single pick that buzzes at once, an ordered response built from a tap sequence, or a
 * multi-response where taps toggle letters up to the number of correct answers. Subclasses build
 * the answer views in AddAnswerViews and fill the shared maps that link each answer view to its
 * order label, correct-order label and state image, and each keypad key to its view. OnViewCreated
 * builds those maps, wires Submit and Clear, and reads any saved bundle into the _init fields.
 * ApplyQuestionToLoadedFragment later moves the _init values into the live fields, so a recreated
 * fragment picks up its partial answer again. The reveal methods mark right and wrong answers, the
 * save and load methods carry per-view visual state through a Bundle, and hardware keys reach the
 * same click handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using CYTEVIO.Client.Shared;
using CYTEVIO.Client.Shared.Helpers;
using CYTEVIO.DataTypes;
using VirtualBuzzer.Android.Extensions;
using VirtualBuzzer.Android.Helper;
using static CYTEVIO.Client.Shared.KeypadProtocol;


namespace VirtualBuzzer.Android.Questions
{
    /// <summary>
    /// Subclasses must implement AddAnswerViews and route taps on their answer views to
    /// MultipleChoiceAnswerClick. Everything else here depends on the maps and list that
    /// AddAnswerViews fills.
    /// </summary>
    public abstract class MultipleChoiceBaseFragment : FastestFingerFragment
    {
        /// <summary>
        /// Submit and Clear are only used in ordered and multi-response modes.
        /// ApplyQuestionToLoadedFragment hides their parent in single-choice mode.
        /// </summary>
        protected global::Android.Widget.Button _submitButton;
        protected global::Android.Widget.Button _clearButton;

        /// <summary>
        /// Letters in the order they were tapped, for example "CAB". A letter never appears twice,
        /// because a repeated tap is ignored.
        /// </summary>
        string _orderedResponse;
        /// <summary>
        /// Letters currently ticked in multi-response mode. Tapping a ticked letter again removes
        /// it from this string.
        /// </summary>
        string _multiResponse;

        /// <summary>
        /// Staging values that LoadInstanceState reads from a saved bundle.
        /// ApplyQuestionToLoadedFragment uses each one once and then resets it.
        /// </summary>
        protected string _initOrderedResponse;
        protected string _initMultiResponse;
        protected bool _initSubmitted;
        protected bool _initRevealed;

        protected bool _isOrdered;
        protected bool _isMultiResponse;
        /// <summary>
        /// The most picks allowed in multi-response mode. Once the selection reaches this count,
        /// the unpicked answers are greyed out.
        /// </summary>
        protected int _correctAnswerCount = 0;

        protected bool _submitted;
        protected bool _revealed;
        /// <summary>
        /// The three view maps below are keyed by answer view and are indexed directly without
        /// checks, so every view in _answerViews needs an entry in each of them.
        /// </summary>
        protected Dictionary<global::Android.Views.View, TextView> _answerOrder;
        protected Dictionary<global::Android.Views.View, TextView> _answerCorrectOrder;
        protected Dictionary<global::Android.Views.View, ImageView> _answerStateImage;
        protected List<global::Android.Views.View> _answerViews;
        /// <summary>
        /// Maps a keypad key to its answer view. Used for reveals, exclusions and keyboard input.
        /// </summary>
        protected Dictionary<KeypadKey, global::Android.Views.View> _answerButtonDict;
        /// <summary>
        /// The key picked in single-choice mode. KeyUnknown means nothing has been picked yet.
        /// </summary>
        protected KeypadKey _keyCode;
        protected int _numberOfAvailableAnswers;
        /// <summary>
        /// One state per answer position, in the same order as _answerViews. It is saved and
        /// restored as integers.
        /// </summary>
        protected AnswerStateType[] _answerState;

        /// <summary>
        /// Must add every answer view to _answerViews and to the maps, because OnViewCreated sizes
        /// _answerState from the list right after this call.
        /// </summary>
        protected abstract void AddAnswerViews();

        /// <summary>
        /// Overridable styling for the order labels. ApplyQuestionToLoadedFragment applies it when
        /// it sets up a fresh question.
        /// </summary>
        protected virtual Color GetOrderIndicatorTextColor()
        {
            return ColorHelper.OrderIndicator.ToAndroidColor();
        }

        protected virtual int GetDefaultOrderIndicatorBackgroundId()
        {
            return Resource.Drawable.order_indicator_background;
        }

        /// <summary>
        /// The steps run in this order: build the maps, let the subclass add views, size the state
        /// array, wire the buttons, restore saved state, then call the base class.
        /// </summary>
        public override void OnViewCreated(global::Android.Views.View view, Bundle savedInstanceState)
        {
            // A null bundle leaves any earlier _savedInstance value in place.
            if (savedInstanceState != null)
            {
                _savedInstance = savedInstanceState;
            }
            _answerStateImage = new Dictionary<global::Android.Views.View, ImageView>();
            _answerOrder = new Dictionary<global::Android.Views.View, TextView>();
            _answerCorrectOrder = new Dictionary<global::Android.Views.View, TextView>();
            _answerButtonDict = new Dictionary<KeypadKey, global::Android.Views.View>();
            _answerViews = new List<global::Android.Views.View>();

            // Must run before _answerState is sized, because that size is taken from the views
            // this call adds.
            AddAnswerViews();

            _answerState = new AnswerStateType[_answerViews.Count];

            _clearButton = View.FindViewById<global::Android.Widget.Button>(Resource.Id.ClearButton);
            _clearButton.Enabled = false;
            _clearButton.Focusable = false;

            _submitButton = View.FindViewById<global::Android.Widget.Button>(Resource.Id.SubmitButton);
            _submitButton.Enabled = false;
            _submitButton.Focusable = false;

            // Clears the staging values before LoadInstanceState may fill them again from the
            // bundle.
            _initMultiResponse = string.Empty;
            _initOrderedResponse = string.Empty;
            _initSubmitted = false;

            // Sends the ordered or multi-response answer as text. In single-choice mode no text is
            // sent from here, because the buzz already went out when the answer was tapped.
            _submitButton.Click += async delegate (object sender, EventArgs eventArgs)
            {
                try
                {
                    VibrateHelper.Vibrate(0.02);

                    // When nothing is picked yet, the button just wiggles and no buzz is sent.
                    if ((_isOrdered || _isMultiResponse) && string.IsNullOrEmpty(_orderedResponse) && string.IsNullOrEmpty(_multiResponse))
                    {
                        AnimatorHelper.Wiggle(_submitButton);
                        return;
                    }
                    // If the question allows revising the answer, both buttons stay enabled after
                    // submitting, so the answer can be changed and sent again.
                    _clearButton.Enabled = Question.CanReviseAnswer;
                    _submitButton.Enabled = Question.CanReviseAnswer;

                    // Without revision, every answer view is greyed out and locked once the answer
                    // is submitted.
                    if (!Question.CanReviseAnswer)
                    {
                        DisableAnswerViews();
                    }

                    if (Question.HasPictures)
                    {
                        PauseShader();
                    }

                    if (_isOrdered)
                    {
                        await GameActivity.Game.Protocol.BuzzWithText(_orderedResponse);
                    }
                    else if (_isMultiResponse)
                    {
                        await GameActivity.Game.Protocol.BuzzWithText(_multiResponse);
                    }

                    // Set only after the send has completed. If the send throws, the catch block
                    // re-enables the answers and both buttons so the player can retry.
                    _submitted = true;
                }
                catch (Exception ex)
                {
                    ResetAnswerViews();
                    _clearButton.Enabled = true;
                    _submitButton.Enabled = true;
                    ReportException(ex);
                }
            };

            // Clears both response strings and returns every answer view to full opacity and
            // enabled. It then fades out the rank labels in ordered mode, or the checkmarks in
            // multi-response mode.
            _clearButton.Click += delegate (object sender, EventArgs eventArgs)
            {
                try
                {
                    VibrateHelper.Vibrate(0.02);

                    _orderedResponse = string.Empty;
                    _multiResponse = string.Empty;
                    _submitted = false;
                    _submitButton.Enabled = false;
                    _clearButton.Enabled = false;

                    for (int index = 0; index < _answerViews.Count; index++)
                    {
                        global::Android.Views.View av = _answerViews[index];

                        if (av.Alpha < 1)
                        {
                            AnimatorHelper.FadeTo(av, 1f, 500);
                        }

                        av.Enabled = true;

                        // Skips views that have no order label, so a view without one does not end
                        // the loop with an exception.
                        if (_answerOrder != null && 
                            _answerOrder.ContainsKey(av) && _answerOrder[av] != null)
                        {
                            if (_isOrdered)
                            {
                                AnimatorHelper.FadeOut(_answerOrder[av], 200);
                            }
                            if (_isMultiResponse)
                            {
                                AnimatorHelper.FadeOut(_answerStateImage[av], 200);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ReportException(ex);
                }

            };

            // Must run after the maps and answer views exist, because the restore writes straight
            // into them.
            LoadInstanceState();
            base.OnViewCreated(view, savedInstanceState);
        }

        /// <summary>
        /// Greys out and locks every answer view except the excluded ones. For example,
        /// excludedAnswers "AC" keeps the views for A and C active. With no exclusion string, the
        /// single-choice pick in _keyCode stays bright instead.
        /// </summary>
        protected void DisableAnswerViews(int fadeDurationMs = 200, string excludedAnswers = "", bool disableClearAndSubmit = true)
        {
            // May be called before the view has been built. In that case it does nothing.
            if (_answerViews == null || _clearButton == null || _submitButton == null)
            {
                return;
            }

            List<global::Android.Views.View> excludedAnswerViews = new List<global::Android.Views.View>();
            if (!string.IsNullOrEmpty(excludedAnswers))
            {
                foreach (char c in excludedAnswers)
                {
                    excludedAnswerViews.Add(_answerButtonDict[KeypadKeyFromString(c)]);
                }
            }
            else if (_keyCode != KeypadKey.KeyUnknown)
            {
                excludedAnswerViews.Add(_answerButtonDict[_keyCode]);
            }

            foreach (global::Android.Views.View av in _answerViews)
            {
                if (!excludedAnswerViews.Contains(av))
                {
                    // Views already at the disabled alpha get no new fade.
                    if (av.Alpha != Globals.DisabledButtonAlpha)
                    {
                        AnimatorHelper.FadeTo(av, Globals.DisabledButtonAlpha, fadeDurationMs);
                    }
                    av.Enabled = false;
                }
            }

            if (disableClearAndSubmit)
            {
                _clearButton.Enabled = false;
                _submitButton.Enabled = false;
            }
        }

        /// <summary>
        /// Re-enables every answer view and fades it back to full opacity.
        /// </summary>
        protected void ResetAnswerViews()
        {
            foreach (global::Android.Views.View answerView in _answerViews)
            {
                ResetAnswerView(answerView);
            }
        }

        /// <summary>
        /// With enable false, the disabled alpha is set at once with no animation. Both branches
        /// set the scale back to 1, clearing any scaling the view was left with.
        /// </summary>
        static void ResetAnswerView(global::Android.Views.View answerView, bool enable = true)
        {
            if (enable)
            {
                answerView.Enabled = true;
                AnimatorHelper.FadeTo(answerView, Globals.EnabledButtonAlpha);
            }
            else
            {
                answerView.Enabled = false;
                answerView.Alpha = Globals.DisabledButtonAlpha;
            }

            answerView.ScaleX = 1;
            answerView.ScaleY = 1;
        }

        /// <summary>
        /// Reads the question's mode flags and moves the staged response, submitted and revealed
        /// values into the live fields. It then resets the staging fields, so a later question load
        /// starts empty.
        /// </summary>
        public override void ApplyQuestionToLoadedFragment()
        {
            _isOrdered = Question.IsOrdered;
            _isMultiResponse = Question.IsMultiResponse;

            _orderedResponse = _initOrderedResponse;
            _initOrderedResponse = string.Empty;

            _multiResponse = _initMultiResponse;
            _initMultiResponse = string.Empty;

            _correctAnswerCount = Question.CorrectAnswers;

            _isLocked = false;
            _isWinner = false;

            _submitted = _initSubmitted;
            _initSubmitted = false;

            _revealed = _initRevealed;
            _initRevealed = false;

            // In single-choice mode, nothing is picked at the start of a question.
            _keyCode = KeypadKey.KeyUnknown;

            (_clearButton.Parent as global::Android.Views.View).Visibility = (_isOrdered || _isMultiResponse) ? ViewStates.Visible : ViewStates.Gone;

            // Answer views beyond this count are hidden. For example, with six views and a
            // four-answer question, indices 4 and 5 and their labels are set to Gone.
            _numberOfAvailableAnswers = Question.AnswerOrPictureCount;

            for (int index = 0; index < _answerViews.Count; index++)
            {
                global::Android.Views.View av = _answerViews[index];
                FrameLayout avParent = av.Parent as FrameLayout;

                if (index < _numberOfAvailableAnswers)
                {
                    // A fresh question resets the visible answers. After a restore they are left
                    // alone, because LoadInstanceState has already written their saved look.
                    if (_savedInstance == null)
                    {
                        av.Visibility = ViewStates.Visible;
                        if (avParent != null)
                        {
                            avParent.Visibility = ViewStates.Visible;
                        }

                        // Answers start disabled and dimmed. EnableOnFirstTick enables them later.
                        ResetAnswerView(av, false);

                        _answerStateImage[av].Alpha = 0;
                        _answerStateImage[av].Visibility = ViewStates.Visible;

                        TextView answerOrderTextView = _answerOrder[av];
                        answerOrderTextView.Alpha = 0;
                        //visibweyg setting ViewStates geht net, wegen animation müßem wir alpha nutzen
                        answerOrderTextView.SetBackgroundResource(GetDefaultOrderIndicatorBackgroundId());
                        answerOrderTextView.SetTextColor(GetOrderIndicatorTextColor());
                        answerOrderTextView.Text = string.Empty;
                        answerOrderTextView.Visibility = ViewStates.Visible;

                        // The correct-order label stays empty and transparent until an ordered
                        // reveal writes the right rank into it.
                        TextView answerCorrectOrderTextView = _answerCorrectOrder[av];
                        answerCorrectOrderTextView.Alpha = 0;
                        answerCorrectOrderTextView.Text = string.Empty;
                    }
                }
                else
                {
                    av.Visibility = ViewStates.Gone;
                    _answerStateImage[av].Visibility = ViewStates.Gone;
                    _answerOrder[av].Visibility = ViewStates.Gone;
                    _answerCorrectOrder[av].Visibility = ViewStates.Gone;
                    if (avParent != null)
                    {
                        avParent.Visibility = ViewStates.Gone;
                    }
                }
            }
            // Sets the button state to match any response restored from the bundle.
            UpdateSubmitAndClearButtonState();
        }

        /// <summary>
        /// Enables all answers. If the question had hidden them, it plays AnimateIn(0) and clears
        /// the flag so this only happens once.
        /// </summary>
        public override void EnableOnFirstTick()
        {
            ResetAnswerViews();
            if (Question.HideAnswers)
            {
                AnimateIn(0);
                Question.HideAnswers = false;
            }
        }

        /// <summary>
        /// Has no effect in single-choice mode. In ordered mode, Submit is enabled only once every
        /// available answer has been ranked, for example "DBAC" for four answers. In multi-response
        /// mode, Submit is enabled whenever Clear is, meaning at least one letter is picked.
        /// </summary>
        void UpdateSubmitAndClearButtonState()
        {
            if (_isOrdered || _isMultiResponse)
            {
                if (_submitted)
                {
                    _clearButton.Enabled = _submitButton.Enabled = false;
                }
                else
                {
                    _clearButton.Enabled = !string.IsNullOrEmpty(_orderedResponse) || !string.IsNullOrEmpty(_multiResponse);
                    bool oldSubmitEnabled = _submitButton.Enabled;
                    _submitButton.Enabled = _isOrdered ? 
                        _orderedResponse.Length == Question.AnswerOrPictureCount : 
                        _clearButton.Enabled;
                    // Wiggles only when Submit changes from disabled to enabled, not each time
                    // this runs.
                    if (!oldSubmitEnabled && _submitButton.Enabled)
                    {
                        AnimatorHelper.Wiggle(_submitButton);
                    }
                    EnlargeTouchArea(_clearButton);
                    EnlargeTouchArea(_submitButton);
                }
            }
        }

        /// <summary>
        /// Uses a slower one-second fade. In single-choice mode the player's pick stays bright
        /// because _keyCode is excluded.
        /// </summary>
        public override void EndQuestion()
        {
            DisableAnswerViews(1000);
        }

        /// <summary>
        /// Marks the result on the answers, locks the answers, and celebrates a correct answer when
        /// the question is judged automatically. Any failure, including a null answer, is reported
        /// instead of thrown.
        /// </summary>
        public override void RevealAnswerToLoadedFragment(CorrectAnswer answer)
        {
            try
            {
                if (answer == null)
                {
                    throw new ArgumentNullException("answer");
                }

                _revealed = true;

                bool correctAnswerWasGiven = answer.Correct;

                if (_isOrdered)
                {
                    RevealOrdered(correctAnswerWasGiven);
                }
                else if (_isMultiResponse)
                {
                    RevealMultiResponse(correctAnswerWasGiven);
                }
                else
                {
                    if (RightAnswer == null)
                    {
                        throw new NullReferenceException("RightAnswer");
                    }

                    // Each key in RightAnswer gets a right mark. The state slot is the key's
                    // numeric value minus one.
                    foreach (KeypadKey code in RightAnswer)
                    {
                        if (code != KeypadKey.KeyUnknown)
                        {
                            global::Android.Views.View answerView = _answerButtonDict[code];
                            ImageView answerStateImageView = _answerStateImage[answerView];

                            _answerState[(int)code - 1] = AnswerStateType.Right;
                            answerStateImageView.SetImageResource(GetRightImageResource());
                            AnimatorHelper.FadeIn(answerStateImageView);
                        }
                    }

                    // The player's pick gets a wrong mark only if it is not one of the right keys.
                    if (_keyCode != KeypadKey.KeyUnknown && !RightAnswer.Contains(_keyCode))
                    {
                        global::Android.Views.View answerView = _answerButtonDict[_keyCode];
                        ImageView answerStateImageView = _answerStateImage[answerView];

                        _answerState[(int)_keyCode - 1] = AnswerStateType.Wrong;
                        answerStateImageView.SetImageResource(GetWrongImageResource());
                        AnimatorHelper.FadeIn(answerStateImageView);
                    }
                }

                // Called after the marks are set. In single-choice mode the player's own pick
                // stays bright.
                DisableAnswerViews();

                if (Question == null)
                {
                    throw new NullReferenceException("Question");
                }

                if (correctAnswerWasGiven && Question.IsAutoJudge)
                {
                    CelebrateRightAnswer();
                }

            }
            catch (Exception ex)
            {
                ReportException(ex);
            }
        }

        /// <summary>
        /// RightAnswer[index] is the key that belongs at rank index+1. Every position gets the same
        /// state: all right or all wrong.
        /// </summary>
        void RevealOrdered(bool correctAnswerWasGiven)
        {
            for (int index = 0; index < _numberOfAvailableAnswers; index++)
            {
                _answerState[index] = correctAnswerWasGiven ? AnswerStateType.Right : AnswerStateType.Wrong;

                TextView answerOrderTextView = _answerOrder[_answerButtonDict[RightAnswer[index]]];
                TextView answerCorrectOrderTextView = _answerCorrectOrder[_answerButtonDict[RightAnswer[index]]];

                // For a wrong ranking, each view's correct rank is shown in its second label, for
                // example "1" on the view for B when the right order starts with B. Views the
                // player never ranked get "?", and every rank label turns red.
                if (!correctAnswerWasGiven)
                {
                    string previousText = answerOrderTextView.Text;

                    answerCorrectOrderTextView.Text = (index + 1).ToString();
                    AnimatorHelper.FadeIn(answerCorrectOrderTextView);

                    if (string.IsNullOrEmpty(previousText))
                    {
                        answerOrderTextView.Text = "?";
                        AnimatorHelper.FadeIn(answerOrderTextView);
                    }

                    answerOrderTextView.SetBackgroundResource(Resource.Drawable.order_indicator_background_incorrect);
                    answerOrderTextView.SetTextColor(ColorHelper.IncorrectColor.ToAndroidColor());
                }
                else
                {
                    answerOrderTextView.SetTextColor(ColorHelper.CorrectColor.ToAndroidColor());
                    answerOrderTextView.SetBackgroundResource(Resource.Drawable.order_indicator_background_correct);
                    answerCorrectOrderTextView.Text = string.Empty;
                    answerCorrectOrderTextView.Alpha = 0;
                }
            }
        }

        /// <summary>
        /// Checks letters A, B, C and so on, in the order of the answer views. Right letters in
        /// RightAnswerText get a right mark whether picked or not, picked letters that are not
        /// right get a wrong mark, and other letters are left unchanged. For example, right "AC"
        /// and picked "AB" gives A right, B wrong, C right, and nothing on D.
        /// </summary>
        void RevealMultiResponse(bool correctAnswerWasGiven)
        {
            for (int index = 0; index < _answerStateImage.Count; index++)
            {
                char answerChar = Convert.ToChar(index + 65);
                int resource = 0;

                if (RightAnswerText.Contains(answerChar))
                {
                    resource = GetRightImageResource();
                    _answerState[index] = AnswerStateType.Right;
                }
                else if (_multiResponse.Contains(answerChar))
                {
                    resource = GetWrongImageResource();
                    _answerState[index] = AnswerStateType.Wrong;
                }

                if (resource > 0)
                {
                    ImageView stateImageView = _answerStateImage[_answerViews[index]];
                    stateImageView.SetImageResource(resource);
                    AnimatorHelper.FadeIn(stateImageView);
                }
            }
        }

        /// <summary>
        /// The shared tap handler for all three modes. The key's numeric value minus one gives the
        /// answer index, and index plus 65 gives the letter, so a key with value 1 is index 0 and
        /// letter 'A'.
        /// </summary>
        protected async void MultipleChoiceAnswerClick(global::Android.Views.View viewClicked, KeypadKey code)
        {
            try
            {
                AnimatorHelper.ButtonPress(viewClicked);

                // Only single choice pauses the picture shader on tap. The other modes pause it on
                // submit.
                if (Question.HasPictures && !_isOrdered && !_isMultiResponse)
                {
                    PauseShader();
                }

                VibrateHelper.Vibrate(0.02);

                int index = (int)code - 1;

                //spezial Logik f. ordered response
                if (_isOrdered)
                {
                    char answerChar = Convert.ToChar(65 + index);

                    if (_orderedResponse.Contains(answerChar))
                    {
                        return;//keine doppelwahl möglich
                    }

                    // Gives the tapped view the next rank. For example, with response "CA", the
                    // label for the new pick reads "3".
                    for (int avIndex = 0; avIndex < _answerViews.Count; avIndex++)
                    {
                        global::Android.Views.View av = _answerViews[avIndex];

                        if (avIndex == index && _answerOrder != null &&
                            _answerOrder.ContainsKey(av) && _answerOrder[av] != null)
                        {
                            _answerOrder[av].Text = (_orderedResponse.Length + 1).ToString();
                            AnimatorHelper.AppearWithOvershoot(_answerOrder[av]);
                        }
                    }

                    // The letter is appended after the label is set, so the rank shown equals the
                    // string's length before the append plus one.
                    _orderedResponse += answerChar.ToString();

                    UpdateSubmitAndClearButtonState();

                    return;
                }

                if (_isMultiResponse)
                {
                    // The length before the toggle shows whether the selection was full before
                    // this tap.
                    int previousResponseLength = _multiResponse.Length;

                    char answerChar = Convert.ToChar(65 + index);

                    if (_multiResponse.Contains(answerChar))//take back
                    {
                        _multiResponse = _multiResponse.Replace(answerChar.ToString(), string.Empty);
                        _answerState[index] = AnswerStateType.None;
                        _answerStateImage[viewClicked].SetImageResource(0);
                        _answerStateImage[viewClicked].Alpha = 0;
                        UpdateSubmitAndClearButtonState();
                        // A full selection had greyed out the other answers. Taking one pick back
                        // re-enables all of them. For example, with a limit of 2 and picks "AB",
                        // tapping A leaves "B" and unlocks every answer.
                        if (previousResponseLength == _correctAnswerCount)
                        {
                            ResetAnswerViews();
                        }
                        return;
                    }

                    _multiResponse += answerChar.ToString();
                    _answerState[index] = AnswerStateType.Selected;
                    _answerStateImage[viewClicked].SetImageResource(GetCheckmarkResource());
                    AnimatorHelper.FadeIn(_answerStateImage[viewClicked]);

                    UpdateSubmitAndClearButtonState();

                    // When the selection is full, the unpicked answers are locked. The picked ones
                    // stay tappable so they can be taken back, and Clear and Submit are left as
                    // they are.
                    if (_multiResponse.Length == _correctAnswerCount)
                    {
                        DisableAnswerViews(200, _multiResponse, false);
                    }
                    return;
                }

                //ab hier wird nach Code gerechnet, deswegen vorher return
                //Logik f. die restlichen Formate
                for (int avIndex = 0; avIndex < _answerViews.Count; avIndex++)
                {
                    global::Android.Views.View av = _answerViews[avIndex];
                    if (avIndex == index)
                    {
                        av.Alpha = Globals.EnabledButtonAlpha;
                        _keyCode = code;
                    }
                    else
                    {
                        AnimatorHelper.FadeTo(av, Globals.DisabledButtonAlpha);
                    }
                    av.Enabled = Question.CanReviseAnswer;
                }

                await GameActivity.Game.Protocol.Buzz(code);

            }
            catch (Exception ex)
            {
                ResetAnswerViews();
                ReportException(ex);
            }
        }

        /// <summary>
        /// The subclass image overrides are used both by reveals and by LoadInstanceState, so a
        /// restored screen uses the same images.
        /// </summary>
        protected virtual int GetCheckmarkResource()
        {
            return Resource.Drawable.checkmark;
        }

        protected virtual int GetRightImageResource()
        {
            return Resource.Drawable.mark_right;
        }

        protected virtual int GetWrongImageResource()
        {
            return Resource.Drawable.mark_wrong;
        }

        /// <summary>
        /// Saves parallel arrays indexed by answer position, plus the response strings and flags.
        /// The type-name key marks the bundle as coming from this fragment type, and
        /// LoadInstanceState checks for that key before reading.
        /// </summary>
        public override void OnSaveInstanceState(Bundle outState)
        {
            bool[] enabled = new bool[_answerViews.Count];
            float[] alpha = new float[_answerViews.Count];
            float[] orderAlpha = new float[_answerViews.Count];
            float[] stateAlpha = new float[_answerViews.Count];
            int[] stateImage = new int[_answerViews.Count];
            string[] orderText = new string[_answerViews.Count];
            string[] correctOrderText = new string[_answerViews.Count];

            for (int index = 0; index < _answerViews.Count; index++)
            {
                global::Android.Views.View av = _answerViews[index];

                enabled[index] = av.Enabled;
                alpha[index] = av.Alpha;
                orderAlpha[index] = _answerOrder[av].Alpha;
                orderText[index] = _answerOrder[av].Text;
                correctOrderText[index] = _answerCorrectOrder[av].Text;
                stateAlpha[index] = _answerStateImage[av].Alpha;
                stateImage[index] = (int)_answerState[index];
            }

            outState.PutBoolean(GetType().Name, true);
            outState.PutBooleanArray("enabled", enabled);
            outState.PutFloatArray("alpha", alpha);
            outState.PutStringArray("orderText", orderText);
            outState.PutStringArray("correctOrderText", correctOrderText);
            outState.PutFloatArray("orderAlpha", orderAlpha);
            outState.PutFloatArray("stateAlpha", stateAlpha);
            outState.PutIntArray("stateImage", stateImage);
            outState.PutString("ordered", _orderedResponse);
            outState.PutString("multi", _multiResponse);
            outState.PutBoolean("submitted", _submitted);
            outState.PutBoolean("revealed", _revealed);
            base.OnSaveInstanceState(outState);
        }

        /// <summary>
        /// Runs inside OnViewCreated before ApplyQuestionToLoadedFragment. It writes view visuals
        /// directly and only stages the response strings and the submitted flag. Any exception is
        /// logged and stops the restore partway.
        /// </summary>
        protected virtual void LoadInstanceState()
        {
            try
            {
                if (_savedInstance != null && _savedInstance.ContainsKey(GetType().Name))
                {
                    string[] orderText = _savedInstance.GetStringArray("orderText");
                    string[] correctOrderText = _savedInstance.GetStringArray("correctOrderText");
                    float[] orderAlpha = _savedInstance.GetFloatArray("orderAlpha");
                    int[] stateImage = _savedInstance.GetIntArray("stateImage");
                    float[] stateAlpha = _savedInstance.GetFloatArray("stateAlpha");

                    if (_answerViews == null)
                    {
                        throw new Exception("_answerViews = null");
                    }
                    else if (_answerState == null)
                    {
                        throw new Exception("_answerState = null");
                    }

                    // Read before the loop because the label colours depend on it.
                    _initRevealed = _savedInstance.GetBoolean("revealed");

                    for (int index = 0; index < _answerViews.Count; index++)
                    {
                        global::Android.Views.View view = _answerViews[index];
                        if (view == null)
                        {
                            throw new Exception(string.Format("view = null for index {0}", index));
                        }
                        view.Enabled = _savedInstance.GetBooleanArray("enabled")[index];
                        view.Alpha = _savedInstance.GetFloatArray("alpha")[index];
                        if (_answerOrder == null)
                        {
                            throw new Exception("_answerOrder = null");
                        }
                        TextView answerOrderTextView = _answerOrder[view];
                        TextView answerCorrectOrderTextView = _answerCorrectOrder[view];

                        answerOrderTextView.Alpha = orderAlpha[index];

                        string orderedAnswerText = orderText[index];
                        string correctOrderedAnswerText = correctOrderText[index];
                        // For a visible rank label, the saved texts decide the colour. If the
                        // answer was revealed and there is no correct-rank text, the ranking was
                        // right, so the label is green. If there is correct-rank text, it is shown
                        // and the label is red.
                        if (orderAlpha[index] > 0)
                        {
                            if (!string.IsNullOrEmpty(orderedAnswerText))
                            {
                                answerOrderTextView.Text = orderedAnswerText;
                                if (_initRevealed && 
                                    string.IsNullOrEmpty(correctOrderedAnswerText))
                                {
                                    answerOrderTextView.SetBackgroundResource(Resource.Drawable.order_indicator_background_correct);
                                    answerOrderTextView.SetTextColor(ColorHelper.CorrectColor.ToAndroidColor());
                                }
                            }
                            if (!string.IsNullOrEmpty(correctOrderedAnswerText))
                            {
                                answerOrderTextView.Text = orderedAnswerText;
                                answerOrderTextView.SetBackgroundResource(Resource.Drawable.order_indicator_background_incorrect);
                                answerOrderTextView.SetTextColor(ColorHelper.IncorrectColor.ToAndroidColor());
                                answerCorrectOrderTextView.Alpha = 1.0f;
                                answerCorrectOrderTextView.Text = correctOrderedAnswerText;
                            }
                        }
                        else
                        {
                            // A transparent label still gets its text back.
                            answerOrderTextView.Text = orderedAnswerText;
                        }

                        // The saved integer becomes the state again and picks the image. None
                        // leaves resource 0, so the image is cleared.
                        _answerState[index] = (AnswerStateType)stateImage[index];

                        int answerStateImageResource = 0;

                        switch (_answerState[index])
                        {
                            case AnswerStateType.Right: answerStateImageResource = GetRightImageResource(); break;
                            case AnswerStateType.Wrong: answerStateImageResource = GetWrongImageResource(); break;
                            case AnswerStateType.Selected: answerStateImageResource = GetCheckmarkResource(); break;
                        }

                        _answerStateImage[view].SetImageResource(answerStateImageResource);
                        _answerStateImage[view].Alpha = stateAlpha[index];
                    }

                    _initOrderedResponse = _savedInstance.GetString("ordered");
                    _initMultiResponse = _savedInstance.GetString("multi");
                    _initSubmitted = _savedInstance.GetBoolean("submitted");
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Fades, zooms out and disables the views at the given positions. Indices past the end are
        /// ignored, and views already disabled are not animated again. A null array hides every
        /// answer view at once.
        /// </summary>
        public override void HideAnswers(int[] answersToHide)
        {
            if (answersToHide != null)
            {
                foreach (int index in answersToHide)
                {
                    if (index < _answerViews.Count)
                    {
                        global::Android.Views.View answer = _answerViews[index];
                        if (answer.Enabled)
                        {
                            AnimatorHelper.FadeAndZoomOut(answer, 250);
                            answer.Enabled = false;
                        }
                    }
                }
            }
            else
            {
                foreach (global::Android.Views.View answer in _answerViews)
                {
                    answer.Visibility = ViewStates.Gone;
                }
            }
        }

        /// <summary>
        /// Default re-enables all answers and Disabled greys them out. Any other state changes
        /// nothing here.
        /// </summary>
        protected override void SetLockoutState(LockoutState state)
        {
            switch (state)
            {
                case LockoutState.Default:
                    ResetAnswerViews();
                    break;
                case LockoutState.Disabled:
                    DisableAnswerViews();
                    break;
            }
        }

        void EnlargeTouchArea(global::Android.Widget.Button button)
        {
        }

        /// <summary>
        /// Maps the digit keys 1 to 6 to keys A to F. Any other key gives KeyUnknown, which only
        /// matches an answer if _answerButtonDict holds that key.
        /// </summary>
        protected KeypadKey KeyCodeFromKeyBoard([GeneratedEnum] Keycode keyCode)
        {
            switch (keyCode)
            {
                case Keycode.Num1: return KeypadKey.KeyA;
                case Keycode.Num2: return KeypadKey.KeyB;
                case Keycode.Num3: return KeypadKey.KeyC;
                case Keycode.Num4: return KeypadKey.KeyD;
                case Keycode.Num5: return KeypadKey.KeyE;
                case Keycode.Num6: return KeypadKey.KeyF;
                default: return KeypadKey.KeyUnknown;
            }
        }

        /// <summary>
        /// In ordered and multi-response modes, Enter and Del are used for Submit and Clear and go
        /// no further. Each action goes through PerformClick only when the target is enabled, so
        /// keyboard input follows the same rules as touch.
        /// </summary>
        public override void OnKeyDown([GeneratedEnum] Keycode keyCode)
        {
            if (_answerButtonDict == null || _submitButton == null || _clearButton == null)
            {
                return;
            }

            if ((_isOrdered || _isMultiResponse) && keyCode == Keycode.Enter)
            {
                if (_submitButton.Enabled)
                {
                    _submitButton.PerformClick();
                }
                return;
            }

            if ((_isOrdered  || _isMultiResponse) && keyCode == Keycode.Del)
            {
                if (_clearButton.Enabled)
                {
                    _clearButton.PerformClick();
                }
                return;
            }

            KeypadKey code = KeyCodeFromKeyBoard(keyCode);
            if (_answerButtonDict.TryGetValue(code, out global::Android.Views.View answerView))
            {
                if (answerView.Enabled)
                {
                    answerView.PerformClick();
                }
            }
        }
    }
}
