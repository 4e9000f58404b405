using CommonLibrary.Lib.Common;
using Newtonsoft.Json.Linq;
using System.Reflection;
using WinFormsLibrary;
using WinFormsLibrary.Lib;
using Xunit;

namespace Tests
{
    public class AuthTests
    {
        [Fact]
        public void LoginFormTellsAnEmptyFieldThenLogsInAndAwaitsTheAction()
        {
            int loginsBefore = Helper.SERVER.Requests.Count(r => r == "login");
            // Stays -1 unless the Shown handler runs.
            int loginsAfterEmpty = -1;
            JObject answer = Helper.OnUi(async () =>
            {
                JObject data = null;
                LoginForm form = new LoginForm(true, "example", false, async json => data = json);
                form.Shown += (s, e) =>
                {
                    Button loginButton = form.Controls.OfType<Button>().First();
                    Helper.Press("OK");
                    // Both fields are still empty, so this click must send no login; the count
                    // taken next checks that.
                    loginButton.PerformClick();
                    loginsAfterEmpty = Helper.SERVER.Requests.Count(r => r == "login");
                    TextBox[] textBoxes = form.Controls.OfType<TextBox>().ToArray();
                    textBoxes[0].Text = "login-user";
                    textBoxes[1].Text = "password";
                    // The TextBoxes come in the order they were added: ID first, then password.
                    loginButton.PerformClick();
                };
                form.ShowDialog();
                return data;
            });
            Assert.Equal(loginsBefore, loginsAfterEmpty);
            Assert.True((bool)answer["isSuccessful"]);
            Assert.False((bool)answer["isAgree"]);
        }

        [Fact]
        public void LicenceCheckRefusesAndThePurchaseEndsUnpaid()
        {
            bool isAuth = Helper.OnUi(async () =>
            {
                await ServerApi.LoginAsync("example", "buyer", "password");
                Helper.Press("OK", "Yes", "구매", "OK", "OK");
                return await Auth.ProcessAuthAsync();
            });
            Assert.False(isAuth);
            Assert.Contains("payment", Helper.SERVER.Requests);
        }

        [Fact]
        public void PaymentIsOkOnlyWhenTheServerSaysPaid()
        {
            Helper.SERVER.SetPaid("paid-user");
            DialogResult result = Helper.OnUi(async () =>
            {
                await ServerApi.LoginAsync("example", "paid-user", "password");
                Helper.Press("구매");
                return new Payment().ShowDialog();
            });
            Assert.Equal(DialogResult.OK, result);
        }

        [Fact]
        public void RefundPolicyAgreementIsRecordedAndSkippedOnceAgreed()
        {
            bool[] results = Helper.OnUi(async () =>
            {
                JObject first = (await ServerApi.LoginAsync("example", "agree-user", "password")).Item2;
                Helper.Press("Yes", "OK");
                bool agreed = await Auth.ProcessAgreeRefundPolicy(first);
                JObject second = (await ServerApi.LoginAsync("example", "agree-user", "password")).Item2;
                // Counted before the second call, so equality at the end means the already-agreed
                // login sent no agree request.
                int agreeRequests = Helper.SERVER.Requests.Count(r => r == "agree");
                bool skipped = await Auth.ProcessAgreeRefundPolicy(second);
                return new[] { (bool)first["isAgree"], agreed, (bool)second["isAgree"], skipped, agreeRequests == Helper.SERVER.Requests.Count(r => r == "agree") };
            });
            // Expected: the new user has not agreed, agreeing succeeds, the next login reports it,
            // the check is then skipped, and no extra request is sent.
            Assert.Equal(new[] { false, true, true, true, true }, results);
        }

        [Fact]
        public void DisabledTimerStaysOffAndItsCheckClosesTheMainWindowWhenRefused()
        {
            bool[] results = Helper.OnUi(async () =>
            {
                Form mainForm = new Form();
                mainForm.Show();
                Auth.Start(mainForm, false);
                // Read by reflection because the timer field is private; with false passed to
                // Start it must not be enabled.
                System.Timers.Timer timer = (System.Timers.Timer)typeof(Auth).GetField("_authTimer", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                bool isEnabled = timer.Enabled;
                await ServerApi.LoginAsync("example", "timer-user", "password");
                Helper.Press("OK", "No");
                typeof(Auth).GetMethod("ProcessAuthTimerAsync", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { null, null });
                // Polls up to 100 times at 200 ms, about 20 seconds, for the window to be
                // disposed.
                for (int i = 0; i < 100 && !mainForm.IsDisposed; i++)
                {
                    await Task.Delay(200);
                }
                return new[] { isEnabled, mainForm.IsDisposed };
            });
            Assert.Equal(new[] { false, true }, results);
        }
    }
}
