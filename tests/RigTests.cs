using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using sellavio.Tools;
using Xunit;

namespace sellavio.Tests
{
    /// <summary>
    /// The jobs that reach rigs over SSH and SFTP (the rig stand-in: sshd on 127.0.0.1 and
    /// 127.0.0.2, both this machine, rigs a01-01 and n01-01 in the console seed) and the PuTTY
    /// jobs, which stop on Mono where Windows is needed. Rig files are put back afterwards.
    /// </summary>
    public class RigTests : IClassFixture<ConsoleStub>
    {
        private const string Conf = "/sellavio-config/";

        public RigTests(ConsoleStub console)
        {
            // Relative paths such as log, vBios and config.ini must resolve against this stub's
            // directory.
            Environment.CurrentDirectory = console.Dir;
        }

        private static MainForm LogInAndSelect(params string[] names)
        {
            var form = App.LogIn();
            form.Query();
            form.Select(names);
            return form;
        }

        private static MinerInfo Row(MainForm form, string name) => form.Rows().First(r => r.ToString() == name);

        /// <summary>
        /// Runs body, then writes the rig files back as they were (or deletes them if they were not there).
        /// </summary>
        private static void KeepingRigFiles(Action body, params string[] paths)
        {
            // The snapshot is taken before body runs. A null marks a file that did not exist,
            // which the finally block then deletes.
            var saved = paths.ToDictionary(p => p, p => File.Exists(p) ? File.ReadAllBytes(p) : null);
            try
            {
                body();
            }
            finally
            {
                foreach (var s in saved)
                    if (s.Value != null) File.WriteAllBytes(s.Key, s.Value);
                    else File.Delete(s.Key);
            }
        }

        private static Action<Form> RunCommand(string cmd, bool window) => f =>
        {
            f.Get<TextBox>("textBox1").Text = cmd;
            f.Get<CheckBox>("ShowPuttyWindowCheckBox").Checked = window;
            f.DialogResult = DialogResult.OK;
        };

        private static string RunCommandLogs()
        {
            var dir = Path.Combine("log", DateTime.Now.ToString("yyyyMMdd"), "RunCommand");
            // An empty string when nothing has logged today, so before-and-after comparisons still
            // hold.
            return Directory.Exists(dir) ? string.Concat(Directory.GetFiles(dir).Select(File.ReadAllText)) : "";
        }

        [Fact]
        public void RunCommandWithoutWindowLogsEachRigsOutput()
        {
            // a01-02 is seeded at 127.0.0.3 (and 127.0.0.8), where no sshd listens.
            using (var form = LogInAndSelect("a01-01", "n01-01", "a01-02"))
            using (new Modals(RunCommand("echo rig-$((6*7))", false)))
                form.Raise("PuttyRunCommandMenuItem_Click");
            // All rigs share today's log folder. The unreachable rig's entry ends with the connect
            // error naming 127.0.0.3.
            var log = RunCommandLogs();
            foreach (var rig in new[] { "a01-01", "n01-01" })
                Assert.Contains(rig + "运行命令: echo rig-$((6*7)), 结果如下:\nrig-42\n", log);
            Assert.Contains("a01-02运行命令: echo rig-$((6*7)), 结果如下:\n无法连接到指定的IP: 127.0.0.3", log);
        }

        [Fact]
        public void BackUpVgaBiosSavesEachAmdRomOnceAndFlashDialogOpens()
        {
            KeepingRigFiles(() =>
            {
                using (var form = LogInAndSelect("a01-01"))
                {
                    // With one rig the backup reports its progress and writes the rig's log.
                    for (var run = 0; run < 2; run++)
                        form.Raise("PuttyMenuItem_Click", form.Get<ToolStripMenuItem>("BackupVgaBiosMenuItem"));
                    // Cancel closes the flash dialog straight away, so only its opening is
                    // checked.
                    using (var m = new Modals(Modals.Answer(DialogResult.Cancel)))
                    {
                        form.Raise("FlashVgaBiosMenuItem_Click");
                        Assert.Equal(new[] { "FlashVgaBiosForm" }, m.Texts);
                    }
                }
            }, "/tmp/0.rom", "/tmp/1.rom", "/tmp/2.rom");
            // Named from the GPU fields; the 5700 reads 0x80000 bytes, the others 0x40000.
            Assert.Equal(new Dictionary<string, long>
            {
                ["580.8G.K4G80325FB.1.Sapphire.113-1E3660U-O4E.rom"] = 0x40000,
                ["580.8G.H5GC8H24MJR.3.ASUSTeK.113-1E3660U-O5B.rom"] = 0x40000,
                ["5700XT.8G.Micron MT61K256M32.2.Advanced.113-D1820201-101.rom"] = 0x80000,
            }, Directory.GetFiles(Path.Combine("vBios", "Backups")).ToDictionary(Path.GetFileName, f => new FileInfo(f).Length));
            var log = File.ReadAllText(Path.Combine("vBios", "log", "a01-01.log"));
            Assert.Equal(3, Regex.Matches(log, "备份成功").Count);
            Assert.Equal(3, Regex.Matches(log, "文件已存在").Count);
        }

