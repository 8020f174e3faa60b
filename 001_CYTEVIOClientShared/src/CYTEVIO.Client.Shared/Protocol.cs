/*
 * Base for a SignalR client of the quiz server: a derived class calls ConnectInternal to build the
 * HubConnection and hub proxy, and this class then follows the connection's state, restarts it two
 * seconds after an unplanned disconnect, and forwards SignalR callbacks to its own events.
 * Callbacks run inside try/catch so exceptions from event handlers go to OnError instead of back
 * into SignalR. Showing a question is a two-step handshake: LoadQuestion downloads pictures, and a
 * BeginQuestion arriving during the download is held back through _isLoading and _wasLoading and
 * raised once loading ends. Close sets _shuttingDown first, which stops reconnects and detaches
 * handlers, then calls AfterConnectionClosed.
 */
using CYTEVIO.Client.Shared.Exceptions;
using CYTEVIO.DataTypes;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Timers;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Http;
using Microsoft.AspNet.SignalR.Client.Transports;

namespace CYTEVIO.Client.Shared
{
    public abstract class Protocol : IDisposable
    {
        #region Constructors

        protected Protocol()
        {
        }

        #endregion Constructors

        #region Events

        public delegate void DefaultHandler();

        public delegate void OnBeginQuestionHandler(QuestionSummary questionSummary);

        public delegate void OnCloseHandler();

        public delegate void OnConnectionStateChangedHandler(ConnectionState oldState, ConnectionState newState);

        public delegate void OnErrorHandler(Exception error);

        public delegate void OnLoadQuestionHandler(QuestionSummary questionSummary);

        public delegate void OnMessageHandler(TextMessage message);

        public delegate void OnRequestSoundHandler(CYTEVIO.DataTypes.SoundRequest request);

        public event OnConnectionStateChangedHandler OnConnectionStateChanged;

        public event OnErrorHandler OnError;

        public event OnCloseHandler OnClose;

        public event DefaultHandler OnSlowConnection;

        public event OnLoadQuestionHandler OnBeginLoadQuestion;

        public event OnBeginQuestionHandler OnBeginQuestion;

        public event OnMessageHandler OnShowMessage;

        public event DefaultHandler OnConnectionClosed;

        public event OnRequestSoundHandler OnRequestSound;

        #endregion Events

        #region Properties

        public bool IsRegistered => _registered;

        /// <summary>
        /// Casts are by number, so Connecting to Disconnected must keep the values 0 to 3 to line
        /// up with the SignalR client's states; with no connection, as after Close, this reports
        /// Disconnected.
        /// </summary>
        public ConnectionState State
        {
            get
            {
                if (_connection != null)
                {
                    return (ConnectionState)_connection.State;
                }
                return ConnectionState.Disconnected;
            }
        }

        public string Pin { get; set; }

        public QuestionSummary CurrentQuestion { get; protected set; }

        public bool IsWifi
        {
            get
            {
                return (Pin == "00000");
            }
        }
        /// <summary>
        /// When true, QuizPlayerClose raises OnClose and clears registration but leaves the
        /// connection running.
        /// </summary>
        public bool KeepConnectionOpenWhenQuizplayerEnds { get; set; }

        public Guid UserId { get; set; }

        public string Ticket { get; set; }

        public string Group { get; set; }

        /// <summary>
        /// Base for the hub connection and for picture downloads; paths are appended after a "/",
        /// so a trailing slash here would give a double slash in each picture address.
        /// </summary>
        public string Url { get; set; } = "https://www.quizserver.example";
        #endregion Properties

        #region Methods

        /// <summary>
        /// imageUrl is relative to Url; an HttpClient is created and disposed for this single
        /// request.
        /// </summary>
        public async Task<byte[]> LoadImageData(string imageUrl)
        {
            using (var client = new HttpClient())
            {
                var uri = Url + "/" + imageUrl;

                return await LoadData(client, uri);
            }
        }

        public static async Task<byte[]> LoadData(string uri)
        {
            using (var client = new HttpClient())
            {
                return await LoadData(client, uri);
            }
        }

