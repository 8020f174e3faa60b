/*
 * Shows a 5x5 bingo card as three view arrays (image buttons, text buttons and overlays) that
 * share one cell index, lets the player toggle cells and sends bingo claims to the game protocol.
 * When the view is created it either fetches a card from the stored URL or rebuilds the UI from
 * the card the protocol already holds, then subscribes to the protocol's question and
 * claim-validation events and unsubscribes from them in OnDestroyView. Each toggle or accepted
 * claim changes the card's cell state and saves it through CardStorage. The target pattern is
 * drawn into one bitmap per variation, and a timer cycles through them by marshalling each frame
 * to the UI thread. Update receives a load request and sets the card URL and patterns, which
 * either reloads the card or swaps only the pattern preview.
 */
using System;
using System.Linq;
using System.Timers;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Preference;
using Com.Tomergoldst.Tooltips;
using CYTEVIO.Client.Shared.Enums;
using System.Threading.Tasks;
using CYTEVIO.Client.Shared;
using CYTEVIO.Client.Shared.Bingo;
using CYTEVIO.Client.Shared.Helpers;
using CYTEVIO.DataTypes;
using CYTEVIO.DataTypes.Bingo;
using System.Collections.Generic;
using VirtualBuzzer.Android.Extensions;
using VirtualBuzzer.Android.Helper;
using Android.Text;
using Android.Content;
using static CYTEVIO.DataTypes.Bingo.BingoCard;
using Environment = System.Environment;

namespace VirtualBuzzer.Android.Bingo
{
    /// <summary>
    /// Implements ToolTipsManager.ITipListener so it can pass itself to the ToolTipsManager built
    /// in OnViewCreated.
    /// </summary>
    public class BingoFragment : BaseFragment, ToolTipsManager.ITipListener
    {
        /// <summary>
        /// Each of the three view arrays holds 25 entries in the same row-major order as the card's
        /// Cells, so one index addresses the same cell in all of them and in the card.
        /// </summary>
        private ImageButton[] _imageCells;
        private Button[] _textCells;
        private ImageButton _claimButton;
        private ImageView[] _overlays;
        /// <summary>
        /// Holds the trimmed question text so that OnSaveInstanceState can write it to the bundle.
        /// </summary>
        private string _questionText = string.Empty;
        /// <summary>
        /// Picks one of two overlay drawables for each newly selected cell.
        /// </summary>
        private Random _rnd = new Random();

        /// <summary>
        /// Row-major order: a1..e1 is the first row, so index = row * 5 + column, and index 7 is
        /// column c of row 2. This order must match buttonIds and overlayIds, because views are
        /// looked up only by their shared index.
        /// </summary>
        private readonly int[] imageIds = new[]
        {
            Resource.Id.ib_a1, Resource.Id.ib_b1, Resource.Id.ib_c1, Resource.Id.ib_d1, Resource.Id.ib_e1,
            Resource.Id.ib_a2, Resource.Id.ib_b2, Resource.Id.ib_c2, Resource.Id.ib_d2, Resource.Id.ib_e2,
            Resource.Id.ib_a3, Resource.Id.ib_b3, Resource.Id.ib_c3, Resource.Id.ib_d3, Resource.Id.ib_e3,
            Resource.Id.ib_a4, Resource.Id.ib_b4, Resource.Id.ib_c4, Resource.Id.ib_d4, Resource.Id.ib_e4,
            Resource.Id.ib_a5, Resource.Id.ib_b5, Resource.Id.ib_c5, Resource.Id.ib_d5, Resource.Id.ib_e5
        };

        /// <summary>
        /// Same ordering as imageIds; the text buttons are the default face of a cell.
        /// </summary>
        private readonly int[] buttonIds = new[]
        {
            Resource.Id.tb_a1, Resource.Id.tb_b1, Resource.Id.tb_c1, Resource.Id.tb_d1, Resource.Id.tb_e1,
            Resource.Id.tb_a2, Resource.Id.tb_b2, Resource.Id.tb_c2, Resource.Id.tb_d2, Resource.Id.tb_e2,
            Resource.Id.tb_a3, Resource.Id.tb_b3, Resource.Id.tb_c3, Resource.Id.tb_d3, Resource.Id.tb_e3,
            Resource.Id.tb_a4, Resource.Id.tb_b4, Resource.Id.tb_c4, Resource.Id.tb_d4, Resource.Id.tb_e4,
            Resource.Id.tb_a5, Resource.Id.tb_b5, Resource.Id.tb_c5, Resource.Id.tb_d5, Resource.Id.tb_e5
        };

        /// <summary>
        /// Same ordering as imageIds; the overlays show the Selected marker above a cell.
        /// </summary>
        private readonly int[] overlayIds = new[]
        {
            Resource.Id.v_a1, Resource.Id.v_b1, Resource.Id.v_c1, Resource.Id.v_d1, Resource.Id.v_e1,
            Resource.Id.v_a2, Resource.Id.v_b2, Resource.Id.v_c2, Resource.Id.v_d2, Resource.Id.v_e2,
            Resource.Id.v_a3, Resource.Id.v_b3, Resource.Id.v_c3, Resource.Id.v_d3, Resource.Id.v_e3,
            Resource.Id.v_a4, Resource.Id.v_b4, Resource.Id.v_c4, Resource.Id.v_d4, Resource.Id.v_e4,
            Resource.Id.v_a5, Resource.Id.v_b5, Resource.Id.v_c5, Resource.Id.v_d5, Resource.Id.v_e5
        };

