/*
 * Connects a device to the quiz server's keypad hub over SignalR, registers it, and turns server
 * pushes into local state and events for the UI. ConnectAndRegisterKeypad checks its input, opens
 * the connection through the base class, wires each hub message to a private handler, starts the
 * connection, checks the protocol version and calls Register. The RegisteredKeypad reply stores
 * the keypad number, token, branding and current question, then sets the registered flag that
 * Buzz, BuzzWithText, SelectJingle and AgreeOrDisagree require. Most handlers do their work
 * through Run, and question-specific handlers ignore messages whose identity differs from
 * CurrentQuestion. A local one-second Timer counts down between server CountdownTick messages; on
 * reconnect the device re-registers and catches up, and closing the connection clears per-session
 * state.
 */
using System;
using System.Linq;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Transports;
using CYTEVIO.DataTypes;
using CYTEVIO.DataTypes.Bingo;
using System.Net;
using System.IO;
using System.Threading.Tasks;
using System.Threading;

namespace CYTEVIO.Client.Shared
{
    /// <summary>
    /// Builds on Protocol for the connection (_connection, _keypadHub), the registration flag,
    /// CurrentQuestion and the Run and FireOnError helpers. It overrides LoadQuestionDone,
    /// BeginQuestion, ConnectionStateChanged and AfterConnectionClosed to add countdown handling,
    /// acknowledgements and reconnect logic.
    /// </summary>
    public class KeypadProtocol : Protocol
    {
        // Members
        private readonly Timer _countdownTimer;
        /// <summary>
        /// Seconds left on the local countdown. TimerCallback reports it and lowers it by one each
        /// second, CountdownTick can only lower it, BeginQuestion resets it from the question, and
        /// AfterConnectionClosed sets it to zero.
        /// </summary>
        private int _currentCountdownTimeSec;
        /// <summary>
        /// Points reported with each tick; server ticks overwrite it only while SelectedAnswer is
        /// null, so after buzzing the reported value stays fixed.
        /// </summary>
        private int _currentPointsValue;
        /// <summary>
        /// Records whether the timer is scheduled, since Timer cannot be queried; only
        /// StartCountdownTimer and StopCountdownTimer change it, and CountdownTick reads it to
        /// avoid restarting a running timer.
        /// </summary>
        private bool _timerRunning;
        /// <summary>
        /// Lets OnEndQuestion fire at most once per question; BeginQuestion and
        /// AfterConnectionClosed reset it.
        /// </summary>
        private bool _endQuestionCalled;

        // Events
        public event DefaultHandler OnPauseQuestion;
        public event DefaultHandler OnContinueQuestion;
        /// <summary>
        /// Raised only after RegisteredKeypad has stored the welcome package and set the registered
        /// flag.
        /// </summary>
        public event OnRegisteredHandler OnRegistered;
        public event OnUnknownPinHandler OnUnknownPin;
        public event DefaultHandler OnNameInUse;
        public event DefaultHandler OnNoMoreSlots;
        public event OnBlacklistedHandler OnBlackListed;
        public event DefaultHandler OnEndQuestion;
        /// <summary>
        /// Also used for final scores, where ShowFinalScores passes -1 as questionsRemaining.
        /// </summary>
        public event OnShowIntermediateScoreHandler OnShowIntermediateScore;
        public event DefaultHandler OnHideIntermediateScore;
        public event OnUpdateKeypadHandler OnUpdateKeypad;
        public event OnRevealAnswerHandler OnRevealAnswer;
        public event OnLockoutHandler OnLockout;
        public event OnResumeLockoutHandler OnResumeLockout;
        public event OnCountdownTickHandler OnCountdownTick;
        public event DefaultHandler OnRightAnswer;
        public event DefaultHandler OnWrongAnswer;
        /// <summary>
        /// Raised when the server sends Registered (a token and a keypad number) instead of
        /// RegisteredKeypad; both arguments are discarded.
        /// </summary>
        public event DefaultHandler OnWrongServerVersion;
        public event ShowPromotionHandler OnShowPromotion;
        public event DefaultHandler OnAnnounceLeaderboard;
        public event ShowLeaderboardRankHandler OnShowLeaderboardRank;
        public event ShowLeaderboardHandler OnShowLeaderboard;
        public event OnShowResponseChartHandler OnShowResponseChart;
        public event DefaultHandler OnHideResponseChart;
        public event OnHideAnswersHandler OnHideAnswers;
        public event OnSelectJingleHandler OnSelectJingle;
        public event OnJingleReservedHandler OnJingleReserved;
        public event OnShowBonuspointsHandler OnShowBonusPoints;
        public event AgreeOrDisagreeHandler OnAgreeOrDisagreeRequest;
        public event DefaultHandler OnRestartQuiz;
        /// <summary>
        /// The first argument says whether a ticket is requested; the second is the list of groups
        /// to choose from, or null when only a ticket is asked for.
        /// </summary>
        public event GetTicketAndGroupHandler OnGetTicketAndGroup;
        public event DefaultHandler OnInvalidTicket;
        public event TicketInUseHandler OnTicketInUse;
        public event LoadBingoCardHandler OnLoadBingoCard;
        public event ValidateBingoClaimHandler OnValidateBingoClaim;


        /// <summary>
        /// Message of the exception the outgoing calls throw while the keypad is not registered.
        /// </summary>
        private string NotConnected = "Not connected";

        
        // Constructors + destructor
        public KeypadProtocol()
        {
            // This constructor leaves the timer with infinite due time and period, so it stays
            // idle until StartCountdownTimer calls Change.
            _countdownTimer = new Timer(TimerCallback);
        }


