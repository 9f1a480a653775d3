using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Bribevan;
using sellavio.Tools;
using Xunit;
using Timer = System.Windows.Forms.Timer;

namespace sellavio.Tests
{
    public class ConsoleActionTests : IClassFixture<ConsoleStub>
    {
        private readonly ConsoleStub console;

        public ConsoleActionTests(ConsoleStub console)
        {
            this.console = console;
        }

        /// <summary>
        /// This makes three failed attempts on one form: a wrong password the server rejects, then
        /// a blank user, then a blank password. Whitespace alone counts as blank. None of them may
        /// log in or change config.ini.
        /// </summary>
        [Fact]
        public void LogInErrorsLeaveTheFormLoggedOutAndSaveNothing()
        {
            var ini = File.ReadAllText("config.ini");
            using (var form = App.Open())
            using (var m = new Modals())
            {
                foreach (var (user, pass) in new[] { ("demo", "wrong"), (" ", "demo123"), ("demo", " ") })
                {
                    form.Get<TextBox>("UserTextBox").Text = user;
                    form.Get<TextBox>("PassTextBox").Text = pass;
                    form.Raise("LoginButton_Click");
                }
                Assert.Equal(new[] { "错误: 1, 用户名或密码错误！", "账号不能为空", "密码不能为空" }, m.Texts);
                Assert.Equal("登陆", form.Get<Button>("LoginButton").Text);
                Assert.True(form.Get<TextBox>("UserTextBox").Enabled);
            }
            Assert.Equal(ini, File.ReadAllText("config.ini"));
        }

        [Fact]
        public void LogOutClearsTheListAndReenablesTheFields()
        {
            using (var form = App.LogIn())
            {
                form.Query();
                Assert.NotEmpty(form.Rows());
                form.Raise("LoginButton_Click");
                Assert.Empty(form.Rows());
                Assert.Equal("登陆", form.Get<Button>("LoginButton").Text);
                Assert.True(form.Get<TextBox>("UserTextBox").Enabled && form.Get<TextBox>("PassTextBox").Enabled);
                Assert.False(form.Get<Button>("QueryButton").Enabled);
                Assert.False(form.sellavio.IsLogin);
            }
        }

        [Fact]
        public void ClosingTheProgressDialogCancelsTheWorkAndTheLogIn()
        {
            // The work waits up to 10 s on the token. Finishing within 2 s therefore means closing
            // the dialog cancelled it, not the timeout.
            var ini = File.ReadAllText("config.ini");
            // This listener accepts connections but never answers them, so a request to it blocks
            // until it is cancelled.
            var hang = new TcpListener(IPAddress.Loopback, 0);
            hang.Start();
            try
            {
                using (var form = App.Open())
                using (var m = new Modals())
                {
                    var c = form.sellavio;
                    var done = new ManualResetEventSlim();
                    using (Ui.CloseProgress())
                        c.ShowDialog(() => { if (c.Token.WaitHandle.WaitOne(10000)) done.Set(); });
                    Assert.True(done.Wait(2000));
                    Assert.False(c.IsCompleted);
                    Assert.True(c.IsCanceled);
                    Assert.True(c.Get<JsonWebClient>("web").IsCancel);

                    // The log in goes to a listener that never answers, so only closing the dialog ends it.
                    c.Set("api", $"http://127.0.0.1:{((IPEndPoint)hang.LocalEndpoint).Port}/rigs/");
                    form.Get<TextBox>("UserTextBox").Text = "demo";
                    form.Get<TextBox>("PassTextBox").Text = "demo123";
                    using (Ui.CloseProgress())
                        form.Raise("LoginButton_Click");
                    // A cancelled log in shows no message and leaves the form logged out.
                    Assert.False(c.IsCompleted);
                    Assert.Empty(m.Texts);
                    Assert.Equal("登陆", form.Get<Button>("LoginButton").Text);
                }
            }
            finally
            {
                hang.Stop();
            }
            Assert.Equal(ini, File.ReadAllText("config.ini"));
        }

