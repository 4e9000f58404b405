/*
 * A sign-in window that sends the typed ID and password through ServerApi and, on success, awaits
 * the caller's action with the server's reply before it closes itself. Any close that does not
 * come through that path ends the whole process, so the window cannot be dismissed to skip signing
 * in. With immediatelyGoNext the action runs as soon as the window appears, with an empty JSON
 * object instead of a login reply.
 */
using Newtonsoft.Json.Linq;
using WinFormsLibrary.Lib;
using static CommonLibrary.Lib.Common.EnvironmentLib;
using static CommonLibrary.Lib.Common.ServerApi;

namespace WinFormsLibrary
{
    /// <summary>
    /// 로그인 창. 로그인에 성공하면 loginSuccessAction을 기다린 뒤 스스로 닫힌다. 사용자가 닫으면 프로그램을 끝낸다.
    /// </summary>
    public class LoginForm : MaterialSkin.Controls.MaterialForm
    {
        private readonly TextBox _idTextBox = new TextBox { Location = new Point(100, 20), Width = 180 };
        private readonly TextBox _passwordTextBox = new TextBox { Location = new Point(100, 55), Width = 180, UseSystemPasswordChar = true };
        private readonly Button _loginButton = new Button { Text = "로그인", Location = new Point(100, 90), Width = 180 };
        /// <summary>
        /// Awaited before the window closes, so the window stays open while the action runs.
        /// </summary>
        private readonly Func<JObject, Task> _loginSuccessAction;
        /// <summary>
        /// Set only in GoNextAsync, just before Close, so FormClosing can tell a finished login
        /// from the user closing the window.
        /// </summary>
        private bool _isDone = false;

        public LoginForm(bool isSameMainVersion, string type, bool immediatelyGoNext, Func<JObject, Task> loginSuccessAction)
        {
            _loginSuccessAction = loginSuccessAction;
            Text = "로그인";
            ClientSize = new Size(320, 160);
            StartPosition = FormStartPosition.CenterScreen;
            Label idLabel = new Label { Text = "아이디", AutoSize = true };
            Label passwordLabel = new Label { Text = "비밀번호", AutoSize = true };
            Controls.AddRange(new Control[] { _idTextBox, _passwordTextBox, _loginButton, idLabel, passwordLabel });
            // Computed after the controls are added, from each label's text box.
            idLabel.Location = idLabel.CalLabelPosForTextEdit(_idTextBox);
            passwordLabel.Location = passwordLabel.CalLabelPosForTextEdit(_passwordTextBox);
            // Only a notice; login still works when the version differs.
            if (!isSameMainVersion)
            {
                Controls.Add(new Label { Text = "최신 버전이 아닙니다. 프로그램을 다시 실행해주세요.", AutoSize = true, Location = new Point(20, 130) });
            }
            // Pressing Enter clicks the login button.
            AcceptButton = _loginButton;
            _loginButton.Click += async (s, e) =>
            {
                // Empty fields are refused here without any request to the server.
                if (_idTextBox.Text == string.Empty || _passwordTextBox.Text == string.Empty)
                {
                    MessageBox.Show("아이디와 비밀번호를 입력해주세요.");
                    return;
                }
                // Disabled while the request runs so a second click or Enter cannot send another
                // login; it is re-enabled only on failure.
                _loginButton.Enabled = false;
                Tuple<bool, JObject> res = await LoginAsync(type, _idTextBox.Text, _passwordTextBox.Text);
                if (res.Item1 && (bool?)res.Item2["isSuccessful"] == true)
                {
                    await GoNextAsync(res.Item2);
                    return;
                }
                // The reason is the server's text for a refusal, or the exception message when the
                // request itself failed.
                MessageBox.Show("로그인에 실패하였습니다. " + res.Item2["reason"]);
                _loginButton.Enabled = true;
            };
            Shown += async (s, e) =>
            {
                if (immediatelyGoNext)
                {
                    await GoNextAsync(new JObject());
                }
            };
            FormClosing += (s, e) =>
            {
                if (!_isDone)
                {
                    // ExitProgram calls Environment.Exit, so no later code runs.
                    ExitProgram();
                }
            };
        }

        private async Task GoNextAsync(JObject data)
        {
            // The flag is set only after the action finishes, so closing the window during the
            // action still exits the program.
            await _loginSuccessAction(data);
            _isDone = true;
            Close();
        }
    }
}
