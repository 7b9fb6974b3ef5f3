/*
 * Speaks a small FTP client over a raw TCP control connection on port 21. Connect logs in and
 * switches to binary type; later calls go through SendCommand, which writes one CRLF-terminated
 * line and blocks in ReadReply until the final reply code arrives. Transfers go through OpenData,
 * which requests passive mode, connects to the address in the 227 reply and only then sends RETR
 * or NLST. CheckDownloadDir walks a remote tree and fills DownloadFilePath with pairs in the shape
 * DownLoadFile takes. Connect must succeed first, since every other call uses the stream and
 * reader it creates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
namespace Update
{
    class FtpClient : IDisposable
    {
        private string _host;
        private string _user;
        private string _password;
        private TcpClient _control = null;//控制连接
        private NetworkStream _stream = null;
        private StreamReader _reader = null;
        /// <summary>
        /// Overwritten by every ReadReply; OpenData uses the last line as its exception message.
        /// </summary>
        private string _reply = "";//最后一次应答

        /// <summary>
        /// Only CheckDownloadDir writes this and only ever sets it to false, so a failure in any
        /// nested directory stays visible after the walk.
        /// </summary>
        public bool IsCheckDownloadDirSuc = true;//是否查找服务器文件成功
        /// <summary>
        /// Keys are full remote paths built as directory + "/" + name; listing the same path again
        /// overwrites the entry.
        /// </summary>
        public Dictionary<string, string> DownloadFilePath = new Dictionary<string, string>();//服务器文件 -> 本地目录

        public FtpClient(string host, string user, string password)
        {
            _host = host;
            _user = user;
            _password = password;
        }

        //连接并登录服务器
        public bool Connect()
        {
            try
            {
                _control = new TcpClient(_host, 21);
                _stream = _control.GetStream();
                _reader = new StreamReader(_stream, Encoding.UTF8);
                // Any greeting other than 220 returns false with the socket still open; Dispose
                // then sends QUIT and closes it.
                if (ReadReply() != 220)
                {
                    return false;
                }
                int code = SendCommand(FtpCommand.USER + _user);
                // 331 asks for a password; a server that answers USER with 230 directly skips
                // PASS.
                if (code == 331)
                {
                    code = SendCommand(FtpCommand.PASS + _password);
                }
                return code == 230 && SendCommand(FtpCommand.TYPEI) == 200;
            }
            catch (Exception)
            {
                // Socket errors and the IOException from ReadReply on a closed connection both end
                // up as false here.
                return false;
            }
        }

        //改变工作目录
        public bool ChangeDir(string path)
        {
            try
            {
                return SendCommand(FtpCommand.CWD + path) == 250;
            }
            catch (Exception)
            {
                return false;
            }
        }

        //以二进制方式下载文件到本地目录
        public bool DownLoadFile(string localDir, string remoteFile)
        {
            try
            {
                // OpenData has already sent RETR and seen 150 or 125. Only the last path segment
                // names the local file: "/a/sub/b.dll" into "C:\x" gives "C:\x\b.dll", truncating
                // any existing file.
                using (TcpClient data = OpenData(FtpCommand.RETR + remoteFile))
                {
                    using (FileStream fs = new FileStream(Path.Combine(localDir, Path.GetFileName(remoteFile)), FileMode.Create))
                    {
                        data.GetStream().CopyTo(fs);
                    }
                }
                // CopyTo runs until the server closes the data socket; the 226 reply must be read
                // so it is not mistaken for the reply to the next command.
                return ReadReply() == 226;
            }
            catch (Exception)
            {
                return false;
            }
        }

        //遍历服务器目录，记录每个文件及其对应的本地目录
        public void CheckDownloadDir(string localDir, string remoteDir)
        {
            // Names are gathered first because SIZE commands can't be sent until the listing's 226
            // reply has been consumed.
            List<string> names = new List<string>();
            try
            {
                // Created even when the remote directory turns out to be empty.
                Directory.CreateDirectory(localDir);
                using (TcpClient data = OpenData(FtpCommand.NLST + remoteDir))
                {
                    StreamReader sr = new StreamReader(data.GetStream(), Encoding.UTF8);
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        if (line != "")
                        {
                            names.Add(line);
                        }
                    }
                }
                if (ReadReply() != 226)
                {
                    IsCheckDownloadDirSuc = false;
                    return;
                }
                foreach (string name in names)
                {
                    // TrimEnd avoids a doubled slash: "/ActiveX/" plus "a.dll" gives
                    // "/ActiveX/a.dll".
                    string remotePath = remoteDir.TrimEnd('/') + "/" + name;
                    //文件有大小，目录没有
                    if (SendCommand(FtpCommand.SIZE + remotePath) == 213)
                    {
                        DownloadFilePath[remotePath] = localDir;
                    }
                    else
                    {
                        CheckDownloadDir(Path.Combine(localDir, name), remotePath);
                    }
                }
            }
            catch (Exception)
            {
                // Entries already added stay in DownloadFilePath. Each recursive call catches its
                // own exceptions, so an error in one subdirectory does not stop its siblings.
                IsCheckDownloadDirSuc = false;
            }
        }

        public void Dispose()
        {
            if (_control == null)
            {
                return;
            }
            try
            {
                // A failed QUIT is ignored so the socket is still closed.
                SendCommand(FtpCommand.QUIT);
            }
            catch (Exception)
            {
            }
            _control.Close();
            // Makes a second Dispose a no-op.
            _control = null;
        }

        //被动模式打开数据连接并发送命令，服务器不开始传输时抛出异常
        private TcpClient OpenData(string command)
        {
            // Every transfer needs its own PASV and its own data connection.
            if (SendCommand(FtpCommand.PASV) != 227)
            {
                throw new IOException(_reply);
            }
            Match m = Regex.Match(_reply, @"(\d+),(\d+),(\d+),(\d+),(\d+),(\d+)");
            string ip = m.Groups[1].Value + "." + m.Groups[2].Value + "." + m.Groups[3].Value + "." + m.Groups[4].Value;
            // The data socket is opened before the command so the server can start sending at
            // once.
            TcpClient data = new TcpClient(ip, int.Parse(m.Groups[5].Value) * 256 + int.Parse(m.Groups[6].Value));
            int code = SendCommand(command);
            // 150 and 125 both mean the transfer is starting; anything else closes the socket and
            // throws.
            if (code != 150 && code != 125)
            {
                data.Close();
                throw new IOException(_reply);
            }
            return data;
        }

        private int SendCommand(string command)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(command + "\r\n");
            _stream.Write(bytes, 0, bytes.Length);
            return ReadReply();
        }

        //读取应答，多行应答读到"nnn "开头的最后一行
        private int ReadReply()
        {
            do
            {
                _reply = _reader.ReadLine();
                if (_reply == null)
                {
                    // A closed stream throws, so the callers' catch blocks turn a lost connection
                    // into false.
                    throw new IOException("connection closed");
                }
            } while (_reply.Length < 4 || _reply[3] != ' ' || !char.IsDigit(_reply[0]));
            return int.Parse(_reply.Substring(0, 3));
        }
    }
}