        // Private methods
        private void TimerCallback(object state)
        {
            // The callback runs on a thread-pool thread; exceptions from tick handlers go to
            // FireOnError instead of escaping that thread.
            try
            {
                // A negative value leaves nothing to report, so the tick is ignored.
                if (_currentCountdownTimeSec >= 0)
                {
                    // The value is reported before it is lowered. Starting at 3, handlers see 3,
                    // 2, 1 and then 0 on four ticks, and the timer stops after the zero is
                    // reported.
                    OnCountdownTick?.Invoke(_currentCountdownTimeSec, _currentPointsValue);

                    if (_currentCountdownTimeSec > 0)
                    {
                        _currentCountdownTimeSec--;
                    }
                    else
                    {
                        // Stops only after zero has been reported, so the UI always receives a
                        // final tick of zero.
                        StopCountdownTimer();
                    }
                }
            }
            catch (Exception ex)
            {
                FireOnError(ex);
            }
        }

        /// <summary>
        /// The delay is in whole seconds and is converted to milliseconds for the first callback,
        /// after which the timer fires every 1000 ms. With delay 2 the first tick arrives after
        /// 2000 ms.
        /// </summary>
        private void StartCountdownTimer(uint delay = 0)
        {
            // Calling Change on a running timer reschedules it, so a second start restarts the
            // schedule rather than adding a second timer.
            _countdownTimer.Change(delay * 1000, 1000);
            _timerRunning = true;
        }

        private void StopCountdownTimer()
        {
            // A due time and period of -1 disable the timer until it is started again.
            _countdownTimer.Change(-1, -1);
            _timerRunning = false;
        }


        // Public Properties


        public int KeypadNumber { get; private set; }

        /// <summary>
        /// Set from the registration package and replaced whenever the server pushes
        /// UpdateKeypadSettings.
        /// </summary>
        public KeypadSettings Settings { get; private set; }

        /// <summary>
        /// Trimmed on connect, replaced by UpdateKeypad pushes and cleared when the connection
        /// closes.
        /// </summary>
        public string Nickname { get; set; }

        /// <summary>
        /// After registration this is never null, because a default DeviceBranding is used when the
        /// package has none.
        /// </summary>
        public DeviceBranding Branding { get; private set; }

        /// <summary>
        /// Stored by LoadPromotion without raising an event; ShowPromotion later passes this value
        /// to its handlers.
        /// </summary>
        public Promotion Promotion { get; private set; }

        public Leaderboard Leaderboard { get; private set; }

        public LeaderboardEntry LeaderboardEntry { get; private set; }

        public ResponseSummary ResponseSummary { get; private set; }

        /// <summary>
        /// Answer indices the server asked to hide for the current question; BeginQuestion clears
        /// them.
        /// </summary>
        public int[] HiddenAnswers { get; private set; }

        public Jingles Jingles { get; private set; }

        /// <summary>
        /// BeginQuestion sets this to null, Buzz and BuzzWithText set it before sending, and
        /// closing sets it to an empty string. CountdownTick treats only null as no answer given
        /// yet.
        /// </summary>
        public string SelectedAnswer { get; private set; }

        /// <summary>
        /// Read-only view of the local countdown value, which both the timer thread and hub
        /// handlers update.
        /// </summary>
        public int CountdownTimeSec { get { return _currentCountdownTimeSec; } }

        /// <summary>
        /// Set only when a reveal matches the current question.
        /// </summary>
        public CorrectAnswer RevealedAnswer { get; private set; }


        /// <summary>
        /// Assigned when a correct Bingo card is loaded for this device
        /// </summary>
        public BingoCard BingoCard { get; set; }

        /// <summary>
        /// Assigned when loading a Bingo card for Bingo HUB devices only
        /// </summary>
        public BingoCard.BingoPattern[] BingoPatterns { get; set; }

        /// <summary>
        /// Needed to highlight the correct card when playing multiple patterns
        /// </summary>
        public int BingoPatternIndex { get; set; }

        /// <summary>
        /// True if this device is in the middle of playing Bingo
        /// </summary>
        public bool HasActiveBingo { get { return BingoCard != null; } }

        /// <summary>
        /// False when Settings is null, its Jokers list is null, or the list is empty.
        /// </summary>
        public bool HasJokers { get { return Settings?.Jokers != null && Settings.Jokers.Any(); } }  


