/*
 * When shown, downloads each update zip in order, unpacks it into its folder and advances the bar.
 * It then runs resultFunc and starts the new main executable with the argument UpdateDone before
 * closing. The executable's name is read by reflection from rootType's static FileNames.New_Main,
 * so FileNames must be filled by then. A failed download ends the process.
 */
using CommonLibrary.Info;
using CommonLibrary.Info.Variable;
using CommonLibrary.Lib.Common.Extension;
using System.Diagnostics;
using static CommonLibrary.Lib.Common.EnvironmentLib;
using static CommonLibrary.Lib.Common.Network;

namespace WinFormsLibrary
{
    /// <summary>
    /// 업데이트 파일들을 받아 풀고, resultFunc를 부른 뒤 새 메인 프로그램을 UpdateDone 인자로 실행하고 닫힌다.
    /// </summary>
    public class UpdateForm : Form
    {
        public UpdateForm(UpdateInfo[] updateInfos, Action resultFunc, Type rootType)
        {
            Text = "업데이트";
            ClientSize = new Size(400, 100);
            StartPosition = FormStartPosition.CenterScreen;
            Label label = new Label { Text = "업데이트 중...", Location = new Point(20, 20), AutoSize = true };
            // One step per update, so the bar is full after the loop.
            ProgressBar progressBar = new ProgressBar { Location = new Point(20, 55), Width = 360, Maximum = updateInfos.Length };
            Controls.AddRange(new Control[] { label, progressBar });
            Shown += async (s, e) =>
            {
                foreach (UpdateInfo info in updateInfos)
                {
                    label.Text = "다운로드 중... " + Path.GetFileName(info.DownloadPath);
                    try
                    {
                        // FileMode.Create replaces an older download at the same path. The stream
                        // is closed before extraction, so the zip can be read.
                        using (FileStream fs = new FileStream(info.DownloadPath, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            await DownloadDataAsync(new HttpClientExtension(CommonLibrary.Info.Common.NetworkMode._NetworkType.Proxy), info.Uri, fs);
                        }
                    }
                    catch (Exception ex)
                    {
                        // isExit true makes this end the process, so no further update and no
                        // restart follows.
                        HandleFatalError(true, 1123, "Failed DownloadDataAsync - " + ex.Message + ", " + ex.StackTrace);
                        return;
                    }
                    ExtractAll(info.DownloadPath, info.ExtractDir);
                    progressBar.Value++;
                }
                resultFunc();
                // E.g. with New_Main "ExampleMain" this starts ExampleMain.exe in
                // MAIN_PROGRAM_DIR_FULL_PATH with the argument UpdateDone.
                object? fileNameObj = rootType.GetProperty("FileNames")?.GetValue(null);
                string? newMainFileName = fileNameObj?.GetType().GetProperty("New_Main")?.GetValue(fileNameObj)?.ToString();
                Process.Start(Path.Combine(Constant.MAIN_PROGRAM_DIR_FULL_PATH, newMainFileName + ".exe"), "UpdateDone");
                Close();
            };
        }
    }
}
