/*
 * A purchase dialog whose button asks the server to charge the signed-in session. It closes with
 * OK when the reply says isPaid, otherwise it shows the reason and closes with Cancel.
 */
using Newtonsoft.Json.Linq;
using static CommonLibrary.Lib.Common.ServerApi;

namespace WinFormsLibrary
{
    /// <summary>
    /// 사용권 구매 창. 서버가 결제되었다고 답할 때만 DialogResult.OK.
    /// </summary>
    public class Payment : Form
    {
        public Payment()
        {
            Text = "구매";
            ClientSize = new Size(300, 120);
            StartPosition = FormStartPosition.CenterScreen;
            Button buyButton = new Button { Text = "구매", Location = new Point(100, 45), Width = 100 };
            Controls.Add(buyButton);
            buyButton.Click += async (s, e) =>
            {
                // Never re-enabled, since setting DialogResult on a modal dialog closes it in
                // either case.
                buyButton.Enabled = false;
                Tuple<bool, JObject> res = await PaymentAsync();
                if (res.Item1 && (bool?)res.Item2["isPaid"] == true)
                {
                    DialogResult = DialogResult.OK;
                    return;
                }
                MessageBox.Show("결제되지 않았습니다. " + res.Item2["reason"]);
                DialogResult = DialogResult.Cancel;
            };
        }
    }
}
