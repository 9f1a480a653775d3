/*
 * Drives a remote shell on a mining rig, either through a PuTTY window it launches and types into
 * or through an SSH.NET shell stream, and uses SFTP for file transfer. Output comes back through
 * one StreamReader, over either the PuTTY session log or the SSH shell stream. WaitText polls that
 * reader for prompt strings, and Send writes to the shell stream when an SSH client exists or
 * posts characters to the PuTTY window otherwise. The private state moves from Started through
 * LoginOK and SudoOK to ShowMiner, and most operations check it and IsCanceled first. The rig OS
 * is identified from its host key and chooses the credentials, the banner parser and the commands.
 * Pool switching, activation, vbios backup and flash, and MAC reading are all built on Send,
 * WaitText and the SFTP helpers, and expect a root shell to be open already.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Bribevan;
using Newtonsoft.Json.Linq;
using Renci.SshNet;
using Renci.SshNet.Common;
using static Bribevan.WinApi;

namespace sellavio
{
    /// <summary>
    /// 使用putty进行ssh通信的客户端。
    /// </summary>
    public class SshInfo : Disposable, System.Windows.Forms.IWin32Window
    {
        #region 静态成员
        /// <summary>
        /// PuTTY-format host key values that identify a sellavio rig. StartPutty compares the
        /// stored registry value against this set before the mos and hive sets, so a value present
        /// in more than one set selects sellavio. The first entry is also the value pre-seeded for
        /// miners with a positive MinersID.
        /// </summary>
        private static readonly string[] SellavioPuttyKeys = new string[]
        {
            "0x3186071e004eaa3a01a97468185637c0b1076febdc192dad762c54a510d4e45e,0x11d2f2854fe99ce9c73d3502bea0ddcecf9636162a3414eadbd9ff10088a663f",
            "0x20b13cbe2864df3ca0063db92a4e1724579b20b54878a274c76c7a9e4cdb821c,0x28e1dc1d9271a261ccb9d86696de092b7bf96ed752245832ae2b9f65946c68d1",
            "0x90ebc0fae259b776a2e067fceafd769aeaa69283fae481366b95512573f636b,0x36e9ff735d0cf9bf84256775c4b577611193f9ec91ffb1b5295f80d220fca870"
        };

        /// <summary>
        /// 这些IP用来登录kkos更改配置，需要手动登录。
        /// </summary>
        public static readonly string[] ManualLoginIp = new string[]
        {
            "203.0.113.161",
            "203.0.113.162",
            "203.0.113.163",
            "203.0.113.164",
            "203.0.113.165"
        };

        /// <summary>
        /// Base64 SSH host key fingerprints of mos rigs, matched in Client_HostKeyReceived to
        /// switch os to mos during an SSH.NET connect.
        /// </summary>
        private static readonly string[] MosSshKeys = new string[]
        {
            "tJxgGg1OkIvLDkc9X4v+uA=="
        };

        /// <summary>
        /// PuTTY-format host key values that mark a rig as mos when found in the registry after
        /// PuTTY has connected.
        /// </summary>
        private static readonly string[] MosPuttyKeys = new string[]
        {
            "0x38f594362925119a6bb455977888613462840c280db93caafdbe8d94444649ab,0x510e2ba005c8635ba7be41e0ec34381fef964d172ba0a4efc4cd8a0819c47fa0",
            "0x611bd04055eb29c6b3df557c7dffc9551a53c63253e4562a0f9813456be61938,0x68dafff6eff2c73c073f9ee63dd44af10045b655feb2bcd5cc7b345f9b774bb6",
            "0x5e232cf55689cfc8c57f2d25906a0343bc97460713d3caed7202a448daf58a2f,0x573ad58fc1a3ef930be2d59590c251410aeb7bddbee6b7101b8c07e56383201e",
            "0x185d399a8e051f4b591d2a6c4897d55b07b77fdf77d55341a2b929cfd4614d01,0x6570f10779c5816f4100424c109abc61da5173e4c9132de3456a10d1cce3ca68",
            "0x7e2848822074da6bffbfd885b9878bcd12ee331f2844dc07415b64cc40fc88d8,0x223cbe164493814677537e39f6c13c40352901e72c882ee5e7c0d6e926b908b1"
        };

        /// <summary>
        /// PuTTY-format host key values that mark a rig as hive; consulted only when the value
        /// matched neither the sellavio set nor the mos set.
        /// </summary>
        private static readonly string[] HivePuttyKeys = new string[]
        {
            "0x90ebc0fae259b776a2e067fceafd769aeaa69283fae481366b95512573f636b,0x36e9ff735d0cf9bf84256775c4b577611193f9ec91ffb1b5295f80d220fca870"
        };

        /// <summary>
        /// Command that ShowMiner types to bring up the miner output for each detected OS; the
        /// indexer throws KeyNotFoundException for an OS that has no entry.
        /// </summary>
        private static readonly Dictionary<MinerSystem, string> MinerCmd = new Dictionary<MinerSystem, string>()
        {
            { MinerSystem.sellavio, "miner" },
            { MinerSystem.mos, "mosh -t miner" },
            { MinerSystem.hive, "miner" },
        };

        /// <summary>
        /// Vbios导出目录。
        /// </summary>
        public static readonly string vBiosDir = "vBios";
        /// <summary>
        /// Vbios备份日志导出目录。
        /// </summary>
        public static readonly string vBiosLogDir = Path.Combine(vBiosDir, "log");
        /// <summary>
        /// Vbios备份目录。
        /// </summary>
        public static readonly string vBiosBackupsDir = Path.Combine(vBiosDir, "Backups");

        /// <summary>
        /// Static, so it is shared by every SshInfo; BackupVbios(int) locks on the ROM file name so
        /// that two sessions with identical cards do not download to the same local file at once.
        /// </summary>
        private static readonly StringListLocker vBiosLock = new StringListLocker();
        #endregion
        #region 字段
        /// <summary>
        /// Target address, taken from miner.NewIP or the ip argument; it is used for connections,
        /// the PuTTY command line, the registry value name and the expected window title.
        /// </summary>
        private readonly string host;
        /// <summary>
        /// Null when the instance is built from a bare IP; the login parsers and GetCardInfo then
        /// return true without touching it, while StartPutty, BackupVbios and GetMacAddress
        /// dereference it directly.
        /// </summary>
        private readonly MinerInfo miner;
        /// <summary>
        /// Owned by the caller and never disposed here; its token is linked into the PuTTY wait
        /// loops and checked through IsCanceled.
        /// </summary>
        private readonly System.Threading.CancellationTokenSource tokenSource;
        /// <summary>
        /// True once an error was recorded, the caller requested cancellation, or the PuTTY process
        /// has exited; in SSH mode Process stays null, so only the first two apply. Nearly every
        /// public operation checks this first.
        /// </summary>
        private bool IsCanceled => state == PuttyState.Error || tokenSource.IsCancellationRequested || (Process != null && Process.HasExited);
        /// <summary>
        /// Created only by BackupVbios(Client) and SuperFlashVbios; GetCardInfo and
        /// BackupVbios(int) append to it, so they rely on one of those two having run first.
        /// </summary>
        private Log vbiosLog;
        /// <summary>
        /// Set by every Send before its early returns; WaitText uses its length to skip the echoed
        /// command when building LastStr.
        /// </summary>
        private string lastSend;
        /// <summary>
        /// Chooses the credentials, the login parsing and the commands. It is set from the PuTTY
        /// registry key in StartPutty or by Client_HostKeyReceived during an SSH connect. Until
        /// then it holds the enum's default value, whose name StartSshClient still uses as user and
        /// password.
        /// </summary>
        private MinerSystem os;
        /// <summary>
        /// Progress of the session; Error stops WaitText and Send, and ShowMiner, Reboot and
        /// RestartMiner act only in SudoOK.
        /// </summary>
        private PuttyState state;
        /// <summary>
        /// Non-null means Send writes to shellStream instead of posting keystrokes to the PuTTY
        /// window.
        /// </summary>
        private SshClient sshClient;
        private ShellStream shellStream;
        private SftpClient sftpClient;
        /// <summary>
        /// putty日志读取。
        /// </summary>
        private FileStream fileStream;
        /// <summary>
        /// putty日志读取。
        /// </summary>
        private StreamReader streamReader;
        /// <summary>
        /// 用于WaitText方法计时。
        /// </summary>
        private readonly Stopwatch stopwatch = new Stopwatch();
        #endregion
        #region 属性
        /// <summary>
        /// Output captured by the last WaitText, or the banner read in StartSshClient, starting
        /// after the echoed command; the login parsers split it into lines.
        /// </summary>
        public string LastStr;
        /// <summary>
        /// putty状态。
        /// </summary>
        private enum PuttyState
        {
            /// <summary>
            /// 出现错误。
            /// </summary>
            Error = -1,
            /// <summary>
            /// 创建。
            /// </summary>
            Created = 0,
            /// <summary>
            /// 启动。
            /// </summary>
            Started = 1,
            /// <summary>
            /// 登陆成功。
            /// </summary>
            LoginOK = 2,
            /// <summary>
            /// 切换到root用户。
            /// </summary>
            SudoOK = 3,
            /// <summary>
            /// 显示矿工输出窗口。
            /// </summary>
            ShowMiner = 4,
        }
        /// <summary>
        /// 声明PuTTY日志文件路径。
        /// </summary>
        public string PuttyLogPath { get; set; }
        /// <summary>
        /// 获取PuTTY窗口句柄。
        /// </summary>
        public IntPtr Handle { get; private set; }
        /// <summary>
        /// PuTTY进程。
        /// </summary>
        public System.Diagnostics.Process Process { get; private set; }
        #endregion
        #region 方法
        /// <summary>
        /// ssh或sftp客户端。
        /// </summary>
        /// <param name="miner">矿工。</param>
        /// <param name="tokenSource">用于其他线程取消当前线程。</param>
        public SshInfo(MinerInfo miner, CancellationTokenSource tokenSource)
        {
            host = miner.NewIP;
            this.miner = miner;
            this.tokenSource = tokenSource;
        }

        /// <summary>
        /// ssh或sftp客户端。
        /// </summary>
        /// <param name="ip">IP地址。</param>
        /// <param name="tokenSource">用于其他线程取消当前线程。</param>
        public SshInfo(string ip, CancellationTokenSource tokenSource)
        {
            host = ip;
            this.tokenSource = tokenSource;
        }

        /// <summary>
        /// Releases the SSH and SFTP clients and the log reader; the PuTTY process is not stopped
        /// here, Kill does that.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            sshClient?.Dispose();
            sftpClient?.Dispose();
            fileStream?.Dispose();
            streamReader?.Dispose();
            base.Dispose(disposing);
        }
        /// <summary>
        /// 开始ssh客户端。
        /// </summary>
        public bool StartSshClient()
        {
            // Retries without limit while Connect throws SshConnectionException and leaves only
            // when IsCanceled becomes true; any other exception marks the session as Error.
            while (true)
            {
                try
                {
                    // A failed attempt leaves the old client behind, so it is disposed before each
                    // new one is created.
                    sshClient?.Dispose();
                    // Both the user name and the password are the name of the current os value.
                    // For a mos host while os is still something else, Client_HostKeyReceived
                    // refuses trust on the first attempt but switches os to mos. If that refusal
                    // makes Connect throw SshConnectionException, the next pass connects with the
                    // mos name and the handler now trusts the key.
                    sshClient = new SshClient(host, os.ToString(), os.ToString());
                    sshClient.HostKeyReceived += Client_HostKeyReceived;
                    // Each attempt gives up after 10 seconds, so a host that is down costs one
                    // loop pass every 10 seconds until cancellation.
                    sshClient.ConnectionInfo.Timeout = TimeSpan.FromSeconds(10);
                    sshClient.Connect();
                    if (IsCanceled) return false;
                    shellStream = sshClient.CreateShellStream(host, 300, 50, 1600, 900, 1024);
                    // Replaces the reader used by WaitText and Send, so from here on all output
                    // comes from the shell stream rather than from a PuTTY log.
                    streamReader = new StreamReader(shellStream);
                    // Takes whatever banner text has arrived so far so that GetSellavioLoginInfo
                    // can parse it; text that arrives later is not part of this parse.
                    LastStr = streamReader.ReadToEnd();
                    state = PuttyState.LoginOK;
                    // GetSellavioLoginInfo returns true when miner is null; a false result, from
                    // cancellation or the user choosing Cancel, ends the method without sudo.
                    if (GetSellavioLoginInfo())
                    {
                        // The root password is again the os name.
                        return Sudo(os.ToString());
                    }
                    return false;
                }
                catch (SshConnectionException)
                {
                    if (IsCanceled) return false;
                    continue;
                }
                catch
                {
                    state = PuttyState.Error;
                    return false;
                }
            }
        }
        /// <summary>
        /// 开始sftp客户端。
        /// </summary>
        public bool StartSftpClient()
        {
            // Same retry pattern as StartSshClient with a 5 second timeout; success does not
            // change state, so SFTP can run alongside a PuTTY or SSH shell session.
            while (true)
            {
                try
                {
                    sftpClient?.Dispose();
                    sftpClient = new SftpClient(host, os.ToString(), os.ToString());
                    sftpClient.HostKeyReceived += Client_HostKeyReceived;
                    sftpClient.ConnectionInfo.Timeout = TimeSpan.FromSeconds(5);
                    sftpClient.Connect();
                    return true;
                }
                catch (SshConnectionException)
                {
                    if (IsCanceled) return false;
                    continue;
                }
                catch
                {
                    state = PuttyState.Error;
                    return false;
                }
            }
        }

        /// <summary>
        /// SSH.NET raises this during key exchange with CanTrust already true, so only keys listed
        /// in MosSshKeys can be refused. For a mos key, trust is granted only when os already
        /// equals mos; otherwise the connect is refused and os becomes mos for the next pass of the
        /// retry loop.
        /// </summary>
        private void Client_HostKeyReceived(object sender, Renci.SshNet.Common.HostKeyEventArgs e)
        {
            if (BoolHelper.Equals(Convert.ToBase64String(e.FingerPrint), MosSshKeys))
            {
                e.CanTrust = os == MinerSystem.mos;
                os = MinerSystem.mos;
            }
        }

        #region putty
        /// <summary>
        /// 启动一个PuTTY。
        /// </summary>
        /// <param name="showMiner">是否启动矿工窗口。</param>
        public bool StartPutty(bool showMiner)
        {
            // Set unconditionally, so an earlier Error on this instance is cleared when PuTTY is
            // started again.
            state = PuttyState.Started;
            // miner is dereferenced here, so StartPutty needs the MinerInfo constructor.
            if (miner.MinersID > 0)
            {
                using (Microsoft.Win32.RegistryKey rootKey = Microsoft.Win32.Registry.CurrentUser)
                using (Microsoft.Win32.RegistryKey sshHostKeys = rootKey.CreateSubKey(@"SOFTWARE\SimonTatham\PuTTY\SshHostKeys"))
                {
                    // PuTTY's value name format: key type, "@", port 22, ":", then the host.
                    string name = "ssh-ed25519@22:" + host;
                    // An existing stored key is left as it is; only a missing value is seeded with
                    // the first sellavio key.
                    if (sshHostKeys.GetValue(name) == null)
                    {
                        sshHostKeys.SetValue(name, SellavioPuttyKeys[0]);
                    }
                }
            }
            // -sessionlog makes PuTTY write the terminal output to PuttyLogPath, which becomes the
            // text source for WaitText. The path must be set before this call, and the loop below
            // treats the file's appearance as the session having started.
            string arg = host + " -sessionlog \"" + PuttyLogPath + '"';
            try
            {
                ProcessStartInfo s = new ProcessStartInfo() { FileName = "putty.exe", Arguments = arg, WindowStyle = ProcessWindowStyle.Minimized };
                // A failure to launch putty.exe ends in the catch below with state Error.
                Process = System.Diagnostics.Process.Start(s);
            }
            catch (Exception)
            {
                state = PuttyState.Error;
                return false;
            }
            // Waits up to 5 seconds for the main window, polling every 10 ms; the linked source
            // also ends the wait when the caller cancels.
            using (CancellationTokenSource cancelSource = CancellationTokenSource.CreateLinkedTokenSource(tokenSource.Token, new CancellationTokenSource(5000).Token))
            {
                while (Process.MainWindowHandle == IntPtr.Zero)
                {
                    if (!CancellationTokenSourceHelper.Delay(cancelSource, 10))
                    {
                        state = PuttyState.Error;
                        // The message is shown only on the 5 second timeout, not when the caller
                        // cancelled.
                        if (!tokenSource.IsCancellationRequested)
                        { System.Windows.Forms.MessageBox.Show(this, "找不到窗口。"); }
                        return false;
                    }
                }
            }
            Handle = Process.MainWindowHandle;
            // The window stays hidden while the login is automated and is brought to the front
            // again after the OS check.
            ShowWindowAsync(Handle, ShowWindowCommands.Hide);
            // Title PuTTY gives a connected session window, used below to pick the terminal window
            // out of the process's windows.
            string ipText = host + " - PuTTY";
            // Waits up to 20 seconds for the session log to exist, and on each 10 ms tick inspects
            // every top-level window owned by this PuTTY process.
            using (CancellationTokenSource cancelSource = CancellationTokenSource.CreateLinkedTokenSource(tokenSource.Token, new CancellationTokenSource(20000).Token))
            {
                while (!File.Exists(PuttyLogPath))
                {
                    // Once state is Error (set by the fatal-error case below), or the wait times
                    // out or is cancelled, the else branch kills PuTTY and fails.
                    if (state != PuttyState.Error && CancellationTokenSourceHelper.Delay(cancelSource, 10))
                    {
                        EnumWindows(delegate (IntPtr hWnd)
                        {
                            GetWindowThreadProcessId(hWnd, out int processId);
                            if (Process.Id == processId)
                            {
                                string windowText = GetWindowText(hWnd);
                                switch (windowText)
                                {
                                    case "About PuTTY":
                                        break;
                                    case "PuTTY Security Alert":
                                        // Confirms PuTTY's host key prompt by clicking the button
                                        // whose caption is the localized Yes text; the lookup
                                        // works only when the dialog shows exactly that caption.
                                        MessageClick(FindWindowEx(hWnd, IntPtr.Zero, "Button", "是(&Y)"));
                                        break;
                                    case "PuTTY Fatal Error":
                                        Kill();
                                        state = PuttyState.Error;
                                        // Returning false stops the enumeration; the next loop
                                        // pass sees Error and returns false.
                                        return false;
                                    default:
                                        // Switches the handle to another PuTTY-class window titled
                                        // "host - PuTTY", so that keystrokes go to the session
                                        // terminal.
                                        if (hWnd != Handle && IsClassName(hWnd, "PuTTY") && windowText == ipText)
                                        {
                                            Handle = hWnd;
                                        }
                                        break;
                                }
                            }
                            return true;
                        });
                    }
                    else
                    {
                        Kill();
                        state = PuttyState.Error;
                        return false;
                    }
                }
            }
            if (IsCanceled) return false;
            //检查是否支持的系统。
            using (Microsoft.Win32.RegistryKey rootKey = Microsoft.Win32.Registry.CurrentUser)
            using (Microsoft.Win32.RegistryKey sshHostKeys = rootKey.OpenSubKey(@"SOFTWARE\SimonTatham\PuTTY\SshHostKeys"))
            {
                // By now PuTTY has stored the host key, either seeded above or accepted through
                // the alert, so its value identifies the rig OS.
                if (sshHostKeys != null)
                {
                    string puttyKeys = (string)sshHostKeys.GetValue("ssh-ed25519@22:" + host);
                    if (BoolHelper.Equals(puttyKeys, SellavioPuttyKeys))
                    {
                        os = MinerSystem.sellavio;
                    }
                    else if (BoolHelper.Equals(puttyKeys, MosPuttyKeys))
                    {
                        os = MinerSystem.mos;
                    }
                    else if (BoolHelper.Equals(puttyKeys, HivePuttyKeys))
                    {
                        os = MinerSystem.hive;
                    }
                    else
                    {
                        ShowWindowSetForeground(Handle);
                        System.Windows.Forms.MessageBox.Show(this, "不支持此系统的自动登陆，请手动登陆。\nKey:\n" + puttyKeys);
                        state = PuttyState.Error;
                        // Returns true with state Error. The window is left in front for the user
                        // to log in by hand, and IsCanceled turns every later automated call into
                        // a no-op.
                        return true;
                    }
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show(this, "无法打开注册表: SimonTatham\\PuTTY\\SshHostKeys");
                    state = PuttyState.Error;
                    return false;
                }
            }
            if (IsCanceled) return false;
            // FileShare.ReadWrite lets this reader open the log while PuTTY keeps it open for
            // writing; each ReadToEnd then returns only what PuTTY appended since the previous
            // read.
            fileStream = new FileStream(PuttyLogPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            streamReader = new StreamReader(fileStream);
            ShowWindowSetForeground(Handle);
            // Login runs only after "login as:" appears within 20 seconds; showMiner has an effect
            // only when Login ended in SudoOK.
            if (WaitText(20000, "login as:") >= 0 && Login())
            {
                if (showMiner)
                {
                    ShowMiner();
                }
                return true;
            }
            state = PuttyState.Error;
            return false;
        }
        #endregion

        /// <summary>
        /// 等待文本输出。
        /// </summary>
        /// <param name="millisecondsDelay">等待时间。</param>
        /// <param name="anyOf">可以是任意的一组字符串。</param>
        public int WaitText(int millisecondsDelay, params string[] anyOf)
        {
            // Returns the index in anyOf of the pattern found in the output read since the call
            // began, or -1 on timeout, cancellation or error.
            if (IsCanceled) return -1;
            if (state == PuttyState.Error) return -1;
            bool removeStr = false;
            // With no patterns it waits for the next shell prompt, a line break followed by either
            // a terminal-title escape sequence or "root@".
            if (anyOf == null || anyOf.Length == 0)
            {
                anyOf = new string[] { "\r\n\u001B]0;", "\r\nroot@" };
                removeStr = true;
            }
            int index = -1;
            stopwatch.Restart();
            StringBuilder wait = new StringBuilder();
            // Start of the command's own output in the accumulated text: the length of the last
            // sent text plus 2 for the echoed line break. Example: after Send("cd /tmp"), 7 + 2
            // gives 9, so LastStr begins after the echo.
            int startIndex = StringHelper.Length(lastSend, -2) + 2;
            do
            {
                if (IsCanceled) return -1;
                // Reads only what has arrived since the previous read; anything read before this
                // call, which Send drains, is never matched.
                string str = streamReader.ReadToEnd();
                if (str.Length > 0)
                {
                    wait.Append(str);
                    // Clamped so that a reply shorter than the echo yields an empty LastStr
                    // instead of an ArgumentOutOfRangeException.
                    int clampedStart = Math.Min(startIndex, wait.Length);
                    LastStr = wait.ToString(clampedStart, wait.Length - clampedStart);
                    // Matching runs over the whole accumulated text, echo included, while LastStr
                    // excludes the echo.
                    index = StringHelper.Matchs(wait.ToString(), StringMatchs.IgnoreCaseContains, anyOf);
                }
                if (index >= 0) break;
                // Polls every 10 ms until the stopwatch passes millisecondsDelay; the read happens
                // before the time check, so the wait can run over by one poll.
                Task.Delay(10).Wait();
            } while (stopwatch.ElapsedMilliseconds < millisecondsDelay);
            stopwatch.Stop();
            // For the default prompt patterns, LastStr is cut at the prompt marker so that it
            // holds just the command output; a marker at position 0 leaves it unchanged.
            if (removeStr && index >= 0)
            {
                int endIndex = LastStr.IndexOf(anyOf[index], StringComparison.OrdinalIgnoreCase);
                if (endIndex > 0)
                {
                    LastStr = LastStr.Remove(endIndex);
                }
            }
            return index;
        }

        /// <summary>
        /// 发送字符。
        /// </summary>
        /// <param name="text">字符。</param>
        public void Send(string text)
        {
            Send(text, true);
        }

        /// <summary>
        /// 发送字符。
        /// </summary>
        /// <param name="text">字符。</param>
        /// <param name="enter">是否发送换行。</param>
        public void Send(string text, bool enter)
        {
            // Recorded before the early returns, so WaitText still offsets by this text even when
            // nothing was sent.
            lastSend = text;
            // With no reader yet, meaning no PuTTY log and no shell stream, the first Send opens
            // an SSH session, which also logs in and runs sudo. Its result is ignored, and the
            // checks below catch an Error state.
            if (streamReader == null) StartSshClient();
            if (Process != null && Process.HasExited) return;
            if (state == PuttyState.Error) return;
            // Error and an exited PuTTY were handled above, so this throws only when the caller
            // cancelled the token; DeleteActiveFile and ActiveMiner turn the exception into their
            // error text.
            if (IsCanceled) throw new Exception("已取消。");
            // Discards pending output so that the following WaitText sees only the response to
            // this text.
            streamReader.ReadToEnd();
            // SSH mode writes straight to the shell stream, with WriteLine supplying the line
            // ending.
            if (sshClient != null)
            {
                if (enter)
                {
                    shellStream.WriteLine(text);
                }
                else
                {
                    shellStream.Write(text);
                }
                return;
            }
            // PuTTY mode posts the text as character messages to the terminal window handle, with
            // '\n' acting as Enter.
            MessageChar(Handle, text);
            if (enter)
            {
                MessageChar(Handle, '\n');
            }
        }

        /// <summary>
        /// True when the default prompt pattern appears within the delay.
        /// </summary>
        private bool Send(string text, int millisecondsDelay)
        {
            Send(text, true);
            return WaitText(millisecondsDelay) >= 0;
        }

        /// <summary>
        /// Returns the matched pattern's index, so callers can switch on which reply came.
        /// </summary>
        private int Send(string text, int millisecondsDelay, params string[] anyOf)
        {
            Send(text, true);
            return WaitText(millisecondsDelay, anyOf);
        }

        /// <summary>
        /// 将文本转为shell单引号字符串。
        /// </summary>
        /// <param name="text">文本。</param>
        private static string ShellQuote(string text)
        {
            // POSIX single-quote form: each ' becomes '\'' (close the quote, an escaped quote,
            // reopen). Example: it's becomes 'it'\''s', which the shell reads back as it's.
            return "'" + text.Replace("'", "'\\''") + "'";
        }

        /// <summary>
        /// 判断路径是否位于指定目录内。
        /// </summary>
        /// <param name="baseDir">目录。</param>
        /// <param name="path">路径。</param>
        private static bool IsInsideDir(string baseDir, string path)
        {
            try
            {
                // The trailing separator keeps a sibling such as vBios\Backups2\x.rom from passing
                // as inside vBios\Backups. Both sides are full paths, and the prefix comparison
                // ignores case.
                string fullBase = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                return Path.GetFullPath(path).StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // Paths that GetFullPath rejects count as outside.
                return false;
            }
        }

        /// <summary>
        /// Rewrites the pool in /sellavio-config/wallet.conf. The file is read over SFTP, kept
        /// locally in temp.txt, edited, uploaded to /tmp and then copied into place through the
        /// shell session.
        /// </summary>
        public bool SwitchPool(string newPool)
        {
            if (IsCanceled) return false;
            if (SftpConnect() && sftpClient.Exists("/sellavio-config/wallet.conf"))
            {
                string walletConf = sftpClient.ReadAllText("/sellavio-config/wallet.conf");
                Log.ReWrite("temp.txt", walletConf);
                // The greedy .* spans from "POOL: " to the last ", WALLET" on the same line, since
                // . does not cross line breaks. Example: "POOL: a.b:3333, WALLET: x" becomes
                // "POOL: <newPool>, WALLET: x".
                string newConf = Regex.Replace(walletConf, "POOL: .*, WALLET", "POOL: " + newPool + ", WALLET");
                sftpClient.WriteAllText("/tmp/wallet.conf", newConf);
                // Success means only that the prompt returned within 5 seconds after cp.
                return Send("cp -f /tmp/wallet.conf /sellavio-config/wallet.conf", 5000);
            }
            return false;
        }
        #region doing
        /// <summary>
        /// 登陆kkos。
        /// </summary>
        private bool GetSellavioLoginInfo()
        {
            // Scans LastStr line by line for three fields in order: IP, then system version, then
            // the host name in the prompt. Each field is looked for only after the one before it
            // was found. Blank lines and lines containing "===" are skipped. Returns false only on
            // cancellation or when the user cancels a mismatch dialog.
            if (IsCanceled) return false;
            if (miner == null) return true;
            string ip = null;
            string sysVersion = null;
            string minerName = null;
            foreach (var item in LastStr.Split('\r', '\n').Where(v => !string.IsNullOrWhiteSpace(v) && !v.Contains("===")))
            {
                if (IsCanceled) return false;
                if (ip == null)
                {
                    // Accepts either the Chinese or the English banner label; the value ends at
                    // the next escape character.
                    if (!(item.Mid("本机IP：", "\x1b", out string trimValue) || item.Mid("IP    ADDR: ", "\x1b", out trimValue)))
                    { continue; }
                    ip = trimValue.Trim();
                    // The dialog defaults to Cancel; choosing it returns false, which makes Login
                    // and StartSshClient fail.
                    if (host != ip && System.Windows.Forms.MessageBox.Show(this, "列表显示的IP地址和PuTTY显示的IP地址不一致，\n列表: " + host + "\nPuTTY: " + ip + "\n选择“确定”继续运行，选择“取消”终止PuTTY。", "请注意！",
                            System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Exclamation, System.Windows.Forms.MessageBoxDefaultButton.Button2)
                            == System.Windows.Forms.DialogResult.Cancel)
                    {
                        return false;
                    }
                    continue;
                }
                if (sysVersion == null)
                {
                    if (item.Mid("系统版本:", "\x1b", out string trimValue) || item.Mid("Miner  Ver: ", "\x1b", out trimValue))
                    {
                        sysVersion = trimValue.Trim();
                        if (!string.IsNullOrWhiteSpace(sysVersion))
                        {
                            // Example: a version text "NVIDIA_1.2" becomes "sellavio_1.2".
                            miner.OsVersion = "sellavio_" + sysVersion.Remove("NVIDIA_", "AMD_");
                        }
                    }
                    continue;
                }
                // Once the name is found, the remaining lines are skipped.
                if (!(minerName == null))
                { continue; }
                // The host name is taken from the prompt, between the BEL that ends the title
                // escape followed by "kkos@", and ":~$".
                if (item.Mid("\u0007kkos@", ":~$", out string promptName))
                {
                    minerName = promptName.Trim().ToLower();
                    // A blank name and the default name "sellavio" keep the list's name.
                    if (minerName != "" && minerName != "sellavio")
                    {
                        // A list name that is a suffix of the prompt name counts as the same rig.
                        // Example: prompt "farm1-rig07" with list name "rig07" leaves the name
                        // alone.
                        string listName = miner.Name;
                        if (listName == null)
                        {
                            miner.Name = minerName;
                        }
                        else if (!minerName.EndsWith(listName, StringComparison.OrdinalIgnoreCase))
                        {
                            // The name is overwritten before the dialog appears, so the prompt's
                            // name is kept even when the user cancels.
                            miner.Name = minerName;
                            if (System.Windows.Forms.MessageBox.Show(this, "列表显示的矿机名和PuTTY显示的矿机名不一致，\n列表: " + miner.OldName + $"\nPuTTY: {miner}" + "\n选择“确定”继续运行，选择“取消”终止PuTTY。", "提示！",
                            System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Exclamation, System.Windows.Forms.MessageBoxDefaultButton.Button2)
                            == System.Windows.Forms.DialogResult.Cancel)
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// 登陆mos。
        /// </summary>
        private bool GetMosLoginInfo()
        {
            // Same ordered scan as GetSellavioLoginInfo, for worker ID, MAC and ROM version,
            // skipping blank lines and lines containing "=====" or " -". Returns true unless
            // cancelled.
            if (IsCanceled) return false;
            if (miner == null) return true;
            string minerName = null;
            string macAddress = null;
            string sysVersion = null;
            foreach (var item in LastStr.Split('\r', '\n')
                .Where(v => !string.IsNullOrWhiteSpace(v) && !v.Contains("=====") && !v.Contains(" -")))
            {
                if (IsCanceled) return false;
                if (minerName == null)
                {
                    if (item.Right("矿工号(Worker ID) :", out string trimValue))
                    {
                        minerName = trimValue.Trim();
                        if (minerName != "")
                        {
                            miner.Name = minerName;
                        }
                    }
                }
                else if (macAddress == null)
                {
                    // The MAC is the text after "MAC) :" up to "/"; finding it moves the scan on
                    // to the version field.
                    if (item.Split("MAC) :", "/", out string startStr, out string trimValue, out string endStr))
                    {
                        macAddress = trimValue.Trim();
                    }
                }
                else if (sysVersion == null)
                {
                    if (item.Right("本机版本(ROM Version) : ", out string trimValue))
                    {
                        sysVersion = trimValue.Trim();
                        if (sysVersion != "")
                        {
                            // Example: "NVIDIA-2.0" becomes "mos_2.0".
                            miner.OsVersion = "mos_" + sysVersion.Remove("NVIDIA-", "AMD-");
                        }
                    }
                }
            }
            // When the banner had no worker ID, the name is read from /etc/miner-profile instead,
            // as the text after "_id:" up to a line break followed by an escape.
            if (minerName == null)
            {
                Send("cat /etc/miner-profile", 3000);
                minerName = LastStr.Mid("_id:", "\r\n\x1b");
                if (minerName != "")
                {
                    miner.Name = minerName;
                }
            }
            return true;
        }
        /// <summary>
        /// 登陆hive。
        /// </summary>
        /// <returns></returns>
        private bool GetHiveLoginInfo()
        {
            // Considers only lines that begin with a bold color escape and reads the version, then
            // the worker name, then the IP, in that order.
            if (IsCanceled) return false;
            if (miner == null) return true;
            string minerName = null;
            string sysVersion = null;
            string ip = null;
            foreach (var item in LastStr.Split('\r', '\n')
                .Where(v => !string.IsNullOrWhiteSpace(v) && v.StartsWith("\x1B[1;3")))
            {
                if (IsCanceled) return false;
                if (sysVersion == null)
                {
                    // The version line is recognized by "-hiveos" and read between the yellow "H"
                    // marker and the next color reset.
                    if (item.Contains("-hiveos\x1B[0m") && item.Split("\u001b[1;33mH \u001b[1;37m", "\u001b[0m ", out string startStr, out string trimValue, out string endStr))
                    {
                        sysVersion = trimValue.Trim();
                        if (sysVersion != "")
                        {
                            miner.OsVersion = "hive_" + sysVersion;
                        }
                    }
                }
                else if (minerName == null)
                {
                    // The name line contains " · ID ", and the name sits in the cyan span.
                    if (item.Contains(" · ID ") && item.Split("\x1B[1;36m", "\x1B[0m ", out string startStr, out string trimValue, out string endStr))
                    {
                        minerName = trimValue.Trim();
                        if (minerName != "")
                        {
                            miner.Name = minerName;
                        }
                    }
                }
                else if (ip == null)
                {
                    if (item.Contains(" ip \x1B[") && item.Split(" ip \x1B[1;37m", "\x1B[0m ", out string startStr, out string trimValue, out string endStr))
                    {
                        ip = trimValue.Trim();
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// 登陆kkos。
        /// </summary>
        private bool Login()
        {
            // Types the user name at the "login as:" prompt, waits for the password prompt, types
            // the password, then decides by which prompt follows.
            if (IsCanceled) return false;
            // hive uses user and 1; every other system uses the os name for both.
            string login = os == MinerSystem.hive ? "user" : os.ToString();
            string pass = os == MinerSystem.hive ? "1" : os.ToString();
            if (Send(login, 30000, " password: ") >= 0)
            {
                // Patterns 0 and 1 are user prompts ($), and 2 and 3 are root prompts (#); a
                // timeout (-1) falls through to Error.
                switch (Send(pass, 30000, "\n$ ", ":~$ ", " ~]# ", ":~# "))
                {
                    case 0:
                    case 1:
                        // For sellavio, LastStr now holds the post-login banner, parsed before
                        // sudo so that a cancelled mismatch dialog stops the login.
                        if (os == MinerSystem.sellavio)
                        {
                            if (!GetSellavioLoginInfo()) break;
                        }
                        // LoginOK is set before Sudo, which then raises it to SudoOK or sets
                        // Error.
                        state = PuttyState.LoginOK;
                        if (!Sudo(pass)) { break; }
                        if (os == MinerSystem.mos)
                        {
                            // LastStr at this point holds the output of the sudo step, which is
                            // what GetMosLoginInfo parses.
                            GetMosLoginInfo();
                        }
                        return true;
                    case 2:
                    case 3:
                        // The session is already root, so there is no sudo; the hive info is
                        // parsed from the post-login output.
                        if (os == MinerSystem.hive)
                        {
                            GetHiveLoginInfo();
                        }
                        state = PuttyState.SudoOK;
                        return true;
                }
            }
            state = PuttyState.Error;
            return false;
        }
        /// <summary>
        /// 切换到root。
        /// </summary>
        /// <param name="pass">超级密码。</param>
        public bool Sudo(string pass)
        {
            // "sudo -i" either lands at a root prompt directly (0) or asks for a password (1); any
            // other result, including a timeout, sets Error.
            if (IsCanceled) return false;
            switch (Send("sudo -i", 30000, ":~# ", " password "))
            {
                case 0:
                    state = PuttyState.SudoOK;
                    return true;
                case 1:
                    if (Send(pass, 30000, ":~# ") >= 0)
                    {
                        state = PuttyState.SudoOK;
                        return true;
                    }
                    break;
            }
            state = PuttyState.Error;
            return false;
        }
        /// <summary>
        /// 开始矿工。
        /// </summary>
        public void ShowMiner()
        {
            if (IsCanceled) return;
            // Only from SudoOK. Afterwards the state is ShowMiner, so Reboot and RestartMiner,
            // which require SudoOK, no longer act on this session.
            if (state == PuttyState.SudoOK)
            {
                Send(MinerCmd[os]);
                state = PuttyState.ShowMiner;
            }
        }
        /// <summary>
        /// 重启矿机。
        /// </summary>
        public void Reboot()
        {
            if (IsCanceled) return;
            if (state == PuttyState.SudoOK)
            {
                // hive has no case, so Reboot does nothing there.
                switch (os)
                {
                    case MinerSystem.sellavio:
                        // Waits up to 5 seconds for "Rebooting"; the result is not checked.
                        Send("sreboot", 5000, "Rebooting");
                        break;
                    case MinerSystem.mos:
                        Send("reboot");
                        break;
                }
            }
        }
        /// <summary>
        /// 重启矿工。
        /// </summary>
        public void RestartMiner()
        {
            if (IsCanceled) return;
            // Only for sellavio; waits up to 15 seconds for the default prompt.
            if (state == PuttyState.SudoOK && os == MinerSystem.sellavio)
            {
                Send("miner restart", 15000);
            }
        }
        #endregion

        #region sftp-file
        /// <summary>
        /// 更改路径。
        /// </summary>
        /// <param name="dir">路径。</param>
        private bool ChDir(string dir)
        {
            // dir is not quoted; the result is true when the prompt returns within 15 seconds,
            // even if cd itself failed.
            return Send("cd " + dir, 15000);
        }
        /// <summary>
        /// 连接sftp。
        /// </summary>
        private bool SftpConnect()
        {
            if (IsCanceled) return false;
            // The client is created only once; later calls reuse it and report its current
            // connection state without reconnecting.
            if (sftpClient == null)
            {
                StartSftpClient();
            }
            return sftpClient.IsConnected;
        }
        /// <summary>
        /// 从远程服务器下载文件。
        /// </summary>
        /// <param name="remotePath">远程文件路径。</param>
        /// <param name="stream">流。</param>
        private string SftpDownloadFile(string remotePath, Stream stream)
        {
            // Returns null on success and an error text otherwise; callers test for null.
            if (SftpConnect())
            {
                try
                {
                    if (IsCanceled) return "已取消。";
                    sftpClient.DownloadFile(remotePath, stream);
                    return null;
                }
                catch (Exception ex)
                {
                    return ex.Message;
                }
            }
            return "连接服务器失败";
        }
        /// <summary>
        /// 从远程服务器下载文件。
        /// </summary>
        /// <param name="remotePath">远程文件路径。</param>
        /// <param name="localPath">本地文件路径。</param>
        private string SftpDownloadFile(string remotePath, string localPath)
        {
            try
            {
                string result;
                // OpenWrite writes from the start of an existing file without truncating it;
                // BackupVbios calls this only for files that do not exist yet.
                using (FileStream localStream = File.OpenWrite(localPath))
                {
                    result = SftpDownloadFile(remotePath, localStream);
                }
                // 下载失败时删除不完整的本地文件，以免被当作已有的备份。
                if (result != null) File.Delete(localPath);
                return result;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        /// <summary>
        /// 上传文件到远程服务器。
        /// </summary>
        /// <param name="localPath">本地文件路径。</param>
        /// <param name="remotePath">远程文件路径。</param>
        /// <param name="ifExistReName">如果文件已存在，则重命名后再上传。</param>
        private string SftpUploadFile(string localPath, string remotePath, bool ifExistReName)
        {
            // Returns the remote path actually written, or null when SFTP is not connected;
            // exceptions from opening or uploading propagate to the caller.
            if (SftpConnect())
            {
                using (FileStream stream = File.OpenRead(localPath))
                {
                    if (IsCanceled) return "已取消。";
                    string newRemotePath = remotePath;
                    if (ifExistReName)
                    {
                        // Each candidate is built from the original remotePath, with counters 2, 3
                        // and so on combined with its extension through PathHelper, until a name
                        // is found that does not exist on the server.
                        int i = 2;
                        string extension = PathHelper.GetFileExtension(remotePath);
                        while (sftpClient.Exists(newRemotePath))
                        {
                            newRemotePath = PathHelper.ChangeFileExtension(remotePath, (i++).ToString() + extension);
                        }
                    }
                    if (IsCanceled) return "已取消。";
                    // true allows overwriting when ifExistReName is false.
                    sftpClient.UploadFile(stream, newRemotePath, true);
                    return newRemotePath;
                }
            }
            return null;
        }
        #endregion
        #region -vbios
        /// <summary>
        /// 获取卡bios信息。
        /// </summary>
        public bool GetCardInfo(bool checkMemId)
        {
            // Only sellavio is supported: reads the GPU list JSON that the rig keeps under
            // /run/sellavio and hands it to miner.ReadGpusJson. Returns true when miner is null.
            if (IsCanceled) return false;
            if (miner == null) return true;
            if (os == MinerSystem.sellavio)
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    string result = SftpDownloadFile("/run/sellavio/gpu-detect.json", memoryStream);
                    if (IsCanceled) return false;
                    if (result == null)
                    {
                        memoryStream.Position = 0;
                        using (StreamReader sr = new StreamReader(memoryStream))
                        {
                            // The parse goes through TryHelper.Func, and a false from ReadGpusJson
                            // falls through to the failure log entry.
                            if (miner.ReadGpusJson(TryHelper.Func<string, JArray>(JArray.Parse, sr.ReadToEnd())))
                            {
                                if (checkMemId)
                                {
                                    foreach (var item in miner.Gpus)
                                    {
                                        // Any GPU without a memory id makes the rig regenerate the
                                        // JSON, and the method retries once with checkMemId false.
                                        // Recursion therefore stops at depth two, and ids still
                                        // missing after that are accepted.
                                        if (string.IsNullOrWhiteSpace(item.mem_id))
                                        {
                                            Send("gpu-detect listjson > /run/sellavio/gpu-detect.json", 15000);
                                            return GetCardInfo(false);
                                        }
                                    }
                                }
                                return true;
                            }
                        }
                    }
                    else
                    {
                        vbiosLog.Append(result);
                    }
                }
                // Also reached after a download error, so that case writes two log lines.
                vbiosLog.Append("获取显卡信息失败。");
            }
            else
            {
                vbiosLog.Append("暂时还只支持KKOS。");
            }
            return false;
        }


        /// <summary>
        /// 切换到KKO账户，删除配置文件。
        /// <para>必须是root账户才会成功。</para>
        /// </summary>
        public string DeleteActiveFile()
        {
            // Returns null whenever no exception was thrown, whether or not the prompts came back;
            // a caller cancellation surfaces as the exception text from Send.
            try
            {
                if (IsCanceled) return "已取消。";
                // The rm below uses relative names, so it acts on whichever directory the shell is
                // in after this cd.
                ChDir("/sellavio-config");
                if (IsCanceled) return "已取消。";
                Send("rm actOK rig.conf", 5000);
                return null;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
        /// <summary>
        /// 切换到KKO账户，覆盖key.conf，然后激活。
        /// <para>必须是root账户才会成功。</para>
        /// </summary>
        /// <param name="api">Api地址。</param>
        /// <param name="key">key值。</param>
        /// <param name="name">矿工名字。</param>
        /// <param name="reboot">是否重启。</param>
        public string ActiveMiner(string api, string key, string name, bool reboot)
        {
            try
            {
                // Keys of 16 characters or fewer skip rewriting key.conf and the "hello" step,
                // leaving only activation or reboot.
                if (key.Length > 16)
                {
                    ChDir("/sellavio-config");
                    // The first echo truncates key.conf with >, and the next two append with >>.
                    // Each line is single-quoted as a whole, so the double quotes around the API
                    // address reach the file literally. Example: the name rig 1 writes
                    // MinerName=rig 1.
                    Send("echo " + ShellQuote("ActiveURL=\"" + api + "\"") + " > key.conf", 5000);
                    Send("echo " + ShellQuote("Opkey=" + key) + " >> key.conf", 5000);
                    Send("echo " + ShellQuote("MinerName=" + name) + " >> key.conf", 5000);
                }
                if (reboot)
                {
                    // Reboot acts only in SudoOK and does nothing on hive.
                    Reboot();
                }
                else
                {
                    Send("activeMiner", 10000);
                    if (key.Length > 16)
                    {
                        Send("hello", 10000);
                    }
                }
                return null;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// 切换到KKO账户，删除actOK和rig.conf，覆盖key.conf，然后激活。
        /// <para>必须是root账户才会成功。</para>
        /// </summary>
        /// <param name="api">Api地址。</param>
        /// <param name="key">key值。</param>
        /// <param name="name">矿工名字。</param>
        /// <param name="reboot">是否重启。</param>
        public string ReActiveMiner(string api, string key, string name, bool reboot)
        {
            // Activation runs only when the delete step returned no error text.
            string result = DeleteActiveFile();
            if (result == null)
            {
                return ActiveMiner(api, key, name, reboot);
            }
            return result;
        }

        /// <summary>
        /// True only when the rig asks for the new name (pattern 0) and the prompt returns after
        /// the name is sent. "command not found" (pattern 1) or a timeout gives false without
        /// sending the name.
        /// </summary>
        public bool ChangeName(string newName)
        {
            //changeName
            //input new miner_name
            return Send("changeName", 3000, "input new miner_name", "command not found") == 0 && Send(newName, 3000);
        }

        /// <summary>
        /// 备份Vbios文件。
        /// </summary>
        /// <param name="i">Vbios索引。</param>
        private bool BackupVbios(int i)
        {
            // Builds a descriptive ROM file name, dumps the card's BIOS to /tmp with amdvbflash
            // and downloads it to the backup folder; non-AMD cards are only logged. Every path
            // appends one line to vbiosLog.
            Gpu gpu = miner.Gpus[i];
            if (gpu.brand == GpuBrand.amd)
            {
                // The index in the file name is the text in mem_id between ':' and ']'; the
                // amdvbflash adapter number is i.
                string gpuIndex = gpu.mem_id.Mid(":", "]");
                string subName = gpu.subvendor.Remove(" Micro Devices, Inc. [AMD/ATI]", " Incorporation", " Computer Inc.", " Technology Co., Ltd", " Information System Ltd.", " International Co., Ltd. [MSI]", " Pine Group Inc.", "Tul Corporation / ", "PC Partner Limited / ", " Technology", " Limited");
                // Example: "Radeon RX 5700 XT" becomes "5700XT"; '/' becomes '+' so that the model
                // text cannot add a directory level.
                string mName = gpu.name.Remove("Radeon ", "RX ").Replace(" XT", "XT").Replace('/', '+');
                // GDDR6 types drop the " GDDR6" suffix; other types drop the memory vendor prefix.
                string memName = gpu.mem_type.EndsWith("GDDR6") ? gpu.mem_type.Remove(" GDDR6") : gpu.mem_type.Remove("Elpida ", "Micron ", "Samsung ", "SK Hynix ");
                string fileName = mName + "." + gpu.mem + "." + memName + "." + gpuIndex + "." + subName + "." + gpu.vbios.Trim() + ".rom";
                string bakLocalFile = Path.Combine(vBiosBackupsDir, fileName);
                // Catches names that would still leave the backup folder after the replacements,
                // for example through ".." or a backslash coming from the GPU fields.
                if (!IsInsideDir(vBiosBackupsDir, bakLocalFile))
                {
                    vbiosLog.Append($"备份GPU{i} -> {fileName} 文件名无效。");
                    return false;
                }
                bool result;
                string rStr;
                // An existing file counts as success without a download. When another session
                // holds the lock for the same name, this else branch is also taken and reports
                // success.
                if (!File.Exists(bakLocalFile) && vBiosLock.Lock(fileName))
                {
                    try
                    {
                        string backupRemoteFile = string.Format("/tmp/{0}.rom", i);
                        // The third argument is 80000 for models starting with 5500, 5600 or 5700
                        // and 40000 otherwise; success is recognised by " bytes saved, " appearing
                        // within 30 seconds.
                        if (Send(string.Format("amdvbflash -s {0} {1} {2}",
                            i, backupRemoteFile, StringHelper.Equals(mName, StringMatchs.Starts, "5500", "5600", "5700") ? "80000" : "40000"), 30000, " bytes saved, ") >= 0)
                        {
                            if (!Directory.Exists(vBiosBackupsDir))
                            {
                                Directory.CreateDirectory(vBiosBackupsDir);
                            }
                            string dStr = SftpDownloadFile(backupRemoteFile, bakLocalFile);
                            if (dStr == null)
                            {
                                result = true;
                                rStr = "备份成功";
                            }
                            else
                            {
                                result = false;
                                rStr = "下载出错: " + dStr;
                            }
                        }
                        else
                        {
                            result = false;
                            rStr = "提取文件出错";
                        }
                    }
                    finally
                    {
                        // Released in finally so that an exception from the download or a
                        // cancellation does not leave the name locked for other sessions.
                        vBiosLock.UnLock(fileName);
                    }
                }
                else
                {
                    result = true;
                    rStr = "文件已存在";
                }
                vbiosLog.Append($"备份GPU{i} -> {fileName} {rStr}。");
                return result;
            }
            vbiosLog.Append($"备份GPU{i} -> 暂时只支持AMD显卡。");
            return false;
        }

        /// <summary>
        /// 备份Vbios文件。
        /// </summary>
        /// <param name="sellavio">进度条刷新方法管理器，会刷新状态栏。</param>
        public void BackupVbios(Client sellavio)
        {
            // Each run opens a log named after the miner under the vBios log folder;
            // GetCardInfo(true) must succeed before any card is touched.
            vbiosLog = new Log(Path.Combine(vBiosLogDir, $"{miner}.log"));
            if (GetCardInfo(true))
            {
                sellavio?.SetProgress(0, miner.Gpus.Length);
                for (int i = 0; i < miner.Gpus.Length; i++)
                {
                    // Progress advances by card index, and the result of each backup goes only to
                    // the log.
                    sellavio?.SetProgress($"正在备份GPU{i}的显卡BIOS...", i, 0, true);
                    BackupVbios(i);
                }
                sellavio?.IncProgress("备份完成。", true, 1);
            }
            vbiosLog.Append();
        }

        /// <summary>
        /// 暴力超频AMD显卡。
        /// </summary>
        /// <param name="sellavio">进度条刷新方法管理器，会刷新状态栏。</param>
        public void SuperFlashVbios(Client sellavio)
        {
            // Same preparation as BackupVbios(Client). Each card is backed up first, then a local
            // ROM image is uploaded to a random /tmp name and flashed with amdvbflash -f -p.
            vbiosLog = new Log(Path.Combine(vBiosLogDir, $"{miner}.log"));
            sellavio?.SetLabel("正在分析显卡信息...", false);
            if (GetCardInfo(true))
            {
                sellavio?.SetProgress(0, miner.Gpus.Length);
                for (int i = 0; i < miner.Gpus.Length; i++)
                {
                    sellavio?.SetProgress($"正在备份GPU{i}的显卡BIOS...", i, 0, true);
                    // 备份或上传失败的卡不刷入。
                    if (!BackupVbios(i)) continue;
                    sellavio?.SetLabel("正在刷入Vbios文件", true);
                    string localPath = "123123.com";
                    // Five random characters make name clashes rare, and SftpUploadFile renames
                    // further if the name already exists.
                    string remotePath = "/tmp/" + StringHelper.RandomStr(5) + ".rom";
                    string newPath = SftpUploadFile(localPath, remotePath, true);
                    if (newPath == null) continue;
                    // The flash result is not checked; up to 40 seconds are allowed for the prompt
                    // to return.
                    Send(string.Format("amdvbflash -f -p {0} {1}", i, newPath), 40000);
                }
                sellavio?.IncProgress("刷入完成。", true, 1);
            }
            vbiosLog.Append();
        }

        #endregion
        /// <summary>
        /// 读取网卡Mac地址。
        /// <para>路径：</para>
        /// <para>/sys/class/net/eth0/address</para>
        /// <para>使用SftpDownloadFile方法下载Mac地址记录。</para>
        /// </summary>
        public string GetMacAddress()
        {
            // Reads eth0's MAC from sysfs over SFTP, stores it trimmed in miner.MacAddress and
            // returns it; any download error gives null.
            using (MemoryStream memoryStream = new MemoryStream())
            {
                string result = SftpDownloadFile("/sys/class/net/eth0/address", memoryStream);
                if (result == null)
                {
                    memoryStream.Position = 0;
                    using (StreamReader sr = new StreamReader(memoryStream))
                    {
                        return miner.MacAddress = sr.ReadToEnd().Trim();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 关闭PuTTY进程。
        /// </summary>
        public void Kill()
        {
            // Only the PuTTY process is stopped; the SSH and SFTP clients stay open until Dispose.
            if (Process != null)
            {
                TryHelper.Action(Process.Kill);
            }
        }
        #endregion
    }
}
