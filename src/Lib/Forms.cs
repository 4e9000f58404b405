/*
 * Computes control positions for hand-made layouts and opens the WriterNaverEditorAdvenced dialog
 * for a document, returning the edited HTML. The position helpers only return a Point; the caller
 * must assign it to Location.
 */
using CommonLibrary.Info.DocJson;
using CommonLibrary.Lib.Common.Extension2;
using System;
using System.Net;
using static CommonLibrary.Lib.Common.EnvironmentLib;
using static WinFormsLibrary.NaverEdior2.WriterNaverEditorAdvenced;

namespace WinFormsLibrary.Lib
{
    public static class Forms
    {

        /// <summary>
        /// Centers label on button. For a button at (100, 40) sized 80x30 and a label 40x10, X =
        /// 100 + 40 - 20 = 120 and Y = 40 + 15 - 5 = 50. Integer division drops odd half pixels.
        /// </summary>
        public static Point CalCenterPosForButton(this Control label, Control button)
        {
            return new Point(
                button.Location.X + button.Width / 2 - label.Width / 2,
                button.Location.Y + button.Height / 2 - label.Height / 2);
        }

        /// <summary>
        /// Puts the label's right edge 15 pixels left of textEdit, centered on its height.
        /// </summary>
        public static Point CalLabelPosForTextEdit(this Control label, Control textEdit)
        {
            return new Point(
                textEdit.Location.X - label.Width - 15,
                textEdit.Location.Y + textEdit.Height / 2 - label.Height / 2);
        }

        /// <summary>
        /// Keeps control's X and centers it vertically on button.
        /// </summary>
        public static Point CalYPosForButton(this Control control, Control button)
        {
            return new Point(
                control.Location.X,
                button.Location.Y + button.Height / 2 - control.Height / 2);
        }

        /// <summary>
        /// Keeps control's X and puts the label 20 pixels above its top.
        /// </summary>
        public static Point CalLabelYPosForBottomControl(this Control label, Control control)
        {
            return new Point(
                control.Location.X,
                control.Location.Y - 20);
        }

        #region NaverEdior2

        /// <summary>
        /// Maps the document type onto the editor's own enum, treating any unknown value as kin,
        /// then shows the editor modally. Only OK returns the edited Html; any other result returns
        /// false with "self close".
        /// </summary>
        public static Tuple<bool, string> OpenEdtiorFromDocJson(CommonLibrary.Info.DocJson.EType type, string html, string[] tags, string naverID, CookieContainer cookieContainer, bool bIsProxy)
        {
            NaverEdior2.WriterNaverEditorAdvenced.EType nType;
            switch (type)
            {
                case CommonLibrary.Info.DocJson.EType.kin:
                    nType = NaverEdior2.WriterNaverEditorAdvenced.EType.kin;
                    break;
                case CommonLibrary.Info.DocJson.EType.blog:
                    nType = NaverEdior2.WriterNaverEditorAdvenced.EType.blog;
                    break;
                case CommonLibrary.Info.DocJson.EType.cafe:
                    nType = NaverEdior2.WriterNaverEditorAdvenced.EType.cafe;
                    break;
                default:
                    nType = NaverEdior2.WriterNaverEditorAdvenced.EType.kin;
                    break;
            }
            NaverEdior2.WriterNaverEditorAdvenced writer = new NaverEdior2.WriterNaverEditorAdvenced(nType, html, tags, cookieContainer, naverID, bIsProxy);
            if (writer.ShowDialog() == DialogResult.OK)
            {
                string editedHtml = writer.Html;
                return new Tuple<bool, string>(true, editedHtml);
            }
            return new Tuple<bool, string>(false, "self close");
        }
        #endregion
    }
}
