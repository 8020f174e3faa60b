/*
 * Runs the in-game screen of a quiz client. Events from the shared static Game.Protocol become
 * view changes: question fragments, scores, leaderboards, promotions, bingo cards, pauses,
 * connection warnings and animations. A question goes from UpdateHeaderAndQuestion through
 * ShowQuestion, FindFragment and ChangeFragment into the game container or the full-screen
 * container. Later ticks, pauses, reveals and key presses go to the fragment kept in
 * _fragmentToUse. Full-screen special screens are tracked by flags that ResetSpecialScreenFlags
 * keeps to at most one set, and these flags and several view states are saved in
 * OnSaveInstanceState and replayed in OnCreate. Handlers are hooked in OnCreate and removed on
 * close or destroy.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Android.Util;
using Android.Animation;
using Android.Graphics;
using Android.Graphics.Drawables;
using AndroidHUD;
using AndroidX.AppCompat.App;
using AndroidX.Core.Content;
using Google.Android.Material.FloatingActionButton;
using CYTEVIO.DataTypes;
using CYTEVIO.Client.Shared;
using CYTEVIO.Client.Shared.Enums;
using VirtualBuzzer.Android.Helper;
using VirtualBuzzer.Android.Questions;
using Fragment = AndroidX.Fragment.App.Fragment;
using Boolean = System.Boolean;
using ContextThemeWrapper = Android.Views.ContextThemeWrapper;
using File = System.IO.File;
using ImportantForAccessibility = Android.Views.ImportantForAccessibility;
using Math = Java.Lang.Math;
using Object = Java.Lang.Object;
using PopupMenu = Android.Widget.PopupMenu;
using CYTEVIO.Client.Shared.Helpers;
using VirtualBuzzer.Android.Extensions;
using VirtualBuzzer.Android.Scores;
using static VirtualBuzzer.Android.Helper.AnimatorHelper;
using Runnable = Java.Lang.Runnable;
using VirtualBuzzer.Dialogs;

namespace VirtualBuzzer.Android
{
	/// <summary>
	/// SingleTop means a launch aimed at this activity while it is already on top reuses the
	/// existing instance instead of stacking a second game screen. AdjustPan pans the window rather
	/// than resizing it when the soft keyboard opens.
	/// </summary>
	[Activity(Label = "@string/app_name", WindowSoftInputMode = SoftInput.AdjustPan, LaunchMode = LaunchMode.SingleTop, Theme = "@style/AppTheme.GameActivity")]
    public class GameActivity : AppCompatActivity, Animator.IAnimatorListener, PopupMenu.IOnDismissListener
    {
        #region Protocol
        /// <summary>
        /// Shared by every instance of this activity and by other classes, so its Protocol and the
        /// handlers subscribed to it outlive any single activity. OnCreate finishes at once when
        /// Protocol is null.
        /// </summary>
        public static BuzzerGameAndroid Game = new BuzzerGameAndroid();

        #endregion

        #region The Xamarin.Android Visual Designer Does Not Support Generic Types

        /// <summary>
        /// Each question screen is created on the first access to Value, and that same instance is
        /// reused for every later question of that kind. FindFragment therefore hands back existing
        /// fragments rather than new ones.
        /// </summary>
        private readonly Lazy<BuzzerFragment> _buzzer = new Lazy<BuzzerFragment>();
        private readonly Lazy<BuzzerWithImageFragment> _buzzerWithImage = new Lazy<BuzzerWithImageFragment>();
        private readonly Lazy<MultipleChoiceTwoFragment> _multipleChoiceTwo = new Lazy<MultipleChoiceTwoFragment>();
        private readonly Lazy<MultipleChoiceThreeFragment> _multipleChoiceThree = new Lazy<MultipleChoiceThreeFragment>();
        private readonly Lazy<MultipleChoiceFourFragment> _multipleChoiceFour = new Lazy<MultipleChoiceFourFragment>();
        private readonly Lazy<MultipleChoiceFiveFragment> _multipleChoiceFive = new Lazy<MultipleChoiceFiveFragment>();
        private readonly Lazy<MultipleChoiceSixFragment> _multipleChoiceSix = new Lazy<MultipleChoiceSixFragment>();
        private readonly Lazy<OnlyImagesTwoFragment> _onlyImagesTwo = new Lazy<OnlyImagesTwoFragment>();
        private readonly Lazy<OnlyImagesThreeFragment> _onlyImagesThree = new Lazy<OnlyImagesThreeFragment>();
        private readonly Lazy<OnlyImagesFourFragment> _onlyImagesFour = new Lazy<OnlyImagesFourFragment>();
        private readonly Lazy<OnlyImagesSixFragment> _onlyImagesSix = new Lazy<OnlyImagesSixFragment>();
        private readonly Lazy<MultipleChoiceWithImageFragment> _multipleChoiceWithImage = new Lazy<MultipleChoiceWithImageFragment>();
        private readonly Lazy<FirstLetterOnlyFragment> _firstLetterOnly = new Lazy<FirstLetterOnlyFragment>();
        private readonly Lazy<NumericFragment> _numeric = new Lazy<NumericFragment>();
        private readonly Lazy<FullAnswerFragment> _fullAnswer = new Lazy<FullAnswerFragment>();
        private readonly Lazy<ScoreFragment> _scoreScreen = new Lazy<ScoreFragment>();
        private readonly Lazy<BannerFragment> _bannerScreen = new Lazy<BannerFragment>();
        /// <summary>
        /// A second, separate BannerFragment instance. FindFragment picks it for a banner whose
        /// text is null or empty, shown full screen, while _bannerScreen serves banners that have
        /// text.
        /// </summary>
        private readonly Lazy<BannerFragment> _pictureBannerScreen = new Lazy<BannerFragment>();
        private readonly Lazy<PromotionFragment> _promoFragment = new Lazy<PromotionFragment>();
        private readonly Lazy<TapToAnswerFragment> _tapToAnswerFragment = new Lazy<TapToAnswerFragment>();
        private readonly Lazy<ResponseChartFragment> _responseChartFragment = new Lazy<ResponseChartFragment>();
        private readonly Lazy<RevealEffectFragment> _revealEffectFragment = new Lazy<RevealEffectFragment>();
        private readonly Lazy<Bingo.BingoFragment> _bingoFragment = new Lazy<Bingo.BingoFragment>();

        /// <summary>
        /// Set when the player confirms leaving. The disconnect handler reads it to skip the
        /// connection-terminated error that would otherwise follow a deliberate exit.
        /// </summary>
        private bool _onBackPressed;
        /// <summary>
        /// Static so the last known seconds left survive activity recreation, and
        /// UpdateHeaderAndQuestion shows it before the next tick arrives. It is set from the
        /// question's CountdownTime when a question begins and again on every tick.
        /// </summary>
        public static int rememberTimeLeftInSeconds = 20;
        /// <summary>
        /// Full countdown length of the current question, used as the denominator for the clock
        /// pulse check in Protocol_OnCountdownTick.
        /// </summary>
        private int _countDownTime;

        /// <summary>
        /// At most one of these screen flags is true at a time, because each is set only through
        /// ResetSpecialScreenFlags, which clears them all and returns true. They are saved in
        /// OnSaveInstanceState so that OnCreate can rebuild the same full-screen view.
        /// </summary>
        private bool _isScoreActive;
        private bool _isPromoActive;
        private bool _isBingoActive;

        private bool _isResponseChartActive;

        /// <summary>
        /// Starts at construction time, so the slow-connection toast cannot appear during the first
        /// 60 seconds of this activity.
        /// </summary>
        private DateTime _lastSlowMessageShown = DateTime.Now;
        /// <summary>
        /// True while a manual-start question waits for its first timer tick. Until then the game
        /// content stays dimmed to Globals.WaitingForTimerStartAlpha.
        /// </summary>
        private bool _enableInputOnFirstTimerTick;

        private bool _paused = false;

        /// <summary>
        /// Which feedback image is on screen. It is saved as an int and cast back in OnCreate, so
        /// the order of the members must stay in step with the ints read back.
        /// </summary>
        private RightWrongImageState _rightWrongImageState = RightWrongImageState.None;

        /// <summary>
        /// Which leaderboard screen is showing. It is saved as an int and replayed through
        /// RestoreLeaderbord after recreation, and UpdateHeaderAndQuestion resets it to None.
        /// </summary>
        private LeaderboardState _leaderboardState = LeaderboardState.None;

        /// <summary>
        /// Set once the player tapped a tap-to-answer screen and received the input fragment, so
        /// FindFragment then skips the tap screen. ShowFullscreenFragment and a new question clear
        /// it.
        /// </summary>
        private bool _tappedToAnswer;

        private enum RightWrongImageState
        {
            None,
            Right,
            Wrong
        }

        private enum LeaderboardState
        {
            None,
            Announcement,
            Rank123,
            Overview
        }

        #endregion

        #region UI Members
        /// <summary>
        /// Only a message that needs confirmation is kept here, so that HideTextMessage can close
        /// its dialog when the next message or question arrives.
        /// </summary>
        private AndroidX.AppCompat.App.AlertDialog? _messageDialog;
        private TextView _playerNumber = null!;
        private TextView _playerName = null!;
        private TextView _questionNumbers = null!;
        private TextView _questionPoints = null!;
        private TextView _countdown = null!;

        private TextView _question = null!;
        private TextView _questionOverlay = null!;
        private TextView _questionCentered = null!;
        private ImageView _bottom = null!;
        private ViewGroup _rootLayout = null!;
        private View _contentFullscreen = null!;
        private View _circleTheme = null!;
        private View _themeBar = null!;
        private View _pointsView = null!;
        private ImageView _questionPointsImage = null!;
        private ViewGroup _contentGame = null!;

        /// <summary>
        /// Hidden and fully transparent until a question allows jokers. An alpha of 0.5 marks its
        /// idle look and 1.0 the look while its menu is open.
        /// </summary>
        private FloatingActionButton? _jokerFab;

        private ImageView _imageRight = null!;
        private ImageView _imageWrong = null!;
        private ImageView _welcomeImageView = null!;
        private ImageView _backgroundImageView = null!;
        private View _clock = null!;
        private Com.Airbnb.Lottie.LottieAnimationView _animationView = null!;
        #endregion

        /// <summary>
        /// The fragment that receives countdown ticks, pauses, reveals, hidden answers and key
        /// events. ShowQuestion and HandleTapToAnswer replace it.
        /// </summary>
        private QuestionFragment? _fragmentToUse;
        /// <summary>
        /// Created once by ShowKeypadScreen and reused afterwards. FindFragment returns it for
        /// keypad questions when it exists.
        /// </summary>
        private KeypadFragment? _keypadFragment;
        private BonusPoints? _bonusPoints;
        /// <summary>
        /// Remembers which animation PlayLottie started, so OnAnimationEnd knows whether to follow
        /// it with the bonus points dialog.
        /// </summary>
        private SpecialEvents _event;

        protected override void OnCreate(Bundle? savedInstanceState)
        {
            // base.OnCreate still runs before Finish, because Android requires the base call on
            // every path. Without a protocol there is nothing to show.
            if (Game.Protocol == null)
            {
                base.OnCreate(savedInstanceState);
                TrackError(new Exception("Game.Protocol is null in OnCreate, closing activity."));
                Finish();
                return;
            }

            // The theme must be set before base.OnCreate and SetContentView so that the inflated
            // views take the dark style.
            if (Game.Protocol.Branding != null && Game.Protocol.Branding.Style == DeviceBranding.AppStyle.Dark)
            {
                SetTheme(Resource.Style.AppTheme_GameActivity_Dark);
            }
            base.OnCreate(savedInstanceState);
            // Registers this activity as the current one. Protocol_OnClose hands Current back to
            // MainActivity.Main when the game closes.
            MainActivity.Current = this;

            SetContentView(Resource.Layout.game);

            _playerNumber = FindViewById<TextView>(Resource.Id.playerNumber);
            _playerName = FindViewById<TextView>(Resource.Id.playerName);
            _questionNumbers = FindViewById<TextView>(Resource.Id.questionNumbers);
            _questionPoints = FindViewById<TextView>(Resource.Id.questionPoints);
            _questionPointsImage = FindViewById<ImageView>(Resource.Id.questionPointsImage);
            _countdown = FindViewById<TextView>(Resource.Id.countdown);
            _question = FindViewById<TextView>(Resource.Id.question);
            _questionOverlay = FindViewById<TextView>(Resource.Id.questionOverlay);
            _questionCentered = FindViewById<TextView>(Resource.Id.questionCentered);
            _circleTheme = FindViewById<View>(Resource.Id.circlebar);
            _themeBar = FindViewById<View>(Resource.Id.themebar);
            _rootLayout = FindViewById<ViewGroup>(Resource.Id.rootLayout);
            _contentFullscreen = FindViewById(Resource.Id.content_fullscreen);
            _bottom = FindViewById<ImageView>(Resource.Id.footer);
            _imageRight = FindViewById<ImageView>(Resource.Id.right);
            _imageWrong = FindViewById<ImageView>(Resource.Id.wrong);
            _clock = FindViewById(Resource.Id.clock);
            _contentGame = FindViewById<ViewGroup>(Resource.Id.contentGame);
            _welcomeImageView = FindViewById<ImageView>(Resource.Id.welcomeImageView);
            _backgroundImageView = FindViewById<ImageView>(Resource.Id.backgroundImageView);
            _jokerFab = FindViewById<FloatingActionButton>(Resource.Id.jokerBar);
            // The joker button starts gone and transparent. ShowJokerFab, or the start of a
            // question that allows jokers, reveals it at half opacity.
            _jokerFab.Alpha = 0;
            _jokerFab.Visibility = ViewStates.Gone;

            // The click handler is wired only when the protocol has jokers. A click brightens the
            // button while the popup is open, and OnDismiss fades it back.
            if (Game.Protocol.HasJokers)
            {
                _jokerFab.BackgroundTintList = global::Android.Content.Res.ColorStateList.ValueOf(new global::Android.Graphics.Color(80, 43, 212));
                _jokerFab.Click += (s, e) => {
                    FadeTo(_jokerFab, 1.0f, 200);
                    ShowJokerPopupWithMenu(_jokerFab);
                };
            }

            _animationView = FindViewById<Com.Airbnb.Lottie.LottieAnimationView>(Resource.Id.congratsView);
            _animationView.Visibility = ViewStates.Invisible;
            // This activity listens to the animation so that OnAnimationEnd can fade the view out
            // and show the bonus points dialog.
            _animationView.AddAnimatorListener(this);

            _pointsView = FindViewById<View>(Resource.Id.pointsview);
            _pointsView.Visibility = ViewStates.Invisible;

            _onBackPressed = false;
            MainActivity.IsDisconnected = false;

            // Stays true unless a saved special screen (scores, promotion, chart, bingo or
            // leaderboard) or a stored bingo card is rebuilt. In that case only the header is
            // refreshed, and the current question is not loaded over it.
            var updateDefault = true;

            // Recreation path: the keys read here are exactly those written by
            // OnSaveInstanceState, so a renamed key must change in both places. Each saved screen
            // is replayed through its normal handler with placeholder or null data.
            if (savedInstanceState != null)
            {
                if (savedInstanceState.GetBoolean("scoreScreen", false))
                {
                    // Zeros with update false only put the score fragment back on screen;
                    // UpdateScore is skipped.
                    ShowIntermediateScores(0, 0, 0, 0, false);
                    updateDefault = false;
                }

                if (savedInstanceState.GetBoolean("promoactive", false))
                {
                    Protocol_OnShowPromotion(Game.Protocol.Promotion);
                    updateDefault = false;
                }

                if (savedInstanceState.GetBoolean("responsechartactive", false))
                {
                    Protocol_OnShowResponseChart(Game.Protocol.ResponseSummary);
                    updateDefault = false;
                }

                if (savedInstanceState.GetBoolean("bingoactive", false))
                {
                    Protocol_OnLoadBingoCard(null);
                    updateDefault = false;
                }

                // The saved int is cast back to the enum, and any value other than None replays
                // that leaderboard screen.
                var leaderboard = (LeaderboardState)savedInstanceState.GetInt("leaderboard", (int)LeaderboardState.None);
                if (leaderboard != LeaderboardState.None)
                {
                    RestoreLeaderbord(leaderboard);
                    updateDefault = false;
                }

                // Restores the dimmed waiting state of a manual-start question that had not yet
                // received its first tick.
                _enableInputOnFirstTimerTick = savedInstanceState.GetBoolean("enableInputOnFirstTimerTick", false);
                if (_enableInputOnFirstTimerTick)
                {
                    _contentGame.Alpha = Globals.WaitingForTimerStartAlpha;
                }

                _rightWrongImageState = (RightWrongImageState)savedInstanceState.GetInt("rightwrongstate", (int)RightWrongImageState.None);
                if (_rightWrongImageState == RightWrongImageState.Right)
                {
                    _imageRight.Visibility = ViewStates.Visible;
                }
                if (_rightWrongImageState == RightWrongImageState.Wrong)
                {
                    _imageWrong.Visibility = ViewStates.Visible;
                }

                _tappedToAnswer = savedInstanceState.GetBoolean("tappedToAnswer", false);
                _paused = savedInstanceState.GetBoolean("paused", false);
                // A paused question is announced again through ShowPaused, which also disables the
                // joker button.
                if (_paused)
                {
                    ShowPaused();
                }

                // The joker button is restored only if it was visible when the state was saved.
                if (savedInstanceState.GetBoolean("jokerfab", false) && _jokerFab != null)
                {
                    ShowJokerFab();
                }
            }
            else
            {
                //setting up initial screen
                _imageRight.Visibility = ViewStates.Gone;
                _imageWrong.Visibility = ViewStates.Gone;

                // A fresh start with a stored bingo card shows the card instead of the current
                // question.
                if (Game.Protocol.BingoCard != null)
                {
                    Protocol_OnLoadBingoCard(null);
                    updateDefault = false;
                }
            }

            if (updateDefault)
            {
                // A question still marked manual start keeps input dimmed until its first tick.
                // Protocol_OnCountdownTick clears IsManualStart, so a later recreation does not
                // dim the input again.
                var question = Game.Protocol.CurrentQuestion;
                if (question != null && question.IsManualStart)
                {
                    _enableInputOnFirstTimerTick = true;
                }
                if (question != null && question.Options.HasFlag(QuestionSummary.OptionsType.JokersAllowed))
                {
                    ShowJokerFab();
                }
                // forceUpdate true makes ChangeFragment rebuild the screen even when the same
                // question text is already on the overlay.
                UpdateHeaderAndQuestion(question, true);
            }
            else
            {
                // Only the header is refreshed when a special screen was restored, so the question
                // is not drawn over that screen.
                UpdateHeader();
            }

            // Removing the handlers before adding them keeps each one attached at most once for
            // this instance, whatever ran before.
            UnhookKeypadProtocol();
            HookKeypadProtocol(); //always hook!

            // While the welcome image is showing, theming waits until HideWelcomeScreen removes
            // the image and calls ApplyTheme.
            if (_welcomeImageView.Visibility != ViewStates.Visible)
            {
                ApplyTheme();
            }

            var prefs = AndroidX.Preference.PreferenceManager.GetDefaultSharedPreferences(this);
            // By default the screen stays on unless that preference is turned off, and portrait is
            // forced only when its preference is turned on.
            if (prefs.GetBoolean("KeepScreenOn", true))
            {
                Window.AddFlags(WindowManagerFlags.KeepScreenOn);
            }

            if (prefs.GetBoolean("ForcePortrait", false))
            {
                RequestedOrientation = global::Android.Content.PM.ScreenOrientation.Portrait;
            }

            // FLAG_SECURE is always set, so the window's content is kept out of screenshots and is
            // not shown on non-secure displays.
            Window!.AddFlags(WindowManagerFlags.Secure);
            _question.ImportantForAccessibility = ImportantForAccessibility.No;

            // Copies resource colors into the static ColorHelper for code that reads them from
            // there. This runs on every creation of the activity.
            LoadColors();
        }

        /// <summary>
        /// Shows the joker button at half opacity, the same idle look that OnDismiss returns it to.
        /// </summary>
        private void ShowJokerFab()
        {
            _jokerFab.Visibility = ViewStates.Visible;
            _jokerFab.Alpha = 0.5f;
        }

        private void LoadColors()
        {
            ColorHelper.OrderIndicator = UniColor.FromInt(ContextCompat.GetColor(this, Resource.Color.order_indicator));
            ColorHelper.PictureOrderIndicator = UniColor.FromInt(ContextCompat.GetColor(this, Resource.Color.picture_order_indicator));
            ColorHelper.PrimaryColor = UniColor.FromInt(ContextCompat.GetColor(this, Resource.Color.game_primary));
            ColorHelper.AccentColor = UniColor.FromInt(ContextCompat.GetColor(this, Resource.Color.city_user_edit));
        }

        /// <summary>
        /// Builds a popup with one item per configured joker, uses each joker's list index as the
        /// item id, and plays the chosen joker through the protocol. Any failure while building the
        /// popup goes to ReportException.
        /// </summary>
        private void ShowJokerPopupWithMenu(View view)
        {
            try
            {
                if (Game.Protocol.Settings == null || Game.Protocol.Settings.Jokers == null)
                {
                    Toast.MakeText(this, "No jokers available at this time", ToastLength.Long)!.Show();
                    return;
                }

                var popup = new PopupMenu(this, view);

                // From Android 10 the popup can be told to show icons through a public call. Older
                // versions reach the private mPopup helper by reflection and call its hidden
                // setForceShowIcon. If the reflection fails it is ignored, and the menu simply
                // shows without icons.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Q)
                {
                    popup.SetForceShowIcon(true);
                }
                else
                {
                    try
                    {
                        var fields = popup.Class.GetDeclaredFields();
                        foreach (var field in fields)
                        {
                            if (field.Name == "mPopup")
                            {
                                field.Accessible = true;
                                var menuPopupHelper = field.Get(popup);
                                var classPopupHelper = menuPopupHelper!.Class;
                                var setForceIcons = classPopupHelper.GetDeclaredMethod("setForceShowIcon", Java.Lang.Boolean.Type);
                                setForceIcons.Accessible = true;
                                setForceIcons.Invoke(menuPopupHelper, true);
                                break;
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                var menu = popup.Menu;

                int i = 0;

                var drawable = ContextCompat.GetDrawable(this, Resource.Drawable.star_outline);

                // Ids 0, 1, 2 and so on follow the order of Settings.Jokers. With three jokers,
                // the second item gets id 1 and maps back to Jokers[1] in the click handler.
                foreach (KeypadJoker joker in Game.Protocol.Settings.Jokers)
                {
                    menu!.Add(0, i, i, joker.DisplayName).SetIcon(drawable!);
                    i++;
                }

                // Exceptions from PlayJoker are caught inside this async lambda, since nothing
                // awaits an event handler.
                popup.MenuItemClick += async (s, args) =>
                {
                    try
                    {
                        var command = Game.Protocol.Settings.Jokers[args.Item!.ItemId];
                        await Game.Protocol.PlayJoker(command);
                    }
                    catch (Exception exc)
                    {
                        ReportException(exc);
                    }
                };
                popup.Gravity = GravityFlags.End | GravityFlags.Bottom;
                popup.Show();
                // The dismiss listener lets OnDismiss restore the button's idle opacity whether or
                // not an item was picked.
                popup.SetOnDismissListener(this);
            }
            catch (Exception exc)
            {
                ReportException(exc);
            }
        }

        public void OnDismiss(PopupMenu? menu)
        {
            FadeTo(_jokerFab, 0.5f, 500);
        }

        /// <summary>
        /// Logs the exception and shows its message in an error HUD for three seconds. Failures of
        /// the HUD itself are swallowed, so reporting an error does not throw a second one.
        /// </summary>
        private void ReportException(Exception exc)
        {
            try
            {
                Logger.LogException(exc);
                AndHUD.Shared.ShowError(this, Utils.GetExceptionMessage(exc), MaskType.Black, TimeSpan.FromMilliseconds(3000));
            }
            catch
            {
                // Sometimes the above code causes issues, ignore them
            }
        }

        /// <summary>
        /// Caps the system font scale at 1.0 for this activity. A user setting of 1.3 renders text
        /// as if it were 1.0, while settings at or below 1.0 pass through unchanged. The override
        /// is applied here because an override configuration must be set before the activity's
        /// resources are first used.
        /// </summary>
        protected override void AttachBaseContext(Context? @base)
        {
            try
            {
                base.AttachBaseContext(@base);

                var config = @base!.Resources!.Configuration!;

                if (config.FontScale > 1f)
                {
                    var newConfig = new global::Android.Content.Res.Configuration(config);
                    newConfig.FontScale = 1.0f;

                    ApplyOverrideConfiguration(newConfig);
                }
            }
            catch (Exception exc)
            {
                TrackError(exc);
            }
        }

        [Obsolete]
        public override void OnBackPressed()
        {
            // The exit runs only when the player answers Yes. _onBackPressed is set first, so a
            // disconnect that follows UnregisterAndClose shows no connection error.
            Runner.RunWithLog(() =>
            {
                Confirm(this, Resources!.GetString(Resource.String.areyousure), Resources!.GetString(Resource.String.returnquestion), () =>
                {
                    _onBackPressed = true;
                    Game.Protocol.UnregisterAndClose();
                    base.OnBackPressed();
#pragma warning restore 618
                });
            });
        }

        /// <summary>
        /// Both buttons cancel the dialog, and only the positive button then runs confirm. The
        /// method is public and static, so any activity can be passed as the parent.
        /// </summary>
        public static void Confirm(Activity parent, string title, string message, Action confirm)
        {
            using var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(parent);
            alert.SetTitle(title);
            alert.SetMessage(message);
            alert.SetPositiveButton(Resource.String.yes, (senderAlert, args) =>
            {
                (senderAlert as global::Android.App.Dialog)!.Cancel();
                confirm();
            });

            alert.SetNegativeButton(Resource.String.no, (senderAlert, args) =>
            {
                (senderAlert as global::Android.App.Dialog)!.Cancel();
            });

            var dialog = alert.Create();
            dialog!.Show();
        }

        /// <summary>
        /// Subscribes every protocol handler of this activity. The list must stay in step with
        /// UnhookKeypadProtocol, or a handler left attached to the static protocol would keep
        /// calling into a finished activity and keep it alive.
        /// </summary>
        private void HookKeypadProtocol()
        {
            if (Game.Protocol == null)
                throw new NullReferenceException("Game.Protocol is null");

            Game.Protocol.OnClose += Protocol_OnClose;
            Game.Protocol.OnConnectionStateChanged += Protocol_OnConnectionStateChanged;
            Game.Protocol.OnSlowConnection += Protocol_OnSlowConnection;
            Game.Protocol.OnBeginLoadQuestion += Protocol_OnBeginLoadQuestion;
            Game.Protocol.OnBeginQuestion += Protocol_OnBeginQuestion;
            Game.Protocol.OnPauseQuestion += Protocol_OnPauseQuestion;
            Game.Protocol.OnContinueQuestion += Protocol_OnContinueQuestion;
            Game.Protocol.OnEndQuestion += Protocol_OnEndQuestion;
            Game.Protocol.OnShowIntermediateScore += Protocol_OnShowIntermediateScore;
            Game.Protocol.OnHideIntermediateScore += Protocol_OnHideIntermediateScore;
            Game.Protocol.OnShowLeaderboard += Protocol_OnShowLeaderboard;
            Game.Protocol.OnRevealAnswer += Protocol_OnRevealAnswer;
            Game.Protocol.OnCountdownTick += Protocol_OnCountdownTick;
            Game.Protocol.OnRightAnswer += Protocol_OnRightAnswer;
            Game.Protocol.OnWrongAnswer += Protocol_OnWrongAnswer;
            Game.Protocol.OnShowPromotion += Protocol_OnShowPromotion;
            Game.Protocol.OnAnnounceLeaderboard += Protocol_OnAnnounceLeaderboard;
            Game.Protocol.OnShowLeaderboardRank += Protocol_OnShowLeaderboardRank;
            Game.Protocol.OnShowResponseChart += Protocol_OnShowResponseChart;
            Game.Protocol.OnHideResponseChart += Protocol_OnHideResponseChart;
            Game.Protocol.OnHideAnswers += Protocol_OnHideAnswers;
            Game.Protocol.OnSelectJingle += Protocol_OnSelectJingles;
            Game.Protocol.OnShowBonusPoints += Protocol_OnShowBonusPoints;
            Game.Protocol.OnShowMessage += Protocol_OnShowMessage;
            Game.Protocol.OnAgreeOrDisagreeRequest += Protocol_OnAgreeOrDisagreeRequest;
            Game.Protocol.OnUpdateKeypad += Protocol_OnUpdateKeypad;
            Game.Protocol.OnRestartQuiz += Protocol_OnRestartQuiz;
            Game.Protocol.OnLoadBingoCard += Protocol_OnLoadBingoCard;
        }

        /// <summary>
        /// Removes the same handlers. Unsubscribing a handler that is not attached has no effect,
        /// so this runs both before hooking in OnCreate and on close or destroy. Any error is only
        /// tracked.
        /// </summary>
        private void UnhookKeypadProtocol()
        {
            try
            {
                if (Game.Protocol != null)
                {
                    Game.Protocol.OnClose -= Protocol_OnClose;
                    Game.Protocol.OnConnectionStateChanged -= Protocol_OnConnectionStateChanged;
                    Game.Protocol.OnSlowConnection -= Protocol_OnSlowConnection;
                    Game.Protocol.OnBeginLoadQuestion -= Protocol_OnBeginLoadQuestion;
                    Game.Protocol.OnBeginQuestion -= Protocol_OnBeginQuestion;
                    Game.Protocol.OnPauseQuestion -= Protocol_OnPauseQuestion;
                    Game.Protocol.OnContinueQuestion -= Protocol_OnContinueQuestion;
                    Game.Protocol.OnEndQuestion -= Protocol_OnEndQuestion;
                    Game.Protocol.OnShowIntermediateScore -= Protocol_OnShowIntermediateScore;
                    Game.Protocol.OnHideIntermediateScore -= Protocol_OnHideIntermediateScore;
                    Game.Protocol.OnShowLeaderboard -= Protocol_OnShowLeaderboard;
                    Game.Protocol.OnRevealAnswer -= Protocol_OnRevealAnswer;
                    Game.Protocol.OnCountdownTick -= Protocol_OnCountdownTick;
                    Game.Protocol.OnRightAnswer -= Protocol_OnRightAnswer;
                    Game.Protocol.OnWrongAnswer -= Protocol_OnWrongAnswer;
                    Game.Protocol.OnShowPromotion -= Protocol_OnShowPromotion;
                    Game.Protocol.OnAnnounceLeaderboard -= Protocol_OnAnnounceLeaderboard;
                    Game.Protocol.OnShowLeaderboardRank -= Protocol_OnShowLeaderboardRank;
                    Game.Protocol.OnShowResponseChart -= Protocol_OnShowResponseChart;
                    Game.Protocol.OnHideResponseChart -= Protocol_OnHideResponseChart;
                    Game.Protocol.OnHideAnswers -= Protocol_OnHideAnswers;
                    Game.Protocol.OnSelectJingle -= Protocol_OnSelectJingles;
                    Game.Protocol.OnShowBonusPoints -= Protocol_OnShowBonusPoints;
                    Game.Protocol.OnShowMessage -= Protocol_OnShowMessage;
                    Game.Protocol.OnAgreeOrDisagreeRequest -= Protocol_OnAgreeOrDisagreeRequest;
                    Game.Protocol.OnUpdateKeypad -= Protocol_OnUpdateKeypad;
                    Game.Protocol.OnRestartQuiz -= Protocol_OnRestartQuiz;
                    Game.Protocol.OnLoadBingoCard -= Protocol_OnLoadBingoCard;
                }
            }
            catch (Exception exc)
            {
                TrackError(exc);
            }
        }

        /// <summary>
        /// A restarted quiz goes back to the waiting or welcome screen.
        /// </summary>
        private void Protocol_OnRestartQuiz()
        {
            Runner.RunWithLogOnUIThread(this, () => LoadWaitingScreen());
        }

        private void Protocol_OnUpdateKeypad(UpdateKeypadRequest updateKeypad)
        {
            Runner.RunWithLogOnUIThread(this, () => UpdateHeader());
        }

        private void Protocol_OnAgreeOrDisagreeRequest(AgreeOrDisagreeRequest request)
        {
            Runner.RunWithLogOnUIThread(this, () => AgreeDisagreeDialog.Create(request).Show(SupportFragmentManager, "agreedisagree"));            
        }

        /// <summary>
        /// Any earlier HUD or dialog is closed first, so only one message is visible at a time.
        /// Messages that need no confirmation become toasts: notifications get a wiggle animation
        /// and a fixed two seconds, while other types stay for the message's own TimeoutMs.
        /// Messages that need confirmation open an OK dialog, which is kept in _messageDialog.
        /// </summary>
        private void Protocol_OnShowMessage(TextMessage message)
        {
            Runner.RunWithLogOnUIThread(this, () =>
            {
                HideTextMessage();

                if (message.Confirm == false)
                {
                    if (message.Type == TextMessage.MessageType.Notification)
                    {
                        PlayLottie(SpecialEvents.Wiggle, 1.0f);
                        AndHUD.Shared.ShowToast(this, message.Message!, MaskType.None, TimeSpan.FromMilliseconds(2000), true);
                    }
                    else
                    {
                        AndHUD.Shared.ShowToast(this, message.Message!, MaskType.None, TimeSpan.FromMilliseconds(message.TimeoutMs));
                    }
                }
                else
                {
                    using var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                    alert.SetTitle(message.Title);
                    alert.SetMessage(message.Message);
                    alert.SetPositiveButton("OK", (senderAlert, args) =>
                    {
                        (senderAlert as global::Android.App.Dialog)!.Dismiss();
                        _messageDialog = null;
                    });

                    _messageDialog = alert.Create();
                    _messageDialog!.Show();
                }
            });
        }

        /// <summary>
        /// Fades the joker button out over 200 ms and then sets it to Gone. It is used at the end
        /// of a question, at a reveal, and before scores.
        /// </summary>
        private void HideJokerMenu()
        {
            if (_jokerFab != null)
            {
                AnimatorHelper.FadeOutAndHide(_jokerFab, 200, ViewStates.Gone);
            }
        }

        /// <summary>
        /// Dismisses any HUD, including the "preparing question" HUD shown by
        /// Protocol_OnBeginLoadQuestion, and any open message dialog.
        /// </summary>
        private void HideTextMessage()
        {
            AndHUD.Shared.Dismiss(null);

            if (_messageDialog != null && _messageDialog.IsShowing)
            {
                _messageDialog.Dismiss();
                _messageDialog = null;
            }
        }

        /// <summary>
        /// The paused and tapped flags are reset on the calling thread before anything else, while
        /// the view work goes through the UI runner. Bingo questions return here without showing
        /// the preparing HUD.
        /// </summary>
        private void Protocol_OnBeginLoadQuestion(QuestionSummary questionSummary)
        {
            _paused = false;
            _tappedToAnswer = false;

            if (questionSummary.IsBingo) return;

            Runner.RunWithLogOnUIThread(this, () =>
            {
                // Moving from bingo to a normal question purges the stored card and clears the
                // protocol's bingo data, so later bingo checks do not bring the old card back.
                if (_isBingoActive)
                {
                    // clean up bingo
                    CYTEVIO.Client.Shared.Bingo.CardStorage.Purge();
                    Game.Protocol.BingoCard = null;
                    Game.Protocol.BingoPatterns = null;
                }

                // For question 3 of 10, the resource format is filled with 3 and 10.
                var msg = string.Format(Resources!.GetString(Resource.String.preparequestion), questionSummary.Number, questionSummary.TotalQuestions);

                // This HUD stays until it is dismissed, which Protocol_OnBeginQuestion does
                // through HideTextMessage.
                AndHUD.Shared.Show(this, msg, -1, MaskType.Black, null, null, true);
            });
        }

        /// <summary>
        /// Puts a question on screen after clearing the welcome image, messages and feedback
        /// images, and ends the score screen. Normal questions are laid out through
        /// UpdateHeaderAndQuestion, and the joker button follows the question's options. For bingo
        /// questions, only a score screen that was showing is removed, and HideFullscreenContent
        /// then brings the bingo card back.
        /// </summary>
        private void Protocol_OnBeginQuestion(QuestionSummary questionSummary)
        {
            Runner.RunWithLogOnUIThread(this, () =>
            {
                if (questionSummary == null)
                    throw new Exception("Question is null in OnBeginQuestion");

                if (_contentGame == null)
                    throw new Exception("Game view is null in OnBeginQuestion");

                HideWelcomeScreen();
                HideTextMessage();
                HideRightWrongImages();

                rememberTimeLeftInSeconds = questionSummary.CountdownTime;

                _tappedToAnswer = false;
                // Captured before the flag is cleared, because the bingo branch needs to know
                // whether the score screen was up.
                var scoreWasActive = _isScoreActive;
                _isScoreActive = false; //question begins, no more scores 

                if (questionSummary.IsBingo == false)
                {

                    UpdateHeaderAndQuestion(questionSummary, true);

                    // A manual start keeps the content dimmed until the first tick restores full
                    // opacity.
                    _enableInputOnFirstTimerTick = questionSummary.IsManualStart;
                    _contentGame.Alpha = _enableInputOnFirstTimerTick == true ? Globals.WaitingForTimerStartAlpha : 1F;

                    if (_jokerFab != null)
                    {
                        if (questionSummary.Options.HasFlag(QuestionSummary.OptionsType.JokersAllowed))
                        {
                            // The alpha is reset to 0 before fading to 0.5, so the button always
                            // fades in from nothing.
                            _jokerFab.Alpha = 0F;
                            _jokerFab.Visibility = ViewStates.Visible;
                            FadeTo(_jokerFab, 0.5f, 200);
                        }
                        else
                        {
                            _jokerFab.Visibility = ViewStates.Gone;
                        }
                    }
                }
                else
                {
                    if (scoreWasActive)
                    {
                        HideFullscreenContent();
                    }
                }
            });
        }

        /// <summary>
        /// Stores the award for OnAnimationEnd and plays the bonus animation. The dialog with rank
        /// and points appears only when that animation finishes.
        /// </summary>
        private void Protocol_OnShowBonusPoints(BonusPoints bonuspoints)
        {
            Runner.RunWithLogOnUIThread(this, () =>
            {
                AndHUD.Shared.Dismiss();
                _bonusPoints = bonuspoints;
                PlayLottie(SpecialEvents.PlayerReceivesBonusPoints);
            });
        }

        /// <summary>
        /// Maps an event to its animation resource and plays it in the single shared animation
        /// view. Each call replaces the previous animation and _event, so only the last event's end
        /// handling runs.
        /// </summary>
        public void PlayLottie(SpecialEvents animation, float scale = 1.0f)
        {
            int animationres = 0;
            switch (animation)
            {
                case SpecialEvents.PlayerReceivesBonusPoints:
                    scale = 1.0f;
                    animationres = Resource.Raw.flamewheel;
                    break;
                case SpecialEvents.PlayerGivesCorrectAnswer:
                    scale = 3.0f;
                    animationres = Resource.Raw.anim_congrats;
                    break;
                case SpecialEvents.Fabulous:
                    animationres = Resource.Raw.fabulous_failure_flute_blow;
                    break;
                case SpecialEvents.JokerPlayed:
                    animationres = Resource.Raw.lottiejoker;
                    break;
                case SpecialEvents.Wiggle:
                    animationres = Resource.Raw.wiggle;
                    break;
                case SpecialEvents.Bingo:
                    animationres = Resource.Raw.balloons;
                    break;
                case SpecialEvents.FalseBingo:
                    animationres = Resource.Raw.heavy_sparkle;
                    break;
            }
            _event = animation;

            _animationView.SetAnimation(animationres);
            _animationView.Alpha = 1F;
            _animationView.Visibility = ViewStates.Visible;
            _animationView.PlayAnimation();
        }
        public void OnAnimationCancel(Animator animation)
        {
        }

        /// <summary>
        /// Ranks 1 and 2 get their own text, and every other rank uses the third-place text. For
        /// example, rank 2 with 50 points formats the second-place string with 50. The dialog lasts
        /// Globals.BonusPointsTimeoutSec and is styled by PrepareBonusDialog. The view then fades
        /// out over a second, and _event returns to None.
        /// </summary>
        public void OnAnimationEnd(Animator animation)
        {
            if (_event == SpecialEvents.PlayerReceivesBonusPoints && _bonusPoints != null)
            {
                var ordinal = _bonusPoints.Rank == 1 ? Resource.String.youarefirst : _bonusPoints.Rank == 2 ? Resource.String.youaresecond : Resource.String.youarethird;
                var runnerString = string.Format(Resources!.GetString(ordinal), _bonusPoints.Points);

                AndHUD.Shared.ShowImage(this, Resource.Drawable.runner, runnerString, MaskType.None, TimeSpan.FromSeconds(Globals.BonusPointsTimeoutSec), null, null, PrepareBonusDialog);
            }

            FadeOutAndHide(_animationView, 1000, ViewStates.Invisible);
            _event = SpecialEvents.None;
        }

        public void OnAnimationRepeat(Animator animation)
        {
        }

        public void OnAnimationStart(Animator animation)
        {
        }

        /// <summary>
        /// Callback for the image HUD: gives the dialog the slide-in window animation and enlarges
        /// the text of the hudcontainer view to 30 dip.
        /// </summary>
        private void PrepareBonusDialog(Dialog dlg)
        {
            dlg.Window!.Attributes!.WindowAnimations = Resource.Style.textslidein;
            var txt = dlg.FindViewById<TextView>(Resource.Id.hudcontainer);
            txt!.SetTextSize(ComplexUnitType.Dip, 30);
        }

        private void Protocol_OnSelectJingles(CYTEVIO.DataTypes.Jingles jingles)
        {
            Runner.RunWithLogOnUIThread(this, () => StartActivity(typeof(Jingles.SelectJingleActivity)));
        }

        /// <summary>
        /// Passes the indices of the answers to hide to the current fragment. Nothing happens when
        /// no question fragment is set.
        /// </summary>
        private void Protocol_OnHideAnswers(int[] answersToHide)
        {
            Runner.RunWithLogOnUIThread(this, () =>
            {
                _fragmentToUse?.HideAnswers(answersToHide);
            });
        }

        /// <summary>
        /// Limits the warning to one toast per 60 seconds. A second slow signal 30 seconds after a
        /// toast is ignored, while one 61 seconds after it shows the toast again.
        /// </summary>
        private void Protocol_OnSlowConnection()
        {
            Runner.RunWithLogOnUIThread(this, () =>
            {
                if ((DateTime.Now - _lastSlowMessageShown).TotalSeconds > 60)
                {
                    Toast.MakeText(ApplicationContext, Resources!.GetString(Resource.String.slowconnection), ToastLength.Short)!.Show();
                    _lastSlowMessageShown = DateTime.Now;
                }
            });
        }

        /// <summary>
        /// Replays a saved leaderboard screen through the same handlers the protocol calls, with
        /// null data for the rank and overview screens. None matches no case and shows nothing.
        /// </summary>
        private void RestoreLeaderbord(LeaderboardState state)
        {
            switch (state)
            {
                case LeaderboardState.Announcement:
                    Protocol_OnAnnounceLeaderboard();
                    break;
                case LeaderboardState.Rank123:
                    Protocol_OnShowLeaderboardRank(null);
                    break;
                case LeaderboardState.Overview:
                    Protocol_OnShowLeaderboard(null);
                    break;
            }
        }

        private void Protocol_OnShowLeaderboardRank(LeaderboardEntry leaderboardEntry)
        {
            Runner.RunWithLogOnUIThread(this, () =>
            {
                ShowLeaderboardFragment(new LeaderboardRank(), LeaderboardState.Rank123);
            });
        }

        private void Protocol_OnAnnounceLeaderboard()
        {
            Runner.RunWithLogOnUIThread(this, () =>
            {
                AndHUD.Shared.Dismiss();
                ShowLeaderboardFragment(new LeaderboardAnnouncement(), LeaderboardState.Announcement);
            });
        }

        private void Protocol_OnShowLeaderboard(Leaderboard? leaderboard)
        {
            Runner.RunWithLogOnUIThread(this, () =>
            {
                AndHUD.Shared.Dismiss();
                ShowLeaderboardFragment(new LeaderboardFragment(), LeaderboardState.Overview);
            });
        }

        /// <summary>
        /// Shared path for the three leaderboard screens. It clears the keyboard, question texts,
        /// clock, welcome image, question number and feedback images, puts the fragment full
        /// screen, and records the state for OnSaveInstanceState.
        /// </summary>
        private void ShowLeaderboardFragment(BaseFragment part, LeaderboardState state)
        {
            HideKeyboard();
            HideQuestions();
            HideClockAndPoints();
            HideWelcomeScreen();
            _questionNumbers.Text = string.Empty;
            HideRightWrongImages();
            ShowFullscreenFragment(part);

            _leaderboardState = state;
        }

        /// <summary>
        /// A promotion already on screen is updated in place before the replace. The flag call
        /// marks the promotion as the single active special screen.
        /// </summary>
        private void Protocol_OnShowPromotion(Promotion promotion)
        {
            Runner.RunWithLogOnUIThread(this, () =>
            {
                HideQuestions();
                HideClockAndPoints();
                HideKeyboard();
                HideRightWrongImages();
                HideWelcomeScreen();
                AndHUD.Shared.Dismiss();

                _questionNumbers.Text = string.Empty;

                if (_promoFragment.Value.IsVisible)
                {
                    _promoFragment.Value.Update(promotion);
                }

                ShowFullscreenFragment(_promoFragment.Value);
                _isPromoActive = ResetSpecialScreenFlags();
            });
        }

        /// <summary>
        /// request is null when the card is shown again: after recreation, on a fresh start with a
        /// stored card, or from HideFullscreenContent. The fragment's Update receives it as it is.
        /// </summary>
        private void Protocol_OnLoadBingoCard(LoadBingoCardRequest? request)
        {
            Runner.RunWithLogOnUIThread(this, () =>
            {
                HideQuestions();
                HideClockAndPoints();
                HideKeyboard();
                HideRightWrongImages();
                HideWelcomeScreen();
                AndHUD.Shared.Dismiss();

                _bingoFragment.Value.Update(request);

                ShowFullscreenFragment(_bingoFragment.Value);
                _isBingoActive = ResetSpecialScreenFlags();
            });
        }

        /// <summary>
        /// Applies the server's branding colors to the header, theme bar, countdown circle and
        /// question texts, and shows the small logo in the footer when one is present, before
        /// setting the backgrounds. Without branding the layout keeps its default colors. Errors
        /// are tracked, and whatever theming was already applied stays in place.
        /// </summary>
        private void ApplyTheme()
        {
            try
            {
                var theme = Game.Protocol.Branding;

                if (theme == null)
                {
                    return;
                }

                ApplyHeaderTheme();

                _questionNumbers.SetTextColor(theme.ThemeTextColor.ToAndroidColor());
                _questionPoints.SetTextColor(theme.ThemeTextColor.ToAndroidColor());

                _themeBar.SetBackgroundColor(theme.ThemeBackgroundColor.ToAndroidColor());
                ((global::Android.Graphics.Drawables.GradientDrawable)_circleTheme.Background!).SetColor(theme.ThemeBackgroundColor.ToAndroidColor());
                _countdown.SetTextColor(theme.ThemeBackgroundColor.ToAndroidColor());
                _question.SetTextColor(theme.QuestionTextColor.ToAndroidColor());
                _questionOverlay.SetTextColor(theme.QuestionTextColor.ToAndroidColor());
                _questionCentered.SetTextColor(theme.QuestionTextColor.ToAndroidColor());

                if (theme.SmallLogo == null)
                {
                    _bottom.Visibility = ViewStates.Gone;
                }
                else
                {
                    _bottom.SetImageBitmap(BitmapFactory.DecodeByteArray(theme.SmallLogo, 0, theme.SmallLogo.Length));
                    _bottom.Visibility = ViewStates.Visible;
                }

                ApplyBackgroundTheme();
            }
            catch(Exception exc)
            {
                TrackError(exc);
            }
        }

        /// <summary>
        /// With a background image, every overlaying background is made transparent so the image
        /// shows through; otherwise solid branding colors are used. The question view's drawable is
        /// tinted only when the question color is not white, so a white setting keeps the default
        /// look.
        /// </summary>
        private void ApplyBackgroundTheme()
        {
            DeviceBranding theme = Game.Protocol.Branding;
            var image = theme.BackgroundImage;
            if (image != null)
            {
                _backgroundImageView.Visibility = ViewStates.Visible;
                _backgroundImageView.SetImageBitmap(BitmapFactory.DecodeByteArray(image, 0, image.Length));
                _questionCentered.SetBackgroundColor(Color.Transparent);
                _question.SetBackgroundResource(0);
                _questionOverlay.SetBackgroundResource(0);
                _rootLayout.SetBackgroundColor(Color.Transparent);
                _contentFullscreen.SetBackgroundColor(Color.Transparent);
                _bottom.SetBackgroundColor(Color.Transparent);
            }
            else
            {
                _questionCentered.SetBackgroundColor(theme.QuestionBackgroundColor.ToAndroidColor());
                if (theme.QuestionBackgroundColor != UniColor.White)
                {
                    _question.Background?.SetTint(theme.QuestionBackgroundColor.PackedRgba);
                }
                _rootLayout.SetBackgroundColor(theme.InputBackgroundColor.ToAndroidColor());
                _contentFullscreen.SetBackgroundColor(theme.InputBackgroundColor.ToAndroidColor());
                _bottom.SetBackgroundColor(theme.FooterBackgroundColor.ToAndroidColor());
            }
        }

        /// <summary>
        /// Applies the header colors alone; LoadWaitingScreen uses this too, before full theming
        /// runs.
        /// </summary>
        private void ApplyHeaderTheme()
        {
            var theme = Game.Protocol.Branding;

            _playerNumber.SetBackgroundColor(theme.HeaderBackgroundColor.ToAndroidColor());
            _playerNumber.SetTextColor(theme.HeaderTextColor.ToAndroidColor());
            _playerName.SetBackgroundColor(theme.HeaderBackgroundColor.ToAndroidColor());
            _playerName.SetTextColor(theme.HeaderTextColor.ToAndroidColor());
        }

        /// <summary>
        /// Unhooking here stops the static protocol from holding this destroyed activity through
        /// its event delegates.
        /// </summary>
        protected override void OnDestroy()
        {
            AndHUD.Shared.Dismiss();
            UnhookKeypadProtocol();

            base.OnDestroy();
        }

        /// <summary>
        /// Writes the state that OnCreate reads back, so the key strings must match exactly. The
        /// joker button counts as shown only while it is currently visible.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle outState)
        {
            if (_fragmentToUse != null)
            {
                outState.PutString("lastFragmentType", _fragmentToUse.GetType().ToString());
            }

            outState.PutBoolean("scoreScreen", _isScoreActive);
            outState.PutBoolean("promoactive", _isPromoActive);
            outState.PutBoolean("bingoactive", _isBingoActive);
            outState.PutBoolean("responsechartactive", _isResponseChartActive);
            outState.PutInt("leaderboard", (int)_leaderboardState);
            outState.PutInt("rightwrongstate", (int)_rightWrongImageState);
            outState.PutBoolean("enableInputOnFirstTimerTick", _enableInputOnFirstTimerTick);
            outState.PutBoolean("tappedToAnswer", _tappedToAnswer);
            outState.PutBoolean("paused", _paused);
            outState.PutBoolean("jokerfab", _jokerFab != null && _jokerFab.Visibility == ViewStates.Visible);
            base.OnSaveInstanceState(outState);
        }

        /// <summary>
        /// Each tick clears the pause and updates the countdown, and it updates the points with a
        /// wiggle only when their value changed. The first tick after a manual start undims input,
        /// the fragment then receives the tick, and the question's IsManualStart is cleared so that
        /// a recreated activity does not dim again.
        /// </summary>
        private void Protocol_OnCountdownTick(int timeLeftSec, int remainingPoints)
        {
            Runner.RunWithLogOnUIThread(this, () =>
            {
                _paused = false;
                _countdown.Text = timeLeftSec.ToString();
                if (_questionPoints.Text != remainingPoints.ToString())
                {
                    _questionPoints.Text = remainingPoints.ToString();
                    _questionPointsImage.Wiggle();
                }

                rememberTimeLeftInSeconds = timeLeftSec;

                // The clock pulses once the time left falls below 20% of the full time. With a
                // 30-second question, 6 seconds gives 0.2 (no pulse) and 5 seconds gives about
                // 0.17 (pulse). With _countDownTime at 0, a non-negative time gives infinity or
                // NaN, and neither is below 0.2.
                if (((float)timeLeftSec / (float)_countDownTime) < 0.2)
                {
                    _clock.Pulse(1.3f);
                }

                if (_enableInputOnFirstTimerTick)
                {
                    _contentGame.Alpha = 1F;
                    _enableInputOnFirstTimerTick = false;
                }

                _fragmentToUse?.CountdownTick(timeLeftSec);

                if (Game.Protocol.CurrentQuestion != null)
                {
                    Game.Protocol.CurrentQuestion.IsManualStart = false;
                }
            });
        }

        /// <summary>
        /// Keypad questions only show the right or wrong image, which fades out after three
        /// seconds. Tap-to-answer screens are swapped for the input fragment with the answer
        /// revealed. Other fragments reveal the answer themselves once any full-screen overlay is
        /// removed. The countdown then shows the answer's EndTime, and after a tapped answer the
        /// reveal effect follows three seconds later.
        /// </summary>
        private void Protocol_OnRevealAnswer(CorrectAnswer answer)
        {
            Runner.RunWithLogOnUIThread(this, () =>
            {
                HideJokerMenu();

                // && binds tighter than ||, so this is true when no question fragment is set but a
                // keypad exists, or when the current fragment is a keypad.
                if (_fragmentToUse == null && _keypadFragment != null || _fragmentToUse is KeypadFragment)
                {
                    if (answer.Correct)
                    {
                        Protocol_OnRightAnswer();
                    }
                    else
                    {
                        Protocol_OnWrongAnswer();
                    }

                    Runner.DelayAsync(3000, () =>
                    {
                        Runner.RunWithLogOnUIThread(this, () =>
                        {
                            // Fades out whichever image is showing; when the wrong image is not
                            // visible, the right one is chosen.
                            AnimatorHelper.FadeOutAndHide(_imageWrong!.Visibility == ViewStates.Visible ? _imageWrong : _imageRight, 1000, ViewStates.Gone);
                        });
                    });
                    return;
                }

                if (_fragmentToUse is TapToAnswerFragment)
                {
                    HandleTapToAnswer(answer);
                }
                else
                {
                    if (_contentFullscreen.Visibility == ViewStates.Visible)
                    {
                        HideFullscreenContent();
                    }

                    _fragmentToUse?.RevealAnswer(answer);
                }

                _countdown.Text = answer.EndTime.ToString();

                if (_tappedToAnswer)
                {
                    Runner.DelayAsync(3000, () =>
                    {
                        Runner.RunWithLogOnUIThread(this, () =>
                        {
                            ShowRevealedEffect();
                        });
                    });
                }
            });
        }

        /// <summary>
        /// Ignored while scores already show, so repeated score events do not rebuild the screen.
        /// The check reads the flag outside the UI runner.
        /// </summary>
        private void Protocol_OnShowIntermediateScore(int rank, int score, int totalPlayers, int questionsRemaining)
        {
            if (!_isScoreActive)
            {
                Runner.RunWithLogOnUIThread(this, () =>
                {
                    AndHUD.Shared.Dismiss();
                    ShowIntermediateScores(rank, score, totalPlayers, questionsRemaining);
                });
            }
        }

        /// <summary>
        /// What follows the score screen depends on the game state. An active bingo brings the card
        /// back, and no current question returns to the waiting screen. A full-screen question (a
        /// keypad, or a banner without text) is drawn again, and any other question just has the
        /// overlay removed.
        /// </summary>
        private void Protocol_OnHideIntermediateScore()
        {
            if (_isScoreActive == true)
            {
                Runner.RunWithLogOnUIThread(this, () =>
                {
                    if (Game.Protocol.HasActiveBingo)
                    {
                        HideFullscreenContent();
                        return;
                    }

                    if (Game.Protocol.CurrentQuestion == null)
                    {
                        _isScoreActive = false;
                        LoadWaitingScreen();
                        return;
                    }

                    bool useFullscreen;
                    // Only the fullscreen output is used here; the returned fragment is discarded.
                    FindFragment(Game.Protocol.CurrentQuestion, out useFullscreen);

                    if (useFullscreen)
                    {
                        ShowQuestion(Game.Protocol.CurrentQuestion!, true);
                        ResetSpecialScreenFlags();
                    }
                    else
                    {
                        HideFullscreenContent();
                    }
                });
            }
        }

        /// <summary>
        /// With update false, as on OnCreate's restore path, the fragment is only shown. With
        /// update true, pending transactions run first so that the fragment's view exists before
        /// UpdateScore fills it.
        /// </summary>
        private void ShowIntermediateScores(int rank, int score, int totalPlayers, int questionsRemaining, bool update = true)
        {
            ShowFullscreenFragment(_scoreScreen.Value);

            if (update)
            {
                SupportFragmentManager.ExecutePendingTransactions();
                _scoreScreen.Value.UpdateScore(rank, score, totalPlayers, questionsRemaining);
            }

            _isScoreActive = ResetSpecialScreenFlags();

            HideJokerMenu();
            HideRightWrongImages();
            HideClockAndPoints();
            HideWelcomeScreen();
        }

        private void Protocol_OnShowResponseChart(ResponseSummary responseSummary)
        {
            Runner.RunWithLogOnUIThread(this, () =>
            {
                _isResponseChartActive = ResetSpecialScreenFlags();
                _responseChartFragment.Value.Update(responseSummary);
                ShowFullscreenFragment(_responseChartFragment.Value);
                HideRightWrongImages();
                HideClockAndPoints();
                HideWelcomeScreen();
            });
        }

        /// <summary>
        /// Ignored unless the chart is the active special screen.
        /// </summary>
        private void Protocol_OnHideResponseChart()
        {
            if (_isResponseChartActive)
            {
                Runner.RunWithLogOnUIThread(this, () => { HideFullscreenContent(); });
            }
        }

        /// <summary>
        /// Ensures we can resume from a certain situation
        /// </summary>
        private bool ResetSpecialScreenFlags()
        {
            // Returns true so callers can write _isX = ResetSpecialScreenFlags(), which clears all
            // flags and then sets exactly one.
            _isResponseChartActive = false;
            _isScoreActive = false;
            _isPromoActive = false;
            _isResponseChartActive = false;
            _isBingoActive = false;

            return true;
        }

        /// <summary>
        /// An image is faded and zoomed out only if it is shown and not running a view animation,
        /// and it becomes Gone when done. The saved state is set to None at once, so a recreation
        /// does not restore the image.
        /// </summary>
        private void HideRightWrongImages()
        {
            if (_imageRight.Visibility != ViewStates.Gone && _imageRight.Animation == null)
            {
                _imageRight.FadeAndZoomOut(500).WithEndAction(new Runnable(() =>
                {
                    _imageRight.Visibility = ViewStates.Gone;
                }));
            }
            if (_imageWrong.Visibility != ViewStates.Gone && _imageWrong.Animation == null)
            {
                _imageWrong.FadeAndZoomOut(500).WithEndAction(new Runnable(() =>
                {
                    _imageWrong.Visibility = ViewStates.Gone;
                }));
            }

            _rightWrongImageState = RightWrongImageState.None;
        }

        /// <summary>
        /// Runs only while the welcome image is visible. The drawable is detached from the view
        /// before its bitmap is recycled, because drawing a recycled bitmap fails. ApplyTheme runs
        /// afterwards because OnCreate skipped theming while the welcome image was up.
        /// </summary>
        private void HideWelcomeScreen()
        {
            if (_welcomeImageView.Visibility == ViewStates.Visible)
            {
                _welcomeImageView.Visibility = ViewStates.Gone;
                var drawable = _welcomeImageView.Drawable;
                _welcomeImageView.SetImageDrawable(null);

                if (drawable != null && drawable is BitmapDrawable)
                {
                    (drawable as BitmapDrawable)!.Bitmap!.Recycle();
                }

                ApplyTheme();
            }
        }

        /// <summary>
        /// The text is centered when there is no current question, or when the question is a banner
        /// without pictures, unless allowCenterText is false. Otherwise the text goes into both
        /// question views. The overlay fades in over 250 ms and then hands over to the plain view;
        /// with hideQuestion set, the overlay is blurred and stays on screen.
        /// </summary>
        private void SetQuestionText(string text, bool allowCenterText = true, bool hideQuestion = false)
        {
            if (((Game.Protocol.CurrentQuestion == null || 
                  (Game.Protocol.CurrentQuestion.Pictures == null && 
                  Game.Protocol.CurrentQuestion.InputType == QuestionSummary.InputTypeEnum.Banner)) && allowCenterText))
            {
                _questionCentered.Text = text;
                _questionCentered.Visibility = ViewStates.Visible;
                _question.Visibility = ViewStates.Gone;
                _questionOverlay.Visibility = ViewStates.Gone;
            }
            else
            {
                _question.Text = text;
                _questionOverlay.Text = text;
                _questionCentered.Visibility = ViewStates.Gone;
                _question.Visibility = ViewStates.Gone;
                _questionOverlay.Visibility = ViewStates.Visible;
                if (hideQuestion)
                {
                    TextViewBlur.ApplyBlur(_questionOverlay);
                    _questionOverlay.FadeIn(250);
                }
                else
                {
                    _questionOverlay.FadeIn(250).WithEndAction(new Runnable(() =>
                    {
                        _question.Visibility = ViewStates.Visible;
                        _questionOverlay.Visibility = ViewStates.Gone;
                    }));
                }
            }
        }

        /// <summary>
        /// Ignored during bingo. Pauses the shader and the fragment and shows the paused HUD.
        /// _paused is saved, so a recreated activity shows the pause again.
        /// </summary>
        private void Protocol_OnPauseQuestion()
        {
            if (_isBingoActive)
            {
                return;
            }

            Runner.RunWithLogOnUIThread(this, () =>
            {
                _fragmentToUse?.PauseShader(true);
                _fragmentToUse?.PauseQuestion();

                ShowPaused();

                _paused = true;
            });
        }

        /// <summary>
        /// Writes PAUSED in capitals into the countdown, shows a clock HUD and disables a visible
        /// joker button. Both the pause event and OnCreate's restore path use it.
        /// </summary>
        private void ShowPaused()
        {
            _countdown.Text = Resources!.GetString(Resource.String.paused).ToUpper();
            AndHUD.Shared.ShowImage(this, Resource.Drawable.IconClock, $"{Resources!.GetString(Resource.String.paused)}...", MaskType.Black);

            if (_jokerFab != null && _jokerFab.Visibility == ViewStates.Visible)
            {
                _jokerFab.Enabled = false;
            }
        }

        /// <summary>
        /// Mirrors the pause: resumes the fragment, removes the HUD, takes the countdown from the
        /// protocol's current value, and re-enables a visible joker button.
        /// </summary>
        private void Protocol_OnContinueQuestion()
        {
            if (_isBingoActive)
            {
                return;
            }

            Runner.RunWithLogOnUIThread(this, () =>
            {
                _fragmentToUse?.PauseShader(false);
                _fragmentToUse?.ResumeQuestion();
                AndHUD.Shared.Dismiss();
                _countdown.Text = Game.Protocol.CountdownTimeSec.ToString();

                if (_jokerFab != null && _jokerFab.Visibility == ViewStates.Visible)
                {
                    _jokerFab.Enabled = true;
                }

                _paused = false;
            });
        }

        /// <summary>
        /// Hides the joker button and tells the current fragment that the question ended.
        /// </summary>
        private void Protocol_OnEndQuestion()
        {
            Runner.RunWithLogOnUIThread(this, () =>
            {
                HideJokerMenu();
                _fragmentToUse?.EndQuestion();
            });
        }

        /// <summary>
        /// Disconnected closes the activity, and unless the player left through back, it also shows
        /// a five-second error on the main activity one second later. Reconnecting and Error paint
        /// the header red, dim the content and block all touches with NotTouchable. Connected
        /// restores the branding colors, header text, opacity and touch.
        /// </summary>
        private void Protocol_OnConnectionStateChanged(Protocol.ConnectionState oldState, Protocol.ConnectionState newState)
        {
            Runner.RunWithLogOnUIThread(this, () =>
            {
                if (newState == Protocol.ConnectionState.Disconnected)
                {
                    if (_onBackPressed == false)
                    {
                        Runner.DelayAsync(1000, () =>
                        {
                            if (MainActivity.Main != null)
                            {
                                AndHUD.Shared.ShowError(MainActivity.Main, Resources!.GetString(Resource.String.connectionterminated), MaskType.None, TimeSpan.FromSeconds(5));
                            }
                        });
                    }

                    Protocol_OnClose();
                    return;
                }

                if (newState == Protocol.ConnectionState.Reconnecting)
                {
                    _playerName.SetBackgroundColor(Color.Red);
                    _playerNumber.SetBackgroundColor(Color.Red);
                    _playerNumber.Text = "!";
                    _playerName.Text = Resources!.GetString(Resource.String.disconnected);
                    _contentGame.Alpha = 0.5f;
                    Window!.AddFlags(WindowManagerFlags.NotTouchable);
                }
                if (newState == Protocol.ConnectionState.Error)
                {
                    _playerName.SetBackgroundColor(Color.Red);
                    _playerNumber.SetBackgroundColor(Color.Red);
                    _playerNumber.Text = "!";
                    _playerName.Text = Resources!.GetString(Resource.String.fatalerror);
                    _contentGame.Alpha = 0.5f;
                    Window!.AddFlags(WindowManagerFlags.NotTouchable);
                }
                if (newState == Protocol.ConnectionState.Connected)
                {
                    _playerNumber.SetBackgroundColor(Game.Protocol.Branding.HeaderBackgroundColor.ToAndroidColor());
                    _playerName.SetBackgroundColor(Game.Protocol.Branding.HeaderBackgroundColor.ToAndroidColor());
                    UpdateHeader();
                    _contentGame.Alpha = 1F;
                    Window!.ClearFlags(WindowManagerFlags.NotTouchable);
                }

            });
        }

        /// <summary>
        /// A question that has answers is forced to MultipleChoice on the passed object, so
        /// FindFragment and later checks of InputType use the choice layout. Failures while placing
        /// the fragment are shown as a message instead of escaping.
        /// </summary>
        private void ShowQuestion(QuestionSummary question, bool forceUpdate = false)
        {
            bool useFullscreen;

            if(question.HasAnswers)
            {
                question.InputType = QuestionSummary.InputTypeEnum.MultipleChoice;
            }

            _fragmentToUse = FindFragment(question,out useFullscreen);

            try
            {
                ChangeFragment(_fragmentToUse, question, forceUpdate, useFullscreen);

                // always hide the keyboard!
                HideKeyboard();
            }
            catch (Exception exc)
            {
                Game.ShowMessage("Failed to set question: " + exc.Message);
            }
        }

        /// <summary>
        /// Picks the fragment for a question's input type and reports through fullscreen whether it
        /// goes into the full-screen container. Choice questions with an effect, and letter, number
        /// or text questions with pictures, get the tap-to-answer screen first, unless the player
        /// has already tapped. Keypad is always full screen. Any other type is a banner, shown full
        /// screen only when its text is null or empty.
        /// </summary>
        private QuestionFragment FindFragment(QuestionSummary question, out bool fullscreen)
        {
            fullscreen = false;

            switch (question.InputType)
            {
                case QuestionSummary.InputTypeEnum.Buzzer:
                    return FindBuzzerFragment(question);
                case QuestionSummary.InputTypeEnum.MultipleChoice:
                    if (question.Effect == QuestionSummary.EffectEnum.None || _tappedToAnswer == true)
                    {
                        return FindMultipleChoiceFragment(question);
                    }
                    else
                    {
                        return _tapToAnswerFragment.Value;
                    }
                case QuestionSummary.InputTypeEnum.Letter:
                    if (question.HasPictures == false || _tappedToAnswer == true)
                    {
                        return _firstLetterOnly.Value;
                    }
                    else
                    {
                        return _tapToAnswerFragment.Value;
                    }

                case QuestionSummary.InputTypeEnum.Number:
                    if (question.HasPictures == false || _tappedToAnswer == true)
                    {
                        return _numeric.Value;
                    }
                    else
                    {
                        return _tapToAnswerFragment.Value;
                    }


                case QuestionSummary.InputTypeEnum.Text:
                    if (question.HasPictures == false || _tappedToAnswer == true)
                    {
                        return _fullAnswer.Value;
                    }
                    else
                    {
                        return _tapToAnswerFragment.Value;
                    }

                case QuestionSummary.InputTypeEnum.Keypad:
                    fullscreen = true;
                    return _keypadFragment ?? new KeypadFragment();

                default:
                    fullscreen = string.IsNullOrEmpty(question.QuestionText);
                    return fullscreen ? _pictureBannerScreen.Value : (QuestionFragment)_bannerScreen.Value;
            }
        }

        /// <summary>
        /// With pictures, counts of 2, 3, 4 and 6 get picture-only layouts, and any other count,
        /// such as 5, falls back to the buzzer with an image. Without pictures the plain buzzer is
        /// used.
        /// </summary>
        private QuestionFragment FindBuzzerFragment(QuestionSummary question)
        {
            if (question.HasPictures)
            {
                switch (question.Pictures!.Length)
                {
                    case 2:
                        return _onlyImagesTwo.Value;
                    case 3:
                        return _onlyImagesThree.Value;
                    case 4:
                        return _onlyImagesFour.Value;
                    case 6:
                        return _onlyImagesSix.Value;
                    default:
                        return _buzzerWithImage.Value;
                }
            }

            return _buzzer.Value;
        }

        /// <summary>
        /// hidePictures is true when called from HandleTapToAnswer, so a tapped question shows text
        /// answers. Answer counts from 2 to 5 get matching layouts. Null answers, or any other
        /// count such as 1 or 7, use the six-answer layout.
        /// </summary>
        private QuestionFragment FindMultipleChoiceFragment(QuestionSummary question, bool hidePictures = false)
        {
            if (question.HasPictures && hidePictures == false && _tappedToAnswer == false)
            {
                return MultipleChoiceFragmentFromPictures(question.Pictures!.Length);
            }

            switch (question.Answers?.Length)
            {
                case 2:
                    return _multipleChoiceTwo.Value;
                case 3:
                    return _multipleChoiceThree.Value;
                case 4:
                    return _multipleChoiceFour.Value;
                case 5:
                    return _multipleChoiceFive.Value;
                default:
                    return _multipleChoiceSix.Value;
            }
        }

        /// <summary>
        /// Uses the same count mapping as the buzzer case, but any other count gets the choice
        /// layout with an image.
        /// </summary>
        private QuestionFragment MultipleChoiceFragmentFromPictures(int numPics)
        {
            switch (numPics)
            {
                case 2:
                    return _onlyImagesTwo.Value;
                case 3:
                    return _onlyImagesThree.Value;
                case 4:
                    return _onlyImagesFour.Value;
                case 6:
                    return _onlyImagesSix.Value;
                default:
                    return _multipleChoiceWithImage.Value;
            }
        }

        /// <summary>
        /// The screen is rebuilt only when forced, or when the overlay text or the number/total
        /// header differ; question 3 of 10 gives "3/10". On a change, both containers go
        /// transparent, the fragment receives the question, and it is placed full screen or into
        /// contentGame and faded in, which restores the opacity. Without a change, the fragment
        /// still gets ApplyQuestion with false, and no transaction happens.
        /// </summary>
        private void ChangeFragment(QuestionFragment newFragment, QuestionSummary question, Boolean forceChange, bool fullScreen)
        {
            if (newFragment == null)
            {
                throw new ArgumentException(@"Argument cannot be null", nameof(newFragment));
            }
            if (question == null)
            {
                throw new ArgumentException(@"Argument cannot be null", nameof(question));
            }

            var hasChanged = forceChange || (_questionOverlay.Text != question.QuestionText || _questionNumbers.Text != (question.Number + "/" + question.TotalQuestions));
            
            if (hasChanged)
            {
                SetQuestionText(question.QuestionText);
            }
            if (hasChanged)
            {
                _contentFullscreen.Alpha = 0;
                _contentGame.Alpha = 0;
            }

            newFragment.ApplyQuestion(question, hasChanged);

            if (hasChanged)
            {
                if (fullScreen)
                {
                    ShowFullscreenFragment(newFragment, true);
                }
                else
                {
                    // Allowing state loss lets the commit go through even after the activity has
                    // saved its state, where a plain commit would throw.
                    SupportFragmentManager.BeginTransaction()
                        .Replace(Resource.Id.contentGame, newFragment)
                        .CommitAllowingStateLoss();
                    _contentGame.FadeIn(200);
                }
            }
        }

        /// <summary>
        /// Clears the other overlays and shows the single keypad fragment full screen;
        /// _fragmentToUse is not changed here.
        /// </summary>
        private void ShowKeypadScreen()
        {
            HideWelcomeScreen();
            HideTextMessage();
            HideRightWrongImages();
            HideClockAndPoints();

            if (_keypadFragment == null)
            {
                _keypadFragment = new KeypadFragment();
            }

            ShowFullscreenFragment(_keypadFragment);
        }

        /// <summary>
        /// Refreshes the header and lays out a question. A null question falls back to the
        /// protocol's current one, and with none at all the waiting screen loads. Keypad questions
        /// branch to ShowKeypadScreen before any header numbers are set.
        /// </summary>
        private void UpdateHeaderAndQuestion(QuestionSummary? question, bool forceUpdate = false)
        {
            try
            {
                HideFullscreenContent();

                UpdateHeader();
                _leaderboardState = LeaderboardState.None;

                //Question could be null when reconnecting
                if (question == null)
                {
                    question = Game.Protocol.CurrentQuestion;
                }

                if (question != null)
                {
                    if(question.InputType == QuestionSummary.InputTypeEnum.Keypad)
                    {
                        ShowKeypadScreen();
                        return;
                    }

                    _questionNumbers.Text = $"{question.Number}/{question.TotalQuestions}";
                    _countdown.Text = rememberTimeLeftInSeconds.ToString();
                    _countDownTime = question.CountdownTime;
                    _questionPoints.Text = question.Points.ToString();

                    // Banners hide the theme bar and the clock, and banners without pictures show
                    // their text centered.
                    var hideTheme = question.InputType == QuestionSummary.InputTypeEnum.Banner;
                    // The clock shows for timed questions that are neither banners nor infinite,
                    // and points show only together with the clock and when Points is above 0. A
                    // 20-second buzzer worth 0 points shows the clock without points.
                    var showClock = question.CountdownTime > 0 && hideTheme == false && question.InputType != QuestionSummary.InputTypeEnum.Infinite;

                    ShowClockAndPoints(showClock, showClock && question.Points > 0);
                    ShowQuestion(question, forceUpdate);
                    ShowThemeBar(hideTheme == false && question.InputType != QuestionSummary.InputTypeEnum.Infinite);

                    if (Game.Protocol.CurrentQuestion!.Pictures == null && hideTheme)
                    {
                        _question.Visibility = ViewStates.Gone;
                        _questionOverlay.Visibility = ViewStates.Gone;
                        _questionCentered.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        _questionCentered.Visibility = ViewStates.Gone;
                    }
                }
                else
                {
                    LoadWaitingScreen();
                }
            }
            catch (Exception exc)
            {
                Game.ShowMessage("Failed to load question: " + exc.Message);
            }
        }

        /// <summary>
        /// async void, so every failure must be caught inside. With a welcome image URL, the
        /// question area is cleared and the image is downloaded and decoded asynchronously; if that
        /// fails, the keypad text is shown instead. Without a URL, the game and full-screen
        /// containers are hidden and the keypad text is shown, centered when there is no current
        /// question.
        /// </summary>
        private async void LoadWaitingScreen()
        {
            try
            {
                _questionNumbers.Text = string.Empty;

                if (!string.IsNullOrEmpty(Game.Protocol.Branding.WelcomeImageUrl))
                {
                    try
                    {
                        HideClockAndPoints();
                        HideQuestions();
                        ApplyHeaderTheme();

                        _welcomeImageView.Visibility = ViewStates.Visible;
                        _welcomeImageView.SetBackgroundColor(Game.Protocol.Branding.WelcomeImageBackgroundColor.ToAndroidColor());

                        var data = await Game.Protocol.LoadImageData(Game.Protocol.Branding.WelcomeImageUrl);
                        var bitmap = await BitmapFactory.DecodeByteArrayAsync(data, 0, data.Length);
                        _welcomeImageView.SetImageBitmap(bitmap);
                    }
                    catch (Exception exc)
                    {
                        _welcomeImageView.Visibility = ViewStates.Gone;
                        SetQuestionText(Resources!.GetString(Resource.String.keypad), true);
                        TrackError(exc);
                    }
                }
                else
                {
                    _welcomeImageView.Visibility = ViewStates.Gone;
                    _contentGame.Visibility = ViewStates.Gone;
                    _contentFullscreen.Visibility = ViewStates.Gone;
                    HideClockAndPoints();
                    SetQuestionText(Resources!.GetString(Resource.String.keypad), true);
                }
            }
            catch (Exception exc)
            {
                TrackError(exc);
            }
        }

        /// <summary>
        /// The header reads "Nickname - Group" when a group is set, for example "Player - Red", and
        /// otherwise only the nickname. Failures are only logged.
        /// </summary>
        private void UpdateHeader()
        {
            try
            {
                _playerNumber.Text = Game.Protocol.KeypadNumber.ToString();

                if (!string.IsNullOrEmpty(Game.Protocol.Group))
                {
                    _playerName.Text = Game.Protocol.Nickname + " - " + Game.Protocol.Group;
                }
                else
                {
                    _playerName.Text = Game.Protocol.Nickname;
                }
            }
            catch (System.Exception x)
            {
                Logger.LogException(x);
            }
        }

        /// <summary>
        /// Unhooks and finishes the activity on the UI thread, then hands MainActivity.Current back
        /// to the main activity. If the protocol still reports Connected, an error also appears on
        /// the main activity one second later.
        /// </summary>
        private void Protocol_OnClose()
        {
            if (Game.Protocol.State == Protocol.ConnectionState.Connected)
            {
                Runner.DelayAsync(1000, () => AndHUD.Shared.ShowError(MainActivity.Main, MainActivity.Main!.Resources!.GetString(Resource.String.connectionterminated), MaskType.None, TimeSpan.FromSeconds(5)));
            }
            RunOnUiThread(() =>
            {
                UnhookKeypadProtocol();
                Finish();
                MainActivity.Current = MainActivity.Main;
            });
        }

        /// <summary>
        /// The right and wrong images exclude each other: showing one sets the other to Gone and
        /// records the state for recreation.
        /// </summary>
        private void Protocol_OnRightAnswer()
        {
            Runner.RunWithLogOnUIThread(this, () =>
            {
                _imageWrong.Visibility = ViewStates.Gone;
                _imageRight.FadeAndZoomIn(425, 5f);
                _rightWrongImageState = RightWrongImageState.Right;
            });
        }

        private void Protocol_OnWrongAnswer()
        {
            Runner.RunWithLogOnUIThread(this, () =>
            {
                _imageRight.Visibility = ViewStates.Gone;
                _imageWrong.FadeAndZoomIn(425, 5f);
                _rightWrongImageState = RightWrongImageState.Wrong;
            });
        }

        /// <summary>
        /// Closes the soft keyboard for this window. It runs whenever a new fragment is shown, so a
        /// text input's keyboard does not linger.
        /// </summary>
        private void HideKeyboard()
        {
            InputMethodManager imm = InputMethodManager.FromContext(ApplicationContext);
            imm?.HideSoftInputFromWindow(Window!.DecorView.WindowToken, 0);
        }

        /// <summary>
        /// Replaces the tap-to-answer screen with the real input fragment for the current question.
        /// It first clears the question's answer delay, manual start and hidden answers, so the new
        /// fragment accepts input at once. Types other than choice, letter, number and text return
        /// without any change. Pending transactions run before the fragment is used so its view
        /// exists, and it then reveals the given answer or receives a tick of 0.
        /// </summary>
        public void HandleTapToAnswer(CorrectAnswer? answer = null)
        {
            QuestionFragment? newFragment = null;
            var inputType = Game.Protocol.CurrentQuestion.InputType;
            Game.Protocol.CurrentQuestion.DelayBeforeAnswer = 0;
            Game.Protocol.CurrentQuestion.IsManualStart = false;
            Game.Protocol.CurrentQuestion.HideAnswers = false;

            switch (inputType)
            {
                case QuestionSummary.InputTypeEnum.MultipleChoice:
                    newFragment = FindMultipleChoiceFragment(Game.Protocol.CurrentQuestion, true);
                    break;
                case QuestionSummary.InputTypeEnum.Letter:
                    newFragment = _firstLetterOnly.Value;
                    break;
                case QuestionSummary.InputTypeEnum.Number:
                    newFragment = _numeric.Value;
                    break;
                case QuestionSummary.InputTypeEnum.Text:
                    newFragment = _fullAnswer.Value;
                    break;
            }
            if (newFragment == null)
            {
                return;
            }

            ChangeFragment(newFragment, Game.Protocol.CurrentQuestion, true, false);
            _fragmentToUse = newFragment;
            // Set after ChangeFragment, so that FindFragment later keeps this input fragment
            // instead of the tap screen.
            _tappedToAnswer = true;
            SupportFragmentManager.ExecutePendingTransactions();

            if (answer != null)
            {
                _fragmentToUse.RevealAnswer(answer);
            }
            else
            {
                _fragmentToUse.CountdownTick(0);
            }
        }

        /// <summary>
        /// Removes the full-screen layer and all special flags, then restores what lies underneath:
        /// the bingo card if one is active, or otherwise the current question's text, with the
        /// clock and points only when the entry is flagged IsQuestion. The game container is made
        /// visible in every case.
        /// </summary>
        private void HideFullscreenContent()
        {
            _contentFullscreen.Visibility = ViewStates.Invisible;
            ResetSpecialScreenFlags();

            if (Game.Protocol.CurrentQuestion != null || Game.Protocol.HasActiveBingo)
            {
                if (Game.Protocol.HasActiveBingo)
                {
                    Protocol_OnLoadBingoCard(null); // show bingocard again
                }
                else
                {
                    if (Game.Protocol.CurrentQuestion!.IsQuestion)
                    {
                        ShowClockAndPoints(true, true);
                    }

                    SetQuestionText(Game.Protocol.CurrentQuestion.QuestionText);
                }
            }

            _contentGame.Visibility = ViewStates.Visible;
        }

        private void HideClockAndPoints()
        {
            ShowClockAndPoints(false, false);
        }

        /// <summary>
        /// Brings the clock in front of its sibling views so they do not cover it.
        /// </summary>
        private void ShowClockAndPoints(bool showClock = true, bool showPoints = true)
        {
            _clock.Visibility = showClock ? ViewStates.Visible : ViewStates.Gone;
            _pointsView.Visibility = showPoints ? ViewStates.Visible : ViewStates.Gone;
            _clock.BringToFront();
        }

        private void ShowThemeBar(bool show)
        {
            _themeBar.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
            _questionNumbers.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
        }

        private void HideQuestions()
        {
            _questionCentered.Visibility = ViewStates.Gone;
            _question.Visibility = ViewStates.Gone;
            _questionOverlay.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Shows a fragment in the full-screen container above the game. With a background image,
        /// the container is transparent for questions that ChangeFragment places here and takes the
        /// input color for other screens. Question views are hidden and the tapped flag resets. The
        /// container fades in only when ChangeFragment left it at zero opacity.
        /// </summary>
        private void ShowFullscreenFragment(Fragment fragment, bool transparentIfNeeded = false)
        {
            if (_backgroundImageView.Visibility == ViewStates.Visible)
            {
                if (transparentIfNeeded)
                {
                    _contentFullscreen.SetBackgroundColor(Color.Transparent);
                }
                else
                {
                    _contentFullscreen.SetBackgroundColor(Game.Protocol.Branding.InputBackgroundColor.ToAndroidColor());
                }
            }

            _contentGame.Visibility = ViewStates.Invisible;
            _questionCentered.Visibility = ViewStates.Gone;
            _question.Visibility = ViewStates.Gone;
            _questionOverlay.Visibility = ViewStates.Gone;

            _tappedToAnswer = false;

            // always hide the keyboard!
            HideKeyboard();

            SupportFragmentManager.BeginTransaction()
                .Replace(Resource.Id.content_fullscreen, fragment)
                .CommitAllowingStateLoss();

            if (_contentFullscreen.Alpha == 0)
            {
                _contentFullscreen.FadeIn(200);
            }
            else
            {
                _contentFullscreen.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Checks _tappedToAnswer again because it runs three seconds after the reveal. A
        /// full-screen screen or a new question in between clears the flag, and the effect is then
        /// skipped.
        /// </summary>
        private void ShowRevealedEffect()
        {
            if (_tappedToAnswer)
            {
                _contentGame.Alpha = 0;
                SupportFragmentManager.BeginTransaction()
                    .Replace(Resource.Id.contentGame, _revealEffectFragment.Value)
                    .CommitAllowingStateLoss();

                _contentGame.FadeIn(1000);
            }
        }

        #region Key Handling
        /// <summary>
        /// Key events go to the current question fragment first, and its failures are logged. The
        /// base handler always runs afterwards, so default keys such as back keep working.
        /// </summary>
        public override bool OnKeyDown(Keycode keyCode, KeyEvent? e)
        {
            try
            {
                _fragmentToUse?.OnKeyDown(keyCode);
            }
            catch (System.Exception x)
            {
                Helper.Logger.LogException(x);
            }

            return base.OnKeyDown(keyCode, e);
        }

        public override bool OnKeyUp(Keycode keyCode, KeyEvent? e)
        {
            try
            {
                _fragmentToUse?.OnKeyUp(keyCode);
            }
            catch (System.Exception x)
            {
                Helper.Logger.LogException(x);
            }

            return base.OnKeyUp(keyCode, e);
        }
        #endregion

        /// <summary>
        /// Sends an exception to Sentry only when ExceptionHelper.Capture accepts it.
        /// </summary>
        private void TrackError(Exception exc)
        {
            if(ExceptionHelper.Capture(exc))
            {
                Sentry.SentrySdk.CaptureException(exc);
            }
        }
    }
}