        /// <summary>
        /// Set by Update and read by LoadCard when a new card has to be fetched.
        /// </summary>
        private string _cardUrl;
        /// <summary>
        /// Only the first entry is drawn; it is restored from the saved-state bundle as a string.
        /// </summary>
        private BingoPattern[] _patterns;
        /// <summary>
        /// Both players stay null when sound effects are turned off, so every use goes through a
        /// null-conditional call.
        /// </summary>
        protected MediaPlayer _mediaPlayer, _mediaPlayerFalse;
        /// <summary>
        /// True from the moment a claim is sent until the server answers, the send fails, or the
        /// 10-second delay runs out; while true, further claims are refused.
        /// </summary>
        private bool _pendingBingo;
        private TextView _questionTextView;
        private ImageView _patternImageView;
        private View _questionParentView;
        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a pool thread, so the handler moves view work to
        /// the UI thread.
        /// </summary>
        private Timer _patternTimer;
        /// <summary>
        /// The frame index is the next bitmap to show; the skip count is how many ticks to ignore
        /// before showing it.
        /// </summary>
        private int _patternAnimationFrameIndex, _patternSkips;
        /// <summary>
        /// Bitmaps owned by this fragment; SwitchPattern disposes the old set before it draws a new
        /// one.
        /// </summary>
        private Bitmap[] _cardImages;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            try
            {
                // Use this to return your custom view for this Fragment
                return inflater.Inflate(Resource.Layout.fragment_bingo, container, false);
            }
            catch (Exception ex)
            {
                // On failure the error is reported and null is returned, so the fragment has no
                // view.
                ReportException(ex);
            }

            return null;
        }

        public override void OnDestroyView()
        {
            // The timer is stopped first so that no more ticks reach a view that is being torn
            // down.
            _patternTimer?.Stop();

            // The protocol can be null at teardown; when it is, the handlers are left subscribed.
            if (GameActivity.Game.Protocol != null)
            {
                // Unsubscribing stops the protocol from calling back into this fragment after its
                // view has gone.
                GameActivity.Game.Protocol.OnValidateBingoClaim -= Protocol_OnValidateBingoClaim;
                GameActivity.Game.Protocol.OnBeginQuestion -= Protocol_OnBeginQuestion;
            }

            // Each player is released, disposed and set to null, so OnViewCreated's null check
            // builds new players for the next view.
            _mediaPlayer?.Release();
            _mediaPlayer?.Dispose();
            _mediaPlayer = null; 
            _mediaPlayerFalse?.Release();
            _mediaPlayerFalse?.Dispose();
            _mediaPlayerFalse = null;
            
            base.OnDestroyView();
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            try
            {
                // The bundle is kept in the base field, but the setup below runs only when no
                // bundle is passed.
                if (savedInstanceState != null) { _savedInstance = savedInstanceState; }

                if (savedInstanceState == null)
                {
                    // image cells:
                    var imageButtons = new List<ImageButton>();
                    // FindViewById is called in the id arrays' order, which keeps the shared cell
                    // index.
                    foreach (var id in imageIds) { imageButtons.Add(view.FindViewById<ImageButton>(id)); }
                    // Both click handlers find the cell index by the sender's position in these
                    // arrays.
                    imageButtons.ForEach(new Action<ImageButton>((ib) => { ib.Click += ImageCell_Click; }));
                    _imageCells = imageButtons.ToArray();

                    // text cells:
                    var buttons = new List<Button>();
                    foreach (var id in buttonIds) { buttons.Add(view.FindViewById<Button>(id)); }
                    buttons.ForEach(new Action<Button>((tb) => { tb.Click += TextCell_Click; }));
                    _textCells = buttons.ToArray();

                    // overlays:
                    var overlays = new List<ImageView>();
                    foreach (var id in overlayIds) { overlays.Add(view.FindViewById<ImageView>(id)); }
                    _overlays = overlays.ToArray();

                    // The claim button also serves as the target for shake animations when a claim
                    // is refused.
                    _claimButton = view.FindViewById<ImageButton>(Resource.Id.BingoClaimButton);
                    _claimButton.Click += ClaimBingoButton_Click;
                    _questionTextView = view.FindViewById<TextView>(Resource.Id.tv_question);
                    _questionTextView.Text = string.Empty;
                    _patternImageView = view.FindViewById<ImageView>(Resource.Id.bingopattern);
                    // The pattern preview stays invisible until LoadCardUI fades it in.
                    _patternImageView.Visibility = ViewStates.Invisible;
                    _questionParentView = view.FindViewById<View>(Resource.Id.ll_questionparent);

                    // With no card on the protocol the card is fetched by URL; otherwise the held
                    // card, its patterns and its current pattern index are reused.
                    if (GameActivity.Game.Protocol.BingoCard == null)
                    {
                        LoadCard(_cardUrl);
                    } else
                    {
                        _patterns = GameActivity.Game.Protocol.BingoPatterns;
                        // Stored cell states are applied before the UI is built, so LoadCardUI
                        // draws the saved selections.
                        CardStorage.RestoreState(GameActivity.Game.Protocol.BingoCard);
                        LoadCardUI(GameActivity.Game.Protocol.BingoCard, GameActivity.Game.Protocol.BingoPatternIndex);

                        // If a question is already running, its text is shown right away, because
                        // its OnBeginQuestion event has already passed.
                        if (GameActivity.Game.Protocol.CurrentQuestion != null)
                        {
                            UpdateQuestionText(GameActivity.Game.Protocol.CurrentQuestion.QuestionText);
                        }
                    }

                    // The marker key is the type name written by OnSaveInstanceState; its values
                    // override the pending flag, question text and patterns set above.
                    if (_savedInstance != null && _savedInstance.ContainsKey(GetType().Name))
                    {
                        _pendingBingo = _savedInstance.GetBoolean("pendingbingo");
                        _questionText = _savedInstance.GetString("bingoquestion");
                        _questionTextView.Text = _questionText;
                        // The string comes from BingoCard.PatternsAsString in OnSaveInstanceState.
                        _patterns = BingoCard.PatternsFromString(_savedInstance.GetString("bingopatterns"));
                    }

                    if (_mediaPlayer == null)
                    {
                        // The preference defaults to true; when it is off, claim results play no
                        // sound.
                        if(PreferenceManager.GetDefaultSharedPreferences(Activity).GetBoolean("PlaySoundEffects", true))
                        {
                            _mediaPlayer = MediaPlayer.Create(Activity, Resource.Raw.bell);
                            _mediaPlayerFalse = MediaPlayer.Create(Activity, Resource.Raw.sfx_hint);
                        }
                    }

                    // The handlers are attached only after the view arrays exist, because both of
                    // them index into those arrays.
                    GameActivity.Game.Protocol.OnValidateBingoClaim += Protocol_OnValidateBingoClaim;
                    GameActivity.Game.Protocol.OnBeginQuestion += Protocol_OnBeginQuestion;

                    // ShowMessage and ClearTooltip both use this manager.
                    _toolTipsManager = new ToolTipsManager(this);
                }
            }
            catch (Exception ex)
            {
                ReportException(ex);
            }

            base.OnViewCreated(view, savedInstanceState);
        }

