/*
 * Exercises the WinForms helpers: word search into a ListBox, form and list view set-up, the Java
 * path taken from JAVA_HOME, layout arithmetic, the editor dialog driven by Helper.Press,
 * clipboard text and HTML, the saved upload image list, and HttpWebRequest reading through the
 * echo server. Tests that show a dialog or use the clipboard run their work on Helper's UI thread
 * through OnUi, while Press clicks from another thread.
 */
using CommonLibrary.Info.DocJson;
using System.Net;
using System.Text;
using WinFormsLibrary.Lib;
using WinFormsLibrary.NaverEdior2.Image;
using Xunit;

namespace Tests
{
    public class LibTests
    {
        public LibTests()
        {
            // 이 테스트들이 만드는 Control보다 UI 스레드가 먼저 서야 한다 (Helper.OnUi).
            Assert.NotNull(Helper.SERVER);
        }

        [Fact]
        public void SearchWordListsTheMatchesBestFirstWithTheirIndices()
        {
            ListBox listBox = new ListBox();
            List<string> words = new List<string> { "apple pie", "pie", "cherry", "pies", "a pie" };
            int[] ids = listBox.SearchWord(words, "pie");
            // The exact match "pie" comes first, then "pies", which starts with the word, then the
            // two that contain it later. The ids are each item's index in the original list, for
            // example 3 for "pies".
            Assert.Equal(new[] { "pie", "pies", "a pie", "apple pie" }, listBox.Items.Cast<string>());
            Assert.Equal(new[] { 1, 3, 4, 0 }, ids);

            // With no match, both the returned ids and the ListBox are empty, so items from the
            // previous search do not stay behind.
            Assert.Empty(listBox.SearchWord(words, "plum"));
            Assert.Empty(listBox.Items);
        }

        [Fact]
        public void InitFormAndInitListViewSetThemUp()
        {
            Form form = new Form();
            EnvironmentWinLib.InitForm(form);
            Assert.Equal(FormStartPosition.CenterParent, form.StartPosition);
            Assert.True(form.AutoSize);
            Assert.False(form.ControlBox);
            ListView listView = new ListView();
            listView.InitListView();
            Assert.Equal(View.Details, listView.View);
            Assert.True(listView.FullRowSelect);
            Assert.False(listView.MultiSelect);
        }

        [Fact]
        public void JavaExeComesFromJavaHomeElseTheReasonWhyNot()
        {
            string old = Environment.GetEnvironmentVariable("JAVA_HOME");
            try
            {
                Environment.SetEnvironmentVariable("JAVA_HOME", "/opt/jdk");
                // With JAVA_HOME set, the path is that folder combined with the literal
                // "bin\java.exe". With it unset, the tuple carries false and a message instead of
                // an exception.
                Assert.Equal(Tuple.Create(true, Path.Combine("/opt/jdk", "bin\\java.exe")), EnvironmentWinLib.GetJavaExeFullPath());
                Environment.SetEnvironmentVariable("JAVA_HOME", null);
                Assert.Equal(Tuple.Create(false, "currentVersion is null."), EnvironmentWinLib.GetJavaExeFullPath());
            }
            finally
            {
                // Environment variables are process-wide, so the old value is restored even when
                // an assert fails.
                Environment.SetEnvironmentVariable("JAVA_HOME", old);
            }
        }

        [Fact]
        public void LayoutHelpersPlaceTheControlBesideTheOther()
        {
            Button button = new Button { Location = new Point(100, 50), Size = new Size(80, 30) };
            Label label = new Label { Location = new Point(7, 9), Size = new Size(40, 10) };
            // Button at (100,50) sized 80x30 and label sized 40x10: centring gives x = 100 +
            // (80-40)/2 = 120 and y = 50 + (30-10)/2 = 60. The other points keep y = 60 or the
            // label's x = 7. The expected x of 45 leaves 15 between the label's right edge and the
            // button, and the expected y of 30 leaves 10 above the button.
            Assert.Equal(new Point(120, 60), label.CalCenterPosForButton(button));
            Assert.Equal(new Point(45, 60), label.CalLabelPosForTextEdit(button));
            Assert.Equal(new Point(7, 60), label.CalYPosForButton(button));
            Assert.Equal(new Point(100, 30), label.CalLabelYPosForBottomControl(button));
        }