        // Methods
        public async Task ConnectAndRegisterKeypad(string pin, Guid userId, string nickname, 
            string ticket, string group, bool isUwp = false)
        {
            // An instance can be reused; the previous connection is closed before a new one is set
            // up.
            if (_connection != null)
            {
                Close();
            }

            // Clearing the flag makes the outgoing calls throw until the server's RegisteredKeypad
            // reply has been handled.
            _registered = false;
            _isUwp = isUwp;

            // Arguments are checked after any old connection is closed, so invalid input still
            // leaves the instance disconnected.
            if (string.IsNullOrEmpty(pin))
            {
                throw new ArgumentException("Pin cannot be null or empty");
            }

            if (userId == Guid.Empty)
            {
                throw new ArgumentException("UserId cannot be null or empty");
            }

            if (string.IsNullOrEmpty(nickname))
            {
                throw new ArgumentException("Nickname cannot be null or empty");
            }

            // Pin and nickname are trimmed; ticket and group are stored exactly as given and may
            // be null.
            Pin = pin.Trim();
            Nickname = nickname.Trim();
            UserId = userId;
            Ticket = ticket;
            Group = group;

            // Creates the connection and the hub proxy through the base class. The handlers below
            // are attached before Start so that messages arriving right after the connection opens
            // are dispatched.
            ConnectInternal("KeypadHub");

            _keypadHub.On<KeypadWelcomePackage>("RegisteredKeypad", package => { RegisteredKeypad(package); });
            // This message carries a token and a keypad number but is treated only as a version
            // mismatch.
            _keypadHub.On<string, int>("Registered", (token, keypadNumber) => { OnWrongServerVersion?.Invoke(); });
            _keypadHub.On<string>("Ping", message => { Ping(message); });
            _keypadHub.On<string>("UnknownPin", message => { OnUnknownPin?.Invoke(message); });
            _keypadHub.On("NameInUse", () => { OnNameInUse?.Invoke(); });
            _keypadHub.On("NoMoreSlots", () => { OnNoMoreSlots?.Invoke(); });
            // GetTicket, GetGroup and GetTicketAndGroup all map onto one event; GetTicket passes
            // null groups and GetGroup passes false for the ticket flag.
            _keypadHub.On("GetTicket", () => { OnGetTicketAndGroup?.Invoke(true, null); });
            _keypadHub.On<string[]>("GetGroup", groups => { OnGetTicketAndGroup?.Invoke(false, groups); });
            _keypadHub.On<string[]>("GetTicketAndGroup", groups => { OnGetTicketAndGroup?.Invoke(true, groups); });
            _keypadHub.On("InvalidTicket", () => { OnInvalidTicket?.Invoke(); });
            _keypadHub.On<string, int>("TicketInUse", (name, device) => { OnTicketInUse?.Invoke(name, device); });
            _keypadHub.On<int>("Blacklisted", secondsToWait => { OnBlackListed?.Invoke(secondsToWait); });
            _keypadHub.On("Close", () => { QuizPlayerClose(); });
            _keypadHub.On<Guid>("PauseQuestion", questionId => { PauseQuestion(questionId); });
            _keypadHub.On<Guid>("ContinueQuestion", questionId => { ContinueQuestion(questionId); });
            _keypadHub.On<Guid, int>("SetWinner", (questionId, nKeyPad) => { SetWinner(questionId, nKeyPad); });
            _keypadHub.On<UpdateKeypadRequest>("UpdateKeypad", request => { UpdateKeypad(request); });
            _keypadHub.On<TextMessage>("SendMessage", message => { ShowMessage(message); });
            _keypadHub.On<QuestionSummary>("LoadQuestion", questionSummary => { LoadQuestion(questionSummary); });
            _keypadHub.On<Guid>("BeginQuestion", questionId => { BeginQuestion(questionId); });
            _keypadHub.On<Guid>("EndQuestion", questionId => { EndQuestion(questionId); });
            _keypadHub.On<int, int, int, int>("ShowIntermediateScore", (rank, score, totalPlayers, questionsRemaining) => { ShowIntermediateScore(rank, score, totalPlayers, questionsRemaining); });
            _keypadHub.On("HideIntermediateScore", () => { HideIntermediateScore(); });
            // Final scores are delivered through ShowFinalScores, which reuses the intermediate
            // score event.
            _keypadHub.On<int, int, int>("ShowScores", (rank, points, numberOfTeams) => { ShowFinalScores(rank, points, numberOfTeams); });
            _keypadHub.On<Leaderboard>("ShowLeaderboard", leaderboard => { ShowLeaderboard(leaderboard); });
            _keypadHub.On<CorrectAnswer>("RevealAnswer", answer => { RevealAnswer(answer); });
            _keypadHub.On<Guid, int>("Lockout", (questionId, winnerKeypad) => { Lockout(questionId, winnerKeypad); });
            _keypadHub.On<Guid, bool>("ResumeLockout", (questionId, release) => { ResumeLockout(questionId, release); });
            _keypadHub.On<CountdownTick>("CountdownTick", tick => { CountdownTick(tick); });
            _keypadHub.On<Guid>("RightAnswer", questionId => { RightAnswer(questionId); });
            _keypadHub.On<Guid>("WrongAnswer", questionId => { WrongAnswer(questionId); });
            _keypadHub.On<Promotion>("LoadPromotion", promotion => { LoadPromotion(promotion); });
            _keypadHub.On("ShowPromotion", () => { ShowPromotion(); });
            _keypadHub.On("AnnounceLeaderboard", () => { AnnounceLeaderboard(); });
            _keypadHub.On<LeaderboardEntry>("ShowLeaderboardRank", entry => { ShowLeaderboardRank(entry); });
            _keypadHub.On<ResponseSummary>("ShowResponseChart", summary => { ShowResponseChart(summary); });
            _keypadHub.On("HideResponseChart", () => { HideResponseChart(); });
            _keypadHub.On<Guid, int[]>("HideAnswers", (questionId, answersToHide) => { HideAnswers(questionId, answersToHide); });
            _keypadHub.On<Jingles>("SelectJingle", jingles => { SelectJingle(jingles); });
            _keypadHub.On<ReservedJingle>("JingleReserved", jingle => { JingleReserved(jingle); });
            _keypadHub.On<BonusPoints>("ShowBonusPoints", bonuspoints => { ShowBonusPoints(bonuspoints); });
            _keypadHub.On<AgreeOrDisagreeRequest>("AgreeOrDisagree", request => { AgreeOrDisagreeRequest(request); });
            _keypadHub.On("RestartQuiz", () => { RestartQuiz(); });
            _keypadHub.On<LoadBingoCardRequest>("LoadBingoCard", request => { LoadBingoCard(request); });
            _keypadHub.On<BingoClaimResult>("ValidateBingoClaim", claimResult => { ValidateBingoClaim(claimResult); });
            // Settings are replaced directly on the receiving thread without going through Run.
            _keypadHub.On<KeypadSettings>("UpdateKeypadSettings", settings => { Settings = settings; });

            // SignalR (often) does not handle client upgrades well, meaning if we don't force a long polling on 
            // UWP, it may hang until timeout when switching from WLAN to LTE
            if (isUwp)
            {
                await _connection.Start(new LongPollingTransport());
            }
            else
            {
                await _connection.Start();
            }

            // The version check runs after the connection starts and before Register is sent.
            await CheckProtocolVersion();

            // The method completes once Register has been invoked. The keypad counts as registered
            // only later, when the RegisteredKeypad push has been handled; the UI culture name is
            // sent as the locale.
            await _keypadHub.Invoke("Register", new KeypadRegistration
            {
                Ticket = ticket, 
                Group = group, 
                Pin = Pin, 
                UserId = UserId,
                NickName = Nickname, 
                ProtocolVersion = Protocol.ProtocolVersion,
                Locale = System.Threading.Thread.CurrentThread.CurrentUICulture.Name,
                ClientType = KeypadRegistration.Client.App
            });
        }