        /// <summary>
        /// EnsureSuccessStatusCode throws HttpRequestException for any non-success status, so
        /// callers only get the body of a successful response.
        /// </summary>
        public static async Task<byte[]> LoadData(HttpClient client, string uri)
        {
            using (var response = await client.GetAsync(uri))
            {
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsByteArrayAsync();
            }
        }

        /// <summary>
        /// Runs the action synchronously and reports any exception through OnError instead of
        /// letting it reach the caller.
        /// </summary>
        public void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception exc)
            {
                FireOnError(exc);
            }
        }

        public void UnregisterAndClose()
        {
            Close();
        }

        /// <summary>
        /// OnClose handlers run before the connection is closed; if one throws, the close and the
        /// registration reset are skipped and the exception goes to OnError.
        /// </summary>
        protected void QuizPlayerClose()
        {
            try
            {
                OnClose?.Invoke();
                if (!KeepConnectionOpenWhenQuizplayerEnds)
                {
                    Close();
                }
                _registered = false;
            }
            catch (Exception exc)
            {
                FireOnError(exc);
            }
        }

        protected void FireOnError(Exception exc)
        {
            OnError?.Invoke(exc);
        }

        /// <summary>
        /// Needs _keypadHub from ConnectInternal and a started connection; a false answer from
        /// IsCompatible stops the connection and throws IncompatibleProtocolException to the
        /// awaiting caller.
        /// </summary>
        protected async Task CheckProtocolVersion()
        {
            var result = await _keypadHub.Invoke<bool>("IsCompatible", ProtocolVersion);
            if (!result)
            {
                _connection.Stop();
                throw new IncompatibleProtocolException();
            }
        }

        protected void ConnectInternal(string hubName)
        {
            // Clearing the flag re-enables automatic reconnects after an earlier Close.
            _shuttingDown = false;

            // Suppresses automatic reconnect until the first Connected state, so a failed initial
            // start does not loop into retries.
            _connecting = true;
            _connection = new HubConnection(Url);
            _connection.TransportConnectTimeout = TimeSpan.FromSeconds(10);

            // Each handler is removed before being added so it is attached only once; the
            // connection is not started here.
            _connection.Error -= HubConnection_Error;
            _connection.Error += HubConnection_Error;


            _connection.ConnectionSlow -= _connection_ConnectionSlow;
            _connection.Closed -= _connection_Closed;
            _connection.StateChanged -= _connection_StateChanged;

            _connection.ConnectionSlow += _connection_ConnectionSlow;
            _connection.Closed += _connection_Closed;
            _connection.StateChanged += _connection_StateChanged;

            _keypadHub = _connection.CreateHubProxy(hubName);
        }

        private void _connection_StateChanged(StateChange state)
        {
            // The 2000 ms delay runs EnsureConnection on a continuation whose own try/catch
            // reports start failures; the catch below only covers scheduling.
            if (state.NewState == Microsoft.AspNet.SignalR.Client.ConnectionState.Disconnected)
            {
                // Ensure connection will be retried
                // So an errors in here are not relevant.
                if (!_shuttingDown && !_connecting)
                {
                    try
                    {
                        Task.Delay(2000).ContinueWith((t) => EnsureConnection());
                    }
                    catch
                    {

                    }
                }
            }
            if (state.NewState == Microsoft.AspNet.SignalR.Client.ConnectionState.Connected)
            {
                _connecting = false;
            }
            // The virtual hook runs before the public event, so derived classes see the new state
            // first.
            ConnectionStateChanged((ConnectionState)state.NewState);
            try
            {
                OnConnectionStateChanged?.Invoke((ConnectionState)state.OldState, (ConnectionState)state.NewState);
            }
            catch (Exception exc)
            {
                FireOnError(exc);
            }
        }

        protected virtual void ConnectionStateChanged(ConnectionState newState)
        {
        }

        private void EnsureConnection()
        {
            if (_connection != null)
            {
                try
                {
                    // The lock makes concurrent reconnect attempts run one at a time; a later one
                    // finds the state no longer Disconnected and does nothing.
                    lock (_reconnectGuard)
                    {
                        if (_connection.State == Microsoft.AspNet.SignalR.Client.ConnectionState.Disconnected)
                        {
                            // With _isUwp set the connection is forced onto long polling; Wait
                            // blocks the continuation thread until Start completes or fails.
                            if (_isUwp == true)
                            {
                                _connection.Start(new LongPollingTransport()).Wait();
                            }
                            else
                            {
                                _connection.Start().Wait();
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    FireOnError(exc);

                }
            }
        }

        private void _connection_Closed()
        {
            try
            {
                // Handlers are detached only on a planned shutdown; after an unplanned close they
                // stay attached so the state handler can schedule a restart.
                if (_connection != null && _shuttingDown)
                {
                    _connection.Error -= HubConnection_Error;
                    _connection.ConnectionSlow -= _connection_ConnectionSlow;
                    _connection.Closed -= _connection_Closed;
                    _connection.StateChanged -= _connection_StateChanged;
                }
                OnConnectionClosed?.Invoke();
            }
            catch (Exception exc)
            {
                FireOnError(exc);
            }
        }

        private void _connection_ConnectionSlow()
        {
            try
            {
                OnSlowConnection?.Invoke();
            }
            catch (Exception exc)
            {
                FireOnError(exc);
            }
        }

        /// <summary>
        /// Exceptions thrown by OnError handlers are swallowed here, since passing them to
        /// FireOnError would call the same handlers again.
        /// </summary>
        private void HubConnection_Error(Exception error)
        {
            try
            {
                OnError?.Invoke(error);
            }
            catch
            {
            }
        }
        abstract protected void AfterConnectionClosed();

        protected void ShowMessage(TextMessage message)
        {
            try
            {
                // Messages with null or empty text are dropped; a null message throws inside the
                // try and is reported through OnError.
                if (!string.IsNullOrEmpty(message.Message))
                    OnShowMessage?.Invoke(message);
            }
            catch (Exception exc)
            {
                FireOnError(exc);
            }
        }

        /// <summary>
        /// async void, so callers cannot await it and failures surface only through OnError. Trace:
        /// LoadQuestion(q) sets _isLoading, a BeginQuestion during the download only sets
        /// _wasLoading, and once pictures are in and _isLoading is cleared, OnBeginQuestion fires
        /// with q; a BeginQuestion after that point raises the event itself.
        /// </summary>
        protected async void LoadQuestion(QuestionSummary questionSummary)
        {
            try
            {
                CurrentQuestion = questionSummary;
                FireOnBeginLoadQuestion(questionSummary);
                _isLoading = true;
                _wasLoading = false;

                await LoadImages(questionSummary);

                CheckQuestionIntegrity(questionSummary);

                LoadQuestionDone(questionSummary);
                // Clearing _isLoading under the lock BeginQuestion also takes means exactly one
                // side raises OnBeginQuestion: either BeginQuestion saw loading running and set
                // _wasLoading, or it saw it finished and fired itself.
                lock (_loadingGuard)
                {
                    _isLoading = false;
                }
                if (_wasLoading == true)
                {
                    OnBeginQuestion?.Invoke(CurrentQuestion);
                }
            }
            catch (Exception exc)
            {
                FireOnError(exc);
            }
            finally
            {
                // Resetting both flags here also covers a failed load, so a later BeginQuestion is
                // no longer held back.
                _isLoading = false;
                _wasLoading = false;
            }
        }

        protected void FireOnBeginLoadQuestion(QuestionSummary summary)
        {
            OnBeginLoadQuestion?.Invoke(summary);
        }

        protected void FireOnRequestSound(CYTEVIO.DataTypes.SoundRequest request)
        {
            OnRequestSound?.Invoke(request);
        }

        /// <summary>
        /// Raises OnBeginQuestion with CurrentQuestion, the summary from the latest LoadQuestion,
        /// or defers it while that load is still running.
        /// </summary>
        protected virtual void BeginQuestion(Guid questionId)
        {
            try
            {
                lock (_loadingGuard)
                {
                    if (_isLoading == true)
                    {
                        _wasLoading = true;
                    }
                    else
                    {
                        OnBeginQuestion?.Invoke(CurrentQuestion);
                    }
                }
            }
            catch (Exception exc)
            {
                FireOnError(exc);
            }
        }

        protected void CheckQuestionIntegrity(QuestionSummary question)
        {
            if (question == null)
            {
                return;
            }

            // If we don't have pictures and an effect its impossible to visualize it
            if (question.Effect != QuestionSummary.EffectEnum.None && question.HasPictures == false)
            {
                question.Effect = QuestionSummary.EffectEnum.None;
            }
        }

        protected async Task LoadImages(QuestionSummary questionSummary)
        {
            if ((questionSummary != null) && (questionSummary.PictureUrls != null) && (questionSummary.PictureUrls.Length > 0))
            {
                var images = new List<byte[]>();

                // One HttpClient is shared for all pictures of the question.
                using (var client = new HttpClient())
                {
                    foreach (var item in questionSummary.PictureUrls)
                    {
                        try
                        {
                            var uri = Url + "/" + item;

                            var data = await LoadData(client, uri);
                            images.Add(data);
                        }
                        catch (Exception exc)
                        {
                            // A failed picture is reported and skipped, so Pictures can be shorter
                            // than PictureUrls and later pictures move down an index: three URLs
                            // with the second failing give two pictures.
                            FireOnError(exc);
                        }
                    }
                }

                // Pictures is only replaced when there is at least one URL; otherwise the summary
                // keeps what it had.
                questionSummary.Pictures = images.ToArray();
            }
        }

        protected virtual void LoadQuestionDone(QuestionSummary questionSummary)
        {
        }

        public void Close()
        {
            // Set before stopping so the resulting Disconnected state schedules no reconnect and
            // the Closed handler detaches the handlers.
            _shuttingDown = true;
            if (_connection != null)
            {
                // new TimeSpan(1000L) is 1000 ticks of 100 ns, i.e. 0.1 ms; any exception from
                // Stop is ignored so AfterConnectionClosed still runs.
                try
                {
                    // Give it a very short moment to stop gracefully
                    if (_connection.State != Microsoft.AspNet.SignalR.Client.ConnectionState.Disconnected)
                        _connection.Stop(new TimeSpan(1000L));
                }
                catch
                {
                }
                AfterConnectionClosed();
                // AfterConnectionClosed runs only when a connection existed; nulling it makes a
                // second Close, or Dispose after Close, only set the flag.
                _connection = null;
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Close();
        }

        #endregion IDisposable Members
        #endregion Methods

        #region Nested Types

        public enum ConnectionState : int
        {
            Connecting = 0,
            Connected = 1,
            Reconnecting = 2,
            Disconnected = 3,
            Error = 4,
        }
        #endregion Nested Types

        /// <summary>
        /// _reconnectGuard serializes EnsureConnection; _loadingGuard pairs the end of LoadQuestion
        /// with BeginQuestion.
        /// </summary>
        private object _reconnectGuard = new object();
        private object _loadingGuard = new object();
        protected HubConnection _connection;
        protected IHubProxy _keypadHub;
        /// <summary>
        /// Exposed by IsRegistered and cleared in QuizPlayerClose.
        /// </summary>
        protected bool _registered;
        private bool _shuttingDown;
        private bool _connecting;

        protected bool _isUwp;

        protected string _secretServerToken;

        /// <summary>
        /// The version of the protocol that is used to identify incompatibilities between versions
        /// </summary>
        public const int ProtocolVersion = 21;
        /// <summary>
        /// _isLoading is true while LoadQuestion downloads; _wasLoading records a BeginQuestion
        /// that arrived meanwhile.
        /// </summary>
        private bool _isLoading;
        private bool _wasLoading;
    }
}
