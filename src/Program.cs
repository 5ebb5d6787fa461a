/*
 * Passes the command-line arguments to Preference.SetupPath, then exits after calling
 * WinAPI.WakeupWindow if GetPreviousProcess returns a non-zero handle. Otherwise it runs
 * MainWindow only when Preference.Setup returns true, and shows a warning box when it returns
 * false.
 */
using System;
using System.Windows.Forms;

namespace SYRIREL
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // This runs before the duplicate check, so it also runs in a process that then exits.
            Preference.SetupPath(args);

            IntPtr last;

            //二重起動チェック
            last = WinAPI.GetPreviousProcess(true);
            if (last != IntPtr.Zero)
            {
                WinAPI.WakeupWindow(last);
                return;
            }

            //初期設定読み込み
            if (Preference.Setup())
            {
                MainWindow mainWin;

                Application.EnableVisualStyles();
                Application.DoEvents();

                mainWin = new MainWindow();
                Application.Run(mainWin);
            }
            else
            {
                MessageBox.Show(
                    "初期設定のバージョンが一致しません",
                    "SYRIREL",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }
        }
    }
}