        [Fact]
        public void RefreshingGroupsShowsAGroupAddedThroughEditMinerGroup()
        {
            using (var form = App.LogIn())
            {
                dynamic g = new ExpandoObject();
                g.Name = "C区";
                g.Wallet = form.sellavio.Wallets.First(w => w.Name == "eth-phoenix");
                g.OC = null;
                g.MonitorHashRate = 1;
                g.MonitorGpuCount = 1;
                g.MonitorTemperature = 75;
                g.MiningUser = 0;
                // An Id of 0 makes EditMinerGroup add a new group, as its answer shows.
                g.Id = 0;
                g.MiningPass = "";
                Assert.Equal("新增分组成功: C区", (string)form.sellavio.EditMinerGroup(g));
                var box = form.Get<ComboBox>("GroupsComboBox");
                // The edit alone does not reload the box. Only picking its last entry does, after
                // which the first item is selected.
                Assert.DoesNotContain("C区", box.Items.Cast<NameId>().Select(x => x.Name));
                box.SelectedIndex = box.Items.Count - 1; // the refresh entry
                form.Raise("GroupsComboBox_SelectionChangeCommitted");
                Assert.Contains("C区", box.Items.Cast<NameId>().Select(x => x.Name));
                Assert.Equal(0, box.SelectedIndex);
            }
        }

        [Fact]
        public void AddedWalletAppearsAfterRefreshingWallets()
        {
            using (var form = App.LogIn())
            {
                var box = form.Get<ComboBox>("WalletsComboBox");
                box.SelectedIndex = box.Items.Count - 2; // the add-wallet entry
                // OK in the add-wallet dialog opens a further message box. Ui.When acts outside
                // the Modals tick so that box gets answered too.
                using (var m = new Modals(Ui.When(_ => true, f =>
                {
                    f.Get<TextBox>("NameTextBox").Text = "eth-new";
                    f.Get<TextBox>("EWalTextBox").Text = "0x4444";
                    f.Get<TextBox>("PoolTextBox").Text = "eth.pool.example:8008";
                    f.Get<Button>("OkButton").PerformClick();
                })))
                {
                    form.Raise("WalletsComboBox_SelectionChangeCommitted");
                    Assert.Equal(new[] { "新增钱包", "新增钱包成功: eth-new" }, m.Texts);
                }
                Assert.DoesNotContain("eth-new", box.Items.Cast<WalletInfo>().Select(w => w.Name));
                box.SelectedIndex = box.Items.Count - 1; // the refresh entry
                form.Raise("WalletsComboBox_SelectionChangeCommitted");
                var added = box.Items.Cast<WalletInfo>().Single(w => w.Name == "eth-new");
                Assert.Equal("0x4444", added.EWal);
                Assert.Equal(0, box.SelectedIndex);
            }
        }

        [Fact]
        public void LabelsShowInTheRowAndClearingAsksFirst()
        {
            using (var form = App.LogIn())
            {
                form.Query();
                form.SelectIds(1007);
                using (var m = new Modals(f =>
                {
                    f.Get<TextBox>("LabelTextBox").Text = "维修";
                    f.Get<Button>("SaveButton").PerformClick();
                }))
                    form.Raise("MinerLabelSetMenuItem_Click");
                form.Query();
                Assert.Equal(new[] { "维修" }, form.Row(1007).MillLabel.Select(l => l.Text));

                // Double-clicking the only label removes it. Saving with no labels left asks for
                // confirmation, which is answered Yes.
                form.SelectIds(1007);
                using (var m = new Modals(f =>
                {
                    f.Raise("Label_DoubleClick", ((MinerLabelSetForm)f).Labels[0]);
                    f.Get<Button>("SaveButton").PerformClick();
                }, Modals.Answer(DialogResult.Yes)))
                {
                    form.Raise("MinerLabelSetMenuItem_Click");
                    Assert.Equal("确定要清除标签吗？", m.Texts[1]);
                }
                form.Query();
                Assert.Empty(form.Row(1007).MillLabel);
            }
        }

