/*
 * Runs an updater in a borderless window that stays hidden until an update is found. Once the form
 * loads, a background thread checks the main setup package and then the SDK folder on an FTP
 * server. Each step reports through ShowInfo, which adds a line of text on the UI thread, and
 * through _progress, which OnPaint draws as a bar. The main check may download a setup, verify its
 * MD5, end running client processes and launch the setup. The SDK check downloads a folder, copies
 * it beside the application and replaces the local version file. When both checks end, the thread
 * closes the form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Drawing;
using System.IO;
namespace Update
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Window message values for SendMessage: a press anywhere off the drawn buttons starts a
        /// system move, so the borderless window can be dragged.
        /// </summary>
        public const int WM_SYSCOMMAND = 0x0112;
        public const int SC_MOVE = 0xF010;
        public const int HTCAPTION = 0x0002; 

        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        public static extern bool SendMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);

        private string m_strhost;
        private string m_strVersion;//版本
        private string m_strSetupName;//Setup名称
        private string m_strExeName;//主客户端名称
        private string m_strProcessName;//进程名
        private string FtpName = "uploadusr";
        private string FtpPasswd = "<ftp-password>";

        /// <summary>
        /// Hit areas for the drawn close and minimize images and for the progress bar, in client
        /// coordinates. They are fixed once in the constructor, so OnPaint must draw the images at
        /// the same positions.
        /// </summary>
        private System.Drawing.Rectangle _close = new Rectangle();
        private System.Drawing.Rectangle _min = new Rectangle();
        private System.Drawing.Rectangle _progressRec = new Rectangle();
        private bool _isMouseEnterMin = false;
        private bool _isMouseEnterClose = false;
        /// <summary>
        /// Last pointer position seen by OnMouseDown or OnMouseMove. OnClick tests it against the
        /// button areas because a click event carries no coordinates.
        /// </summary>
        private System.Drawing.Point _mouse = new System.Drawing.Point();
        /// <summary>
        /// Log lines drawn under the progress bar. Only ShowInfo changes this list, always on the
        /// UI thread, and it keeps at most 20 entries.
        /// </summary>
        private List<string> _info = new List<string>();
        /// <summary>
        /// Percentage from 0 to 100. The worker thread writes it, and OnPaint reads it after an
        /// Invalidate.
        /// </summary>
        private int _progress = 0;
        private Thread _thread = null;
        /// <summary>
        /// Pairs of source file and destination file. SetDllToWorkSpace gathers them, and the end
        /// of checkSDK copies them.
        /// </summary>
        Dictionary<string, string> _dtDllPath = new Dictionary<string, string>();

        /// <summary>
        /// SetDllToWorkSpace sets this to false when walking a folder throws. No code sets it back
        /// to true, so it stays false for the life of the form.
        /// </summary>
        private bool _isFindDllSuc = true;//是否查找文件成功
        public Form1(string host, string strVersion, string strProcessName, string strSetupName, string strExeName, string ftpname, string ftppasswd)
        {
            // Double buffering with user painting keeps the frequent Invalidate calls from
            // ShowInfo and the progress updates from flickering.
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            InitializeComponent();
            FtpName = ftpname;
            FtpPasswd = ftppasswd;
            m_strhost = host;
            m_strVersion = strVersion;
            m_strSetupName = strSetupName;
            m_strExeName = strExeName;
            m_strProcessName = strProcessName;

            // Example: with a 485 pixel wide form and a 20 pixel wide close image, the close area
            // starts at x = 463, two pixels from the right edge. The minimize area sits to its
            // left with a one pixel gap.
            _close = new Rectangle(this.Width - global::Update.Properties.Resources.close.Width - 2, 2, global::Update.Properties.Resources.close.Width, global::Update.Properties.Resources.close.Height);
            _min = new Rectangle(this.Width - global::Update.Properties.Resources.minimize.Width - global::Update.Properties.Resources.close.Width - 3, 2, global::Update.Properties.Resources.minimize.Width, global::Update.Properties.Resources.minimize.Height);
            // The bar is 20 pixels high at y = 90 with 20 pixel side margins, so on a 485 pixel
            // form it is 445 pixels wide.
            _progressRec = new System.Drawing.Rectangle(20, 90, this.Width - 40, 20);

            // The thread is only created here. OnLoad starts it, so the window handle exists
            // before the worker calls Invoke. As a background thread it does not keep the process
            // alive.
            _thread = new Thread(CheckVersion);
            _thread.IsBackground = true;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Starting after base.OnLoad means the form is fully created when the first ShowInfo
            // call marshals onto it.
            _thread.Start();
        }

        //获取文件信息
        private string getfileInfo(string file1)
        {
            // Joins lines with no separator and stops at end of file or at the first empty line,
            // so "a", "b", "", "c" gives "ab". If opening or reading throws, the text gathered so
            // far is returned, which is empty when the file could not be opened.
            string strInfo = "";
            try
            {
                System.IO.FileStream fs1 = new System.IO.FileStream(file1, System.IO.FileMode.Open);
                System.IO.StreamReader sr1 = new System.IO.StreamReader(fs1);
                sr1.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);
                string str1 = sr1.ReadLine();
                while (true)
                {
                    strInfo += str1;
                    str1 = sr1.ReadLine();
                    if (str1 == null || str1 == "")
                    {
                        break;
                    }
                }
                sr1.Close();
                sr1.Dispose();
                fs1.Close();
                fs1.Dispose();
                return strInfo;
            }
            catch (Exception)
            {
                return strInfo;
            }
        }

        //文件是否相同
        private bool comparefile(string file1, string file2)
        {
            try
            {
                // Two files count as equal only when both read back non-empty and their joined
                // text matches exactly. An empty or unreadable file gives false, even when
                // compared with another empty file.
                string strInfo1 = "";
                string strInfo2 = "";
                strInfo1 = getfileInfo(file1);
                strInfo2 = getfileInfo(file2);
                //文件为空
                if (strInfo1 == "" || strInfo2 == "")
                {
                    return false;
                }
                //文件内容相同
                if (strInfo1 == strInfo2)
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Connects, downloads the setup's .md5 file and compares versions. Only when the versions
        /// differ does it show the window, download the setup executable, check its MD5 against the
        /// file, end the client processes and launch the setup. Every failure logs a line and
        /// returns, and finally disposes the connection.
        /// </summary>
        private void checkMainSetup()
        {
            // Created outside the try so that the finally block can dispose it on every path.
            FtpClient ftp = new FtpClient(m_strhost, FtpName, FtpPasswd);

            try
            {
                if (!ftp.Connect())
                {
                    ShowInfo(@"connect server failed[" + m_strhost + @"]");
                    return;
                }

                if (!ftp.ChangeDir(@"/usr/local/vmwww/apache/htdocs/ActiveX"))
                {
                    ShowInfo(@"update file not exist");
                    return;
                }
                //本地下载路径
                string local_Path = Path.Combine(System.Windows.Forms.Application.StartupPath, @"patch_setup");
                // The download folder sits beside the executable and is created on first use.
                if (!System.IO.Directory.Exists(local_Path))
                {
                    System.IO.Directory.CreateDirectory(local_Path);
                }

                //下载md5文件
                if (!ftp.DownLoadFile(local_Path, @"/usr/local/vmwww/apache/htdocs/ActiveX/" + m_strSetupName + ".md5"))
                {
                    ShowInfo(@"download setup failed");
                    return;
                }
                // The download lands in the local folder under the remote file's name, so the path
                // is rebuilt here for reading.
                string server_file = local_Path.TrimEnd('\\') + @"\" + m_strSetupName + @".md5";

                //服务器md5文件信息
                string server_info = this.getfileInfo(server_file);

                //本地版本号
                string local_version = m_strVersion.Substring(m_strVersion.LastIndexOf("D"), m_strVersion.Length - m_strVersion.LastIndexOf("D"));
                //服务器版本号	
                string server_version = server_info.Substring(0, server_info.LastIndexOf(@" "));
                // The .md5 text is read as a version label, a space, then the hash, and the
                // version is everything from the last "D". Example: "AppD7 A1B2" gives "AppD7",
                // then "D7". A local version "1D7" also gives "D7", so nothing is downloaded. Text
                // without a "D" or a space makes Substring throw, and the outer catch logs a
                // failure.
                server_version = server_version.Substring(server_version.LastIndexOf("D"), server_version.Length - server_version.LastIndexOf("D"));

                //比较版本号
                if (server_version == local_version)
                {
                    // Equal versions end the main check here. CheckVersion still goes on to
                    // checkSDK.
                    ShowInfo(@"setup version diff");
                    return;
                }
                //显示客户端
                Action Show = () =>
                {
                    this.Visible = true;
                    ShowInTaskbar = true;
                    this.WindowState = System.Windows.Forms.FormWindowState.Normal;
                    this.BringToFront();
                };
                // Invoke runs the lambda on the UI thread and blocks until it is done. The form
                // was hidden on first activation, so it appears only when an update is found.
                this.Invoke(Show);

                ShowInfo(@"setup version is diff，downloading ......");
                //拷贝主文件
                if (!ftp.DownLoadFile(local_Path, @"/usr/local/vmwww/apache/htdocs/ActiveX/" + m_strSetupName + ".exe"))
                {
                    ShowInfo(@"download setup failed");
                    return;
                }
                //校验安装文件的md5，与md5文件中的不同则不安装
                using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
                using (FileStream fs = File.OpenRead(local_Path + "\\" + m_strSetupName + ".exe"))
                {
                    string setup_md5 = BitConverter.ToString(md5.ComputeHash(fs)).Replace("-", "");
                    // The hash is uppercase hex without dashes. It is compared, ignoring case,
                    // with the trimmed text after the last space in the .md5 file, so "a1b2"
                    // matches "A1B2".
                    if (string.Compare(setup_md5, server_info.Substring(server_info.LastIndexOf(@" ") + 1).Trim(), true) != 0)
                    {
                        ShowInfo(@"setup md5 check failed");
                        return;
                    }
                }
                ShowInfo(@"download " + m_strSetupName + ".exesuccess");
                //更新完毕
                _progress = 100;
                //关闭进程
                try
                {
                    // Strips the extension to get the name that GetProcessesByName expects:
                    // "Client.exe" becomes "Client". A name without ".exe" makes Substring throw.
                    // That error is only logged, and the setup still starts.
                    string strProcessName = m_strProcessName.Substring(0, m_strProcessName.LastIndexOf(".exe"));
                    Process[] pros = Process.GetProcessesByName(strProcessName);
                    Array.ForEach(pros, (pro) =>
                    {
                        pro.Kill();
                    });
                }
                catch (Exception ex_process)
                {
                    ShowInfo(ex_process.Message);
                }
                //运行安装	
                Process.Start(local_Path + "\\" + m_strSetupName + ".exe");
            }
            catch (Exception ex)
            {
                // Any exception not handled above, including a failed parse, ends in this one
                // generic message.
                ShowInfo(string.Format("update failed,please again."));
            }
            finally
            {
                ftp.Dispose();
            }
        }
        /// <summary>
        /// Checks the ThirdPart SDK folder by comparing a downloaded ThirdPart.md5 with the copy
        /// beside the executable. When the server's version sorts later, it downloads the folder
        /// into patch_imossdk, copies every file into StartupPath\ThirdPart, overwrites the local
        /// .md5 and deletes the download folder. The local .md5 is replaced last, so a failed step
        /// leaves the old one and the next run retries.
        /// </summary>
        private void checkSDK()
        {
            List<string> UpdateDirList = new List<string>();// 更新文件路径 
            FtpClient ftp = new FtpClient(m_strhost, FtpName, FtpPasswd);
            string server_file_path = "";

            try
            {
                if (!ftp.Connect())
                {
                    ShowInfo(@"connect server failed[" + m_strhost + @"]");
                    return;
                }

                if (!ftp.ChangeDir(@"/usr/local/vmwww/apache/htdocs/ActiveX/imossdk"))
                {
                    ShowInfo(@"update file not exist");
                    return;
                }
                //本地下载路径
                string local_Path = Path.Combine(System.Windows.Forms.Application.StartupPath, @"patch_imossdk");
                if (!System.IO.Directory.Exists(local_Path))
                {
                    System.IO.Directory.CreateDirectory(local_Path);
                }

                //下载md5文件
                ftp.DownLoadFile(local_Path, @"/usr/local/vmwww/apache/htdocs/ActiveX/imossdk/ThirdPart.md5");
                // If no .md5 file is present at this path, getfileInfo returns "", the server
                // version becomes "" and the comparison below ends the check.
                string server_file = local_Path.TrimEnd('\\') + @"\" + "ThirdPart.md5";
                string local_file = System.Windows.Forms.Application.StartupPath.TrimEnd('\\') + @"\" + "ThirdPart.md5";

                string server_info = this.getfileInfo(server_file);
                string local_info = this.getfileInfo(local_file);

                string server_version, local_version;
                try
                {
                    // Unlike the main check, a missing space is allowed. The text is cut before
                    // the last space only when one exists, then the version is taken from the last
                    // "D". Example: "SdkD5 ABC" and "SdkD5" both give "D5". Text without a "D"
                    // throws and becomes "".
                    int _lastIndex = local_info.LastIndexOf(" ");
                    if (_lastIndex > 0)
                    {
                        local_info = local_info.Substring(0, local_info.LastIndexOf(@" "));
                    }

                    local_version = local_info.Substring(local_info.LastIndexOf("D"), local_info.Length - local_info.LastIndexOf("D"));
                }
                catch (Exception ex)
                {
                    local_version = "";
                }
                try
                {
                    int _lastIndex = server_info.LastIndexOf(" ");
                    if (_lastIndex > 0)
                    {
                        server_info = server_info.Substring(0, server_info.LastIndexOf(@" "));
                    }

                    server_version = server_info.Substring(server_info.LastIndexOf("D"), server_info.Length - server_info.LastIndexOf("D"));

                }
                catch (Exception ex)
                {
                    server_version = "";
                }

                // The comparison ignores case and goes on only when the server version sorts after
                // the local one, for example "D5" against "D4". Equal versions, or a server
                // version of "" from a failed parse, end the check.
                int num = string.Compare(server_version, local_version, true);
                if (num <= 0)
                {
                    ftp.Dispose();
                    return;
                }

                Action Show = () =>
                {
                    this.Visible = true;
                    ShowInTaskbar = true;
                    this.WindowState = System.Windows.Forms.FormWindowState.Normal;
                    this.BringToFront();
                };
                this.Invoke(Show);
                ShowInfo(@"patch is diff，downloading......");
                UpdateDirList.Add("ThirdPart");

                // Reset before the walk so that results from an earlier walk on this client cannot
                // carry over. The flag is read after each CheckDownloadDir call to decide whether
                // to continue.
                ftp.IsCheckDownloadDirSuc = true;
                ftp.DownloadFilePath.Clear();


                //下载文件
                foreach (var item in UpdateDirList)
                {
                    string updatePath = item;//文件路径
                    ShowInfo(string.Format("find the dll [" + updatePath + "]"));

                    server_file_path = @"/usr/local/vmwww/apache/htdocs/ActiveX/imossdk" + '/' + updatePath;

                    // Maps the remote folder onto the same-named folder under patch_imossdk.
                    ftp.CheckDownloadDir(Path.Combine(local_Path, updatePath), server_file_path);

                    if (!ftp.IsCheckDownloadDirSuc)
                    {
                        ShowInfo(string.Format("find the dll[" + updatePath + "]failed"));
                        return;
                    }
                    ShowInfo(string.Format("find the dll[" + updatePath + "]success"));
                }


                _progress = 0;
                int NumIndex = 0;

                //此时应该有多少个文件要处理
                var list = ftp.DownloadFilePath;
                // Count is the number of files to download. It also divides the copy phase below,
                // so downloads fill the bar to 50 and copies carry it on from there.
                int Count = list.Count;

                if (list.Count > 0)
                {
                    bool bCopysuc = true;
                    //开始下载
                    foreach (var item in list)
                    {
                        // Each entry is passed as local folder (Value) then remote path (Key), the
                        // same argument order as the other DownLoadFile calls.
                        bCopysuc = ftp.DownLoadFile(item.Value, item.Key);
                        if (!bCopysuc)
                        {
                            ShowInfo(string.Format("download file [" + Path.GetFileName(item.Key) + "]failed"));
                            return;
                        }
                        else
                        {
                            ShowInfo(string.Format("download file[" + Path.GetFileName(item.Key) + "]success"));
                            NumIndex++;
                            // Integer math: with 4 files the bar shows 12, 25, 37, then 50.
                            _progress = NumIndex * 50 / Count;
                            //更新进度条

                            Action ShowUpdate = () =>
                            {
                                this.Invalidate();
                            };
                            // The worker cannot touch the control directly, so the repaint request
                            // is marshalled to the UI thread.
                            this.Invoke(ShowUpdate);
                        }
                    }
                }
                // Cleared so that a second run from button1_Click starts with no old keys.
                // Dictionary.Add in SetDllToWorkSpace throws on a key it already holds.
                _dtDllPath.Clear();
                foreach (var item in UpdateDirList)
                {
                    string updatePath = item;//文件路径
                    string strdesPath = System.Windows.Forms.Application.StartupPath;
                    // Only the ThirdPart entry goes into its own subfolder of the start directory,
                    // created if needed. Any other name would go straight into the start
                    // directory.
                    if ("ThirdPart" == updatePath)
                    {
                        strdesPath = Path.Combine(System.Windows.Forms.Application.StartupPath, updatePath);
                        if (!System.IO.Directory.Exists(strdesPath))
                        {
                            System.IO.Directory.CreateDirectory(strdesPath);
                        }
                    }

                    // Only collects source and destination pairs. The copying happens in the loop
                    // below, once every folder has been walked.
                    SetDllToWorkSpace(Path.Combine(local_Path, updatePath), strdesPath);
                    if (!_isFindDllSuc)
                    {
                        ShowInfo(string.Format("find local dll[" + updatePath + "]failed"));
                        return;
                    }
                }
                if (_dtDllPath.Count > 0)
                {
                    //开始拷贝
                    foreach (var item in _dtDllPath)
                    {

                        try
                        {
                            // Overwrites existing files. A file that another process holds open
                            // makes Copy throw, which stops the update before the .md5 is
                            // replaced.
                            File.Copy(item.Key, item.Value, true);
                        }
                        catch (Exception ex)
                        {
                            //拷贝失败则不替换md5文件，下次重新更新
                            ShowInfo(string.Format("copy file [" + Path.GetFileName(item.Key) + "] failed," + ex.Message));
                            return;
                        }
                        ShowInfo(string.Format("copy file [" + Path.GetFileName(item.Key) + "] success"));
                        NumIndex++;
                        // Continues from NumIndex after the downloads: with 4 downloads and 4
                        // copies, the bar goes 62, 75, 87, 100.
                        _progress = NumIndex * 50 / Count;
                        //更新进度条
                        Action ShowCopy = () =>
                        {
                            this.Invalidate();
                        };
                        this.Invoke(ShowCopy);
                    }
                    //更新完毕
                    _progress = 100;

                    Action ShowProcess = () =>
                    {
                        this.Invalidate();
                    };
                    this.Invoke(ShowProcess);
                }

                // Copying the server .md5 over the local one records the new version, so the next
                // run compares equal and stops. Deleting local_Path then removes the downloaded
                // tree, including that .md5.
                File.Copy(server_file, local_file, true);
                //清理文件
                DirectoryInfo dir = new DirectoryInfo(local_Path);
                dir.Delete(true);
                ShowInfo(string.Format("update finish"));
            }
            catch (Exception ex)
            {
                ShowInfo(string.Format("update failed,please again."));
            }
            finally
            {
                ftp.Dispose();
            }
        }
        /// <summary>
        /// Body of the worker thread. It runs the two checks in order, ignores any exception that
        /// escapes them, then closes the form on the UI thread.
        /// </summary>
        private void CheckVersion()
        {
            try
            {
                checkMainSetup();
                checkSDK();
            }
            catch (Exception ex)
            {
            }
            Action closewin = () =>
            {
                this.Close();
            };
            try
            {
                // Invoke throws InvalidOperationException when the user has already closed the
                // window and its handle is gone. That case is ignored.
                this.Invoke(closewin);
            }
            catch (InvalidOperationException)
            {
                //窗体已被关闭
            }
        }
        /// <summary>
        /// 设置动态链接库到工作空间
        /// </summary>
        private void SetDllToWorkSpace(string strSourPath, string strDesPath)
        {
            // Recursively pairs every file under strSourPath with the same relative path under
            // strDesPath. It creates destination folders along the way but copies nothing.
            // Subfolders are handled before the files of the current folder. An exception,
            // including a duplicate key in Add, sets _isFindDllSuc to false and stops only the
            // current level; entries already added stay.
            try
            {
                DirectoryInfo dir = new DirectoryInfo(strSourPath);
                string strSourSubPath = string.Empty, strDesSubPath = string.Empty;
                DirectoryInfo[] folders = dir.GetDirectories();

                foreach (DirectoryInfo folder in folders)
                {
                    strSourSubPath = strSourPath + '\\' + folder.Name;
                    strDesSubPath = strDesPath + '\\' + folder.Name;
                    if (!Directory.Exists(strDesSubPath))
                    {
                        Directory.CreateDirectory(strDesSubPath);
                    }
                    SetDllToWorkSpace(strSourSubPath, strDesSubPath);
                }

                FileInfo[] fils = dir.GetFiles();
                foreach (FileInfo fil in fils)
                {
                    strSourSubPath = strSourPath + '\\' + fil.Name;
                    strDesSubPath = strDesPath + '\\' + fil.Name;
                    _dtDllPath.Add(strSourSubPath, strDesSubPath);
                }
            }
            catch (Exception e)
            {
                _isFindDllSuc = false;
            }
        }
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            // Outside both buttons, releasing capture and sending SC_MOVE plus HTCAPTION starts a
            // drag of the window. Inside a button, the press is left for OnClick.
            _mouse = new System.Drawing.Point(e.X, e.Y);
            if ((!_close.Contains(_mouse)) && (!_min.Contains(_mouse)))
            {
                ReleaseCapture();
                SendMessage(this.Handle, WM_SYSCOMMAND, SC_MOVE + HTCAPTION, 0);
            }
        }
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {

            base.OnClosing(e);
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // Flags change only when the pointer crosses into or out of a button, so the window
            // repaints on those moves rather than on every move. Entering one button clears the
            // other button's flag.
            if (_close.Contains(e.X, e.Y) && !_isMouseEnterClose)
            {
                _isMouseEnterClose = true;
                _isMouseEnterMin = false;
                Invalidate();
            }
            else if (_min.Contains(e.X, e.Y) && !_isMouseEnterMin)
            {
                _isMouseEnterMin = true;
                _isMouseEnterClose = false;
                Invalidate();
            }
            else
            {
                if (_isMouseEnterMin)
                {
                    this._isMouseEnterMin = false;
                    Invalidate();
                }
                if (_isMouseEnterClose)
                {
                    this._isMouseEnterClose = false;
                    Invalidate();
                }
            }

            _mouse = new System.Drawing.Point(e.X, e.Y);
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            StringFormat format = new StringFormat();
            format.Alignment = StringAlignment.Center;
            format.LineAlignment = StringAlignment.Center;

            // Paint order matters: background first, then hover highlights, then the button images
            // on top, the title, the log lines, and the bar last.
            using (System.Drawing.Brush brush = new System.Drawing.SolidBrush(System.Drawing.Color.Gray))
            {
                e.Graphics.FillRectangle(brush, this.ClientRectangle);
            }
            using (Brush brush = new System.Drawing.SolidBrush(System.Drawing.Color.BlueViolet))
            {
                if (_isMouseEnterMin)
                {
                    e.Graphics.FillRectangle(brush, _min);
                }
                if (_isMouseEnterClose)
                {
                    e.Graphics.FillRectangle(brush, _close);
                }
            }

            // Image positions repeat the formulas used for _close and _min in the constructor and
            // must stay in step with them.
            e.Graphics.DrawImage(global::Update.Properties.Resources.close, new System.Drawing.Point(this.Width - global::Update.Properties.Resources.close.Width - 2, 2));
            e.Graphics.DrawImage(global::Update.Properties.Resources.minimize, new System.Drawing.Point(this.Width - global::Update.Properties.Resources.minimize.Width - global::Update.Properties.Resources.close.Width - 3, 2));
            //绘制窗体名称
            using (Font f = new Font("微软雅黑", 15))
            using (Brush br = new SolidBrush(Color.White))
            {
                e.Graphics.DrawString(m_strExeName + " Update", f, br, 5, 10);
            }
            using (Font f = new Font("微软雅黑", 10))
            using (Brush br = new SolidBrush(Color.White))
            {
                int nIndex = 0;
                foreach (var item in _info)
                {
                    // Lines are 15 pixels apart from y = 120, so the 20 lines that ShowInfo keeps
                    // end at y = 405.
                    e.Graphics.DrawString(item, f, br, 20, 120 + nIndex * 15);
                    nIndex++;
                }
            }
            //绘制进度条
            using (Pen pen = new Pen(Color.WhiteSmoke, 2))
            using (Brush brush = new SolidBrush(Color.Green))
            {
                e.Graphics.DrawRectangle(pen, _progressRec);
                // The fill scales the bar's inner width by the percentage using integer math: an
                // inner width of 441 pixels at 50 percent gives 220.
                RectangleF rect = new RectangleF(_progressRec.X + 2, _progressRec.Y + 2, (_progressRec.Width - 4) * _progress / 100, _progressRec.Height - 3);
                e.Graphics.FillRectangle(brush, rect);
                using (Font f = new Font("微软雅黑", 10))
                using (Brush br = new SolidBrush(Color.WhiteSmoke))
                {
                    e.Graphics.DrawString(_progress.ToString() + "%", f, br, _progressRec, format);
                }
            }
            format.Dispose();
        }
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
        }
        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);

            // Uses the position saved by the last mouse down or move, since click events carry no
            // coordinates.
            if (_min.Contains(_mouse))
            {
                this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            }
            else if (_close.Contains(_mouse))
            {
                Close();
            }
        }
        //模拟控制台函数
        void ShowInfo(string msg)
        {
            // Invoke blocks the worker until the line is added. Once 20 lines are held, the oldest
            // is dropped so the list fits the window. If the handle is gone, Invoke throws to the
            // calling check.
            this.Invoke(new Action(() =>
            {
                try
                {
                    if (_info.Count >= 20)
                    {
                        _info.RemoveAt(0);
                    }

                    _info.Add(msg);

                    Invalidate();
                }
                catch (Exception error_msg)
                {
                    MessageBox.Show(error_msg.Message);
                }
            }));
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Starts a fresh run of both checks on a new background thread. checkSDK clears
            // _dtDllPath, but _isFindDllSuc keeps its last value.
            _thread = new Thread(CheckVersion);
            _thread.IsBackground = true;
            _thread.Start();
        }
        private bool windowCreate = true;
        protected override void OnActivated(EventArgs e)
        {
            //首次激活时隐藏窗体，之后不再隐藏，否则窗体将无法显示。
            if (windowCreate)
            {
                // windowCreate flips after the first activation, so later activations, including
                // the one caused by Show in the checks, leave the form visible.
                this.Visible = false;
                windowCreate = false;
            }
            base.OnActivated(e);
        }
    }
}
