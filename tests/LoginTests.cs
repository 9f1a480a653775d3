using System.IO;
using System.Windows.Forms;
using Xunit;

namespace sellavio.Tests
{
    public class LoginTests : IClassFixture<ConsoleStub>
    {
        private readonly ConsoleStub console;

        public LoginTests(ConsoleStub console)
        {
            this.console = console;
        }

        [Fact]
        public void LogInLoadsGroupsAndWalletsAndSavesTheCredentials()
        {
            using (var form = App.LogIn())
            {
                Assert.Equal("注销", form.Get<Button>("LoginButton").Text);
                Assert.NotEmpty(form.sellavio.Groups);
                Assert.NotEmpty(form.sellavio.Wallets);
                // config.ini keeps the user name as plain text but must not hold the typed
                // password, yet the next start still fills the password box with it.
                var ini = File.ReadAllText("config.ini");
                Assert.Contains("user=demo", ini);
                Assert.DoesNotContain("demo123", ini);
            }
            // The next start reads the saved user and decrypts the saved password.
            using (var form = App.Open())
            {
                Assert.Equal("demo", form.Get<TextBox>("UserTextBox").Text);
                Assert.Equal("demo123", form.Get<TextBox>("PassTextBox").Text);
            }
        }
    }
}
