/*
 * Checks that an account saved as XML in the settings is read back by TrowlLoad with its username
 * and private token secret unchanged. The test runs on the shared UI thread and resets the
 * settings before and after.
 */
using System.Linq;
using Trowl.Properties;
using Xunit;

namespace Trowl.Tests
{
    public class AccountTests
    {
        [Fact]
        public void SavedAccount_IsReadBackWithItsTokenSecret_WhenTheProgramStarts()
        {
            Gui.Run(() =>
            {
                Settings.Default.Reset();
                // The ampersand in the secret tests that the value survives being written into the
                // account XML and parsed back.
                TwitterConnection connection = new TwitterConnection { Token = "1-token", TokenSecret = "s3cret&more" };
                TrowlTwitterAccount account = new TrowlTwitterAccount(connection, "alice", 1, "http://pbs.twimg.com/a_normal.png");
                Settings.Default.account_data = "<accounts>" + account.GenerateXml() + "</accounts>";

                using (TrowlLoad load = new TrowlLoad())
                {
                    TrowlTwitterAccount read = TrowlLoad.TwitterAccountList.Single();
                    Assert.Equal("alice", read.Username);
                    Assert.Equal("s3cret&more", Gui.Private<string>(read, "TokenSecret"));
                }
                Settings.Default.Reset();
            });
        }
    }
}