        [Fact]
        public void MoveToGroupChangesTheRowsGroup()
        {
            using (var form = App.LogIn())
            {
                form.Query();
                form.SelectIds(1009);
                using (var m = new Modals(f =>
                {
                    var box = f.Get<ComboBox>("GroupsComboBox");
                    box.SelectedItem = box.Items.Cast<NameId>().First(g => g.Name == "B区");
                    f.DialogResult = DialogResult.OK;
                }))
                {
                    form.Raise("MoveToGroupMenuItem_Click");
                    Assert.Equal("成功移动1台矿机", m.Texts.Last());
                }
                form.Query();
                Assert.Equal("B区", form.Row(1009).GroupName);
            }
        }

        [Fact]
        public void EditRigRenamesOneRigAndBatchEditKeepsNames()
        {
            using (var form = App.LogIn())
            {
                form.Query();
                form.SelectIds(1004);
                using (new Modals(f =>
                {
                    ((EditMinerForm)f).NameTextBox.Text = "a01-33";
                    f.DialogResult = DialogResult.OK;
                }))
                    form.Raise("EditMinerMenuItem_Click");
                // With two rigs selected the name box is disabled, so only the group changes and
                // each rig keeps its own name.
                form.SelectIds(1005, 1010);
                var nameEnabled = true;
                using (new Modals(f =>
                {
                    var e = (EditMinerForm)f;
                    nameEnabled = e.NameTextBox.Enabled;
                    e.GroupsComboBox.SelectedItem = e.GroupsComboBox.Items.Cast<NameId>().First(g => g.Name == "A区1排");
                    f.DialogResult = DialogResult.OK;
                }))
                    form.Raise("EditMinerMenuItem_Click");
                Assert.False(nameEnabled);
                form.Query();
                Assert.Equal("a01-33", form.Row(1004).Name);
                Assert.Equal(new[] { "n02-01", "n02-02" }, new[] { form.Row(1005).Name, form.Row(1010).Name });
                Assert.Equal(new[] { "A区1排", "A区1排" }, new[] { form.Row(1005).GroupName, form.Row(1010).GroupName });
            }
        }

        [Fact]
        public void RebootRestartMinerAndUpdateConfigReachTheConsole()
        {
            using (var form = App.LogIn())
            {
                form.Query();
                // A reboot restarts the rig, so a changed startTime shows it reached the console.
                var started = form.Row(1006).startTime;
                form.SelectIds(1006);
                using (var m = new Modals())
                {
                    form.Raise("RebootMinerMenuItem_Click");
                    form.Raise("RestartMinerMenuItem_Click");
                    form.Raise("UpdateConfigMenuItem_Click");
                    Assert.Equal(new[] { "已向1台矿机发送命令: reboot", "已向1台矿机发送命令: miner restart", "已向1台矿机下发配置" }, m.Texts);
                }
                form.Query();
                Assert.NotEqual(started, form.Row(1006).startTime); // the reboot restarted it
            }
        }

        [Fact]
        public void DeleteIsPermanentOnYesAndToTheBinOnNoWhichRecoverRigsUndoes()
        {
            using (var form = App.LogIn())
            {
                form.Query();
                // These rows are kept from before the delete because RecoverRigs takes the rig
                // objects, and a query no longer returns deleted rigs.
                MinerInfo gone = form.Row(1001), binned = form.Row(1002);
                // Yes deletes for good and No moves the rig to the bin. m.Texts[1] is the result
                // shown after the question.
                foreach (var (id, answer, text) in new[] { (1001, DialogResult.Yes, "已永久删除1台矿机"), (1002, DialogResult.No, "已将1台矿机移到回收站") })
                {
                    form.SelectIds(id);
                    using (var m = new Modals(Modals.Answer(answer)))
                    {
                        form.Raise("DeleteMinerMenuItem_Click");
                        Assert.Contains(text, m.Texts[1]);
                    }
                }
                form.Query();
                Assert.DoesNotContain(form.Rows(), r => r.MinersID == 1001 || r.MinersID == 1002);
                // Both rigs are passed but only the binned one comes back, so the count is 1.
                Assert.Equal("已恢复1台矿机", form.sellavio.RecoverRigs(gone, binned));
                form.Query();
                Assert.Contains(form.Rows(), r => r.MinersID == 1002);
                Assert.DoesNotContain(form.Rows(), r => r.MinersID == 1001);
            }
        }

