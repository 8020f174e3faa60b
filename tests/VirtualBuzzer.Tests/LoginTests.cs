using Xunit;

namespace VirtualBuzzer.Tests
{
    public class LoginTests
    {
        [Fact]
        public void L1_start_shows_the_login_screen_and_checks_for_an_update()
        {
            using var app = new AppSession();
            var screen = app.WaitScreen("EditText_Playername EditText", "ButtonPin Button", "ButtonWifi Button", "nav_settings", "store: no update available");
            Assert.DoesNotContain("E/AndroidRuntime", screen);
        }

        [Fact]
        public void L3_join_by_pin_opens_the_game_screen()
        {
            using var app = new AppSession();
            var screen = app.JoinByPin("Bob");
            app.Server.WaitFor("<- Register");
            app.WaitScreen("\"1\"", "Bob");
        }
    }
}
