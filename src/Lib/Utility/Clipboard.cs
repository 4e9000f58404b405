/*
 * Puts text on the Windows clipboard. SetText passes plain text through, and SetHtml wraps an HTML
 * fragment in the CF_HTML header, filling in its offsets before storing it as DataFormats.Html.
 */
namespace WinFormsLibrary.Lib.Utility
{
    /// <summary>
    /// 클립 보드.
    /// </summary>
    public class Clipboard
    {
        /// <summary>
        /// 입력 텍스트를 클립 보드에 저장하는 함수.
        /// </summary>
        /// <param name="text">텍스트 입력.</param>
        public static void SetText(string text)
        {
            // Clipboard.SetText throws for null or empty text and needs an STA thread.
            System.Windows.Forms.Clipboard.SetText(text);
        }

        /// <summary>
        /// 입력 HTML 코드 텍스트를 클립보드에 저장하는 함수. 니블 + 에디터에 붙혀 넣을 때 사용.
        /// </summary>
        /// <param name="html">HTML 코드 텍스트.</param>
        public static void SetHtml(string html)
        {
            string htmlStr = "Version:1.0\r\nStartHTML:aaaaaaaaaa\r\nEndHTML:bbbbbbbbbb\r\nStartFragment:cccccccccc\r\nEndFragment:dddddddddd\r\n<HTML><BODY>" +
                             "<!--StartFragment -->" +
                             html +
                             "<!--EndFragment --></BODY></HTML>";

            // Placeholders and padded numbers are both ten characters, so no replacement shifts an
            // offset. The header is 105 ASCII characters, giving StartHTML 0000000105.
            htmlStr = htmlStr.Replace("aaaaaaaaaa",
                ("Version:1.0\r\nStartHTML:aaaaaaaaaa\r\nEndHTML:bbbbbbbbbb\r\nStartFragment:cccccccccc\r\nEndFragment:dddddddddd\r\n").Length.ToString().PadLeft(10, '0'));

            // Offsets count UTF-8 bytes, not characters, because html may hold non-ASCII text,
            // where one Korean syllable takes three bytes.
            htmlStr = htmlStr.Replace("bbbbbbbbbb",
                System.Text.Encoding.UTF8.GetByteCount(htmlStr).ToString().PadLeft(10, '0'));

            // StartFragment is 105 + 12 + 21 = 138; Length works here because everything before
            // html is ASCII.
            htmlStr = htmlStr.Replace("cccccccccc",
                ("Version:1.0\r\nStartHTML:aaaaaaaaaa\r\nEndHTML:bbbbbbbbbb\r\nStartFragment:cccccccccc\r\nEndFragment:dddddddddd\r\n<HTML><BODY>" +
                 "<!--StartFragment -->").Length.ToString().PadLeft(10, '0'));

            htmlStr = htmlStr.Replace("dddddddddd",
                System.Text.Encoding.UTF8.GetByteCount("Version:1.0\r\nStartHTML:aaaaaaaaaa\r\nEndHTML:bbbbbbbbbb\r\nStartFragment:cccccccccc\r\nEndFragment:dddddddddd\r\n<HTML><BODY>" +
                 "<!--StartFragment -->" +
                 html).ToString().PadLeft(10, '0'));

            // copy true keeps the data on the clipboard after the application exits.
            System.Windows.Forms.Clipboard.SetDataObject(new System.Windows.Forms.DataObject(System.Windows.Forms.DataFormats.Html, htmlStr), true);
        }
    }
}