        /// <summary>
        /// Forwards the server's verdict on a bingo claim to the UI.
        /// </summary>
        private void ValidateBingoClaim(BingoClaimResult claimResult)
        {
            Run(() => { OnValidateBingoClaim?.Invoke(claimResult); });
        }

        /// <summary>
        /// After the base class loads a question, the countdown left from the previous one is
        /// stopped and the question identity is acknowledged to the server with this keypad's pin
        /// and number.
        /// </summary>
        protected override void LoadQuestionDone(QuestionSummary questionSummary)
        {
            Run(() =>
            {
                StopCountdownTimer();
                _keypadHub.Invoke("Ack", Pin, KeypadNumber, questionSummary.Identity);
            });
        }

        /// <summary>
        /// Echoes the server's message back as Pong, together with the pin and keypad number.
        /// </summary>
        private void Ping(string message)
        {
            Run(() => { _keypadHub.Invoke("Pong", Pin, KeypadNumber, message); });
        }

        /// <summary>
        /// The entry is stored before the event fires, so handlers can read it either from the
        /// argument or from the property.
        /// </summary>
        private void ShowLeaderboardRank(LeaderboardEntry leaderboardEntry)
        {
            Run(() =>
            {
                LeaderboardEntry = leaderboardEntry;
                OnShowLeaderboardRank?.Invoke(leaderboardEntry);
            });
        }

        /// <summary>
        /// Stored for later reads through ResponseSummary as well as passed to the event.
        /// </summary>
        private void ShowResponseChart(ResponseSummary responseSummary)
        {
            Run(() =>
            {
                ResponseSummary = responseSummary;
                OnShowResponseChart?.Invoke(responseSummary);
            });
        }

        private void HideResponseChart()
        {
            Run(() =>
            {
                OnHideResponseChart?.Invoke();
            });
        }

        /// <summary>
        /// Hide requests for any other question are dropped; a match replaces HiddenAnswers and
        /// notifies the UI.
        /// </summary>
        private void HideAnswers(Guid questionId, int[] answersToHide)
        {
            if (CurrentQuestion?.Identity == questionId)
            {
                Run(() =>
                {
                    HiddenAnswers = answersToHide;
                    OnHideAnswers?.Invoke(answersToHide);
                });
            }
        }

        private void AnnounceLeaderboard()
        {
            Run(() =>
            {
                OnAnnounceLeaderboard?.Invoke();
            });
        }

        private void ShowLeaderboard(Leaderboard leaderboard)
        {
            Run(() =>
            {
                Leaderboard = leaderboard;
                OnShowLeaderboard?.Invoke(leaderboard);
            });
        }

        /// <summary>
        /// Runs on the receiving thread and only stores the promotion; nothing is shown until
        /// ShowPromotion arrives.
        /// </summary>
        private void LoadPromotion(Promotion promotion)
        {
            Promotion = promotion;
        }

        /// <summary>
        /// Passes whatever LoadPromotion stored last, which is null when none has been loaded since
        /// the last close.
        /// </summary>
        private void ShowPromotion()
        {
            Run(() =>
            {
                OnShowPromotion?.Invoke(Promotion);
            });
        }

        /// <summary>
        /// The keypad named as winner is not asked to agree or disagree with its own answer.
        /// </summary>
        private void AgreeOrDisagreeRequest(AgreeOrDisagreeRequest request)
        {
            Run(() =>
            {
                if (request.WinnerKeypad != KeypadNumber)
                {
                    OnAgreeOrDisagreeRequest?.Invoke(request);
                }
            });
        }

        /// <summary>
        /// The timer stop and the cleared CurrentQuestion take effect at once, before the event is
        /// dispatched. From then on, every question-matched handler ignores messages for the old
        /// question.
        /// </summary>
        private void RestartQuiz()
        {
            StopCountdownTimer();

            CurrentQuestion = null;

            Run(() => { OnRestartQuiz?.Invoke(); });
        }

        /// <summary>
        /// When the request has a card URL, the current card is cleared, so HasActiveBingo turns
        /// false, and the patterns are taken. No card is downloaded here. With an empty CardUrl,
        /// BingoCard and BingoPatterns keep their values.
        /// </summary>
        private void LoadBingoCard(LoadBingoCardRequest request)
        {
            Run(() =>
            {
                StopCountdownTimer();

                if (!string.IsNullOrEmpty(request.CardUrl))
                {
                    BingoCard = null;
                    BingoPatterns = request.Patterns;
                }

                OnLoadBingoCard?.Invoke(request);
            });
        }

