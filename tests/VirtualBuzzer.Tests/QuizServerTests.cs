/*
 * Integration tests that run a real QuizServer and talk to it through the shared KeypadProtocol
 * client, checking registration, question delivery, buzzes, reconnection and the replies the
 * server logs. xUnit builds a new instance per test, so each test gets its own server on port 0
 * (the system picks a free port), a temp branding file and one keypad aimed at the server's Url.
 * Dispose closes the keypad before disposing the server and deleting the branding file. Events are
 * bridged to awaitable TaskCompletionSources bounded by Wait.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using CYTEVIO.Client.Shared;
using CYTEVIO.DataTypes;
using VirtualBuzzer.Stubs;
using Xunit;
using static CYTEVIO.Client.Shared.KeypadProtocol;

namespace VirtualBuzzer.Tests
{
    public class QuizServerTests : IDisposable
    {
        /// <summary>
        /// Bounds every await on an event, so a missing event fails the test after 10 s instead of
        /// hanging it.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        private readonly string _branding = Path.GetTempFileName();
        private readonly QuizServer _server;
        private readonly Keypad _keypad = new Keypad();
        private readonly Guid _questionId = Guid.NewGuid();

        // A keypad whose connection can be made to drop.
        private class Keypad : KeypadProtocol
        {
            public void Drop() => _connection.Stop();
        }

        public QuizServerTests()
        {
            File.WriteAllText(_branding, "{\"Enabled\":true,\"WelcomeImageUrl\":\"welcome.png\"}");
            _server = new QuizServer(new QuizServerOptions { Port = 0, Branding = _branding, Announce = null });
            _server.Start();
            _keypad.Url = _server.Url;
        }

        public void Dispose()
        {
            _keypad.Close();
            _server.Dispose();
            File.Delete(_branding);
        }

        private async Task Register()
        {
            // Continuations run asynchronously, so the awaiting test does not continue inside the
            // protocol's event callback.
            var registered = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            // The handler is added before connecting, so a fast registration is not missed.
            _keypad.OnRegistered += () => registered.TrySetResult();
            await _keypad.ConnectAndRegisterKeypad("12345", Guid.NewGuid(), "Ann", null, null);
            await registered.Task.WaitAsync(Wait);
        }

        [Fact]
        public async Task Q3_keypad_registers_and_gets_number_branding_and_current_question()
        {
            // The question is loaded before the keypad registers, so registration must hand it
            // over as CurrentQuestion.
            _server.Command($"send LoadQuestion {{\"id\":\"{_questionId}\",\"qt\":\"Capital of France?\"}}");
            await Register();
            // The first keypad registered on a fresh server is number 1.
            Assert.Equal(1, _keypad.KeypadNumber);
            Assert.Equal("welcome.png", _keypad.Branding.WelcomeImageUrl);
            Assert.Equal(_questionId, _keypad.CurrentQuestion.Identity);
        }

        [Fact]
        public async Task Q3_wrong_pin_raises_OnUnknownPin()
        {
            var unknown = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            _keypad.OnUnknownPin += pin => unknown.TrySetResult(pin);
            await _keypad.ConnectAndRegisterKeypad("99999", Guid.NewGuid(), "Ann", null, null);
            Assert.Equal("99999", await unknown.Task.WaitAsync(Wait));
        }

        [Fact]
        public async Task Q3_question_begins_and_buzz_arrives()
        {
            await Register();
            var begun = new TaskCompletionSource<QuestionSummary>(TaskCreationOptions.RunContinuationsAsynchronously);
            _keypad.OnBeginQuestion += question => begun.TrySetResult(question);
            _server.Command($"send LoadQuestion {{\"id\":\"{_questionId}\",\"qt\":\"Capital of France?\",\"a\":[\"Rome\",\"Paris\"]}}");
            _server.Command($"send BeginQuestion \"{_questionId}\"");
            Assert.Equal("Capital of France?", (await begun.Task.WaitAsync(Wait)).QuestionText);
            await _keypad.Buzz(KeypadKey.KeyB);
            _server.WaitFor("<- Buzz 1 B");
        }

        [Fact]
        public async Task Q3_a_dropped_connection_is_started_again_and_registers_again()
        {
            await Register();
            _keypad.Drop();
            // The server logs a second registration with the same pin after the drop, and by then
            // the client is connected again.
            _server.WaitFor("<- Reregister 12345");
            Assert.Equal(Protocol.ConnectionState.Connected, _keypad.State);
        }

        [Fact]
        public async Task Q3_text_agreement_and_jingle_arrive_with_their_arguments()
        {
            await Register();
            var jingles = new TaskCompletionSource<Jingles>(TaskCreationOptions.RunContinuationsAsynchronously);
            _keypad.OnSelectJingle += j => jingles.TrySetResult(j);
            // Loads a current question, whose id then appears in the AgreeOrDisagree log line.
            _server.Command($"send LoadQuestion {{\"id\":\"{_questionId}\"}}");
            _server.Command("send SelectJingle {\"n\":[{\"t\":1,\"p\":\"Fun\",\"n\":\"Fun\",\"c\":[{\"t\":0,\"p\":\"Fun/horn.mp3\",\"n\":\"horn.mp3\"}]}]}");
            // The jingle list must have arrived before one is chosen from it; SelectJingle here
            // returns true.
            await jingles.Task.WaitAsync(Wait);
            await _keypad.BuzzWithText("CAB");
            await _keypad.AgreeOrDisagree(true);
            Assert.True(await _keypad.SelectJingle("Fun/horn.mp3"));
            _server.WaitFor("<- BuzzWithText 1 CAB");
            _server.WaitFor($"<- AgreeOrDisagree 1 {_questionId} true");
            _server.WaitFor("<- SelectJingle 1 Fun/horn.mp3");
        }
    }
}
