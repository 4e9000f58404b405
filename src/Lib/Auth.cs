/*
 * Runs the usage-right checks for the program. ProcessAuthAsync asks the server through AuthAsync
 * and returns true only for an unexpired, authorized answer. ProcessAgreeRefundPolicy makes sure
 * the user has accepted the withdrawal policy. Start ties a main form to a timer whose Elapsed
 * handler repeats ProcessAuthAsync; on the first failed check it closes and disposes that form and
 * closes the timer. The timer has no handler until Start runs, so nothing is checked periodically
 * before that call.
 */
using log4net;
using Newtonsoft.Json.Linq;
using System;
using System.Timers;
using WinFormsLibrary;
using static CommonLibrary.Info.Variable.Constant;
using static CommonLibrary.Lib.Common.EnvironmentLib;
using static CommonLibrary.Lib.Common.ServerApi;

namespace WinFormsLibrary.Lib
{
    public static class Auth
    {
        /// <summary>
        /// The form the timer handler closes after a failed check. It is null until Start runs,
        /// hence the null-conditional calls.
        /// </summary>
        private static System.Windows.Forms.Form _mainForm;
        /// <summary>
        /// Each call replaces the timer with a new one, and bIsEnabled false leaves it created but
        /// stopped. 300000 ms is five minutes, so the first periodic check comes five minutes after
        /// Start, not at once.
        /// </summary>
        public static void Start(System.Windows.Forms.Form mainForm, bool bIsEnabled = true)
        {
            _mainForm = mainForm;
            _authTimer = new System.Timers.Timer();
            _authTimer.Elapsed += ProcessAuthTimerAsync;
            _authTimer.Enabled = bIsEnabled;
            _authTimer.Interval = 300000;
        }
        private static System.Timers.Timer _authTimer = new System.Timers.Timer();
        private static int mRetryNum = 0;
        private readonly static ILog LOGGER = LogManager.GetLogger(typeof(Auth));
        /// <summary>
        /// Elapsed runs on a thread-pool thread because no SynchronizingObject is set, so the form
        /// is touched only through Invoke, which runs the close and dispose on its UI thread. A
        /// passing check does nothing, and a single failure ends the form.
        /// </summary>
        private async static void ProcessAuthTimerAsync(object? sender, ElapsedEventArgs e)
        {
            if (!await ProcessAuthAsync())
            {
                LOGGER.Debug("인증 실패 at " + CallerMemberName(nameof(ProcessAuthTimerAsync)));
                _mainForm?.Invoke(() =>
                {
                    _mainForm?.Close();
                    _mainForm?.Dispose();
                });
                // Closing the timer stops further checks once the form is gone.
                _authTimer.Close();
                LOGGER.Debug("_mainForm?.Close() at " + CallerMemberName(nameof(ProcessAuthTimerAsync)));
                return;
            }
        }

        /// <summary>
        /// Returns true at once when isAgree is true. A missing or null isAgree converts to a null
        /// bool? and leads to the prompt, as false does. After Yes, true comes back only when the
        /// update reports isSuccessful true. A refusal, a failed request or a refused update all
        /// show a message and return false.
        /// </summary>
        public async static Task<bool> ProcessAgreeRefundPolicy(JObject data)
        {
            if ((bool?)data["isAgree"] != true)
            {
                DialogResult dialogResult = MessageBox.Show("소트트웨어 상품은 서비스 개시 또는 다운로드 이후 청약철회가 불가능합니다. 동의하시겠습니까?", "동의", MessageBoxButtons.YesNo);
                if (dialogResult == DialogResult.Yes)
                {
                    Tuple<bool, JObject> persentenceRes = await UpdateIsAgreeRefundPolicyAsync();
                    if (persentenceRes.Item1)
                    {
                        JObject resJson = persentenceRes.Item2;
                        if ((bool?)resJson["isSuccessful"] == true)
                        {
                            MessageBox.Show("'" + DateTime.Now.ToString("yyyy년 MM월 dd일 HH시 mm분 ss초") + "'에 청약철회 방침에 동의하셨습니다.");
                            return true;
                        }
                        else
                        {
                            // Falls back to the text "reason is null" when the response has no
                            // reason.
                            string msg = (resJson["reason"] == null ? "reason is null" : resJson["reason"].ToString()) + " at " + CallerMemberName(nameof(ProcessAgreeRefundPolicy));
                            LOGGER.Error(msg);
                            MessageBox.Show(msg);
                        }
                    }
                    else
                    {
                        string msg = nameof(UpdateIsAgreeRefundPolicyAsync) + " is failed at " + CallerMemberName(nameof(ProcessAgreeRefundPolicy));
                        LOGGER.Error(msg);
                        MessageBox.Show(msg);
                    }
                }
                else
                {
                    MessageBox.Show("동의하지 않으셨습니다.");
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Walks the response as a decision tree. True needs Item1 true, isSuccessful true,
        /// isExpiry exactly false and isAuth true; every other path shows or logs a message and
        /// ends in false.
        /// </summary>
        public async static Task<bool> ProcessAuthAsync()
        {
            Tuple<bool, JObject> authRes = await AuthAsync();
            if (authRes.Item1)
            {
                JObject authJson = authRes.Item2;
                if ((bool?)authJson["isSuccessful"] == true)
                {
                    string? reason = authJson["reason"]?.ToString();
                    // Only an explicit false counts as unexpired, so a missing or null isExpiry
                    // takes the expiry branch.
                    if ((bool?)authJson["isExpiry"] == false)
                    {
                        if ((bool?)authJson["isAuth"] == true)
                        {
                            return true;
                        }
                        else
                        {
                            string msg = "인증에 실패하였습니다. 다른 PC에서 돌리고 있다면 모두 종료해주신 후에 다시 실행해주세요.";
                            HandleFatalError(true, 8264, msg);
                        }
                    }
                    else
                    {
                        // The purchase dialog does not change the result: even after a completed
                        // Payment this call returns false, and the caller needs a new check to
                        // proceed.
                        MessageBox.Show(reason + ", 기한이 만료되었습니다.");
                        DialogResult dialogResult = MessageBox.Show("사용권을 구매하시겠습니까?", "구매", MessageBoxButtons.YesNo);
                        if (dialogResult == DialogResult.Yes)
                        {
                            Payment paymentForm = new Payment();
                            if (paymentForm.ShowDialog() != DialogResult.OK)
                            {
                                MessageBox.Show("구매가 취소되었습니다");
                            }
                        }
                    }
                }
                else
                {
                    string? reason = authJson["reason"]?.ToString();
                    // Logs the whole response when reason is missing, so the failure can still be
                    // traced.
                    string msg = (authJson["reason"] == null ? $"authJson.reason is null, {authJson}" : reason) + " at " + CallerMemberName(nameof(ProcessAuthAsync));
                    LOGGER.Error(msg);
                    MessageBox.Show(msg);
                }
            }
            else
            {
                // Item2 of the failed request goes into the message as it stands.
                string msg = $"authRes is failed, {authRes.Item2} at {CallerMemberName(nameof(ProcessAuthAsync))}";
                LOGGER.Fatal(msg);
                MessageBox.Show(msg);
            }
            return false;
        }
    }
}
