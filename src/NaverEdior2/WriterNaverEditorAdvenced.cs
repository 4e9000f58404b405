/*
 * A modal editor for a post's html. It shows the html in an editable box and the tags read-only,
 * and sets Html to the edited text when OK is clicked.
 */
using System.Net;

namespace WinFormsLibrary.NaverEdior2
{
    /// <summary>
    /// 글 편집 창. 확인을 누르면 편집한 html을 Html로 돌려준다.
    /// </summary>
    public class WriterNaverEditorAdvenced : Form
    {
        /// <summary>
        /// A separate type from CommonLibrary.Info.DocJson.EType, though it has the same members,
        /// so a value of one needs a cast to become the other.
        /// </summary>
        public enum EType { kin, blog, cafe }

        public string Html { get; private set; }

        public WriterNaverEditorAdvenced(EType type, string html, string[] tags, CookieContainer cookieContainer, string naverID, bool bIsProxy)
        {
            // Starts as the given html, so closing without OK leaves it unchanged.
            Html = html;
            Text = type + " - " + naverID;
            ClientSize = new Size(600, 440);
            StartPosition = FormStartPosition.CenterScreen;
            TextBox htmlTextBox = new TextBox { Text = html, Multiline = true, ScrollBars = ScrollBars.Both, Location = new Point(10, 10), Size = new Size(580, 350) };
            TextBox tagsTextBox = new TextBox { Text = string.Join(", ", tags ?? Array.Empty<string>()), ReadOnly = true, Location = new Point(10, 370), Width = 580 };
            // Html is set in this button's click handler before ShowDialog returns OK.
            Button okButton = new Button { Text = "확인", DialogResult = DialogResult.OK, Location = new Point(510, 405) };
            Controls.AddRange(new Control[] { htmlTextBox, tagsTextBox, okButton });
            AcceptButton = okButton;
            okButton.Click += (s, e) => Html = htmlTextBox.Text;
        }
    }
}
