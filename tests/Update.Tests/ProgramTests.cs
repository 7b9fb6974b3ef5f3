/*
 * Tests the built program end to end under a virtual X display. Display starts Xvfb on :97 once
 * for the class, and each test copies the build output into a fresh temp folder and fills a temp
 * FTP root. Run then starts pyftpdlib and the program, and the test clicks windows at fixed
 * coordinates with xdotool. Start runs every command through /bin/sh in the app folder with
 * DISPLAY set, Shell captures its output, and WaitFor polls. Dispose kills the processes still
 * running and deletes both folders.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Update.Tests
{
    public class Display : IDisposable
    {
        private readonly Process _xvfb;

        public Display()
        {
            // A stale socket file would make WaitFor succeed before the new Xvfb is listening.
            if (File.Exists("/tmp/.X11-unix/X97"))
            {
                File.Delete("/tmp/.X11-unix/X97");//上次留下的
            }
            _xvfb = Process.Start("Xvfb", ":97 -screen 0 1024x768x24");
            ProgramTests.WaitFor(() => File.Exists("/tmp/.X11-unix/X97"));
        }

        public void Dispose()
        {
            // Killed without waiting for exit.
            _xvfb.Kill();
        }
    }

    // Runs the built Update.exe from a temporary copy of its folder, as the README starts it,
    // against Debian's pyftpdlib on 127.0.0.1:21 serving a root that each test fills.
    public class ProgramTests : IClassFixture<Display>, IDisposable
    {
        /// <summary>
        /// Relative to _root; Put and the assertions build paths under it.
        /// </summary>
        private const string ActiveX = "usr/local/vmwww/apache/htdocs/ActiveX";
        private readonly string _root = NewDir();
        private readonly string _app = NewDir();
        private Process _server;
        private Process _program;
        private Process _client;
        private string _window;

        public ProgramTests()
        {
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            {
                File.Copy(file, Path.Combine(_app, Path.GetFileName(file)));
            }
            // A shell script that writes a file named started next to itself, so a test can tell
            // it was launched.
            File.WriteAllText(Path.Combine(_app, "client.exe"), "#!/bin/sh\necho > \"$(dirname \"$0\")/started\"\n");
            Shell("chmod +x client.exe");
        }

        [Fact]
        public void StartsClientWhenNothingIsNewer()
        {
            // D0102 also appears in the version Run passes, and the local ThirdPart.md5 carries a
            // later date than the server's; the asserts expect nothing fetched.
            Put(ActiveX + "/setup.md5", "setup_D0102 5d41402abc4b2a76b9719d911017c592\n");
            Put(ActiveX + "/setup.exe", "installer");
            Put(ActiveX + "/imossdk/ThirdPart.md5", "ThirdPart_D20261101 5d41402abc4b2a76b9719d911017c592\n");
            Put(ActiveX + "/imossdk/ThirdPart/a.dll", "a");
            File.WriteAllText(Path.Combine(_app, "ThirdPart.md5"), "ThirdPart_D20261201 5d41402abc4b2a76b9719d911017c592\n");
            Run("secret");
            Assert.False(File.Exists(Path.Combine(_app, "patch_setup", "setup.exe")));
            Assert.False(Directory.Exists(Path.Combine(_app, "ThirdPart")));

            Click(20, 20);//窗体拖动
            Click(178, 126);//是
            Assert.True(WaitFor(() => File.Exists(Path.Combine(_app, "started"))));
            // log holds the program's redirected output from Run.
            Assert.DoesNotContain("Exception", File.ReadAllText(Path.Combine(_app, "log")));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]//a.dll正在运行，拷贝失败
        public void CopiesNewerSdkPatchTree(bool busy)
        {
            Put(ActiveX + "/imossdk/ThirdPart.md5", "ThirdPart_D20261201 5d41402abc4b2a76b9719d911017c592\n");
            // Newline, NUL and a non-ASCII character make the byte comparison below catch any
            // text-mode or encoding change; WriteAllText stores the last one as two UTF-8 bytes.
            Put(ActiveX + "/imossdk/ThirdPart/a.dll", "a\n\0\u00ff");
            Put(ActiveX + "/imossdk/ThirdPart/sub/b.dll", "b\r\n");
            if (busy)
            {
                Directory.CreateDirectory(Path.Combine(_app, "ThirdPart"));
                // /bin/sleep running as ThirdPart/a.dll keeps that file busy for 60 seconds, so
                // writing over it fails while it runs.
                File.Copy("/bin/sleep", Path.Combine(_app, "ThirdPart", "a.dll"));
                Shell("chmod +x ThirdPart/a.dll");
                _client = Start("ThirdPart/a.dll 60", false);
            }
            Run("secret");
            if (busy)
            {
                Assert.False(File.Exists(Path.Combine(_app, "ThirdPart.md5")));//下次重新更新
                return;
            }
            foreach (string file in new[] { "ThirdPart.md5", "ThirdPart/a.dll", "ThirdPart/sub/b.dll" })
            {
                // Byte-for-byte comparison with the server copy, including the md5 file itself.
                Assert.Equal(File.ReadAllBytes(Path.Combine(_root, ActiveX, "imossdk", file)), File.ReadAllBytes(Path.Combine(_app, file)));
            }
            // The staging folder is expected to be gone after the copy.
            Assert.False(Directory.Exists(Path.Combine(_app, "patch_imossdk")));
        }

        [Theory]
        [InlineData("installer", true)]
        [InlineData("tampered", false)]//md5不符，不安装
        public void FetchesOtherSetupAndEndsClient(string setup, bool ends)
        {
            // Both rows use the same md5 line, so only the setup content differs between them.
            Put(ActiveX + "/setup.md5", "setup_D0201 97384261b8bbf966df16e5ad509922db\n");
            Put(ActiveX + "/setup.exe", setup);
            // sleeper plays the running client, so the test can see whether the program ends it.
            File.Copy("/bin/sleep", Path.Combine(_app, "sleeper"));
            Shell("chmod +x sleeper");
            _client = Start("./sleeper 60", false);
            Run("secret");
            // The download is expected in both rows, even when the content does not match.
            Assert.Equal(setup, File.ReadAllText(Path.Combine(_app, "patch_setup", "setup.exe")));
            // A row expected to keep running must sit through the whole wait, so that wait is kept
            // at one second.
            Assert.Equal(ends, _client.WaitForExit(ends ? 10000 : 1000));
        }

        [Fact]
        public void ClosingWindowDuringDownloadStillAsks()
        {
            string setup = Path.Combine(_root, ActiveX, "setup.exe");
            Put(ActiveX + "/setup.md5", "setup_D0201 97384261b8bbf966df16e5ad509922db\n");
            // As a named pipe, setup.exe blocks the server's read until something writes into it.
            Shell("mkfifo " + setup);//写入之前下载停在这里
            // Waits for Form1 rather than Form2 because the download is still blocked.
            Run("secret", "Form1");
            Click(410, 14);//关闭
            _window = Window("Form2");
            // Opening the pipe read-write with 1<> does not wait for a reader; the write lets the
            // blocked transfer finish.
            Shell("echo installer 1<>" + setup);
            Thread.Sleep(2000);
            // The program must still be waiting on the Form2 answer.
            Assert.False(_program.HasExited);
            Click(280, 126);//否
            Assert.True(_program.WaitForExit(10000));
        }

        [Theory]
        [InlineData("wrong", ActiveX)]//登录被拒绝
        [InlineData("secret", "elsewhere")]//目录不存在
        public void FetchesNothingOnFailureAndStillAsks(string password, string folder)
        {
            // With folder "elsewhere" the files sit outside the ActiveX path.
            Put(folder + "/setup.md5", "setup_D0201 5d41402abc4b2a76b9719d911017c592\n");
            Put(folder + "/imossdk/ThirdPart.md5", "ThirdPart_D20261201 5d41402abc4b2a76b9719d911017c592\n");
            Run(password);
            Click(280, 126);//否
            Assert.True(_program.WaitForExit(10000));
            Assert.False(Directory.Exists(Path.Combine(_app, "patch_setup")));
            Assert.False(Directory.Exists(Path.Combine(_app, "patch_imossdk")));
            Assert.False(File.Exists(Path.Combine(_app, "started")));
        }

        //启动服务器和程序，等到窗体出现
        private void Run(string password, string window = "Form2")
        {
            // -w allows writes; only user/secret logs in, so the password argument decides whether
            // login succeeds.
            _server = Start("/usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p 21 -d " + _root + " -u user -P secret -w 2>/dev/null", false);
            Assert.True(WaitFor(() =>
            {
                try
                {
                    new TcpClient("127.0.0.1", 21).Close();
                    return true;
                }
                catch (SocketException)
                {
                    return false;
                }
            }));
            // Arguments follow the usage order: host, version, process name, setup name, exe name,
            // user, password.
            _program = Start("mono Update.exe 127.0.0.1 V3.1D0102 sleeper.exe setup client.exe user " + password + " >log 2>&1", false);
            _window = Window(window);
            Assert.NotEqual("", _window);
            Assert.DoesNotContain("Exception", File.ReadAllText(Path.Combine(_app, "log")));
        }

        private string Window(string name)
        {
            // --sync waits for the window and timeout bounds it; an empty result means no window
            // appeared.
            return Shell("timeout 60 xdotool search --sync --onlyvisible --name " + name).Trim();
        }

        private void Click(int x, int y)
        {
            // Coordinates are relative to the window found last.
            Shell("xdotool mousemove --window " + _window + " " + x + " " + y + " click 1");
        }

        private void Put(string path, string text)
        {
            string file = Path.Combine(_root, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
        }

        private Process Start(string command, bool output)
        {
            // exec replaces the shell, so Kill stops the command itself and not only the shell.
            ProcessStartInfo info = new ProcessStartInfo("/bin/sh", "-c \"exec " + command + "\"");
            info.UseShellExecute = false;
            info.RedirectStandardOutput = output;
            info.WorkingDirectory = _app;
            info.EnvironmentVariables["DISPLAY"] = ":97";
            // MONO_IOMAP=all makes Mono tolerate path case and backslash differences.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(info);
        }

        private string Shell(string command)
        {
            using (Process process = Start(command, true))
            {
                // ReadToEnd returns once the command closes its output.
                return process.StandardOutput.ReadToEnd();
            }
        }

        internal static bool WaitFor(Func<bool> done)
        {
            // At most 100 polls of 200 ms, about 20 seconds; the final call decides the result.
            for (int i = 0; i < 100 && !done(); i++)
            {
                Thread.Sleep(200);
            }
            return done();
        }

        private static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }

        public void Dispose()
        {
            // Processes are stopped and awaited first so their files are no longer in use when the
            // folders are deleted.
            foreach (Process process in new[] { _program, _server, _client })
            {
                if (process != null && !process.HasExited)
                {
                    process.Kill();
                    process.WaitForExit();
                }
            }
            Directory.Delete(_root, true);
            Directory.Delete(_app, true);
        }
    }
}