        private void SwitchPattern(BingoPattern pattern, int patternIndex)
        {
            // pause the timer
            _patternTimer?.Stop();

            // assumes the pattern image is square
            _patternImageView.Measure(0, 0);

            if(_cardImages != null)
            {
                // The previous frames are disposed before new ones replace the array.
                foreach (var bm in _cardImages) { bm.Dispose(); }
            }
            
            int[][] custom = null;
            // Custom patterns are not built in; their cells come from the card for the given
            // pattern index.
            if (pattern == BingoPattern.Custom)
            {
                custom = GameActivity.Game.Protocol.BingoCard.GetCustomPattern(patternIndex);
            }

            // DrawPatterns returns one bitmap per pattern variation and an empty array for
            // BingoPattern.None.
            _cardImages = DrawPatterns(pattern, _patternImageView.MeasuredWidth, custom);

            // With no frames nothing is shown and the timer stays stopped.
            if (_cardImages.Length > 0)
            {
                ShowPatternImage(0);

                if(_cardImages.Length > 1)
                {
                    // Frame 0 was just shown, so the next tick shows frame 1 and the skip count
                    // starts clear.
                    _patternAnimationFrameIndex = 1;
                    _patternSkips = 0;

                    // The timer is created once and reused by later switches, so its handler is
                    // attached only once.
                    if (_patternTimer == null)
                    {
                        _patternTimer = new Timer();
                        _patternTimer.Elapsed += _patternTimer_Elapsed;
                        // 25 * 40 gives a 1000 ms tick.
                        _patternTimer.Interval = 25d * 40d;
                    }

                    _patternTimer.Start();
                }
            }
        }

        private void _patternTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Skipped ticks are counted down on the timer thread, and nothing changes on screen
            // during them.
            if (_patternSkips > 0)
            {
                _patternSkips--;
                return;
            }

