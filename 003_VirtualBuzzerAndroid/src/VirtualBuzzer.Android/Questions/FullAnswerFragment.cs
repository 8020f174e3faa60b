/*
 * Shows one or more free-text answer fields for a question, joins their contents with "|" and
 * sends them through the game protocol's text buzz. The fields are built in EnableOnFirstTick, one
 * per expected answer. They can also be rebuilt in OnViewCreated from a Bundle whose keys
 * OnSaveInstanceState writes. On reveal, several fields are colored one by one from a
 * ";"-separated list of correct indexes, while a single field gets a tooltip that shows the
 * correct answer. _keyboardOpen records whether the soft keyboard is up, so that state can be
 * saved and brought back.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Com.Tomergoldst.Tooltips;
using CYTEVIO.Client.Shared.Helpers;
using VirtualBuzzer.Android.Extensions;
using VirtualBuzzer.Android.Helper;
using Object = Java.Lang.Object;

namespace VirtualBuzzer.Android.Questions
{
    public class FullAnswerFragment : QuestionFragment, ToolTipsManager.ITipListener
    {
        InputMethodManager _imm;
        Button _submit;
        /// <summary>
        /// Set when a field is clicked or input is enabled, and cleared when DismissKeyboard hides
        /// the keyboard. It is saved as "keyboard_open" to decide whether to reopen the keyboard
        /// after a restore.
        /// </summary>
        bool _keyboardOpen;
        ViewGroup _rootLayout;
        LinearLayout _editTextContainer;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_question_fullanswer_android, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            if (savedInstanceState != null)
            {
                _savedInstance = savedInstanceState;
            }

            _editTextContainer = View.FindViewById<LinearLayout>(Resource.Id.text_container);
            _submit = View.FindViewById<Button>(Resource.Id.fullanswer_submit);
            _rootLayout = View.FindViewById<ViewGroup>(Resource.Id.root_layout);

            // Submitting locks the button and the fields unless the question allows revising. If
            // the send throws, both are re-enabled so the player can try again.
            _submit.Click += async delegate (object sender, EventArgs eventArgs)
            {
                try
                {
                    _submit.Enabled = Question.CanReviseAnswer;
                    EnableTextFields(Question.CanReviseAnswer);
                    DismissKeyboard();
                    await GameActivity.Game.Protocol.BuzzWithText(GetText());
                }
                catch (Exception ex)
                {
                    _submit.Enabled = true;
                    EnableTextFields(true);
                    ReportException(ex);
                }
            };

            _imm = (InputMethodManager)Activity.GetSystemService(global::Android.Content.Context.InputMethodService);

            // Restore runs only when the bundle carries the marker key that OnSaveInstanceState
            // writes under this type's name. The fields are rebuilt first, and then each one's
            // text, enabled state, color and paint flags are applied by its index suffix.
            if (_savedInstance != null && _savedInstance.ContainsKey(GetType().Name))
            {
                var numFields = _savedInstance.GetInt("numfields");

                LayoutInflater inflater = LayoutInflater.From(Context);

                for (var i = 0; i < numFields; i++)
                {
                    AddInputField(inflater, i + 1, numFields);
                }

                var canFocus = false;
                for (var i = 0; i < _editTextContainer.ChildCount; ++i)
                {
                    var currentEditText = (EditText)_editTextContainer.GetChildAt(i);
                    currentEditText.Text = _savedInstance.GetString($"answer_text{i}");
                    currentEditText.Enabled = _savedInstance.GetBoolean($"answer_enabled{i}");
                    // canFocus becomes true once any restored field is enabled. The keyboard is
                    // reopened only in that case, and focus goes to the first field.
                    if (!canFocus && currentEditText.Enabled)
                    {
                        canFocus = true;
                    }
                    currentEditText.SetTextColor(new Color(_savedInstance.GetInt($"text_color{i}")));
                    currentEditText.PaintFlags = (PaintFlags)_savedInstance.GetInt($"paint_flags{i}");
                }
                _submit.Enabled = _savedInstance.GetBoolean("submit_enabled");

                if (_savedInstance.GetBoolean("keyboard_open") && canFocus)
                {
                    var editText = (EditText)_editTextContainer.GetChildAt(0);
                    editText.RequestFocus();
                    _imm.ShowSoftInput(editText, ShowFlags.Forced);
                    _keyboardOpen = true;
                }
                else
                {
                    DismissKeyboard();
                }
            }

            _toolTipsManager = new ToolTipsManager(this);
            base.OnViewCreated(view, savedInstanceState);
        }

        /// <summary>
        /// Joins all field texts with "|", so fields "Paris", "" and "Rome" give "Paris||Rome".
        /// With no fields the result is an empty string.
        /// </summary>
        string GetText()
        {
            var text = string.Empty;
            for (var i = 0; i < _editTextContainer.ChildCount; ++i)
            {
                var editText = (EditText)_editTextContainer.GetChildAt(i);
                if (i > 0)
                {
                    text += "|";
                }
                text += editText.Text;
            }

            return text;
        }

        void DismissKeyboard()
        {
            // Activity can be null once the fragment is detached. Without a focused view nothing
            // is hidden and _keyboardOpen keeps its value.
            var view = Activity?.CurrentFocus;
            if (view != null)
            {
                _imm.HideSoftInputFromWindow(view.WindowToken, 0);
                _keyboardOpen = false;
            }
        }

        public override void ApplyQuestionToLoadedFragment()
        {
            // With no saved state, or while waiting to be enabled, the input area is hidden and
            // submit is disabled until EnableOnFirstTick slides it in. A restored view that is not
            // waiting is left as it is.
            if (_savedInstance == null || WaitingForEnable)
            {
                _submit.Enabled = false;
                ClearTooltip();
                _rootLayout.Visibility = ViewStates.Gone;
                _keyboardOpen = false;
            }
        }

        /// <summary>
        /// fieldIndex is 1-based. The layout's hint gets the index appended only when there is more
        /// than one field, for example the hint followed by " 2" for the second of three.
        /// </summary>
        void AddInputField(LayoutInflater inflater, int fieldIndex, int maxFields)
        {
            var indexId = View.GenerateViewId();
            var editText = (EditText)inflater.Inflate(Resource.Layout.fullanswer_edittext_android, null);

            if (maxFields > 1)
            {
                editText.Hint = $"{editText.Hint} {fieldIndex}";
            }

            editText.SetTextColor(GameActivity.Game.Protocol.Branding.QuestionTextColor.ToAndroidColor());
            // This turns off the view's own state saving, so restoring text depends only on the
            // bundle keys written in OnSaveInstanceState.
            editText.SaveEnabled = false;
            editText.ShowSoftInputOnFocus = true;
            editText.TextChanged += delegate (object sender, TextChangedEventArgs eventArgs)
            {
                // Submit is enabled when any field holds text. Trim('|') removes the separators,
                // so three empty fields ("||") count as empty, while a field holding only spaces
                // counts as text.
                _submit.Enabled = !string.IsNullOrEmpty(GetText().Trim('|'));
            };
            editText.Click += delegate (object sender, EventArgs eventArgs)
            {
                _keyboardOpen = true;
            };

            // Done hides the keyboard. Next moves focus to the following field in the container,
            // if there is one.
            editText.EditorAction += delegate (object sender, TextView.EditorActionEventArgs eventArgs)
            {
                if (eventArgs.ActionId == ImeAction.Done)
                {
                    DismissKeyboard();
                    eventArgs.Handled = true;
                }

                if (eventArgs.ActionId == ImeAction.Next)
                {
                    var nextIndex = _editTextContainer.IndexOfChild(editText) + 1;
                    if (nextIndex < _editTextContainer.ChildCount)
                    {
                        _editTextContainer.GetChildAt(nextIndex).RequestFocus();
                    }
                    eventArgs.Handled = true;
                }
            };

            editText.Id = indexId;
            // Every field except the last gets the Next action, so the last field keeps the action
            // set in the layout.
            if (fieldIndex != maxFields)
            {
                editText.ImeOptions = ImeAction.Next;
            }

            _editTextContainer.AddView(editText);
        }

        void EnableInput()
        {
            // Focuses the first field and forces the soft keyboard to show. The flag is set even
            // when there are no fields.
            if (_editTextContainer.ChildCount > 0)
            {
                var editText = (EditText)_editTextContainer.GetChildAt(0);
                editText.RequestFocus();
                _imm.ShowSoftInput(editText, ShowFlags.Forced);
            }
            _keyboardOpen = true;
        }

        public override void EnableOnFirstTick()
        {
            // A null Context means the fragment is not attached, so no fields are built.
            if (Context == null)
            {
                return;
            }

            // Old fields are removed first so that a repeated call does not stack extra fields.
            // The count is CorrectAnswers but at least one, so 0 gives one field and 3 gives
            // three.
            _editTextContainer.RemoveAllViews();

            LayoutInflater inflater = LayoutInflater.From(Context);

            var numFields = Math.Max(1, Question.CorrectAnswers);
            for (var i = 0; i < numFields; i++)
            {
                AddInputField(inflater, i + 1, numFields);
            }

            AnimatorHelper.SlideIn(_rootLayout, 500, 0);
            EnableInput();
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            // This marker key is what OnViewCreated checks before it restores anything. The
            // per-field keys carry the 0-based child index as a suffix.
            outState.PutBoolean(GetType().Name, true);
            outState.PutInt("numfields", _editTextContainer.ChildCount);
            for (var i = 0; i < _editTextContainer.ChildCount; ++i)
            {
                var editText = (EditText)_editTextContainer.GetChildAt(i);
                outState.PutString($"answer_text{i}", editText.Text);
                outState.PutBoolean($"answer_enabled{i}", editText.Enabled);
                outState.PutInt($"text_color{i}", editText.CurrentTextColor);
                outState.PutInt($"paint_flags{i}", (int)editText.PaintFlags);
            }
            outState.PutBoolean("submit_enabled", _submit.Enabled);
            outState.PutBoolean("keyboard_open", _keyboardOpen);

            base.OnSaveInstanceState(outState);
        }

        public override void RevealAnswerToLoadedFragment(CYTEVIO.DataTypes.CorrectAnswer answer) { }

        public override void RevealAnswer(CYTEVIO.DataTypes.CorrectAnswer answer)
        {
            // Per-field marking needs more than one field and a non-empty CorrectFields. The
            // indexes are 0-based strings compared exactly, so "0;2" over three filled fields
            // turns fields 0 and 2 the correct color and strikes field 1 through in the incorrect
            // color. Empty fields are left unmarked.
            if (_editTextContainer.ChildCount > 1 && !string.IsNullOrEmpty(answer.CorrectFields))
            {
                var fields = answer.CorrectFields.Split(";".ToCharArray());

                for (var i = 0; i < _editTextContainer.ChildCount; ++i)
                {
                    var editText = (EditText)_editTextContainer.GetChildAt(i);
                    if (!string.IsNullOrEmpty(editText.Text))
                    {
                        var correct = fields.Contains(i.ToString());
                        editText.SetTextColor(
                            correct
                                ? ColorHelper.CorrectColor.ToAndroidColor()
                                : ColorHelper.IncorrectColor.ToAndroidColor());

                        if (!correct)
                        {
                            editText.PaintFlags |= PaintFlags.StrikeThruText;
                        }
                    }
                }
            }
            else
            {
                ShowTooltip(answer.Answer);
            }

            if (answer.Correct)
            {
                CelebrateRightAnswer();
            }

            // After any reveal the input is locked and the root is made visible, even if
            // ApplyQuestionToLoadedFragment had hidden it.
            _submit.Enabled = false;
            DismissKeyboard();
            EnableTextFields(false);
            _rootLayout.Visibility = ViewStates.Visible;
        }

        void EnableTextFields(bool enable)
        {
            for (var i = 0; i < _editTextContainer.ChildCount; ++i)
            {
                var child = (EditText)_editTextContainer.GetChildAt(i);
                child.Enabled = enable;
            }
        }

        /// <summary>
        /// async void, so callers do not wait for it. Anything that fails after the delay is caught
        /// here and tracked.
        /// </summary>
        async void ShowTooltip(string correctAnswer)
        {
            ClearTooltip();

            // Delay showing tooltip to prevent releasing touch event on button from hiding tooltip instantly
            await Task.Delay(500);

            try
            {
                // Checked again after the delay, because the fragment or its fields may be gone by
                // then.
                if (IsFragmentSafe && _editTextContainer.ChildCount > 0)
                {
                    var anchorView = (EditText)_editTextContainer.GetChildAt(0);
                    if (anchorView != null)
                    {
                        using (var builder = new ToolTip.Builder(Activity, anchorView, _rootLayout, correctAnswer, 1))
                        {
                            // Anchored to the first field and shifted up by a third of its height
                            // and right by a fifteenth of its width. A 90×300 field gives offsets
                            // of -30 and 20.
                            builder
                                .SetAlign(1)
                                .SetTextSize(32)
                                .SetElevation(2)
                                .SetGravity(ToolTip.GravityCenter)
                                .SetBackgroundColor(ColorHelper.CorrectColor.ToAndroidColor())
                                .SetOffsetY(-anchorView.Height / 3)
                                .SetOffsetX(anchorView.Width / 15);
                            _toolTipsManager.Show(builder.Build());
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                TrackError(exception);
            }
        }

        public override void EndQuestion()
        {
            // This can run before OnViewCreated has bound the views, and it returns early in that
            // case.
            if (_submit == null || _editTextContainer == null)
            {
                return;
            }

            EnableTextFields(false);
            DismissKeyboard();
            _submit.Enabled = false;
        }

        public override void OnDestroyView()
        {
            // The keyboard is hidden while the activity and its focused view can still be reached.
            DismissKeyboard();
            base.OnDestroyView();
        }

        /// <summary>
        /// Required by ToolTipsManager.ITipListener and left empty.
        /// </summary>
        public void OnTipDismissed(View p0, int p1, bool p2) { }
    }
}