        [Fact]
        public void TempSwitchPoolRewritesWalletConfAndRestartsTheMiner()
        {
            KeepingRigFiles(() =>
            {
                using (var form = LogInAndSelect("a01-01"))
                {
                    using (new Modals(Modals.Input("pool.test:1234")))
                        form.Raise("TempSwitchPoolMenuItem_Click");
                    Assert.Contains("切换成功。", form.sellavio.Get<TextBox>("LogTextBox").Text);
                }
                Assert.Contains("\"POOL: pool.test:1234, WALLET: 0x", File.ReadAllText(Conf + "wallet.conf"));
                // The miner's run file gets the pool with spaces and commas backslash-escaped.
                Assert.Contains(@"POOL:\ pool.test:1234\,", File.ReadAllText("/run/sellavio/miner"));
            }, Conf + "wallet.conf", "/run/sellavio/miner", "/tmp/wallet.conf");
        }

        [Fact]
        public void MoveToNewUserActivatesTheRigWithTheKeyAndDropsItFromTheOldAccount()
        {
            const string key = "0123456789abcdef-new";
            // CleanRigs deletes for good, so the move runs against a console of its own.
            using (new ConsoleStub())
                KeepingRigFiles(() =>
                {
                    using (var form = LogInAndSelect("a01-01"))
                    {
                        using (new Modals(Modals.Input(key)))
                            form.Raise("MoveToNewUserMenuItem_Click");
                        form.Query();
                        // Only n01-01 still ends in 01-01, which shows that a01-01 has left this
                        // account's list.
                        Assert.Equal(new[] { "n01-01" }, form.Rows().Select(r => r.ToString()).Where(n => n.EndsWith("01-01")));
                    }
                    Assert.Contains("\nOpkey=" + key + "\n", File.ReadAllText(Conf + "key.conf"));
                    // activeMiner named the rig from its MAC; ChangeName answered its prompt with the list's name.
                    Assert.EndsWith("\nMinerName=a01-01\n", File.ReadAllText(Conf + "rig.conf"));
                    Assert.True(File.Exists(Conf + "actOK"));
                }, Conf + "key.conf", Conf + "rig.conf", Conf + "actOK");
        }

        [Fact]
        public void NetBootConfigCopiesALinePerRigFromItsMac()
        {
            var mac = File.ReadAllText("/sys/class/net/eth0/address").Trim();
            using (var form = LogInAndSelect("a01-01", "n01-01"))
            {
                using (new Modals(Modals.Input("v503")))
                    form.Raise("MakeNetBootConfigMenuItem_Click");
                Assert.Equal(new[] { "a01-01", "n01-01" }.Select(n => $":{mac} set def-version v503 && goto next #{n}"),
                    Clipboard.GetText().Split(new[] { "\r\n", "\n" }, StringSplitOptions.None).OrderBy(l => l));
            }
        }

        [Fact]
        public void PuttyJobsStopWhereWindowsIsNeeded()
        {
            using (var form = LogInAndSelect("a01-01"))
            {
                using (var m = new Modals())
                {
                    // Three entry points (the menu item, a list double-click and super flash) each
                    // show the same message.
                    form.Raise("PuttyMenuItem_Click", form.Get<ToolStripMenuItem>("PuttyMenuItem"));
                    typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(form.MinerListView, new object[] { EventArgs.Empty });
                    form.Raise("SuperFlashVgaBiosMenuItem_Click");
                    Assert.Equal(Enumerable.Repeat("没有找到putty.exe", 3), m.Texts);
                }
                // With a window nothing is logged: putty.exe cannot start, so StartPutty fails.
                var logs = RunCommandLogs();
                using (new Modals(RunCommand("echo rig-$((6*7))", true)))
                    form.Raise("PuttyRunCommandMenuItem_Click");
                // An unchanged log folder shows that nothing was written when a window was asked
                // for.
                Assert.Equal(logs, RunCommandLogs());
                var rig = Row(form, "a01-01");
                Assert.False(rig.StartPutty(new CancellationTokenSource(), true));
                Assert.Null(rig.Ssh);
                // Close all PuTTY ends the list's sessions, then stops at WMI.
                Assert.True(rig.StartSftpClient(new CancellationTokenSource()));
                // Raise invokes by reflection, so the handler's exception arrives wrapped in
                // TargetInvocationException.
                var e = Assert.Throws<TargetInvocationException>(() => form.Raise("CloseAllPuttyMenuItem_Click"));
                Assert.Null(rig.Ssh);
                Assert.IsType<NotImplementedException>(e.InnerException);
            }
        }

        [Fact]
        public void WaitTextGivesTheFirstPatternFoundOrMinusOneOnTimeout()
        {
            using (var ssh = new SshInfo("127.0.0.1", new CancellationTokenSource()))
            {
                Assert.True(ssh.StartSshClient());
                ssh.Send("echo rig-$((6*7))");
                // Case is ignored, and the pattern list's order decides, not the text's.
                Assert.Equal(1, ssh.WaitText(5000, "rig-43", "RIG-42", "42"));
                var watch = Stopwatch.StartNew();
                Assert.Equal(-1, ssh.WaitText(300, "rig-43"));
                // The wait lasts at least the 300 ms timeout, and the 2000 ms cap allows for slow
                // polling.
                Assert.InRange(watch.ElapsedMilliseconds, 300, 2000);
            }
        }
    }
}