            // The frame update runs on the UI thread because it touches the ImageView.
            VirtualBuzzer.Android.Helper.Runner.RunWithLogOnUIThread(Activity, () =>
            {
                // The timing follows from the skips: the tick that shows frame 0 sets 3 skips, and
                // the next 3 ticks do nothing. With 3 frames the cycle is frame 0 for 4 s, frame 1
                // for 1 s, frame 2 for 1 s, then back to frame 0.
                ShowPatternImage(_patternAnimationFrameIndex);

                // hold the first frame an extra 3 ticks before moving on
                if (_patternAnimationFrameIndex == 0) { _patternSkips = 3; }

                _patternAnimationFrameIndex++;
                // The index wraps, so frame 0 follows the last frame.
                if (_patternAnimationFrameIndex == _cardImages.Length) { _patternAnimationFrameIndex = 0; }
            });
        }

        /// <summary>
        /// The index must lie within _cardImages; there is no bounds check here.
        /// </summary>
        private void ShowPatternImage(int imageIndex)
        {
            _patternImageView.SetImageBitmap(_cardImages[imageIndex]);
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            // Writes the type-name marker key that OnViewCreated checks before it reads the other
            // three values.
            outState.PutBoolean(GetType().Name, true);
            outState.PutBoolean("pendingbingo", _pendingBingo);
            outState.PutString("bingoquestion", _questionText);
            outState.PutString("bingopatterns", BingoCard.PatternsAsString(_patterns));
            base.OnSaveInstanceState(outState);
        }

        /// <summary>
        /// Touches views, so the work is marshalled to the UI thread; questions that are not bingo
        /// questions are ignored.
        /// </summary>
        private void Protocol_OnBeginQuestion(QuestionSummary questionSummary)
        {
            VirtualBuzzer.Android.Helper.Runner.RunWithLogOnUIThread(Activity, () =>
            {
                if (questionSummary.IsBingo) { UpdateQuestionText(questionSummary.QuestionText); }
            });
        }

        private void UpdateQuestionText(string text)
        {
            // Null or empty text leaves the current question and its visibility as they are.
            if (!string.IsNullOrEmpty(text))
            {
                //now only showed if found and has a text.
                _questionParentView.Visibility = ViewStates.Visible;

                // The trimmed value is stored so that the saved state matches what is displayed.
                _questionText = text.Trim();
                _questionTextView.Text = _questionText;
                AnimatorHelper.FadeIn(_questionTextView, 200);
            }            
        }

        /// <summary>
        /// Async void handler. The order of checks is press animation, refusal while a claim is
        /// pending, refusal when no cell is Selected or SelectedOnce, and only then the network
        /// claim.
        /// </summary>
        private async void ClaimBingoButton_Click(object sender, EventArgs e)
        {
            try
            {
                AnimatorHelper.ButtonPress(_claimButton);
                if (_pendingBingo) { AnimatorHelper.Shake(_claimButton); ShowMessage(Resource.String.bingo_lockout); return; }
                // Both Selected and SelectedOnce count as a selection; a card that is all
                // Unselected is refused with a message.
                if (!GameActivity.Game.Protocol.BingoCard.Cells.Any(c => c.State == BingoCell.CellState.Selected || c.State == BingoCell.CellState.SelectedOnce))
                { AnimatorHelper.Shake(_claimButton); ShowMessage(Resource.String.bingo_no_selections); return; }

                // The flag is set before the await, so a second tap during the network call is
                // refused with the lockout message.
                _pendingBingo = true;

                await GameActivity.Game.Protocol.ClaimBingo(GameActivity.Game.Protocol.BingoCard);

                // if a keypad is claiming a bingo when in the middle of a quickccard question
                // they loose the "pending window" on the client and do not get a response back from server.
                // IE: Pro keypad - just finished a team based round , then hits "starts next"  QuickCard, then clicks claimBingo imeditaly.
                // server never gets claim bingo, because of "bad packet timing" pro keypad disconect (timeout), Later reconects, the card is overwritten,
                // and the claim window coiuld return false on SelectionOnce/ Selected
                // RESULT = bingo pending (no respond dialog ever shown) and SELECTED cells not saved back to server.

                // it's really a multipart issue, but if the client has lost local pending state cannot just be resent (other end wont accpet it.)

                // so using a timer to free up the UI after 10 seconds.  However that is a poor UI exerience vs the resource concern.
                await Task.Delay(10000);
                // The flag is cleared after 10 s even when OnValidateBingoClaim has already
                // cleared it.
                _pendingBingo = false;
            }
            catch (Exception ex)
            {
                // Any failure in the send or the delay also clears the flag, so the button does
                // not stay locked.
                _pendingBingo = false;
                ReportException(ex);
            }
        }

        private void Protocol_OnValidateBingoClaim(BingoClaimResult result)
        {
            // The result is handled on the UI thread, and every outcome clears the pending flag
            // first.
            VirtualBuzzer.Android.Helper.Runner.RunWithLogOnUIThread(Activity, () =>
            {
                // release pending state
                _pendingBingo = false;
                // activity is null when the current activity is not a GameActivity, and then no
                // Lottie animation plays.
                var activity = MainActivity.Current as GameActivity;
                // Lockout and the two exclusions only show a message and return early, with no
                // sound or animation.
                if (result.LockedOut) { ShowMessage(Resource.String.bingo_lockout); return; }
                if (result.ExcludedForPattern) { ShowMessage(Resource.String.bingo_excluded_pattern); return; }
                if (result.ExcludedForRound) { ShowMessage(Resource.String.bingo_excluded_round); return; }

                // A non-empty list of cell indices means the claim was accepted; null or empty
                // means a false bingo.
                if (result.Cells != null && result.Cells.Length > 0)
                {
                    var card = GameActivity.Game.Protocol.BingoCard;
                    foreach (var index in result.Cells)
                    {
                        // The indices address both the card's cells and the view arrays, so each
                        // must be in the range 0..24.
                        card.Cells[index].State = BingoCell.CellState.SelectedOnce;
                    }
                    
                    // The new states are saved before the views change, so the persisted card
                    // matches the coins shown.
                    CardStorage.SaveState(card);
                    foreach (var index in result.Cells)
                    {
                        // Accepted cells get the same look as LoadCellStateUI gives to
                        // SelectedOnce, with an extra fade-in.
                        _overlays[index].Visibility = ViewStates.Gone;
                        _imageCells[index].SetImageResource(Resource.Drawable.bingo_coin_holo_selected);
                        _textCells[index].Visibility = ViewStates.Gone;
                        AnimatorHelper.FadeIn(_imageCells[index]);
                    }

                    activity?.PlayLottie(SpecialEvents.Bingo, 1f);
                    _mediaPlayer?.Start();
                } else
                {
                    activity?.PlayLottie(SpecialEvents.FalseBingo, 1f);
                    _mediaPlayerFalse?.Start();
                }
            });
        }

        /// <summary>
        /// Async void: the tooltip is anchored on the center cell's image button inside
        /// bingo_container, stays for 5 s and is then cleared. Errors are only tracked, and nothing
        /// is shown unless IsFragmentSafe.
        /// </summary>
        private async void ShowMessage(int resource)
        {
            try
            {
                if (IsFragmentSafe)
                {
                    var viewGroup = View.FindViewById<ViewGroup>(Resource.Id.bingo_container);
                    // The using block disposes the builder only after the 5-second wait and
                    // ClearTooltip.
                    using (var tip = new ToolTip.Builder(Activity, _imageCells[CYTEVIO.DataTypes.Bingo.BingoCard.CenterCell], viewGroup, Resources.GetText(resource), 0))
                    {
                        tip.SetAlign(Com.Tomergoldst.Tooltips.ToolTip.AlignCenter).SetTextSize(20).SetElevation(2f).SetGravity(Com.Tomergoldst.Tooltips.ToolTip.GravityCenter);
                        _toolTipsManager.Show(tip.Build());
                        await Task.Delay(5000);
                        ClearTooltip();
                    }
                }
            }
            catch (Exception ex)
            {
                TrackError(ex);
            }
        }

        private void TextCell_Click(object sender, EventArgs e)
        {
            try
            {
                var tb = sender as Button;
                // The cell index is the sender's position in _textCells.
                var index = Array.IndexOf(_textCells, tb);
                AnimatorHelper.ButtonPress(tb);
                SelectCell(index, false);
            }
            catch (Exception ex)
            {
                ReportException(ex);
            }
        }

        private void ImageCell_Click(object sender, EventArgs e)
        {
            try
            {
                var ib = sender as ImageButton;
                // The cell index is the sender's position in _imageCells.
                var index = Array.IndexOf(_imageCells, ib);
                AnimatorHelper.ButtonPress(ib);
                SelectCell(index, true);
            }
            catch (Exception ex)
            {
                ReportException(ex);
            }
        }

        private void SelectCell(int index, bool isImageCell)
        {
            // Any open tooltip is closed on every tap.
            ClearTooltip();

            var card = GameActivity.Game.Protocol.BingoCard;
            var cell = card.Cells[index];
            // A locked cell only wiggles the view that was tapped, and its state is not changed or
            // saved.
            if (cell.Locked)
            {
                View viewToWiggle;
                if (isImageCell) { viewToWiggle = _imageCells[index]; } else { viewToWiggle = _textCells[index]; }
                AnimatorHelper.Wiggle(viewToWiggle);
                return;
            }

            // Selected goes back to Unselected; any other state, Unselected or SelectedOnce,
            // becomes Selected.
            if (cell.State == BingoCell.CellState.Selected)
            {
                cell.State = BingoCell.CellState.Unselected;
            } else
            {
                cell.State = BingoCell.CellState.Selected;
            }

            // The UI is updated and the whole card saved on every tap.
            LoadCellStateUI(index, cell);
            CardStorage.SaveState(card);
        }

        private void LoadCellStateUI(int index, BingoCell cell)
        {
            // Only the three handled states change views; any other state leaves the cell's views
            // as they are.
            switch (cell.State)
            {
                case BingoCell.CellState.Unselected:
                    _overlays[index].Visibility = ViewStates.Gone;
                    _overlays[index].SetImageBitmap(null);
                    break;

                case BingoCell.CellState.Selected:
                    _overlays[index].Visibility = ViewStates.Visible;
                    // Next(100) gives 0..99, so values 0..49 pick halo_selected and 50..99 pick
                    // the other drawable, about half each.
                    _overlays[index].SetImageResource(_rnd.Next(100) < 50 ? Resource.Drawable.halo_selected : Resource.Drawable.bingo_holo_plus_one);
                    break;

                // SelectedOnce hides the overlay and the text and shows the coin image.
                case BingoCell.CellState.SelectedOnce:
                    _overlays[index].Visibility = ViewStates.Gone;
                    _textCells[index].Visibility = ViewStates.Gone;
                    _imageCells[index].SetImageResource(Resource.Drawable.bingo_coin_holo_selected);
                    _imageCells[index].Visibility = ViewStates.Visible;
                    break;
            }
        }

        /// <summary>
        /// Async void: hides the headers, resets all 25 cells to blank text, fetches the card, then
        /// animates the headers and builds the card UI. A null card leaves the blank grid with the
        /// headers hidden.
        /// </summary>
        private async void LoadCard(string url)
        {
            try
            {
                View[] headers = { View.FindViewById(Resource.Id.PaletteHeader),
                    View.FindViewById(Resource.Id.bingotextcolor),
                    View.FindViewById(Resource.Id.bingooverlay_color),
                    View.FindViewById(Resource.Id.bingooverlay_opacity),
                    View.FindViewById(Resource.Id.bingobackground_color)
                };
                // ViewHelper.SetParentClip is called with false for each header, and each header
                // starts invisible until AnimateHeader reveals it.
                foreach (var v in headers)
                {
                    ViewHelper.SetParentClip(v, false);
                    v.Visibility = ViewStates.Invisible;
                }

                // reset
                foreach (var iv in _overlays) { iv.Visibility = ViewStates.Gone; }
                foreach (var ib in _imageCells) { ib.Visibility = ViewStates.Gone; }
                foreach (var tb in _textCells) { tb.Visibility = ViewStates.Visible; tb.Text = string.Empty; }
                _patternImageView.Visibility = ViewStates.Invisible;
                _questionParentView.Visibility = ViewStates.Invisible;

                // Must run after the view arrays exist, because the reset above uses them.
                var card = await GameActivity.Game.Protocol.GetBingoCard(url);
                if (card != null)
                {
                    // Stored states are applied before the card is placed on the protocol and
                    // drawn.
                    CardStorage.RestoreState(card);
                    // SelectCell, claims and SwitchPattern all read the card from the protocol, so
                    // it is set before the UI is built.
                    GameActivity.Game.Protocol.BingoCard = card;
                    await AnimateHeader(headers);
                    // The UI is built 500 ms after the last header animation starts.
                    await Task.Delay(500);
                    LoadCardUI(card);
                }
            }
            catch (Exception ex)
            {
                ReportException(ex);
            }
        }

        /// <summary>
        /// Cells are walked in order with a running index, and content is set by cell type.
        /// SelectedOnce cells are skipped here and drawn by LoadCellStateUI below. Only the first
        /// 25 cells are drawn, then text sizing and the pattern preview follow.
        /// </summary>
        private void LoadCardUI(BingoCard card, int patternIndex = 0)
        {
            var cellIndex = 0;
            // TextView.BreakStrategy exists only from API 23 (M).
            var supportsBreakText = Build.VERSION.SdkInt >= BuildVersionCodes.M;
            foreach (var cell in card.Cells)
            {
                try
                {
                    if (cell.State != BingoCell.CellState.SelectedOnce)
                    {
                        switch (cell.Type)
                        {
                            case BingoCell.CellType.BingoBingo:
                            case BingoCell.CellType.PoolPool:
                            case BingoCell.CellType.PoolPoolShortName:
                                _imageCells[cellIndex].Visibility = ViewStates.Gone;
                                // Splits on spaces and drops empty entries. "FREE SPACE" gives 2
                                // words and is shown as "FREE" above "SPACE" with at most 2 lines.
                                // "BINGO" is 1 word of 5 characters and gets max 1 line. "A B C"
                                // gives 3 words and is shown as-is with the max lines left
                                // unchanged.
                                var words = cell.DisplayText.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                                // couple tweaks for POOL
                                if (words.Length == 1 && words[0].Length <= 6)
                                {
                                    _textCells[cellIndex].SetMaxLines(1);
                                }
                                if (words.Length == 2)
                                {
                                    _textCells[cellIndex].Text = cell.DisplayText.Replace(" ", Environment.NewLine);
                                    _textCells[cellIndex].SetMaxLines(2);
                                }
                                else
                                {
                                    _textCells[cellIndex].Text = cell.DisplayText;
                                }
                                // If setting the strategy throws once, the flag is cleared and
                                // later cells skip the attempt.
                                if (supportsBreakText)
                                {
                                    // Main method to break lines between words instead of middle of words
                                    try
                                    {
                                        _textCells[cellIndex].BreakStrategy = BreakStrategy.Simple;
                                    }
                                    catch
                                    {
                                        // defensive coding
                                        supportsBreakText = false;
                                    }
                                }

                                _textCells[cellIndex].Alpha = 1f;
                                // insure visible AFTER setting text
                                _textCells[cellIndex].Visibility = ViewStates.Visible;
                                break;

                            case BingoCell.CellType.Image:
                                _textCells[cellIndex].Visibility = ViewStates.Gone;
                                // A null cell.Image throws here and the cell falls into the error
                                // rendering below.
                                _imageCells[cellIndex].SetImageBitmap(BitmapFactory.DecodeByteArray(cell.Image, 0, cell.Image.Length));
                                _imageCells[cellIndex].Visibility = ViewStates.Visible;
                                break;

                            // A blank cell keeps an empty text button at 0.8 alpha.
                            case BingoCell.CellType.Blank:
                                _textCells[cellIndex].Visibility = ViewStates.Visible;
                                _textCells[cellIndex].Text = null;
                                _textCells[cellIndex].Alpha = 0.8f;
                                _imageCells[cellIndex].Visibility = ViewStates.Gone;
                                break;

                            case BingoCell.CellType.Center:
                                _textCells[cellIndex].Visibility = ViewStates.Gone;

                                bool needDefault = true;
                                // The card's own center image is used only if decoding succeeds
                                // without an exception; otherwise the default star is drawn.
                                if (card.CenterImageData != null)
                                {
                                    try
                                    {
                                        _imageCells[cellIndex].SetImageBitmap(BitmapFactory.DecodeByteArray(card.CenterImageData, 0, card.CenterImageData.Length));
                                        // SetBackgroundResource(0) removes the background behind a
                                        // custom center image.
                                        _imageCells[cellIndex].SetBackgroundResource(0);
                                        needDefault = false;
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.LogException(ex);
                                    }
                                }

                                if (needDefault)
                                {
                                    // default star
                                    _imageCells[cellIndex].SetImageResource(Resource.Drawable.ic_star_white_18dp);
                                    _imageCells[cellIndex].SetBackgroundColor(ColorHelper.PrimaryColor.ToAndroidColor());
                                }

                                AnimatorHelper.FadeIn(_imageCells[cellIndex], 1000);
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // better to have the UI render and show an error than bail completely
                    TrackError(ex);
                    _textCells[cellIndex].Visibility = ViewStates.Visible;
                    _textCells[cellIndex].Text = "<<ERROR>>";
                    _textCells[cellIndex].SetTextColor(global::Android.Graphics.Color.Red);
                    _textCells[cellIndex].Alpha = 0.8f;
                    _imageCells[cellIndex].Visibility = ViewStates.Gone;
                }

                // ensure the state of the cell is set and persisted
                LoadCellStateUI(cellIndex, cell);
                cellIndex++;
                // Stops at the number of text views (25) even if the card has more cells.
                if (cellIndex >= _textCells.Length) { break; }
            }

            // Crossword cards use the comic font for the question and size text from the crossword
            // dimension resources; any failure here is ignored.
            if (card.CardType == BingoCard.TypeOfCard.CrazyCrossword)
            {
                try
                {
                    var typeFace = Typeface.CreateFromAsset(Context.Assets, "fonts/comic.ttf");
                    _questionTextView.Typeface = typeFace;
                    float scaledDensity = Resources.DisplayMetrics.Density;
                    // Dimensions are in pixels and are divided by the display density. With a 48
                    // px dimension and a density of 2, maxSize is 24.
                    var maxSize = Resources.GetDimension(Resource.Dimension.bingo_crossword_maxTextSize) / scaledDensity;
                    var minSize = Resources.GetDimension(Resource.Dimension.bingo_crossword_minTextSize) / scaledDensity;

                    // for API 26 and higher only
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                    {
                        // On API 26+ the arguments are min, max, step granularity and unit, and
                        // unit 2 is TypedValue.COMPLEX_UNIT_SP. The question therefore auto-sizes
                        // from 10 to 40 sp in steps of 2.
                        _questionTextView.SetAutoSizeTextTypeUniformWithConfiguration(10, 40, 2, 2);
                        foreach (var tb in _textCells) { tb.SetAutoSizeTextTypeUniformWithConfiguration((int)minSize, (int)maxSize, 2, 2); }
                    }
                    else
                    {
                        // Below API 26 every cell is set to the fixed maximum size in sp.
                        foreach (var tb in _textCells) { tb.SetTextSize(global::Android.Util.ComplexUnitType.Sp, maxSize); }
                    }
                }
                catch
                {
                    // do nothing.  The font settings for CrazyCW are a NICE extra to have.
                }
            }
            else
            {
                // only bingo bingo has extra "meta data" , card text and patterns.

                // game card has text "PRO " + LITE KEYPAD + " in center of card
                // must adjust to fit UI
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    // Other card types auto-size only on API 26+; on older versions the text sizes
                    // stay as they were.
                    float scaledDensity = Resources.DisplayMetrics.Density;
                    var maxSize = Resources.GetDimension(Resource.Dimension.bingo_maxTextSize) / scaledDensity;
                    var minSize = Resources.GetDimension(Resource.Dimension.bingo_minTextSize) / scaledDensity;
                    foreach (var tb in _textCells) { tb.SetAutoSizeTextTypeUniformWithConfiguration((int)minSize, (int)maxSize, 2, 2); }
                }
            }


            // Only the first pattern is drawn, using the given pattern index; a null or empty
            // pattern list draws nothing.
            if (_patterns != null && _patterns.Length > 0)
            {
                SwitchPattern(_patterns[0], patternIndex);
            }

            // The preview view is faded in even when no pattern was drawn.
            AnimatorHelper.FadeIn(_patternImageView, 200);
        }

        /// <summary>
        /// Waits 1 s, then starts one 425 ms fade-and-zoom every 250 ms. The last of the five
        /// starts at 2000 ms, and the method returns then. headers must hold at least 5 views.
        /// </summary>
        private async Task AnimateHeader( View[] headers)
        {
            await Task.Delay(1000);
            AnimatorHelper.FadeAndZoomIn(headers[0], 425, 5f);
            await Task.Delay(250);
            AnimatorHelper.FadeAndZoomIn(headers[1], 425, 5f);
            await Task.Delay(250);
            AnimatorHelper.FadeAndZoomIn(headers[2], 425, 5f);
            await Task.Delay(250);
            AnimatorHelper.FadeAndZoomIn(headers[3], 425, 5f);
            await Task.Delay(250);
            AnimatorHelper.FadeAndZoomIn(headers[4], 425, 5f);
        }

        /// <summary>
        /// A non-null request replaces the URL and the patterns. A request with only patterns, once
        /// the view exists, swaps the preview; any other case reloads the card if the fragment is
        /// visible.
        /// </summary>
        internal void Update(LoadBingoCardRequest request)
        {
            if (request != null)
            {
                _cardUrl = request.CardUrl;
                _patterns = request.Patterns;

                // A non-empty URL means a different card, so stored cell states are purged before
                // any load.
                if (!string.IsNullOrEmpty(request.CardUrl))
                {
                    // new card?  Clear out old stored state
                    CardStorage.Purge();
                }
            }

            // new card load, clear any pending bingo request
            _pendingBingo = false;

            // An empty URL with an existing view means only the pattern changes, and the card
            // stays.
            if (request != null && string.IsNullOrEmpty(request.CardUrl) && _patternImageView != null)
            {
                // play a clearing animation
                if (request.Patterns.Length > 0 && _patterns[0] != BingoPattern.None)
                {
                    // we have a pattern. just flip and change.
                    AnimatorHelper.FlipAndChange(_patternImageView, () =>
                    {
                        // The pattern is swapped inside the flip callback, and an error is logged
                        // rather than thrown out of the animation.
                        try
                        {
                            SwitchPattern(_patterns[0], request.PatternIndex);
                        }
                        catch (Exception ex)
                        {
                            Logger.LogException(ex);
                        }
                    }, 400);
                }
                else
                {
                    // hide it
                    _patternImageView.Visibility = ViewStates.Invisible;
                }
            }
            else
            {
                // if we are showing force a reload now
                if (IsVisible) { LoadCard(_cardUrl); }
            }
        }

        /// <summary>
        /// Required by ToolTipsManager.ITipListener; dismissals need no handling here.
        /// </summary>
        public void OnTipDismissed(View p0, int p1, bool p2) { }

        /// <summary>
        /// Returns one square bitmap per variation in the pattern's cell lists. Listed cells are
        /// filled at alpha 180 and get a white outline, other cells get only the outline, and the
        /// center cell is always a yellow star. A size of 0 makes Bitmap.CreateBitmap throw.
        /// </summary>
        private Bitmap[] DrawPatterns(BingoPattern pattern, int size, int[][] customPattern)
        {
            // BingoPattern.None gives an empty array, which SwitchPattern treats as nothing to
            // show.
            if (pattern == BingoPattern.None) { return Array.Empty<Bitmap>(); }
            // Custom patterns have no built-in cells, so the caller must pass them.
            if (pattern == BingoPattern.Custom && customPattern == null) { throw new ArgumentException("custom pattern cannot be null"); }

            // size of painted line
            var lineSize = size / 64;
            // size of space between squares
            var cushion = size / 25;
            // Each inner array lists the cell indices of one variation, numbered 0..24 in
            // row-major order like the card.
            var cells = customPattern ?? CYTEVIO.DataTypes.Bingo.BingoCard.BingoCellsFromPattern(pattern);

            var bitmaps = new List<Bitmap>();
            var paintBorder = new Paint { Color = Color.White, Alpha = 250, StrokeWidth = lineSize };
            paintBorder.SetStyle(Paint.Style.Stroke);
            var paintFilled = new Paint() { Color = Color.White, Alpha = 180 };
            paintFilled.SetStyle(Paint.Style.Fill);
            var paintStar = new Paint() { Color = Color.Yellow, AntiAlias = true };
            // On a jagged array GetLength(0) is the number of variations, so one bitmap is made
            // per variation.
            for (int i = 0; i < cells.GetLength(0); i++)
            {
                var card = cells[i];
                var bmp = Bitmap.CreateBitmap(size, size, Bitmap.Config.Argb8888);
                var index = 0;
                // The start is offset by half the stroke width, so the outline of the first square
                // is not cut off at the edge.
                var posX = lineSize / 2;
                var posY = lineSize / 2;
                var itemSize = (size - 4 * cushion - lineSize) / 5;

                using(var canvas = new Canvas(bmp))
                {
                    for (int y = 0; y < 5; y++)
                    {
                        for (int x = 0; x < 5; x++)
                        {
                            // The center cell gets a star whatever the pattern lists, and no fill
                            // or border.
                            if (index == CenterCell)
                            {
                                canvas.DrawPath(CreateStarBySize(itemSize, 5, posX, posY), paintStar);
                            }
                            else
                            {
                                if (card.Contains(index))
                                {
                                    canvas.DrawRect(new global::Android.Graphics.Rect(posX, posY, posX + itemSize, posY + itemSize), paintFilled);
                                }

                                // The border is drawn after the fill, so the outline stays on top.
                                canvas.DrawRect(new global::Android.Graphics.Rect(posX, posY, posX + itemSize, posY + itemSize), paintBorder);
                            }
                            index++;
                            posX = posX + itemSize + cushion;
                        }
                        // x goes back to the left edge at the start of each row.
                        posX = lineSize / 2;
                        posY = posY + itemSize + cushion;
                    }
                }

                bitmaps.Add(bmp);
            }

            return bitmaps.ToArray();
        }


        // https://stackoverflow.com/questions/39160176/drawing-a-path-star-by-giving-a-size-in-canvas
        private Path CreateStarBySize(float width, int steps, float posX, float posY)
        {
            // The outer radius is half the width and the inner radius a quarter, so the star fits
            // the cell's square, centered in it.
            float halfWidth = width / 2;
            float outsideRadius = halfWidth;
            float insideRadius = halfWidth / 2;

            var path = new Path();
            path.SetFillType(Path.FillType.EvenOdd);

            float fullCircleRad = ConvertToRadians(360);
            // With 5 steps each point is 72° apart, and each inner vertex sits halfway between two
            // points, 36° on.
            float eachStepRad = ConvertToRadians(360f / steps);
            float eachStepInRad = eachStepRad / 2;

            // The path starts at the rightmost outer point, at angle 0. Since canvas y grows
            // downward, increasing angles go clockwise.
            path.MoveTo(posX + width, posY + halfWidth); // Go to Start
            // Each pass adds one outer vertex and then the inner vertex half a step later; Close
            // joins the last inner vertex back to the start.
            for (double radAngle = 0; radAngle < fullCircleRad; radAngle += eachStepRad)
            {
                // lines to
                path.LineTo((float)(posX + halfWidth + (outsideRadius * Math.Cos(radAngle))),
                            (float)(posY + halfWidth + (outsideRadius * Math.Sin(radAngle))));

                path.LineTo((float)(posX + halfWidth + (insideRadius * Math.Cos(radAngle + eachStepInRad))),
                            (float)(posY + halfWidth + (insideRadius * Math.Sin(radAngle + eachStepInRad))));
            }
            path.Close();
            return path;
        }
        private float ConvertToRadians(float angle)
        {
            // Degrees to radians: 72° gives about 1.2566, and 360° gives about 6.2832.
            return (float)(Math.PI / 180) * angle;
        }
    }
}
