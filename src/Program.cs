/*
 * Requires seven arguments, runs Form1 with them until it closes, then asks through Form2 and, on
 * OK, starts the file named by the fifth argument from the application folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
namespace Update
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // With fewer than seven arguments only the usage text is shown; extra arguments are
            // ignored.
            if (args.Length < 7)
            {
                MessageBox.Show("Update.exe host version processname setupname exename ftpuser ftppassword");
                return;
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Application.Run blocks until Form1 closes, so Form2 appears only afterwards.
            Application.Run(new Form1(args[0], args[1], args[2], args[3], args[4], args[5], args[6]));
            //询问是否启动客户端
            using (Form2 form = new Form2(args[4]))
            {
                if (form.ShowDialog() == DialogResult.OK)
                {
                    // Resolved against the startup folder, not the current directory.
                    Process.Start(Path.Combine(Application.StartupPath, args[4]));
                }
            }
        }
    }
}