        /// <summary>
        /// Throws when not registered. SelectedAnswer is set before sending, so the reported points
        /// stop following server ticks even if the send fails.
        /// </summary>
        public async Task Buzz(KeypadKey key)
        {
            if (!_registered)
            {
                throw new Exception(NotConnected);
            }

            // Stores the enum name, such as KeyA, not the single letter sent to the server.
            SelectedAnswer = key.ToString();

            // Only InvalidOperationException, which the SignalR client raises when it cannot send
            // in the current connection state, is retried. The call makes up to six attempts, with
            // five waits of 500 ms while reconnecting or 100 ms otherwise; other exceptions
            // propagate at once.
            int retries = 0;
            while (true)
            {
                try
                {
                    // The key goes over the wire as the letter from KeypadKeyToString, which
                    // throws for KeyUnknown and KeyAll before anything is sent.
                    await _keypadHub.Invoke("Buzz", _secretServerToken, KeypadNumber, KeypadKeyToString(key));

                    break;
                }
                catch (InvalidOperationException) // retry on invalid operation exception
                {
                    if (++retries > 5)
                    {
                        throw;
                    }

                    await Task.Delay(State == ConnectionState.Reconnecting ? 500 : 100);
                }
            }
        }

        /// <summary>
        /// Same registration check and retry loop as Buzz, but sends free text and stores it
        /// unchanged as SelectedAnswer.
        /// </summary>
        public async Task BuzzWithText(string value)
        {
            if (!_registered)
            {
                throw new Exception(NotConnected);
            }

            SelectedAnswer = value;

            int retries = 0;
            while (true)
            {
                try
                {
                    await _keypadHub.Invoke("BuzzWithText", _secretServerToken, KeypadNumber, value);

                    break;
                }
                catch (InvalidOperationException) // retry on invalid operation exception
                {
                    if (++retries > 5)
                    {
                        throw;
                    }

                    await Task.Delay(State == ConnectionState.Reconnecting ? 500 : 100);
                }
            }
        }

        /// <summary>
        /// Returns the server's yes or no for the requested jingle; unlike the buzz methods it does
        /// not retry.
        /// </summary>
        public async Task<bool> SelectJingle(string jinglePath)
        {
            if (!_registered)
            {
                throw new Exception(NotConnected);
            }

            return await _keypadHub.Invoke<bool>("SelectJingle", _secretServerToken, KeypadNumber, jinglePath);
        }

        /// <summary>
        /// Sends the current question's identity, or null when there is no current question, with
        /// the vote.
        /// </summary>
        public async Task AgreeOrDisagree(bool agree)
        {
            if (!_registered)
            {
                throw new Exception(NotConnected);
            }

            await _keypadHub.Invoke("AgreeOrDisagree", _secretServerToken, KeypadNumber, CurrentQuestion?.Identity, agree);
        }