        [Fact]
        public void ShowPoolNamesTheUnsupportedPoolHost()
        {
            using (var form = App.LogIn())
            using (var m = new Modals())
            {
                form.Query();
                foreach (var id in new[] { 1009, 1006 }) // eth and etc wallets
                {
                    form.SelectIds(id);
                    form.Raise("ShowPoolMenuItem_Click");
                }
                Assert.Equal(new[] { "暂不支持的矿池: eth.pool.example", "暂不支持的矿池: etc.pool.example" }, m.Texts);
            }
        }

        [Fact]
        public void NamePrefixIsAddedOrLowercasedOrLeft()
        {
            using (var form = App.LogIn())
            {
                var c = form.sellavio;
                var key = c.GetUserKey();
                // Renaming 1008 to upper case first gives the prefix step a name that already
                // starts with "A0" in another case.
                Assert.Contains("A01-02", Ui.InDialog(c, () => c.ChangeName(key, 1008, "A01-02").Result));
                form.Query();
                form.SelectIds(1009, 1008, 1006);
                using (new Modals(Modals.Input("A0")))
                    form.Raise("NameAddPrefixMenuItem_Click");
                form.Query();
                // With prefix "A0", 1009 gains it, 1008 ("A01-02") already starts with it ignoring
                // case and is only lowercased, and 1006 ("a02-01") is left as it is.
                Assert.Equal(new[] { "a0x-new", "a01-02", "a02-01" }, new[] { 1009, 1008, 1006 }.Select(id => form.Row(id).Name));
            }
        }

        [Fact]
        public void GetUserAnswersTheNameAndKeyOnlyWhenLoggedIn()
        {
            using (var form = App.LogIn())
            {
                var c = form.sellavio;
                Assert.Equal("demo", Ui.InDialog(c, () => c.GetUserTaskAsync().Result));
                Assert.Equal("demo-opkey-5f2a9c", c.GetUserKey());
            }
            // A client that never logged in answers with the error text instead of a name.
            using (var c = new Client())
                Assert.Equal("获取数据出错！", Ui.InDialog(c, () => c.GetUserTaskAsync().Result));
        }

        [Fact]
        public void EditWalletPoolRefusesAnUnsupportedMinerWithoutSending()
        {
            using (var form = App.LogIn())
            using (var m = new Modals())
            {
                var c = form.sellavio;
                var wallet = new WalletInfo(0) { Name = "xmr", EWal = "4x", Miner = "xmrig", COIN = "xmr", WalletConfig = new WalletsConfig() };
                // A wallet whose miner is xmrig is refused before sending, with a message. The
                // wallet list fetched afterwards holds no such wallet.
                Assert.Equal("xmrig还不支持。", c.EditWalletPool(wallet, "xmr.pool.example:3333", ""));
                Assert.Equal(new[] { "xmrig还不支持。" }, m.Texts);
                Ui.InDialog(c, () => c.GetWalletsTaskAsync().Result);
                Assert.DoesNotContain(c.Wallets, w => w.Name == "xmr");
            }
        }

        [Fact]
        public void GetSwitchRigsListGivesEachRigsWalletAndSparePool()
        {
            using (var form = App.LogIn())
            {
                var c = form.sellavio;
                // The result is keyed by rig id as a string.
                var list = Ui.InDialog(c, () => c.GetSwitchRigsListTaskAsync(1007, 1009).Result);
                Assert.Equal("eth-nbminer", (string)list["1007"]["Wallet"]);
                Assert.Equal("eth2.pool.example:8009", (string)list["1007"]["eSparePool"]);
                Assert.Equal("eth.pool.example:8009", (string)list["1009"]["eSparePool"]);
            }
        }

