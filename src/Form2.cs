/*
 * Shows a small borderless prompt asking whether to start the named client, or a download-finished
 * message when no name is given. The two buttons set DialogResult to OK or Cancel, which closes
 * the form when it is shown modally. A press anywhere on the form background drags the window.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
namespace Update
{
    public partial class Form2 : Form
    {
        public const int WM_SYSCOMMAND = 0x0112;
        public const int SC_MOVE = 0xF010;
        public const int HTCAPTION = 0x0002; 

        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        public static extern bool SendMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);
        private string _fileName = string.Empty;

        /// <summary>
        /// 窗体
        /// </summary>
        /// <param name="fileName"></param>
        public Form2(string fileName)
        {
            InitializeComponent();
            _fileName = fileName;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            using (SolidBrush brush = new SolidBrush(Color.Gray))
            {
                e.Graphics.FillRectangle(brush, this.ClientRectangle);
            }
            using (Font f = new Font("微软雅黑", 12))
            using (Brush br = new SolidBrush(Color.White))
            {
                // The text is centered in a 40 pixel band inset 20 pixels from the top and both
                // sides.
                Rectangle rect = new Rectangle(20, 20, this.Width - 40, 40);

                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Center;

                if (_fileName == "")
                {
                    e.Graphics.DrawString(string.Format("已下载完成"), f, br, rect, format);
                }
                else
                {
                    e.Graphics.DrawString(string.Format("是否启动 {0} 客户端.", _fileName), f, br, rect, format);
                }
                format.Dispose();
            }
        }
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            // The same drag as the main form, started from any point of the form itself. The
            // buttons are child controls and take their own presses.
            ReleaseCapture();
            SendMessage(this.Handle, WM_SYSCOMMAND, SC_MOVE + HTCAPTION, 0);
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Setting DialogResult closes a modal dialog and hands OK back to the caller of
            // ShowDialog.
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        private void button2_Click(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }
    }
}