        /// <summary>
        /// Downloads a card to a temporary file and parses it with BingoLoader. The counter allows
        /// three attempts: 3 becomes 2 and then 1, each followed by a 500 ms pause, and the third
        /// failure throws.
        /// </summary>
        public async Task<BingoCard> GetBingoCard(string cardUrl)
        {
            int retries = 3;
            while (true)
            {
                string tempFile = null;
                try
                {
                    using (var client = new WebClient())
                    {
                        tempFile = Path.GetTempFileName();
                        // The card path is relative and is joined to the base Url with a slash.
                        string url = Url + "/" + cardUrl;
                        await client.DownloadFileTaskAsync(url, tempFile);
                        if (File.Exists(tempFile))
                        {
                            // The file is parsed before it is deleted; the parsed card is
                            // returned.
                            var card = BingoLoader.Load(tempFile);
                            File.Delete(tempFile);
                            return card;
                        }
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    // A failed or partial download leaves a temporary file, which is removed
                    // before the next attempt.
                    if (tempFile != null)
                    {
                        File.Delete(tempFile);
                    }
                    if (--retries > 0)
                    {
                        Thread.Sleep(500);
                        continue;
                    }
                    // The last failure is wrapped with the card path as inner exception.
                    throw new Exception("Failed to download Bingo card from " + cardUrl, ex);
                }
            }
        }

        public async Task<BingoClaimResult> ClaimBingo(BingoCard card)
        {
            // Only cells that are buzzed, answered or free are claimed, and each is copied with
            // just its Id, State, Index and Type. Unlike the buzz methods, this method does not
            // check the registration flag.
            var cells = card.Cells.Where(c => c.State == BingoCell.CellState.buzzed || 
                c.State == BingoCell.CellState.answered || 
                c.Type == BingoCell.CellType.Free).Select(c => new BingoCell
            { 
                Id = c.Id, 
                State = c.State,
                Index = c.Index, 
                Type = c.Type 
            }).ToArray();

            var claim = new BingoClaim { Keypad = KeypadNumber, Cells = cells };
            return await _keypadHub.Invoke<BingoClaimResult>("ClaimBingo", _secretServerToken, claim);
        }

        public async Task PlayJoker(KeypadJoker joker)
        {
            // Sends the joker with the server token and keypad number; no registration check or
            // retry.
            await _keypadHub.Invoke("PlayJoker", _secretServerToken, KeypadNumber, joker);
        }

        /// <summary>
        /// Only a verdict for the current question stops the countdown and reaches the UI.
        /// </summary>
        private void RightAnswer(Guid questionId)
        {
            if (CurrentQuestion?.Identity == questionId)
            {
                Run(() =>
                {
                    StopCountdownTimer();

                    OnRightAnswer?.Invoke();
                });
            }
        }

        /// <summary>
        /// Same matching and countdown stop as RightAnswer.
        /// </summary>
        private void WrongAnswer(Guid questionId)
        {
            if (CurrentQuestion?.Identity == questionId)
            {
                Run(() =>
                {
                    StopCountdownTimer();

                    OnWrongAnswer?.Invoke();
                });
            }
        }

        /// <summary>
        /// The server can rename, renumber or regroup this keypad. Later calls use the new
        /// KeypadNumber.
        /// </summary>
        private void UpdateKeypad(UpdateKeypadRequest updateKeypad)
        {
            Run(() =>
            {
                Nickname = updateKeypad.Name;
                KeypadNumber = updateKeypad.Keypad;
                Group = updateKeypad.Group;

                OnUpdateKeypad?.Invoke(updateKeypad);
            });
        }

        /// <summary>
        /// Runs on the receiving thread without Run. It keeps the local timer in step with the
        /// server without letting the displayed time go up.
        /// </summary>
        private void CountdownTick(CountdownTick tick)
        {
            // do not override points if keypad has selected an answer
            if (SelectedAnswer == null)
            {
                _currentPointsValue = tick.Points;
            }
            // only apply countdown time if it has decreased
            if (tick.TimeLeftSec < _currentCountdownTimeSec)
            {
                // With a local value of 12, a tick reporting 14 leaves it at 12, while a tick
                // reporting 10 moves it to 10.
                _currentCountdownTimeSec = tick.TimeLeftSec;
            }
            // start the timer is not running
            if (tick.TimeLeftSec > 0 && !_timerRunning)
            {
                // Started with no delay, so the first local tick fires immediately after the
                // server's tick.
                StartCountdownTimer();
            }
            // stop timer if time left has drained
            if (tick.TimeLeftSec <= 0 && _timerRunning)
            {
                StopCountdownTimer();
            }
        }

        /// <summary>
        /// Handlers receive true when this keypad is the one that won the lockout.
        /// </summary>
        private void Lockout(Guid questionId, int winnerKeypad)
        {
            if (CurrentQuestion?.Identity == questionId)
            {
                Run(() =>
                {
                    StopCountdownTimer();

                    OnLockout?.Invoke(winnerKeypad == KeypadNumber);
                });
            }
        }

        /// <summary>
        /// The timer restarts from the stored value with no delay.
        /// </summary>
        private void ResumeLockout(Guid questionId, bool release)
        {
            if (CurrentQuestion?.Identity == questionId)
            {
                Run(() =>
                {
                    StartCountdownTimer();

                    OnResumeLockout?.Invoke(release);
                });
            }
        }

        /// <summary>
        /// For the current question, the timer stops and the answer is stored at once, before Run.
        /// A null answer text is turned into an empty string before handlers see it.
        /// </summary>
        private void RevealAnswer(CorrectAnswer answer)
        {
            if (CurrentQuestion != null && answer.Identity == CurrentQuestion.Identity)
            {
                StopCountdownTimer();
                RevealedAnswer = answer;

                Run(() =>
                {
                    _keypadHub.Invoke("Ack", Pin, KeypadNumber, CurrentQuestion.Identity);

                    if (answer.Answer == null)
                    {
                        answer.Answer = string.Empty;
                    }

                    OnRevealAnswer?.Invoke(answer);
                });
            }
            else
            {
                // Reveals for any other question are still acknowledged, with the answer's own
                // identity, but nothing is shown.
                _keypadHub.Invoke("Ack", Pin, KeypadNumber, answer.Identity);
            }
        }

        /// <summary>
        /// Final scores use the intermediate score event with -1 as questions remaining.
        /// </summary>
        private void ShowFinalScores(int rank, int points, int numberOfTeams)
        {
            Run(() =>
            {
                StopCountdownTimer();
                OnShowIntermediateScore?.Invoke(rank, points, numberOfTeams, -1);
            });
        }

        private void ShowIntermediateScore(int rank, int points, int totalPlayers, int questionsRemaining)
        {
            Run(() =>
            {
                StopCountdownTimer();
                OnShowIntermediateScore?.Invoke(rank, points, totalPlayers, questionsRemaining);
            });
        }

        private void HideIntermediateScore()
        {
            Run(() =>
            {
                OnHideIntermediateScore?.Invoke();
            });
        }

        /// <summary>
        /// Declared async void, so errors go to FireOnError rather than to a caller.
        /// </summary>
        private async void RegisteredKeypad(KeypadWelcomePackage package)
        {
            try
            {
                KeypadNumber = package.AssignedKeypad;
                _secretServerToken = package.Token;

                if (package.Branding != null)
                {
                    // A fully transparent button background is replaced with a fixed opaque color
                    // and white text.
                    if (package.Branding.ButtonBackgroundColor.A == 0)
                    {
                        package.Branding.ButtonBackgroundColor = CYTEVIO.DataTypes.UniColor.FromRgba(103, 58, 183, 255);
                        package.Branding.ButtonTextColor = CYTEVIO.DataTypes.UniColor.White;
                    }
                }
                if (package.Branding != null)
                {
                    // A fully transparent scoreboard label color gets the same fixed color.
                    if (package.Branding.ScoreboardLabelTextColor.A == 0)
                    {
                        package.Branding.ScoreboardLabelTextColor = CYTEVIO.DataTypes.UniColor.FromRgba(103, 58, 183, 255);
                    }
                }
                Branding = package.Branding ?? new CYTEVIO.DataTypes.DeviceBranding();
                CurrentQuestion = package.CurrentQuestion;
                HiddenAnswers = package.HiddenAnswers;
                Settings = package.Settings;

                // Images are loaded before the registered flag is set and before OnRegistered
                // fires.
                if (CurrentQuestion != null)
                {
                    await LoadImages(CurrentQuestion);
                }

                // Called even when the package has no current question.
                CheckQuestionIntegrity(CurrentQuestion);

                // Set before any bingo card download, so buzzing already works while the card
                // loads.
                _registered = true;

                // Countdown and points are seeded from the question's full values, but no timer is
                // started here.
                if (CurrentQuestion != null)
                {
                    _currentPointsValue = CurrentQuestion.Points;
                    _currentCountdownTimeSec = CurrentQuestion.CountdownTime;
                }

                // A bingo game in progress is restored. If the download still fails after its
                // retries, the error goes to FireOnError and OnRegistered is not raised, although
                // the registered flag is already true.
                if (!string.IsNullOrEmpty(package.BingoCardUrl))
                {
                    BingoCard = await GetBingoCard(package.BingoCardUrl);
                    BingoPatterns = package.BingoPatterns;
                    BingoPatternIndex = package.BingoPatternIndex;
                }

                OnRegistered?.Invoke();
            }
            catch (Exception ex)
            {
                FireOnError(ex);
            }
        }

        private void SetWinner(Guid questionId, int nKeyPad)
        {
            // not implemented
        }

        /// <summary>
        /// The countdown stops only when the pause is for the current question.
        /// </summary>
        private void PauseQuestion(Guid questionId)
        {
            if (CurrentQuestion?.Identity == questionId)
            {
                Run(() =>
                {
                    StopCountdownTimer();
                    OnPauseQuestion?.Invoke();
                });
            }
        }

        /// <summary>
        /// The event fires first; the timer then resumes from the stored value after one second.
        /// </summary>
        private void ContinueQuestion(Guid questionId)
        {
            if (CurrentQuestion?.Identity == questionId)
            {
                Run(() =>
                {
                    OnContinueQuestion?.Invoke();
                    StartCountdownTimer(1);
                });
            }
        }

        /// <summary>
        /// Repeated EndQuestion messages for the same question stop the timer again but raise the
        /// event only once.
        /// </summary>
        private void EndQuestion(Guid questionId)
        {
            if (CurrentQuestion?.Identity == questionId)
            {
                Run(() =>
                {
                    StopCountdownTimer();
                    if (_endQuestionCalled == false)
                    {
                        OnEndQuestion?.Invoke();
                        _endQuestionCalled = true;
                    }
                });
            }
        }

        /// <summary>
        /// Stored before the event so handlers can read Jingles.
        /// </summary>
        private void SelectJingle(Jingles jingles)
        {
            Run(() =>
            {
                Jingles = jingles;
                OnSelectJingle?.Invoke(jingles);
            });
        }

        private void JingleReserved(ReservedJingle jingle)
        {
            Run(() => { OnJingleReserved?.Invoke(jingle); });
        }

        /// <summary>
        /// Matched on the bonus points' Identity; bonus points for other questions are dropped.
        /// </summary>
        private void ShowBonusPoints(BonusPoints bonuspoints)
        {
            if (CurrentQuestion?.Identity == bonuspoints.Identity)
            {
                Run(() => { OnShowBonusPoints?.Invoke(bonuspoints); });
            }
        }

        /// <summary>
        /// A single character can only yield A to F; KeyFF needs the string overload.
        /// </summary>
        public static KeypadKey KeypadKeyFromString(char key)
        {
            return KeypadKeyFromString(key.ToString());
        }
        
        /// <summary>
        /// Matching ignores case through ToUpper, so "ff" yields KeyFF; any other text throws
        /// ArgumentException.
        /// </summary>
        public static KeypadKey KeypadKeyFromString(string key)
        {
            switch (key.ToUpper())
            {
                case "A":
                    return KeypadKey.KeyA;
                case "B":
                    return KeypadKey.KeyB;
                case "C":
                    return KeypadKey.KeyC;
                case "D":
                    return KeypadKey.KeyD;
                case "E":
                    return KeypadKey.KeyE;
                case "F":
                    return KeypadKey.KeyF;
                case "FF":
                    return KeypadKey.KeyFF;
                default:
                    throw new ArgumentException("Invalid key " + key);
            }
        }

        /// <summary>
        /// Inverse of KeypadKeyFromString for the seven letter keys; KeyUnknown and KeyAll throw.
        /// </summary>
        public static string KeypadKeyToString(KeypadKey key)
        {
            switch (key)
            {
                case KeypadKey.KeyA:
                    return "A";
                case KeypadKey.KeyB:
                    return "B";
                case KeypadKey.KeyC:
                    return "C";
                case KeypadKey.KeyD:
                    return "D";
                case KeypadKey.KeyE:
                    return "E";
                case KeypadKey.KeyF:
                    return "F";
                case KeypadKey.KeyFF:
                    return "FF";
                default:
                    throw new ArgumentException("Invalid key");
            }
        }

        /// <summary>
        /// Any state other than Connected stops the countdown, so no ticks are reported while
        /// disconnected or reconnecting.
        /// </summary>
        protected override void ConnectionStateChanged(ConnectionState newState)
        {
            // stop any countdown
            if (newState != ConnectionState.Connected)
            {
                StopCountdownTimer();
            }

            // if we reconnect, re-join the whole thing
            if (newState == ConnectionState.Connected && _keypadHub != null && KeypadNumber > 0)
            {
                // Run on a background task because the invoke below blocks on Result.
                Task.Run(() =>
                {
                    try
                    {
                        // delay, probably still not ready
                        Thread.Sleep(100);

                        // Returns the identity of the server's current question, or an empty Guid
                        // when none is active.
                        Guid questionId = _keypadHub.Invoke<Guid>("Reregister", Pin, UserId, KeypadNumber, Nickname).Result;
                        if (questionId != Guid.Empty)
                        {
                            // if we receive a question identity and it is different from the last one, 
                            // catch up with the current one
                            if (CurrentQuestion == null || questionId != CurrentQuestion.Identity)
                            {
                                // Not awaited; CatchUpAsync reports its own failures through
                                // FireOnError.
                                CatchUpAsync();
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        FireOnError(exc);
                    }
                });
            }
        }

        /// <summary>
        /// Clears per-session state. SelectedAnswer becomes an empty string rather than null, and
        /// CurrentQuestion, RevealedAnswer and Settings are not touched here.
        /// </summary>
        protected override void AfterConnectionClosed()
        {
            StopCountdownTimer();
            _currentCountdownTimeSec = 0;
            _endQuestionCalled = false;
            SelectedAnswer = string.Empty;
            Jingles = null;
            HiddenAnswers = null;
            ResponseSummary = null;
            Leaderboard = null;
            Promotion = null;
            Branding = null;
            Nickname = null;
            BingoCard = null;
            BingoPatterns = null;
            KeypadNumber = 0;
        }

        /// <summary>
        /// Fetches the server's current question, loads its images, and starts it locally only when
        /// it differs from CurrentQuestion. This covers a question that began while the connection
        /// was down.
        /// </summary>
        private async void CatchUpAsync()
        {
            try
            {
                var summary = await _keypadHub.Invoke<QuestionSummary>("GetCurrentQuestion", _secretServerToken);
                if (summary != null)
                {
                    await LoadImages(summary);

                    // only call begin if we do not have an identical current question
                    if (CurrentQuestion != null && summary.Identity == CurrentQuestion.Identity)
                    {
                        return;
                    }

                    CurrentQuestion = summary;
                    BeginQuestion(summary.Identity); // if we received a question during the pause, show it
                }
            }
            catch (Exception ex)
            {
                FireOnError(ex);
            }
        }

        /// <summary>
        /// Expects CurrentQuestion to be set, since its fields are read directly. Per-question
        /// state is reset before the base class runs.
        /// </summary>
        protected override void BeginQuestion(Guid questionId)
        {
            HiddenAnswers = null;
            SelectedAnswer = null;
            _currentCountdownTimeSec = CurrentQuestion.CountdownTime;
            _currentPointsValue = CurrentQuestion.Points;
            _endQuestionCalled = false;

            if (CurrentQuestion.IsManualStart == false 
                && CurrentQuestion.CountdownTime > 0 
                && CurrentQuestion.IsQuestion)
            {
                // The first tick waits DelayBeforeAnswer plus one second. With DelayBeforeAnswer 3
                // and CountdownTime 20, the first tick reports 20 after 4 seconds. Manual-start
                // questions, non-questions and a zero countdown get no local timer, though a later
                // CountdownTick can start one.
                StartCountdownTimer(CurrentQuestion.DelayBeforeAnswer + 1);
            }

            // The base implementation runs after the countdown has been set up.
            base.BeginQuestion(questionId);
        }



        // Delegates
        public delegate void OnRegisteredHandler();

        /// <summary>
        /// Receives the text the server sent with UnknownPin.
        /// </summary>
        public delegate void OnUnknownPinHandler(string pin);

        public delegate void OnBlacklistedHandler(int secondsToWait);

        public delegate void OnShowIntermediateScoreHandler(int rank, int score, int totalPlayers, int questionsRemaining);

        public delegate void OnUpdateKeypadHandler(UpdateKeypadRequest updateKeypad);

        public delegate void OnRevealAnswerHandler(CorrectAnswer answer);

        public delegate void OnLockoutHandler(bool isWinner);

        public delegate void OnResumeLockoutHandler(bool release);

        /// <summary>
        /// Receives the local seconds left and the points value at each timer tick.
        /// </summary>
        public delegate void OnCountdownTickHandler(int remainingTimeInSec, int remainingPoints);

        public delegate void ShowPromotionHandler(Promotion promotion);

        public delegate void ShowLeaderboardRankHandler(LeaderboardEntry leaderboardEntry);

        public delegate void ShowLeaderboardHandler(Leaderboard leaderboard);

        public delegate void OnShowResponseChartHandler(ResponseSummary responseSummary);

        public delegate void OnHideAnswersHandler(int[] answersToHide);

        public delegate void OnSelectJingleHandler(Jingles jingles);

        public delegate void OnJingleReservedHandler(ReservedJingle jingle);

        public delegate void OnShowBonuspointsHandler(BonusPoints bonuspoints);

        public delegate void AgreeOrDisagreeHandler(AgreeOrDisagreeRequest request);

        /// <summary>
        /// getTicket is true when a ticket is requested; groups is null when none are offered.
        /// </summary>
        public delegate void GetTicketAndGroupHandler(bool getTicket, string[] groups);

        public delegate void TicketInUseHandler(string name, int device);

        public delegate void LoadBingoCardHandler(LoadBingoCardRequest request);

        public delegate void ValidateBingoClaimHandler(BingoClaimResult result);

        /// <summary>
        /// KeyUnknown and KeyAll have no letter mapping, so KeypadKeyToString throws for them.
        /// </summary>
        public enum KeypadKey
        {
            KeyUnknown = 0,
            KeyA = 1,
            KeyB = 2,
            KeyC = 3,
            KeyD = 4,
            KeyE = 5,
            KeyF = 6,
            KeyAll = 7,
            KeyFF = 8
        }
    }
}