        [Fact]
        public async System.Threading.Tasks.Task DisklessClientRaisesEveryRigOrAnswersTheLogInError()
        {
            var ip = "127.0.0.1:" + console.Port;
            var rigs = new List<MinerSos>();
            using (var dc = new DisklessClient(ip, "demo", "demo123"))
            {
                dc.EveryMiner += (s, e) => rigs.Add(e);
                // null means success, and each rig is raised through EveryMiner with client
                // pointing back to dc.
                Assert.Null(await dc.GetMinerSosTaskAsync());
                Assert.Equal(new[] { "d01-01", "d01-02", "d02-01" }, rigs.Select(r => r.minerName));
                Assert.All(rigs, r => Assert.Same(dc, r.client));
            }
            using (var dc = new DisklessClient(ip, "demo", "wrong"))
                Assert.Equal("用户名或密码错误", await dc.GetMinerSosTaskAsync());
        }
    }

    /// <summary>
    /// Steps the tests above and OverclockTests share.
    /// </summary>
    internal static class Ui
    {
        public static MinerInfo Row(this MainForm form, int id) => form.Rows().Single(r => r.MinersID == id);

        /// <summary>
        /// Selects the rows of the given rig ids, the last one focused.
        /// </summary>
        public static void SelectIds(this MainForm form, params int[] ids)
        {
            var list = form.MinerListView;
            // Clearing first keeps a selection from an earlier step out of the next action.
            list.SelectedIndices.Clear();
            for (var i = 0; i < list.ItemsCount; i++)
            {
                // Rows are matched through the MinerInfo in Tag. The focused row ends up as the
                // last match in list order, not the last id given.
                if (ids.Contains(((MinerInfo)list[i].Tag).MinersID))
                {
                    list.Items[i].Selected = true;
                    list.FocusedItem = list.Items[i];
                }
            }
        }

        /// <summary>
        /// Runs a client call inside its progress dialog, as the program does.
        /// </summary>
        public static T InDialog<T>(Client c, Func<T> call)
        {
            var result = default(T);
            Exception error = null;
            // Exceptions are caught inside the work and rethrown on the test thread once the
            // dialog has closed, wrapped in AggregateException.
            c.ShowDialog(() =>
            {
                try { result = call(); }
                catch (Exception e) { error = e; }
            });
            if (error != null) throw new AggregateException(error);
            return result;
        }

        /// <summary>
        /// Closes the running progress dialog as the user would, once its label starts with the
        /// given text.
        /// </summary>
        public static Timer CloseProgress(string label = "")
        {
            // A Windows Forms timer ticks on the UI thread, including inside the dialog's modal
            // loop, which is what lets it close the dialog.
            var timer = new Timer { Interval = 20 };
            timer.Tick += (s, e) =>
            {
                // Only a visible dialog whose work is running gets closed, so an idle Client form
                // is left alone. The default label matches any text.
                var c = Application.OpenForms.OfType<Client>().FirstOrDefault(f => f.Visible && f.Get<bool>("running"));
                if (c != null && c.Get<Label>("TextLabel").Text.StartsWith(label))
                {
                    // The timer stops before Close so a dialog is closed only once. The caller's
                    // using disposes the timer even if it never fired.
                    timer.Stop();
                    c.Close();
                }
            };
            timer.Start();
            return timer;
        }

        /// <summary>
        /// Keeps the window messages flowing for a while, so worker threads can call back.
        /// </summary>
        public static void Pump(int ms)
        {
            var until = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < until)
            {
                // DoEvents delivers the calls worker threads post to this thread, and the sleep
                // keeps the loop from spinning.
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// A Modals answer that acts once ready holds, outside the Modals tick, so the windows
        /// the action opens are answered too.
        /// </summary>
        public static Action<Form> When(Func<Form, bool> ready, Action<Form> act) => f =>
        {
            var timer = new Timer { Interval = 20 };
            timer.Tick += (s, e) =>
            {
                if (!ready(f)) return;
                // The timer is disposed before act so it cannot tick again while act runs a modal
                // loop of its own.
                timer.Dispose();
                act(f);
            };
            timer.Start();
        };
    }
}
