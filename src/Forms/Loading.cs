namespace WinFormsLibrary
{
    /// <summary>
    /// 작업을 UI 스레드 밖에서 돌리는 동안 메시지를 보여주고, 작업이 끝나면 닫히는 창.
    /// </summary>
    public class Loading : Form
    {
        public Loading(MethodInvoker work, Point messageLocation, string message)
        {
            Text = message;
            ClientSize = new Size(300, 120);
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            Controls.Add(new Label { Text = message, Location = messageLocation, AutoSize = true });
            Shown += async (s, e) =>
            {
                await Task.Run(() => work());
                Close();
            };
        }
    }
}