        [Fact]
        public void EditorHandsBackTheEditedHtmlOrSelfClose()
        {
            // Press is started before the dialog opens because OpenEdtiorFromDocJson does not
            // return until the dialog closes. It puts new HTML into the form's first TextBox and
            // then clicks the button with the given text.
            Helper.Press(f => f.Controls.OfType<TextBox>().First().Text = "<p>edited</p>", "확인");
            Tuple<bool, string> edited = Helper.OnUi(() => Task.FromResult(Forms.OpenEdtiorFromDocJson(EType.blog, "<p>draft</p>", new[] { "tag" }, "naver", new CookieContainer(), false)));
            Assert.Equal(Tuple.Create(true, "<p>edited</p>"), edited);

            // Closing the form inside edit, before the click can run, makes the editor return
            // false with "self close".
            Helper.Press(f => f.Close(), "확인");
            Tuple<bool, string> closed = Helper.OnUi(() => Task.FromResult(Forms.OpenEdtiorFromDocJson(EType.cafe, "<p>draft</p>", new string[0], "naver", new CookieContainer(), false)));
            Assert.Equal(Tuple.Create(false, "self close"), closed);
        }

        [Fact]
        public void ClipboardHoldsTheTextOrHtmlWhoseOffsetsPointAtTheFragment()
        {
            // Clipboard calls need an STA thread with a message loop, which is why they run
            // through OnUi.
            string text = Helper.OnUi(() =>
            {
                WinFormsLibrary.Lib.Utility.Clipboard.SetText("plain text");
                return Task.FromResult(Clipboard.GetText());
            });
            Assert.Equal("plain text", text);

            string html = Helper.OnUi(() =>
            {
                WinFormsLibrary.Lib.Utility.Clipboard.SetHtml("<b>굵게 bold</b>");
                return Task.FromResult((string)Clipboard.GetData(DataFormats.Html));
            });
            byte[] bytes = Encoding.UTF8.GetBytes(html);
            // The header stores each offset as ten digits after its label, counted in UTF-8 bytes.
            // The Korean characters take three bytes each, so the fragment is sliced from the byte
            // array rather than the string, and EndHTML must equal the total byte length.
            int start = int.Parse(html.Substring(html.IndexOf("StartFragment:") + 14, 10));
            int end = int.Parse(html.Substring(html.IndexOf("EndFragment:") + 12, 10));
            Assert.Equal("<b>굵게 bold</b>", Encoding.UTF8.GetString(bytes, start, end - start));
            Assert.Equal(bytes.Length, int.Parse(html.Substring(html.IndexOf("EndHTML:") + 8, 10)));
        }

        [Fact]
        public void UploadImageListIsSavedAndReadBackAndAMissingOrBrokenFileIsEmpty()
        {
            UploadImageList list = new UploadImageList();
            // Deleting the file first means Read starts from nothing; it must leave an empty list
            // and create the file.
            File.Delete(list.Path);
            list.Read();
            Assert.Empty(list.Images);
            Assert.True(File.Exists(list.Path));

            list.Images.Add(new UploadImageList.ImageInfo("http://img/a.png", "a.png"));
            list.Write();
            UploadImageList read = new UploadImageList();
            read.Read();
            Assert.Equal("http://img/a.png", read.Images.Single().Url);
            // UploadDate is compared too, so it must survive the write and read unchanged.
            Assert.Equal(list.Images[0].UploadDate, read.Images[0].UploadDate);

            // A broken file must give an empty list without throwing, and it replaces the entries
            // that read held before.
            File.WriteAllText(list.Path, "[ broken");
            read.Read();
            Assert.Empty(read.Images);
        }

        [Fact]
        public void ResponseAndGetResultReturnsBodyAndCookiesAlsoOfA404()
        {
            Assert.Equal("GET ", Request("get", "GET", "", out CookieContainer cookies));
            Assert.Equal("abc", cookies.GetCookies(new Uri(Helper.ECHO_URI))["sid"].Value);
            Assert.Equal("POST 이름=값", Request("post", "POST", "이름=값", out _));
            // A 404 answer still returns its body instead of throwing.
            Assert.Equal("GET ", Request("missing", "GET", "", out _));
        }

        private static string Request(string path, string method, string data, out CookieContainer cookies)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(Helper.ECHO_URI + path);
            req.Method = method;
            // A fresh container per request means the sid cookie checked above can only come from
            // this response.
            req.CookieContainer = new CookieContainer();
            return req.ResponseAndGetResult(Encoding.UTF8, out cookies, data);
        }
    }
}
