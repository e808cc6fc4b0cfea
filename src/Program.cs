/*
 * Starts the Windows Forms application on an STA thread, turning on visual styles before
 * FormCalvaDor runs as the main window.
 */
using System;
using System.Windows.Forms;

namespace CalvaDor
{
    static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FormCalvaDor());
        }
    }
}
