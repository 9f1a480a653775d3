/*
 * Hosts the main window of a tool that signs in to a remote service, lists that service's mining
 * rigs, and runs bulk actions on the rigs selected in a virtual list view. A successful login
 * fetches groups and wallets and turns on the filter controls. QueryButton_Click builds a Query
 * whose callback, Sellavio_EveryMiner, turns each MinerInfo it receives into a list row.
 * Context-menu handlers read the selection through GetSelectedMiners and do their work inside
 * sellavio.ShowDialog, either as server calls or as SSH, SFTP or PuTTY sessions kept on
 * MinerInfo.Ssh, and read the values that work sets once ShowDialog returns. The form also holds
 * lastQuery, the config.ini path and several dialog forms that are reused between clicks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Bribevan;
using Newtonsoft.Json;

namespace sellavio.Tools
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Assigned only by the two-argument constructor and handed on unchanged to every window
        /// that NewWindowButton_Click opens.
        /// </summary>
        private readonly CookieContainer cookie;
        public string[] args;
        /// <summary>
        /// The most recent query. It stays null until the first QueryButton_Click.
        /// PageSwitchComboBox_SelectionChangeCommitted changes its Page in place, and the automatic
        /// down-clock loop reloads rows with it, so both act on the page that is currently chosen.
        /// </summary>
        private Query lastQuery;
        /// <summary>
        /// Rows are reused when a rig is reloaded, so a sub-item that was once painted red has to
        /// be set back to this colour explicitly, or it would stay red after the values return to
        /// normal.
        /// </summary>
        private static readonly Color WindowTextColor = Color.FromName("WindowText");
        /// <summary>
        /// A relative path, so the file is looked up in the process's current working directory and
        /// not necessarily beside the executable.
        /// </summary>
        public string IniPath = "config.ini";
        /// <summary>
        /// The folder that SearchPutty found putty.exe in. Null means it has not been found yet,
        /// and in that case every PuTTY-based action searches again before it runs.
        /// </summary>
        private string puttyPath;

        /// <summary>
        /// Builds the controls, fills the fixed filter lists, removes old log folders and searches
        /// for PuTTY. The two-argument constructor runs all of this first and then overrides part
        /// of it.
        /// </summary>
        public MainForm()
        {
            NewMainForm();
            // 状态列表
            StatesComboBox.DataSource = new List<NameValue> {
                new NameValue("全部"),
                new NameValue("在线", "normal"),
                new NameValue("离线", "offline"),
                new NameValue("高温", "hot"),
                new NameValue("0算力", "normalHus"),
            };
            // These entries have no ValueMember, so SelectedValue returns the NameId itself.
            // QueryButton_Click relies on that when it casts SelectedValue to NameId.
            PageSizeComboBox.DataSource = new List<NameId> {
                new NameId("50/页", 50),
                new NameId("100/页", 100),
                new NameId("200/页", 200),
                new NameId("300/页", 300),
                new NameId("400/页", 400),
                new NameId("500/页", 500),
            };
            // The index must be set after DataSource, because before that the combo box has no
            // items for the index to point at.
            PageSizeComboBox.SelectedIndex = 5;// 默认 500
            QueryNameComboBox.DataSource = new List<NameValue> {
                new NameValue("矿机ID", "Id"),
                new NameValue("矿机IP", "Ip"),
                new NameValue("矿机名", "MillName"),
            };
            QueryNameComboBox.SelectedIndex = 2; // 默认 矿机名
            // 删除10天前的旧日志
            if (Directory.Exists("log")) {
                // Only direct subfolders of "log" are checked. A folder is deleted with its
                // contents when its last path segment parses exactly as yyyyMMdd and that day is
                // more than 10 days before the current moment; time of day counts toward the 10
                // days. Folders with any other name are kept. Log files written by the command and
                // overclock actions go into these per-day folders.
                var now = DateTime.Now;
                foreach (var dir in Directory.GetDirectories("log")
                    .Where(dir =>
                        DateTime.TryParseExact(PathHelper.GetFileName(dir), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
                        && now.Subtract(d).TotalDays > 10))
                    Directory.Delete(dir, true);
            }
            // Done at startup so that puttyPath is usually known before the first PuTTY action. A
            // failed search here is harmless, because each action searches again.
            SearchPutty();
        }

        /// <summary>
        /// Chaining to this() runs the full setup first. Only the cookie and the state filter list
        /// differ from a fresh window, and the state list is the same object the parent window was
        /// using.
        /// </summary>
        public MainForm(CookieContainer cookie, object states) : this()
        {
            this.cookie = cookie;
            StatesComboBox.DataSource = states;
        }

        /// <summary>
        /// The designer creates six columns (indices 0 to 5). The seven added here become indices 6
        /// to 12, which Sellavio_EveryMiner writes by number: 6 per-card hashrate, 7 temperature, 8
        /// fan, 9 system, 10 labels, 11 accepted, 12 rejected. The DisplayIndex settings only move
        /// where columns appear on screen; the label column shows first, but sub-item index numbers
        /// stay the same.
        /// </summary>
        private void NewMainForm()
        {
            InitializeComponent();
            // Raises the .NET limit on concurrent HTTP connections per host, which is 2 by default
            // in desktop apps. Without this, the parallel page loads in QueryButton_Click and the
            // parallel per-rig requests would mostly wait in a queue.
            ServicePointManager.DefaultConnectionLimit = 128;
            Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
            Text = Application.ProductName + " v" + Application.ProductVersion;
            // The client is created once per window, and every handler shares it through the
            // sellavio property.
            sellavio = new Client();
            MinerListView.Columns.Add("单卡算力M/s", 108);
            MinerListView.Columns.Add("温度℃", 58);
            MinerListView.Columns.Add("风扇%", 58);
            MinerListView.Columns.Add("系统", 100);
            MinerListView.Columns.Add("标签", 100).DisplayIndex = 0;
            MinerListView.Columns.Add("接受数", 58).DisplayIndex = 10;
            MinerListView.Columns.Add("拒绝数", 58).DisplayIndex = 11;
        }

        #region MainForm事件

        private void MainForm_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs once the window is visible. It restores the saved account and password; the
        /// password is read with the same extra key argument that LoginButton_Click writes it with.
        /// Each address in the ToolsIp section becomes a row without starting PuTTY.
        /// </summary>
        private void MainForm_Shown(object sender, EventArgs e)
        {
            using (var ini = new IniFile(IniPath))
            {
                UserTextBox.Text = ini.Read("system", "user", "");
                PassTextBox.Text = ini.Read("system", "pass", "PLACEHOLDER_INI_KEY", "");
                foreach (var putty in ini.Read("ToolsIp"))
                    NewPutty(putty, false);
            }
            // Focusing the login button when both fields are filled lets a single Enter sign in,
            // because MainForm_KeyDown clicks a focused button's neighbour or the button itself.
            if (!string.IsNullOrWhiteSpace(UserTextBox.Text) && !string.IsNullOrWhiteSpace(PassTextBox.Text)) LoginButton.Focus();
            // Rows added through ItemsAdd do not appear in the virtual list until its size is
            // refreshed. Every path that adds rows ends with this call.
            MinerListView.RefreshVirtualSize();
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Reuses the clear handler so any PuTTY windows still open from rows get the same
            // offer to close them when the window goes away.
            ClearListViewMenuItem_Click(sender, e);
        }

        /// <summary>
        /// Marks Enter as handled so the text box does nothing with it. Return is acted on in
        /// MainForm_KeyDown, which sees keys first because KeyPreview is set on the form.
        /// </summary>
        private void TextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r') e.Handled = true;
        }

        #endregion MainForm事件

        /// <summary>
        /// The remote-service client, created in NewMainForm. Its ShowDialog, progress methods,
        /// cancellation token and cached Groups and Wallets are used by almost every handler here.
        /// </summary>
        public Client sellavio { get; private set; }

        #region 用户登陆

        /// <summary>
        /// The button's text is the login state. While it reads "登陆" the click signs in; otherwise
        /// it signs out. Both branches turn the same set of filter and query controls on or off
        /// together, so a change to that set has to be made in both.
        /// </summary>
        private void LoginButton_Click(object sender, EventArgs e)
        {
            if (LoginButton.Text == "登陆")
            {
                if (string.IsNullOrWhiteSpace(UserTextBox.Text))
                {
                    MessageBox.Show(this, "账号不能为空");
                    return;
                }
                if (string.IsNullOrWhiteSpace(PassTextBox.Text))
                {
                    MessageBox.Show(this, "密码不能为空");
                    return;
                }

                sellavio.SetUserPass(UserTextBox.Text, PassTextBox.Text);
                string result = null;
                // Login runs first. The group and wallet downloads start only when Login returns
                // null, which means success; they run in parallel and are both awaited before the
                // dialog ends. The progress total of 3 covers these three steps.
                sellavio.ShowDialog(() =>
                {
                    sellavio.SetProgress(0, 3);
                    result = sellavio.Login();
                    if (result == null)
                        Task.WaitAll(sellavio.GetGroupsTaskAsync(), sellavio.GetWalletsTaskAsync());
                });
                // IsCompleted is false when the dialog was closed early. The handler then returns
                // without showing a message and without enabling any controls.
                if (!sellavio.IsCompleted) return;
                // A non-null result from Login is an error text, so nothing is saved and the form
                // stays signed out.
                if (result != null)
                {
                    MessageBox.Show(this, result, "错误！");
                    return;
                }
                // Credentials are written only after a successful login, so a wrong password never
                // replaces the saved one. The password is stored with the same key argument used
                // to read it in MainForm_Shown.
                using (var ini = new IniFile(IniPath))
                {
                    ini.Write("system", "user", UserTextBox.Text);
                    ini.Write("system", "pass", PassTextBox.Text, "PLACEHOLDER_INI_KEY");
                }

                UserTextBox.Enabled = false;
                PassTextBox.Enabled = false;
                LoginButton.Text = "注销";
                // The lists are rebuilt from the data just downloaded. RefreshGroupList and
                // RefreshWalletList read sellavio.Groups and sellavio.Wallets, so they must run
                // after the tasks started at login.
                RefreshGroupList();
                RefreshWalletList();
                StatesComboBox.Enabled = true;
                GroupsComboBox.Enabled = true;
                WalletsComboBox.Enabled = true;
                PageSizeComboBox.Enabled = true;
                QueryNameComboBox.Enabled = true;
                QueryTextBox.Enabled = true;
                QueryButton.Enabled = true;
                QueryTextBox.Focus();
            }
            else
            {
                // Signing out first clears the list, which may offer to close open PuTTY windows,
                // and then clears the client's stored credentials.
                ClearListViewMenuItem_Click(sender, e);
                sellavio.SetUserPass(null, null);
                UserTextBox.Enabled = true;
                PassTextBox.Enabled = true;
                LoginButton.Text = "登陆";
                StatesComboBox.Enabled = false;
                GroupsComboBox.Enabled = false;
                WalletsComboBox.Enabled = false;
                PageSizeComboBox.Enabled = false;
                PageSwitchComboBox.Visible = false;
                QueryNameComboBox.Enabled = false;
                QueryTextBox.Enabled = false;
                QueryButton.Enabled = false;
                UserTextBox.Focus();
            }
        }

        /// <summary>
        /// Server groups are framed by entries with special ids. 0 means all groups and -2 means
        /// ungrouped, and both go unchanged into the query filter. -1, placed last, is a command
        /// handled by GroupsComboBox_SelectionChangeCommitted that reloads the list.
        /// </summary>
        private void RefreshGroupList()
        {
            var groups = new List<NameId> {
                new NameId("全部分组", 0),
                new NameId("未分组", -2),
            };
            groups.AddRange(sellavio.Groups);
            groups.Add(new NameId("刷新分组列表", -1));
            GroupsComboBox.DataSource = groups;
        }

        /// <summary>
        /// Server wallets are framed by entries with special ids. WalletInfo(0) at index 0 stands
        /// for no wallet filter, because QueryButton_Click only filters when SelectedIndex is above
        /// 0. The entries with ids -1 and -2 at the end are commands for adding a wallet and
        /// reloading the list.
        /// </summary>
        private void RefreshWalletList()
        {
            var wallets = new List<WalletInfo> {
                new WalletInfo(0),
            };
            wallets.AddRange(sellavio.Wallets);
            wallets.Add(new WalletInfo(-1));
            wallets.Add(new WalletInfo(-2));
            WalletsComboBox.DataSource = wallets;
        }

        /// <summary>
        /// Scans every row for a PuTTY process that is still running and offers to kill them all.
        /// The list is cleared in every case. If the answer is No, those processes keep running,
        /// but their rows, and with them the handles this form keeps, are gone.
        /// </summary>
        private void ClearListViewMenuItem_Click(object sender, EventArgs e)
        {
            var openWins = new List<MinerInfo>();
            var items = MinerListView.Items;
            for (var i = 0; i < items.Count; i++)
            {
                var miner = items[i].Tag as MinerInfo;
                // Rows without a session, or whose process has already exited, are not counted.
                if (miner.Ssh?.Process != null && !miner.Ssh.Process.HasExited)
                    openWins.Add(miner);
            }
            // Each open rig is listed by its ToString text, one per line, so the user can see
            // which windows would be closed.
            if (openWins.Count > 0 && MessageBox.Show(this, $"有{openWins.Count}个PuTTY窗口没有关闭:" + "\n" +
                string.Join("\n", openWins) + "\n要全部关闭吗？", "提示！",
                MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                foreach (var item in openWins)
                {
                    item.Ssh.Kill();
                    item.Ssh.Dispose();
                }
            }
            MinerListView.ItemsClear();
        }

        #endregion 用户登陆

        #region 查询机器

        /// <summary>
        /// Clears old rows first, so the query's callback never finds a stale row to reuse. It then
        /// loads page 1 and, when more pages exist, asks whether to load them all at once or to
        /// page through them with PageSwitchComboBox.
        /// </summary>
        private void QueryButton_Click(object sender, EventArgs e)
        {
            // 1.清空列表
            ClearListViewMenuItem_Click(sender, e);
            // 2.创建查询
            PageSwitchComboBox.Visible = false;
            // Each combo box was given a list without a ValueMember, so SelectedValue is the list
            // item itself, and these casts pick up its Id or Value.
            int pageSize = ((NameId)PageSizeComboBox.SelectedValue).Id;
            int group = ((NameId)GroupsComboBox.SelectedValue).Id;
            string state = ((NameValue)StatesComboBox.SelectedValue).Value;
            // Index 0 is the "all wallets" entry, which gives null, meaning no wallet filter. Any
            // other entry filters by its display text.
            string wallet = WalletsComboBox.SelectedIndex > 0 ? WalletsComboBox.Text : null;
            string type = ((NameValue)QueryNameComboBox.SelectedValue).Value;
            string txt = QueryTextBox.Text.Trim();
            // The query starts at page 1. Sellavio_EveryMiner is the callback that the client
            // calls for each rig it loads.
            lastQuery = new Query(1, pageSize, group, state, wallet, type, txt, Sellavio_EveryMiner);

            sellavio.ShowDialog(() =>
            {
                sellavio.SetProgress(0, 2);
                // PageCount and TotalCount are only known after this first page arrives, which is
                // why the check below comes after it.
                sellavio.GetMinerPage2TaskAsync(lastQuery).Wait();
                if (lastQuery.PageCount > 1)
                {
                    // This runs on the dialog's worker, so the message box goes through
                    // SafeMessageBox.
                    if (sellavio.SafeMessageBox($"当前查询结果总数: {lastQuery.TotalCount}， 共有{lastQuery.PageCount}页，要全部加载吗？",
                        "提示！", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        // The progress starts at 1 because page 1 is already loaded.
                        sellavio.SetProgress(1, lastQuery.PageCount);
                        // Pages 2 to PageCount go into slots 0 to PageCount-2. With PageCount 3,
                        // tasks[0] loads page 2 and tasks[1] loads page 3, and all of them run in
                        // parallel on clones of the query.
                        var tasks = new Task[lastQuery.PageCount - 1];
                        for (var i = 2; i <= lastQuery.PageCount; i++)
                            tasks[i - 2] = sellavio.GetMinerPage2TaskAsync(lastQuery.Clone(i));
                        Task.WaitAll(tasks);
                    }
                    else
                    {
                        // When the user declines, the page chooser is filled with one entry per
                        // page. Its controls belong to the UI thread, so the update is sent there
                        // with SafeInvoke.
                        var pages = new List<NameId>();
                        for (var i = 1; i <= lastQuery.PageCount; i++)
                            pages.Add(new NameId($"第{i}页", i));
                        this.SafeInvoke(() =>
                        {
                            PageSwitchComboBox.DataSource = pages;
                            PageSwitchComboBox.SelectedIndex = 0; //加入数据时会自动设置为0，引发selectedValueChanged
                            PageSwitchComboBox.Visible = true;
                        });
                    }
                }
            });
            // Runs after the dialog ends, so the virtual list size and the count label reflect
            // every page that was loaded.
            MinerListView.RefreshVirtualSize();
            QueryResultLabel.Text = $"总数: {lastQuery.TotalCount}，显示: {MinerListView.ItemsCount}";
        }

        /// <summary>
        /// Does nothing when the page chosen is the one already shown. Otherwise it replaces the
        /// rows with that page. It changes lastQuery.Page in place, so later automatic reloads use
        /// the same page.
        /// </summary>
        private void PageSwitchComboBox_SelectionChangeCommitted(object sender, EventArgs e)
        {
            var page = (NameId)PageSwitchComboBox.SelectedItem;
            if (page.Id != lastQuery.Page)
            {
                MinerListView.ItemsClear();
                lastQuery.Page = page.Id;
                sellavio.ShowDialog(() =>
                {
                    sellavio.SetProgress(0, 1);
                    sellavio.GetMinerPage2TaskAsync(lastQuery).Wait();
                });
                MinerListView.RefreshVirtualSize();
                QueryResultLabel.Text = $"总数: {lastQuery.TotalCount}，显示: {MinerListView.ItemsCount}";
            }
        }

        /// <summary>
        /// Adds or updates the list row for a rig. A rig that already has a row (ViewItem) has it
        /// overwritten in place, which is how reloads and rows added by address refresh without
        /// duplicating. The Tag holds the MinerInfo that every menu action reads back. It can run
        /// on worker threads, because the query callbacks and NewPutty call it from inside
        /// ShowDialog.
        /// </summary>
        private void Sellavio_EveryMiner(object sender, MinerInfo e)
        {
            ListViewItem item;

            if (e.ViewItem != null) item = e.ViewItem;
            else
            {
                // The row starts with one empty string per column, currently 13, so every SubItems
                // index written below exists.
                item = new ListViewItem(new string[MinerListView.Columns.Count]);
                e.ViewItem = item;
                MinerListView.ItemsAdd(item);
            }
            item.Tag = e;
            item.Text = e.ToString();
            item.SubItems[1].Text = e.NewIP;
            item.SubItems[2].Text = e.GroupName;
            item.SubItems[3].Text = e.Wallet;
            item.SubItems[4].Text = e.GpuCount.ToString();

            var monstr = string.Empty;
            // With no per-GPU data the whole row turns red. Setting UseItemStyleForSubItems to
            // true makes the row's colour apply to every cell and hides any red set on single
            // cells earlier.
            if (e.mons == null)
            {
                item.UseItemStyleForSubItems = true;
                item.ForeColor = Color.Red;
            }
            else
            {
                // Per-cell colours only show when UseItemStyleForSubItems is false, so it is
                // turned off before the hashrate and temperature cells are coloured.
                item.UseItemStyleForSubItems = false;
                var sum = 0.0;
                var min = 300.0;
                var max = 0.0;
                var mintemp = 511;
                var maxtemp = 0;
                var minfan = 100;
                var maxfan = 0;
                for (var i = 0; i < e.mons.Length; i++)
                {
                    var mon = e.mons[i].mon;
                    sum += mon;
                    if (mon < min) min = mon;
                    if (mon > max) max = mon;
                    // Is0 counts GPUs reading below 1 M/s. AmdSuperFrequencyDownMenuItem_Click
                    // uses this count to decide which rigs to lower.
                    if (mon < 1) e.Is0++;
                    // Temperature and fan values arrive as strings. Anything that does not parse
                    // counts as 0 and is included in the minimum and maximum.
                    var itemp = StringHelper.ToInt32(e.mons[i].tempstr, 0);
                    if (itemp < mintemp) mintemp = itemp;
                    if (itemp > maxtemp) maxtemp = itemp;
                    var ifan = StringHelper.ToInt32(e.mons[i].fanstr, 0);
                    if (ifan < minfan) minfan = ifan;
                    if (ifan > maxfan) maxfan = ifan;
                    // One line per GPU for the tooltip. The label is right-aligned to 6 characters
                    // and the hashrate to 8 with two decimals, so GPU 0 at 30.5 M/s, 65 ℃ and 70 %
                    // gives " GPU0:   30.50M/s 65℃ 70%".
                    monstr += $"{"GPU" + i + ":",6}{mon,8:f2}M/s {itemp}℃ {ifan}%\n";
                }
                // A total hashrate strictly between 0 and 1 is replaced with the sum of the
                // per-GPU values. A Hash of 0.5 on two GPUs reading 30 and 31 therefore shows 61.
                if (e.Hash > 0 && e.Hash < 1) e.Hash = sum;

                // The range is shown as "min-max" and turns red when any GPU is below 1 M/s. The
                // temperature range turns red above 80.
                item.SubItems[6].Text = $"{min:f2}-{max:f2}";
                item.SubItems[6].ForeColor = min < 1 ? Color.Red : WindowTextColor;
                item.SubItems[7].Text = $"{mintemp}-{maxtemp}";
                item.SubItems[7].ForeColor = maxtemp > 80 ? Color.Red : WindowTextColor;
                item.SubItems[8].Text = $"{minfan}-{maxfan}";
            }
            // Written after the possible replacement above, so the total column and the tooltip
            // show the same value.
            item.SubItems[5].Text = e.Hash.ToString();
            var strlabel = string.Empty;
            // Labels are joined with ';', and the cell takes the colour of the first label.
            if (e.MillLabel?.Count > 0)
            {
                strlabel = string.Join(";", e.MillLabel);
                item.SubItems[10].Text = strlabel;
                item.SubItems[10].ForeColor = e.MillLabel[0].Color;
            }
            // The accepted and rejected counts are only written when they are above 0; otherwise
            // the cell keeps its current text.
            if (e.AcceptNum > 0)
                item.SubItems[11].Text = e.AcceptNum.ToString();
            if (e.RejectionNum > 0)
                item.SubItems[12].Text = e.RejectionNum.ToString();

            // The text built here is shown by MinerListView_MouseMove while the tooltip checkbox
            // is ticked.
            item.ToolTipText = $"{e.MinersID} {e.Name} {e.NewIP}\n" +
                "分组:" + e.GroupName + "\n" +
                "钱包:" + e.Wallet + "\n" +
                (strlabel != string.Empty ? "备注:" + strlabel + "\n" : string.Empty) +
                $"{e.GpuCount,4}卡:{e.Hash,8}M/s 温度 风扇\n" +
                monstr;
        }

        /// <summary>
        /// Before the context menu opens on a right-click, decides which items to show from the
        /// selection size and from hasConnection. hasConnection is true when at least one selected
        /// rig has a MinersID above 0. Actions that go through the server need such a rig; actions
        /// that only need an address do not.
        /// </summary>
        private void MinerListView_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                var selects = MinerListView.SelectedIndices;
                var count = selects.Count;
                var hasConnection = false;
                foreach (int i in selects)
                    if (((MinerInfo)MinerListView[i].Tag).MinersID > 0)
                        hasConnection = true;
                foreach (ToolStripItem item in ListViewMenuStrip.Items)
                {
                    // The branches are tested in order and the first match decides.
                    // VgaBiosMenuItem is named in two branches, and the earlier one makes it
                    // always visible. Single-rig overclocking needs exactly one selected row plus
                    // a server rig. Copy, PuTTY and the separators need any selection, and every
                    // remaining item needs both a selection and a server rig.
                    if (item.Equals(OtherMenuItem, VgaBiosMenuItem))
                        item.Visible = true;
                    else if (item.Equals(SuperFlashVgaBiosMenuItem))
                        item.Visible = count == 1;
                    else if (item.Equals(SingleOverclockMenuItem))
                        item.Visible = count == 1 && hasConnection;
                    else if (item.Equals(CopyIpMenuItem, CopyNameMenuItem, CopyNameIpMenuItem,
                        toolStripMenuItem1, PuttyMenuItem, PuttyShowMinerMenuItem,
                        PuttyRunCommandMenuItem, toolStripMenuItem2, VgaBiosMenuItem,
                        toolStripMenuItem3))
                        item.Visible = count > 0;
                    else
                        item.Visible = count > 0 && hasConnection;
                }
                foreach (ToolStripItem item in OtherMenuItem.DropDownItems)
                {
                    // In the "other" submenu, reload is always hidden. Adding an address and
                    // closing every PuTTY window are always offered. Switching pools needs any
                    // selection, clearing the list and building the boot config need at least one
                    // row, and the rest need a selection that includes a server rig.
                    if (item.Equals(ReLoadDataMenuItem))
                        item.Visible = false;
                    else if(item.Equals(InputPuttyMenuItem, CloseAllPuttyMenuItem))
                        item.Visible = true;
                    else if (item.Equals(TempSwitchPoolMenuItem))
                        item.Visible = count > 0;
                    else if(item.Equals(ClearListViewMenuItem, MakeNetBootConfigMenuItem))
                        item.Visible = MinerListView.ItemsCount > 0;
                    else
                        item.Visible = count > 0 && hasConnection;
                }
                // MousePosition is in screen coordinates, which is what ContextMenuStrip.Show
                // expects.
                ListViewMenuStrip.Show(MousePosition);
            }
        }

        #endregion 查询机器

        #region 右键菜单

        /// <summary>
        /// Makes a row for a bare address by sending a new MinerInfo through Sellavio_EveryMiner,
        /// and can open PuTTY on it in the background under the client's cancellation token. The
        /// caller must call RefreshVirtualSize afterwards for the row to appear.
        /// </summary>
        private void NewPutty(string ip, bool run)
        {
            var miner = new MinerInfo(ip);
            Sellavio_EveryMiner(this, miner);
            if (run)
                Task.Factory.StartNew(o =>
                {
                    if (o is MinerInfo m) m.StartPutty(sellavio.TokenSource, true);
                }, miner, sellavio.Token);
        }

        private void InputPuttyMenuItem_Click(object sender, EventArgs e)
        {
            // Trim runs before the emptiness check, so an answer of only spaces ends the handler
            // quietly.
            string input = Dialog.InputText(@"请输入你要用PuTTY连接的新IP地址:", "提示", "").Trim();
            if (string.IsNullOrWhiteSpace(input)) return;
            if (IPAddress.TryParse(input, out _))
            {
                NewPutty(input, true);
                MinerListView.RefreshVirtualSize();
            }
            else
                MessageBox.Show(this, "IP地址格式不正确。");
        }

        /// <summary>
        /// Reloads the selected rows one query per rig, all in parallel. The selected indices are
        /// copied first, so the work does not depend on the live selection while it runs. Rows are
        /// updated in place through ViewItem and the row count does not change, so Invalidate is
        /// enough to repaint them without resizing.
        /// </summary>
        private void ReLoadDataMenuItem_Click(object sender, EventArgs e)
        {
            var indexs = new int[MinerListView.SelectedIndices.Count];
            MinerListView.SelectedIndices.CopyTo(indexs, 0);
            if (indexs.Length == 0) return;
            sellavio.ShowDialog(() =>
            {
                sellavio.SetProgress(0, indexs.Length);
                var tasks = new Task[indexs.Length];
                for (var i = 0; i < indexs.Length; i++)
                {
                    var index = indexs[i];
                    var miner = MinerListView.Items[index].Tag as MinerInfo;
                    tasks[i] = sellavio.GetMinerPage2TaskAsync(new Query(miner, Sellavio_EveryMiner));
                }
                Task.WaitAll(tasks);
            });
            MinerListView.Invalidate();
        }

        /// <summary>
        /// Copies one line per selected row. Which text goes on the line depends on which of the
        /// three menu items was clicked; the Ctrl+C shortcut reaches this handler through
        /// PerformClick.
        /// </summary>
        private void CopyMenuItem_Click(object sender, EventArgs e)
        {
            var build = new StringBuilder();
            foreach (int i in MinerListView.SelectedIndices)
            {
                var item = MinerListView.Items[i];

                // The third format pads the address and the name to 16 characters each,
                // left-aligned, and then adds the card count, so an 8-character address is
                // followed by 8 spaces.
                var str = sender == CopyNameMenuItem ? item.Text
                    : sender == CopyIpMenuItem ? item.SubItems[1].Text
                    : $"{item.SubItems[1].Text,-16}{item.Text,-16}{item.SubItems[4].Text}";
                build.AppendLine(str);
            }
            // The last line's newline is cut off before copying. Nothing is copied unless more
            // than 3 characters were built, which covers an empty selection.
            int len = build.Length;
            if (len > 3)
                TryHelper.Action(Clipboard.SetText, build.ToString(0, len - Environment.NewLine.Length), TextDataFormat.Text);
        }

        /// <summary>
        /// 获取当前焦点项
        /// </summary>
        /// <returns></returns>
        private MinerInfo GetFocusedMiner()
        {
            // Uses the focused row, not the selection, so with several rows selected only the row
            // that last had focus is returned.
            return MinerListView.FocusedItem.Tag as MinerInfo;
        }

        /// <summary>
        /// 获取已选择的项
        /// </summary>
        /// <param name="miners"></param>
        /// <param name="ids"></param>
        private void GetSelectedMiners(out MinerInfo[] miners, out int[] ids)
        {
            // Builds both arrays in one pass over SelectedIndices, so miners[k] and ids[k] always
            // refer to the same row. Rows added by address contribute their MinersID just like
            // server rows.
            var minerList = new List<MinerInfo>();
            var idList = new List<int>();
            foreach (int i in MinerListView.SelectedIndices)
            {
                var tag = MinerListView.Items[i].Tag as MinerInfo;
                minerList.Add(tag);
                idList.Add(tag.MinersID);
            }

            miners = minerList.ToArray();
            ids = idList.ToArray();
        }

        /// <summary>
        /// 获取已选择的项
        /// </summary>
        /// <param name="miners"></param>
        private void GetSelectedMiners(out MinerInfo[] miners)
        {
            GetSelectedMiners(out miners, out _);
        }

        /// <summary>
        /// 获取已选择的ID
        /// </summary>
        /// <param name="ids"></param>
        private void GetSelectedMinerIds(out int[] ids)
        {
            GetSelectedMiners(out _, out ids);
        }

        /// <summary>
        /// 查看矿池
        /// </summary>
        private void ShowPoolMenuItem_Click(object sender, EventArgs e)
        {
            // Looks for the wallet entry whose Name equals the focused rig's wallet text. It stops
            // at the first match, and if nothing matches it does nothing. For a match, it opens
            // the pool's web page in the default browser when the coin and the pool host in
            // EPOOLS_TPL are recognised.
            var miner = GetFocusedMiner();
            foreach (WalletInfo wi in WalletsComboBox.Items)
            {
                if (wi.Name == miner.Wallet)
                {
                    string addr = wi.EWal;
                    string pool = wi.WalletConfig.EPOOLS_TPL;
                    if (wi.COIN == "eth")
                    {
                        // The host is checked by substring, and the first host that matches
                        // decides. For a pool it does not support, the message shows the text
                        // between ": " and ":" in the pool template.
                        if (pool.Contains("xnpool") || pool.Contains("203.0.113.10") || pool.Contains("203.0.113.11"))
                            Process.Start("https://www.xnpool.com/eth/" + addr);
                        else if (pool.Contains("f2pool.com"))
                            Process.Start("https://www.f2pool.com/eth/" + addr);
                        else if (pool.Contains("sparkpool.com"))
                            Process.Start("https://www.sparkpool.com/miner/" + addr + "/worker?currency=ETH");
                        else if (pool.Contains("beepool.org"))
                            Process.Start("https://www.beepool.org/eth/" + addr);
                        else if (pool.Contains("ezil.me"))
                            Process.Start("https://ezil.me/personal_stats?wallet=" + addr + "&coin=eth");
                        else
                            MessageBox.Show("暂不支持的矿池: " + StringHelper.Mid(pool, ": ", ":"));
                    }
                    else if (wi.COIN == "etc")
                    {
                        if (pool.Contains("xnpool"))
                            Process.Start("https://www.xnpool.com/etc/" + addr);
                        else if (pool.Contains("beepool.org"))
                            Process.Start("https://www.beepool.org/etc/" + addr);
                        else
                            MessageBox.Show(this, "暂不支持的矿池: " + StringHelper.Mid(pool, ": ", ":"));
                    }
                    else if (wi.COIN == "cfx")
                    {
                        if (pool.Contains("beepool.org"))
                            Process.Start("https://www.beepool.org/cfx/" + addr + "/");
                        else
                            MessageBox.Show(this, "暂不支持的矿池: " + StringHelper.Mid(pool, ": ", ":"));
                    }
                    else
                    {
                        MessageBox.Show(this, "暂不支持的币种: " + wi.COIN);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// 搜索PuTTY。搜索当前目录，再搜索变量PATH
        /// </summary>
        private void SearchPutty()
        {
            // Searches only while puttyPath is null, so once it has been found it is never looked
            // for again. putty.exe in the current folder wins and records the startup folder.
            // Otherwise the directories in PATH are tried in order, split on ';', and the first
            // one that contains putty.exe is kept.
            if (puttyPath == null)
                if (!File.Exists("putty.exe"))
                {
                    foreach (var p in Environment.GetEnvironmentVariable("PATH").Split(';'))
                        if (File.Exists(p + @"\putty.exe"))
                        {
                            puttyPath = p;
                            return;
                        }
                }
                else puttyPath = Application.StartupPath;
        }

        /// <summary>
        /// 使用putty连接
        /// </summary>
        private void PuttyMenuItem_Click(object sender, EventArgs e)
        {
            // Handles connecting with PuTTY, watching the miner in PuTTY, backing up the VGA BIOS,
            // and double-clicking a row. The sender decides which one runs.
            SearchPutty();
            // The backup needs no PuTTY: it runs over SFTP and SSH.
            if (puttyPath != null || sender == BackupVgaBiosMenuItem)
            {
                // The selection is read on the UI thread before the dialog starts, because the
                // worker must not touch the list view.
                GetSelectedMiners(out var miners);
                // showMiner comes from whether the sender is the list view (a double-click) or the
                // show-miner item, and it is passed to StartPutty.
                var showMiner = BoolHelper.Equals<object>(sender, MinerListView, PuttyShowMinerMenuItem);
                if (sellavio == null) sellavio = new Client();
                sellavio.ShowDialog(() =>
                {
                    sellavio.SetProgress(0, miners.Length);
                    var tasks = new Task[miners.Length];
                    for (var i = 0; i < miners.Length; i++)
                    {
                        var miner = miners[i];
                        // A cancel stops any further rigs from being started; tasks already
                        // running keep going under the same token.
                        if (sellavio.IsCanceled) return;
                        // Any previous session on the rig is disposed, so the new one replaces it.
                        miner.Ssh?.Dispose();
                        sellavio.SetLabel($"正在启动PuTTY: {miner}...", false);
                        if (sender == BackupVgaBiosMenuItem)
                        {
                            // The backup goes over SFTP. The client is passed to BackupVbios only
                            // when a single rig is selected, and the session is closed when the
                            // backup finishes. A failed connection is written to that rig's log
                            // file in vBiosLogDir.
                            tasks[i] = Task.Factory.StartNew(o =>
                            {
                                if (o is MinerInfo m)
                                {
                                    if (m.StartSftpClient(sellavio.TokenSource))
                                    {
                                        m.Ssh.BackupVbios(miners.Length == 1 ? sellavio : null);
                                        m.Ssh?.Dispose();
                                        sellavio.IncProgress($"备份vBios: {m} 已完成。", true);
                                    }
                                    else Log.Append(Path.Combine(SshInfo.vBiosLogDir, $"{m}.log"), "备份vBios -> 连接服务器失败！").Append();
                                }
                            }, miner, sellavio.Token);
                        }
                        else
                        {
                            // Progress only advances when PuTTY starts, so failed rigs leave the
                            // bar short of its total.
                            tasks[i] = Task.Factory.StartNew(o =>
                            {
                                if (o is MinerInfo m && m.StartPutty(sellavio.TokenSource, showMiner))
                                    sellavio.IncProgress($"{m} 启动完成。", true);
                            }, miner, sellavio.Token);
                        }
                    }
                    // After every task has finished, a backup opens the rig's log when one rig was
                    // selected, and the backups folder when there were several.
                    Task.WaitAll(tasks);
                    if (sender == BackupVgaBiosMenuItem)
                        Process.Start(miners.Length == 1 ? Path.Combine(SshInfo.vBiosLogDir, $"{miners[0]}.log") : SshInfo.vBiosBackupsDir);
                });
            }
            else
                MessageBox.Show(this, "没有找到putty.exe");
        }

        /// <summary>
        /// Kept between clicks so the last command and checkbox states are still there the next
        /// time.
        /// </summary>
        private PuttyRunCommandForm PuttyRunCommandForm;

        /// <summary>
        /// 使用putty运行命令
        /// </summary>
        private void PuttyRunCommandMenuItem_Click(object sender, EventArgs e)
        {
            if (PuttyRunCommandForm == null) PuttyRunCommandForm = new PuttyRunCommandForm();
            if (PuttyRunCommandForm.ShowDialog() == DialogResult.OK)
            {
                // The choices are read from the form after it closes. An empty command or an empty
                // selection ends the handler before any log file is created.
                string cmd = PuttyRunCommandForm.textBox1.Text.Trim();
                if (string.IsNullOrWhiteSpace(cmd)) return;
                GetSelectedMiners(out var miners);
                if (miners.Length == 0) return;
                bool show = PuttyRunCommandForm.ShowPuttyWindowCheckBox.Checked;
                bool multi = PuttyRunCommandForm.MultiThreadCheckBox.Checked;
                // The log file sits under the current day's folder in log, which the startup
                // cleanup removes after 10 days.
                var log = new Log($@"log\{DateTime.Now:yyyyMMdd}\RunCommand\{DateTime.Now:yyyyMMddHHmmss}.log");
                sellavio.ShowDialog(() =>
                {
                    sellavio.SetProgress("开始运行指定的命令...", 0, miners.Length);
                    var tasks = new Task[miners.Length];
                    for (var i = 0; i < miners.Length; i++)
                    {
                        if (sellavio.IsCanceled) return;
                        tasks[i] = Task.Factory.StartNew(o =>
                        {
                            if (o is MinerInfo m)
                            {
                                sellavio.SetLabel($"{m}开始运行命令...");
                                var str = $"{m}运行命令: {cmd}, 结果如下:\n";
                                m.Ssh?.Dispose();
                                // With a visible window, the command is typed into a PuTTY session
                                // that stays open and nothing is logged. Without one, it runs over
                                // a plain SSH client whose output is collected.
                                if (show ? m.StartPutty(sellavio.TokenSource, false)
                                    : m.StartSshClient(sellavio.TokenSource))
                                {
                                    m.Ssh.Send(cmd);
                                    if (!show)
                                    {
                                        // Waits up to 30000 ms for output. A negative result
                                        // counts as a timeout, and the text collected so far is
                                        // logged together with a timeout note.
                                        if (m.Ssh.WaitText(30000) >= 0) log.Append(str + m.Ssh.LastStr + "\n");
                                        else log.Append(str + m.Ssh.LastStr + "\n等待结果超时！\n");
                                        m.Ssh?.Dispose();
                                    }
                                }
                                else if (!show)
                                {
                                    log.Append(str + "无法连接到指定的IP: " + m.NewIP + "\n");
                                }
                                sellavio.IncProgress($"{m}运行命令结束...");
                            }
                        }, miners[i], sellavio.Token);
                        // When parallel mode is off, each task is waited for before the next one
                        // is created, so rigs run one after another.
                        if (!multi) tasks[i].Wait();
                    }
                    if (multi) Task.WaitAll(tasks);
                    // The log is only opened in hidden mode, because that is the only mode that
                    // writes to it.
                    if (!show) Process.Start(log.Path);
                });
            }
        }

        /// <summary>
        /// 智能刷bios
        /// </summary>
        private void SuperFlashVgaBiosMenuItem_Click(object sender, EventArgs e)
        {
            // Works on the focused rig only. Any earlier session is killed and disposed first,
            // then PuTTY is started and logged in before SuperFlashVbios receives the client,
            // which it uses for progress. A failed login is recorded in the rig's vBIOS log.
            SearchPutty();
            if (puttyPath != null)
            {
                var miner = GetFocusedMiner();
                if (sellavio == null) sellavio = new Client();
                sellavio.ShowDialog(() =>
                {
                    miner.Ssh?.Kill();
                    miner.Ssh?.Dispose();
                    sellavio.SetProgress(0, 1);
                    sellavio.SetLabel("正在启动PuTTY并登陆...", false);
                    if (miner.StartPutty(sellavio.TokenSource, false))
                        miner.Ssh.SuperFlashVbios(sellavio);
                    else
                        Log.Append(Path.Combine(SshInfo.vBiosLogDir, $"{miner}.log"), true, "连接客户机失败");
                });
            }
            else
                MessageBox.Show(this, "没有找到putty.exe");
        }

        /// <summary>
        /// 灌注BIO
        /// </summary>
        private FlashVgaBiosForm FlashVgaBiosForm;

        private void FlashVgaBiosMenuItem_Click(object sender, EventArgs e)
        {
            // Only opens the form. No selection or client is passed to it here.
            if (FlashVgaBiosForm == null) FlashVgaBiosForm = new FlashVgaBiosForm();
            FlashVgaBiosForm.ShowDialog();
        }

        /// <summary>
        /// 临时切换矿池
        /// </summary>
        private void TempSwitchPoolMenuItem_Click(object sender, EventArgs e)
        {
            // The dialog is pre-filled with a pool address. The answer is not trimmed, and only an
            // exactly empty string stops the handler.
            var newpool = Dialog.InputText("请输入新的矿池地址(地址:端口):", "提示", "eth1.xnpool.cn:8008");
            if (newpool != string.Empty)
            {
                GetSelectedMiners(out var miners);
                if (sellavio == null) sellavio = new Client();
                sellavio.ShowDialog(() =>
                {
                    sellavio.SetProgress(0, miners.Length);
                    var tasks = new Task[miners.Length];
                    for (var i = 0; i < miners.Length; i++)
                    {
                        var miner = miners[i];
                        if (sellavio.IsCanceled) return;
                        miner.Ssh?.Dispose();
                        sellavio.SetLabel($"正在启动PuTTY: {miner}...", false);
                        tasks[i] = Task.Factory.StartNew(o =>
                        {
                            // The miner is restarted only when the SFTP connection and the pool
                            // switch both succeed. The session is disposed afterwards whether the
                            // steps succeeded or not.
                            if (o is MinerInfo m && m.StartSftpClient(sellavio.TokenSource) && m.Ssh.SwitchPool(newpool))
                            {
                                m.Ssh.RestartMiner();
                                sellavio.IncProgress("切换成功。", true);
                            }
                            ((MinerInfo)o).Ssh?.Dispose();
                        }, miner, sellavio.Token);
                    }
                    Task.WaitAll(tasks);
                });
            }
        }

        /// <summary>
        /// 杀死所有PuTTY子窗口
        /// </summary>
        private void CloseAllPuttyMenuItem_Click(object sender, EventArgs e)
        {
            // First ends the sessions tracked on every row and sets each Ssh to null, so no row
            // keeps a handle to a closed process.
            for (var i = 0; i < MinerListView.Items.Count; i++)
            {
                var miner = MinerListView.Items[i].Tag as MinerInfo;
                miner.Ssh?.Kill();
                miner.Ssh?.Dispose();
                miner.Ssh = null;
            }
            var openWins = new Dictionary<Process, string>();
            // Then asks WMI for every putty.exe process on the machine, including ones not started
            // from this list, and offers to kill them all.
            using (var mos = new ManagementObjectSearcher("Select * from Win32_Process where name='putty.exe'"))
            {
                foreach (dynamic mo in mos.Get())
                {
                    var p = Process.GetProcessById((int)mo["ProcessId"]);
                    openWins.Add(p, (string)mo["CommandLine"]);
                }
            }
            if (openWins.Count > 0 && MessageBox.Show(this, "\n要全部关闭吗？",
                $"有 {openWins.Count} 个以前启动的PuTTY窗口:", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                foreach (var item in openWins)
                    item.Key.Kill();
            }
        }

        /// <summary>
        /// 改变分组菜单
        /// </summary>
        private MoveToGroupForm MoveToGroupForm;

        private void MoveToGroupMenuItem_Click(object sender, EventArgs e)
        {
            // The form is reused, but its group list is reloaded from the client every time, so
            // groups added since the last use appear.
            if (MoveToGroupForm == null) MoveToGroupForm = new MoveToGroupForm();
            MoveToGroupForm.SetGroupListData(sellavio.Groups);
            if (MoveToGroupForm.ShowDialog() == DialogResult.OK)
            {
                string result = null;
                GetSelectedMinerIds(out var ids);
                sellavio.ShowDialog(() =>
                {
                    sellavio.SetProgress("正在向服务器提交新的分组设置...", 0, 1);
                    // All selected ids go in a single request, and the server's reply text is
                    // shown afterwards.
                    result = sellavio.MoveToGroup(MoveToGroupForm.Result, ids);
                });
                MessageBox.Show(this, result);
            }
        }

        /// <summary>
        /// 编辑矿机菜单
        /// </summary>
        private EditMinerForm EditMinerForm;

        /// <summary>
        /// The group and wallet chosen in the last edit, passed back to the form so it can offer
        /// them again. -1 means no earlier choice.
        /// </summary>
        private int editMinerLastGroup = -1;
        private int editMinerLastWallet = -1;

        /// <summary>
        /// Edits one rig or several. With several, no name is passed to the form, and each rig's
        /// name stays unchanged unless the form's name box is enabled. The group, wallet and
        /// password are shared, and the starting values come from the first selected rig.
        /// </summary>
        private void EditMinerMenuItem_Click(object sender, EventArgs e)
        {
            GetSelectedMiners(out var miners);
            if (miners.Length == 0) return;

            if (EditMinerForm == null) EditMinerForm = new EditMinerForm();
            EditMinerForm.SetGroupListData(sellavio.Groups);
            EditMinerForm.SetWalletListData(sellavio.Wallets);
            EditMinerForm.Text = miners.Length > 1 ? $"批量编辑: {miners.Length}台矿机" : "编辑矿机: " + miners[0].Name;
            // GroupID is parsed from text. A value that cannot be parsed becomes -1.
            EditMinerForm.SetData(miners.Length > 1 ? null : miners[0].Name, StringHelper.ToInt32(miners[0].GroupID, -1), miners[0].Wallet, miners[0].PassWord, editMinerLastGroup, editMinerLastWallet);
            if (EditMinerForm.ShowDialog() == DialogResult.OK)
            {
                // The new choices are stored before submitting, so the next edit offers them as
                // its defaults.
                editMinerLastGroup = ((NameId)EditMinerForm.GroupsComboBox.SelectedItem).Id;
                editMinerLastWallet = ((WalletInfo)EditMinerForm.WalletComboBox.SelectedItem).WalletsID;
                var pass = EditMinerForm.PassTextBox.Text;
                sellavio.ShowDialog(() =>
                {
                    sellavio.SetProgress("正在向服务器提交新的矿机信息...", 0, miners.Length);
                    foreach (var miner in miners)
                    {
                        string name = EditMinerForm.NameTextBox.Enabled ? EditMinerForm.NameTextBox.Text : miner.Name;
                        sellavio.EditMiner(miner, name, editMinerLastGroup, editMinerLastWallet, pass);
                    }
                });
            }
            // The form is disposed and the field cleared after every use, so each edit builds a
            // new form even though the null check above would otherwise reuse it.
            EditMinerForm.Dispose();
            EditMinerForm = null;
        }

        /// <summary>
        /// 单机超频菜单
        /// </summary>
        private SingleOverclockForm SingleOverClockForm;

        /// <summary>
        /// Overclocks the focused rig. The form is given the client and the rig, so it can load the
        /// rig's current values.
        /// </summary>
        private void SingleOverClockMenuItem_Click(object sender, EventArgs e)
        {
            if (SingleOverClockForm == null) SingleOverClockForm = new SingleOverclockForm();
            var miner = GetFocusedMiner();
            SingleOverClockForm.sellavio = sellavio;
            SingleOverClockForm.miner = miner;
            SingleOverClockForm.Text = $"单机超频: {miner}";
            if (SingleOverClockForm.ShowDialog() == DialogResult.OK)
            {
                string result = null;
                sellavio.ShowDialog(() =>
                {
                    sellavio.SetProgress("正在向服务器提交新的超频信息...", 0, 1);
                    // The rig's GPU brand decides which settings are serialized and sent. For an
                    // unknown brand only a message is shown, but a ticked reboot box still reboots
                    // the rig.
                    if (miner.GpuBrand == GpuBrand.amd)
                        result = sellavio.SetAmdOverClock(miner.MinersID, JsonConvert.SerializeObject(SingleOverClockForm.AmdOverClocks));
                    else if (miner.GpuBrand == GpuBrand.nvidia)
                        result = sellavio.SetNvidiaOverClock(miner.MinersID, JsonConvert.SerializeObject(SingleOverClockForm.NvidiaOverClocks));
                    else sellavio.SafeMessageBox("未知显卡。");
                    if (SingleOverClockForm.RebootCheckBox.Checked)
                        sellavio.RebootMiner(new[] { miner.MinersID });
                });
            }
        }

        /// <summary>
        /// AMD智能超频菜单
        /// </summary>
        private AmdSuperOverclockForm AmdSuperOverclockForm;

        /// <summary>
        /// Applies per-model settings from the form to every AMD GPU of the selected rigs, one rig
        /// after another. The GPU list is fetched first. A rig is skipped as a whole, with the
        /// reason logged, as soon as one of its GPUs has an unknown brand, memory type or missing
        /// setting.
        /// </summary>
        private void AmdSuperOverclockingMenuItem_Click(object sender, EventArgs e)
        {
            if (AmdSuperOverclockForm == null) AmdSuperOverclockForm = new AmdSuperOverclockForm();
            if (AmdSuperOverclockForm.ShowDialog() == DialogResult.OK)
            {
                GetSelectedMiners(out var miners);
                sellavio.ShowDialog(() =>
                {
                    sellavio.SetProgress("开始超频...", 0, miners.Length);
                    var acs = new List<AmdOverClock>();
                    var log = new Log($@"log\{DateTime.Now:yyyyMMdd}\OverClock\{DateTime.Now:yyyyMMdd HHmmss}.log");
                    foreach (var miner in miners)
                    {
                        if (sellavio.IsCanceled) return;
                        var nameOrIp = miner.ToString();
                        sellavio.GetGpusTaskAsync(miner, false).Wait();
                        // No GPU data means the fetch failed. The cancel check in the else branch
                        // makes a cancel during the fetch end quietly instead of reporting a
                        // failure.
                        if ((miner.Gpus?.Length ?? 0) != 0)
                        {
                            sellavio.SetLabel($"正在向服务器提交{nameOrIp}新的超频信息...");
                            string result = null;
                            bool isSetStop = false;
                            acs.Clear();
                            string acstr = string.Empty;
                            foreach (var gpu in miner.Gpus)
                            {
                                // 取得型号
                                switch (gpu.brand)
                                {
                                    // GPUs with the default brand value are skipped: they get no
                                    // settings and take no GPU number.
                                    case default(GpuBrand):
                                        break;
                                    case GpuBrand.amd:
                                        {
                                            // The model key is the last three digits for the 4xx
                                            // and 5xx series, a fixed key for the 5500/5600/5700
                                            // families and the VII, and otherwise the name with
                                            // "Radeon ", "RX " and " XT" taken out. A "Radeon RX
                                            // 580" gives "580".
                                            string gpuModel = null;
                                            if (gpu.name.EndsWith("470")) gpuModel = "470";
                                            else if (gpu.name.EndsWith("480")) gpuModel = "480";
                                            else if (gpu.name.EndsWith("570")) gpuModel = "570";
                                            else if (gpu.name.EndsWith("580")) gpuModel = "580";
                                            else if (BoolHelper.Equals(gpu.name, "Radeon RX 5500", "Radeon RX 5500 XT")) gpuModel = "5500";
                                            else if (BoolHelper.Equals(gpu.name, "Radeon RX 5600", "Radeon RX 5600 XT")) gpuModel = "5600";
                                            else if (BoolHelper.Equals(gpu.name, "Radeon RX 5700", "Radeon RX 5700 XT")) gpuModel = "5700";
                                            else if (gpu.name.Equals("Radeon VII")) gpuModel = "VII";
                                            else gpuModel = gpu.name.Remove("Radeon ", "RX ", " XT");
                                            // 取得颗粒
                                            string mem = null;
                                            var strmem = gpu.mem_type;
                                            // The memory vendor is matched by case-insensitive
                                            // prefix, so a mem_type that starts with "Samsung"
                                            // maps to "Samsung".
                                            if (strmem.StartsWith("Elpida", StringComparison.OrdinalIgnoreCase)) mem = "Elpida";
                                            else if (strmem.StartsWith("Micron", StringComparison.OrdinalIgnoreCase)) mem = "Micron";
                                            else if (strmem.StartsWith("Samsung", StringComparison.OrdinalIgnoreCase)) mem = "Samsung";
                                            else if (strmem.StartsWith("SK Hynix", StringComparison.OrdinalIgnoreCase)) mem = "Hynix";
                                            else if (strmem.StartsWith("Unknown", StringComparison.OrdinalIgnoreCase)) mem = "Unknown";
                                            else
                                            {
                                                // This break ends the switch only. The isSetStop
                                                // check after the switch then leaves the GPU loop.
                                                result = "不支持的显存类型: " + strmem;
                                                isSetStop = true;
                                                break;
                                            }
                                            // 查出核心设置
                                            Dictionary<string, AmdOverClock> coreClock = null;
                                            // An exact model key wins over "Default". If neither
                                            // has been ticked, the rig is stopped.
                                            if (AmdSuperOverclockForm.Result.ContainsKey(gpuModel))
                                                coreClock = AmdSuperOverclockForm.Result[gpuModel];
                                            else if (AmdSuperOverclockForm.Result.ContainsKey("Default"))
                                                coreClock = AmdSuperOverclockForm.Result["Default"];
                                            else
                                            {
                                                result = "没有勾选的核心类型: " + gpuModel;
                                                isSetStop = true;
                                                break;
                                            }
                                            // 查出显存设置
                                            AmdOverClock ac = null;
                                            // The same exact-then-"Default" lookup, applied to the
                                            // memory vendor. The setting found is cloned so that
                                            // the GPU number set below does not change the form's
                                            // stored copy.
                                            if(coreClock.ContainsKey(mem))
                                                ac = coreClock[mem].Clone();
                                            else if(coreClock.ContainsKey("Default"))
                                                ac = coreClock["Default"].Clone();
                                            else
                                            {
                                                result = "没有勾选的显存类型: " + mem;
                                                isSetStop = true;
                                                break;
                                            }
                                            // 设置GPU号
                                            ac.GpuID = acs.Count;
                                            // GPU numbers follow the order of AMD entries, so
                                            // skipped default-brand GPUs do not leave gaps. Memory
                                            // is padded to 8 characters, so GPU 0, a 580 with
                                            // Samsung memory, logs as "0:580Samsung ".
                                            acstr += $"{ac.GpuID}:{gpuModel}{mem,-8}";
                                            // 添加超频
                                            acs.Add(ac);
                                        }
                                        // Ends the AMD case after the GPU has been added.
                                        break;
                                    default:
                                        result = $"不支持的显卡类型: {gpu.brand}";
                                        isSetStop = true;
                                        break;
                                }
                                // Stops at the first GPU that failed, so a later GPU cannot
                                // overwrite the failure text in result.
                                if (isSetStop) break;
                            }

                            // 提交新配置
                            if (!isSetStop)
                                result = sellavio.SetAmdOverClock(miner.MinersID, JsonConvert.SerializeObject(acs));
                            // Every rig that had GPU data gets a log line, whether it failed or
                            // succeeded. The log opens once every rig is done.
                            log.Append($"{nameOrIp,-10} -> {acstr}{result}");
                            sellavio.IncProgress($"{nameOrIp} -> {result}", true);
                        }
                        else
                        {
                            if (sellavio.IsCanceled) return;
                            sellavio.IncProgress($"{nameOrIp}的显卡信息获取失败...", true);
                        }
                    }

                    Process.Start(log.Path);
                });
            }
        }

        /// <summary>
        /// AMD智能降频菜单
        /// </summary>
        private AmdSuperFrequencyDownForm AmdSuperFrequencyDownForm;

        /// <summary>
        /// Lowers the clocks of AMD GPUs that report no hashrate. It can repeat on a timer: each
        /// round reloads the last query and selects every row, so later rounds cover the whole
        /// query and not only the first selection.
        /// </summary>
        private void AmdSuperFrequencyDownMenuItem_Click(object sender, EventArgs e)
        {
            if (AmdSuperFrequencyDownForm == null) AmdSuperFrequencyDownForm = new AmdSuperFrequencyDownForm();
            if (AmdSuperFrequencyDownForm.ShowDialog() == DialogResult.OK)
            {
                bool isAuto = AmdSuperFrequencyDownForm.AutoCheckBox.Checked;
                // The period is given in minutes. The stopwatch starts before the dialog, so the
                // first wait counts from the click.
                var autoSpan = TimeSpan.FromMinutes((double)AmdSuperFrequencyDownForm.AutoUpDown.Value);
                var swAuto = isAuto ? Stopwatch.StartNew() : null;
                sellavio.ShowDialog(() =>
                {
                    do
                    {
                        MinerInfo[] miners = null;
                        // The selection belongs to the UI thread, so it is read through
                        // SafeInvoke. An empty selection ends the loop.
                        this.SafeInvoke(() => GetSelectedMiners(out miners));
                        if (miners == null || miners.Length == 0) break;
                        sellavio.SetProgress("开始降频...", 0, miners.Length);
                        foreach (var miner in miners)
                        {
                            if (sellavio.IsCanceled) return;
                            // Only rigs where some, but not all, GPUs read under 1 M/s are
                            // lowered. Rigs with every GPU at zero or none at zero are reported as
                            // not needing it. Is0 is counted in Sellavio_EveryMiner.
                            if (miner.mons != null && miner.Is0 > 0 && miner.Is0 < miner.mons.Length)
                            {
                                sellavio.SetLabel($@"正在从服务器获取{miner}矿机信息...", false);
                                // Loads the rig's saved overclock settings into Amd_OC, which the
                                // choice of settings for each GPU below reads.
                                Task.WaitAll(sellavio.GetOverClockTaskAsync(miner, false));
                                // One setting per reported card. GPU indices beyond the mons array
                                // are treated as having no hashrate.
                                var acs = new AmdOverClock[miner.GpuCount];
                                var loweredCount = 0;
                                var noHashLabel = string.Empty;
                                for (var i = 0; i < acs.Length; i++)
                                {
                                    // Each GPU takes its own saved settings when present and
                                    // non-empty. Otherwise it takes the rig-wide settings cloned
                                    // for index i, or, when those are empty or missing, the form's
                                    // defaults cloned for index i.
                                    acs[i] = (miner.Amd_OC?.Amd_Single_OC?.Length > i && !miner.Amd_OC.Amd_Single_OC[i].IsEmpty())
                                        ? miner.Amd_OC.Amd_Single_OC[i]
                                        : (miner.Amd_OC?.IsEmpty() ?? true) ? AmdSuperFrequencyDownForm.ocControl.OC.Clone(i) : miner.Amd_OC.Clone(i);
                                    if (miner.mons?.Length <= i || miner.mons[i].mon < 1)
                                    {
                                        // Example: saved core 1150 and memory 2000, lowered by 25
                                        // and 100, give 1125 and 1900, and no band applies. A
                                        // memory result from 600 to 699 is set to 600, and one
                                        // from 500 to 599 also takes 25 off the core. Saved core
                                        // 1040 and memory 520, lowered by 25 and 50, give 1015 and
                                        // 470, which becomes core 990 and memory 500.
                                        var core = StringHelper.ToInt32(acs[i].CORE_CLOCK) - (int)AmdSuperFrequencyDownForm.CoreClock.Value;
                                        var mem = StringHelper.ToInt32(acs[i].MEM_CLOCK) - (int)AmdSuperFrequencyDownForm.MemClock.Value;
                                        if (mem >= 600 && mem < 700) mem = 600;
                                        else if (mem >= 500 && mem < 600) core -= 25;
                                        else if (mem < 500)
                                        {
                                            core -= 25;
                                            mem = 500;
                                            // Once the core would fall below 1000, the GPU is left
                                            // at its saved settings and only named in noHashLabel. It
                                            // does not count toward loweredCount.
                                            if (core < 1000)
                                            {
                                                noHashLabel += $"GPU{i}无算力,";
                                                continue;
                                            }
                                        }
                                        acs[i].CORE_CLOCK = core.ToString();
                                        acs[i].MEM_CLOCK = mem.ToString();
                                        loweredCount++;
                                    }
                                }
                                // A loweredCount of zero means every zero-hashrate GPU is already at
                                // the floor. The rig then gets a label listing them, such as
                                // "GPU1无算力,GPU3无算力", and is not rebooted.
                                if (loweredCount > 0)
                                {
                                    // The settings sent cover every GPU, including unchanged ones,
                                    // and the rig is rebooted to apply them.
                                    sellavio.SetAmdOverClock(miner.MinersID, JsonConvert.SerializeObject(acs));
                                    sellavio.RebootMiner(new[] { miner.MinersID });
                                    sellavio.IncProgress($"设置{miner}的新超频参数成功。", true);
                                }
                                else
                                {
                                    sellavio.MillLabelSet(noHashLabel.TrimEnd(','), new[] { miner.MinersID });
                                    sellavio.IncProgress($"{miner}无法再降频了。", true);
                                }
                            }
                            else
                                sellavio.IncProgress($"{miner}不需要降频。", true);
                        }
                        // Without auto mode the outer loop runs once.
                        if (!isAuto || sellavio.IsCanceled) break;
                        do
                        {
                            var ts = swAuto.Elapsed;
                            if (ts >= autoSpan) break;
                            // Shows the time left as minutes and seconds, refreshed every 500 ms
                            // until the period ends or the dialog is cancelled.
                            sellavio.SetLabel($"设置了自动任务，等待{autoSpan - ts:mm\\分ss\\秒}后继续...", false);
                            Thread.Sleep(500);
                        } while (!sellavio.IsCanceled);
                        if (sellavio.IsCanceled) break;
                        sellavio.SetProgress(0, 2);
                        // The stopwatch restarts before the reload, so the next period counts from
                        // the start of this reload.
                        swAuto.Restart();
                        this.SafeInvoke(() => MinerListView.ItemsClear());
                        // Reloads with lastQuery, which keeps the filters and the page of the last
                        // query, then selects every row for the next round.
                        sellavio.GetMinerPage2TaskAsync(lastQuery).Wait();
                        this.SafeInvoke(() => MinerListView.RefreshVirtualSize());
                        this.SafeInvoke(() => MinerListView.ItemsSelectedAll());
                    } while (!sellavio.IsCanceled);
                });
            }
        }

        /// <summary>
        /// N卡批量超频
        /// </summary>
        private NvidiaBatchOverclockForm NvidiaBatchOverclockForm;

        /// <summary>
        /// Applies one set of NVIDIA values to every GPU of the selected rigs, one rig after
        /// another. With OneHigh ticked, the saved settings are fetched as well and a GPU is only
        /// changed where its saved values go above the form's limits.
        /// </summary>
        private void NvidiaBatchOverclockMenuItem_Click(object sender, EventArgs e)
        {
            if (NvidiaBatchOverclockForm == null) NvidiaBatchOverclockForm = new NvidiaBatchOverclockForm();
            if (NvidiaBatchOverclockForm.ShowDialog() == DialogResult.OK)
            {
                bool OneHigh = NvidiaBatchOverclockForm.OneHigh.Checked;
                var plimit = NvidiaBatchOverclockForm.Plimit.Value;
                var clock = NvidiaBatchOverclockForm.Clock.Value;
                var mem = NvidiaBatchOverclockForm.Mem.Value;
                var fan = NvidiaBatchOverclockForm.Fan.Value;
                GetSelectedMiners(out var miners);
                sellavio.ShowDialog(() =>
                {
                    sellavio.SetProgress("开始超频...", 0, miners.Length);
                    var acs = new List<NvidiaOverClock>();
                    var log = new Log($@"log\{DateTime.Now:yyyyMMdd}\OverClock\{DateTime.Now:yyyyMMdd HHmmss}.log");
                    foreach (var miner in miners)
                    {
                        if (sellavio.IsCanceled) return;
                        var nameOrIp = miner.ToString();
                        sellavio.SetLabel($"正在取得{nameOrIp}的矿机信息...");
                        // The second task, which loads saved settings, only exists in OneHigh
                        // mode, because only that mode compares against them.
                        Task[] tasks = new Task[OneHigh ? 2 : 1];
                        tasks[0] = sellavio.GetGpusTaskAsync(miner, false);
                        if (OneHigh) tasks[1] = sellavio.GetOverClockTaskAsync(miner, false);
                        Task.WaitAll(tasks);
                        if ((miner.Gpus?.Length ?? 0) != 0)
                        {
                            sellavio.SetLabel($"正在向服务器提交{nameOrIp}新的超频信息...");
                            string result = null;
                            bool isSet = false;
                            bool isSetStop = false;
                            acs.Clear();
                            string acstr = string.Empty;
                            for (var i = 0; i < miner.Gpus.Length; i++)
                            {
                                var gpu = miner.Gpus[i];
                                // 取得型号
                                switch (gpu.brand)
                                {
                                    case default(GpuBrand):
                                        break;
                                    case GpuBrand.nvidia:
                                        if (OneHigh)
                                        {
                                            // The GPU's own saved entry is used when there is one
                                            // for index i. Otherwise the rig-wide settings are
                                            // cloned for index i, or an empty setting when the rig
                                            // has none.
                                            var oc = (miner.Nvidia_OC?.Nvidia_Single_OC?.Length > i)
                                            ? miner.Nvidia_OC.Nvidia_Single_OC[i] : (miner.Nvidia_OC ?? new NvidiaOverClock(-1)).Clone(i);
                                            if (oc.IsEmpty())
                                            {
                                                isSet = true;
                                                acs.Add(new NvidiaOverClock(i, clock, mem, fan, plimit));
                                            }
                                            else
                                            {
                                                // A saved value that cannot be parsed becomes -1.
                                                var savedClock = StringHelper.ToInt32(oc.CLOCK, -1);
                                                var savedMem = StringHelper.ToInt32(oc.MEM, -1);
                                                var savedPlimit = StringHelper.ToInt32(oc.PLIMIT, -1);
                                                // Example: saved clock 100, memory 1000 and power
                                                // limit 120 against form values 50, 1200 and 100.
                                                // The clock is above the form value, so the GPU is
                                                // written with clock 50, memory 1000 and power limit
                                                // 120: the lower clock and memory, the higher limit,
                                                // and the form's fan.
                                                if (savedClock > clock || savedMem > mem || savedPlimit < plimit)
                                                {
                                                    isSet = true;
                                                    acs.Add(new NvidiaOverClock(i, Math.Min(clock, savedClock),
                                                        Math.Min(mem, savedMem), fan, Math.Max(plimit, savedPlimit)));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            acs.Add(new NvidiaOverClock(i, clock, mem, fan, plimit));
                                        }
                                        // The model shown in the log drops the brand and series
                                        // words and shortens " SUPER", so "GeForce GTX 1660 SUPER"
                                        // logs as "1660s".
                                        var gpuModel = gpu.name.Remove("GeForce ", "GTX ", "RTX ").Replace(" SUPER", "s");
                                        acstr += $"{i}:{gpuModel,-8} ";
                                        break;
                                    default:
                                        result = $"不支持的显卡类型: {gpu.brand}";
                                        isSetStop = true;
                                        break;
                                }
                                if (isSetStop) break;
                            }
                            // 提交新配置
                            if (!isSetStop && (!OneHigh || isSet))
                                result = sellavio.SetNvidiaOverClock(miner.MinersID, JsonConvert.SerializeObject(acs));
                            // In OneHigh mode a rig that needed no change sends nothing, so result
                            // stays null and its log line ends after the model list.
                            log.Append($"{nameOrIp,-10} -> {acstr}{result}");
                            sellavio.IncProgress($"{nameOrIp} -> {result}", true);
                        }
                        else
                        {
                            if (sellavio.IsCanceled) return;
                            log.Append($"{nameOrIp,-10} -> 显卡信息获取失败!");
                            sellavio.IncProgress($"{nameOrIp}的显卡信息获取失败...", true);
                        }
                    }

                    Process.Start(log.Path);
                });
            }
        }

        /// <summary>
        /// 更新配置菜单
        /// </summary>
        private void UpdateConfigMenuItem_Click(object sender, EventArgs e)
        {
            string result = null;
            // Same pattern as the next two handlers: every selected id goes in a single server
            // request, and the reply text is shown after the dialog closes.
            GetSelectedMinerIds(out var ids);
            sellavio.ShowDialog(() =>
            {
                sellavio.SetProgress("正在向服务器提交请求: 下发配置...", 0, 1);
                result = sellavio.UpdateConfig(ids);
            });
            MessageBox.Show(this, result);
        }

        /// <summary>
        /// 重启挖矿菜单
        /// </summary>
        private void RestartMinerMenuItem_Click(object sender, EventArgs e)
        {
            string result = null;
            GetSelectedMinerIds(out var ids);
            sellavio.ShowDialog(() =>
            {
                sellavio.SetProgress("正在向服务器提交请求: 重启挖矿软件...", 0, 1);
                result = sellavio.RestartMiner(ids);
            });
            MessageBox.Show(this, result);
        }

        /// <summary>
        /// 重启矿机菜单
        /// </summary>
        private void RebootMinerMenuItem_Click(object sender, EventArgs e)
        {
            string result = null;
            GetSelectedMinerIds(out var ids);
            sellavio.ShowDialog(() =>
            {
                sellavio.SetProgress("正在向服务器提交请求: 重新启动矿机...", 0, 1);
                result = sellavio.RebootMiner(ids);
            });
            MessageBox.Show(this, result);
        }

        /// <summary>
        /// 删除矿机菜单
        /// </summary>
        private void DeleteMinerMenuItem_Click(object sender, EventArgs e)
        {
            // Yes deletes permanently through CleanRigs, whose result is awaited on the worker. No
            // moves the rigs to the recycle bin through DeleteMiner. Cancel does nothing.
            var dialog = MessageBox.Show(this, "此操作将永久删除您选择的矿机, 要继续吗?" +
                "\n\t选择“是”永久删除矿机。\n\t选择“否”移动到回收站。",
                "警告！", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
            if (dialog != DialogResult.Cancel)
            {
                string result = null;
                GetSelectedMinerIds(out var ids);
                sellavio.ShowDialog(() =>
                {
                    sellavio.SetProgress("正在向服务器提交请求: 删除矿机...", 0, 1);
                    result = dialog == DialogResult.Yes
                        ? sellavio.CleanRigs(ids).Result
                        : sellavio.DeleteMiner(ids);
                });
                MessageBox.Show(this, result);
            }
        }

        /// <summary>
        /// 名称增加前缀
        /// </summary>
        private void NameAddPrefixMenuItem_Click(object sender, EventArgs e)
        {
            // The prefix is lowercased, so rigs always end up with a lowercase prefix. A user key
            // is needed before any rename, and a missing key stops the handler before progress is
            // set.
            string prefix = Dialog.InputText(@"请输入要你添加的前缀:", "提示", "").Trim().ToLower();
            if (string.IsNullOrWhiteSpace(prefix)) return;
            GetSelectedMiners(out var miners);
            sellavio.ShowDialog(() =>
            {
                var key = sellavio.GetUserKey();
                if (string.IsNullOrWhiteSpace(key))
                {
                    MessageBox.Show("取得用户KEY错误！");
                    return;
                }
                sellavio.SetProgress(0, miners.Length);
                Task<string>[] tasks = new Task<string>[miners.Length];
                for (var i = 0; i < miners.Length; i++)
                {
                    var miner = miners[i];
                    if (sellavio.IsCanceled) return;
                    // Example with prefix "ab": "x1" becomes "abx1", and "Ab12" has its first two
                    // characters replaced, becoming "ab12". "ab3" is left alone and its task slot
                    // stays null, which the filter before WaitAll removes. Each rename is awaited
                    // at once through Result, so renames run one after another.
                    if (!miner.Name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    {
                        tasks[i] = sellavio.ChangeName(key, miner.MinersID, prefix + miner.Name);
                        sellavio.IncProgress(miner.Name + ": " + tasks[i].Result, true);
                    }
                    else if(!miner.Name.StartsWith(prefix))
                    {
                        tasks[i] = sellavio.ChangeName(key, miner.MinersID, prefix + miner.Name.Substring(prefix.Length));
                        sellavio.IncProgress(miner.Name + ": " + tasks[i].Result, true);
                    }
                }
                Task.WaitAll(tasks.Where(t => t != null).ToArray());
            });
        }

        /// <summary>
        /// 切换到新账号
        /// </summary>
        private void MoveToNewUserMenuItem_Click(object sender, EventArgs e)
        {
            // The last key entered is saved in config.ini and offered as the default next time.
            string newKey = string.Empty;
            using (var ini = new IniFile(IniPath))
            {
                newKey = Dialog.InputText(@"请输入新账号的Key:", "提示", ini.Read("system", "newkey", "")).Trim();
                if (string.IsNullOrWhiteSpace(newKey)) return;
                ini.Write("system", "newkey", newKey);
            }
            GetSelectedMiners(out var miners);
            sellavio.ShowDialog(() =>
            {
                sellavio.SetProgress(0, miners.Length);
                var tasks = new Task[miners.Length];
                for (var i = 0; i < miners.Length; i++)
                {
                    if (sellavio.IsCanceled) return;
                    tasks[i] = Task.Factory.StartNew(o =>
                    {
                        if (o is MinerInfo m)
                        {
                            m.Ssh?.Dispose();
                            sellavio.SetLabel($"正在putty连接到:{m}...", false);
                            // Each rig is handled in its own task. A null result from
                            // DeleteActiveFile is the success case that lets the move continue.
                            if (m.StartSshClient(sellavio.TokenSource) && m.Ssh.DeleteActiveFile() == null)
                            {
                                // A rig with MinersID 0 has no server entry to remove. For other
                                // rigs, the move only continues when CleanRigs returns a non-null
                                // result.
                                if (m.MinersID == 0 || sellavio.CleanRigs(new[] { m.MinersID }).Result != null)
                                {
                                    // The rig is activated under the new key, then its old name is
                                    // set again, so it keeps its name under the new account.
                                    if (m.Ssh.ActiveMiner("http://api.beltetec.com", newKey, string.Empty, false) == null
                                        && m.Ssh.ChangeName(m.Name))
                                        sellavio.IncProgress(m.Name + ": 完成。", true);
                                }
                                else sellavio.IncProgress($"从旧账号删除矿机: {m},失败！", true);
                            }
                        }
                    }, miners[i], sellavio.Token);
                }
                Task.WaitAll(tasks);
            });
        }

        #endregion 右键菜单

        #region 窗体事件

        /// <summary>
        /// The button is created hidden. When shown, it opens a second window that shares this
        /// window's cookie container and state list.
        /// </summary>
        private void NewWindowButton_Click(object sender, EventArgs e)
        {
            var form = new MainForm(cookie, StatesComboBox.DataSource);
            form.Show();
        }

        private void QueryTextBox_Enter(object sender, EventArgs e)
        {
            // Turns NumLock on when the query box gets focus, so the numeric keypad types digits
            // for ids and addresses.
            if (!Control.IsKeyLocked(Keys.NumLock))
                KeyboardSimulator.KeyPress(Keys.NumLock);
        }

        /// <summary>
        /// Trims the text and guesses its kind. A '.' after the first character selects address,
        /// and text that is not an integer selects name. An integer keeps the current choice, so
        /// "12" leaves the mode alone and "r12" switches to name; an empty box also selects name.
        /// </summary>
        private void QueryTextBox_Leave(object sender, EventArgs e)
        {
            #region 检测输入值是矿机名、IP、或是ID
            var str = QueryTextBox.Text.Trim();
            QueryTextBox.Text = str;
            if (str.IndexOf('.') > 0)
                QueryNameComboBox.SelectedIndex = 1;
            else if(!int.TryParse(str, out _))
                QueryNameComboBox.SelectedIndex = 2;
            #endregion
        }

        private void MainForm_KeyDown(object sender, KeyEventArgs e)
        {
            var ctrl = ActiveControl;
            // Enter in the query box runs the query with its text classified first. Anywhere else
            // it moves to the next control in tab order, clicking it if it is a button; Enter in
            // the password box, for example, reaches LoginButton and signs in. SuppressKeyPress
            // keeps the key from reaching the control.
            if (e.KeyCode == Keys.Return)
            {
                if (ctrl == QueryTextBox)
                {
                    QueryTextBox_Leave(sender, e);
                    QueryButton.PerformClick();
                }
                else
                {
                    var next = GetNextControl(ctrl, true);
                    if (next is Button button) button.PerformClick();
                    else if (next != null) next.Focus();
                }
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
            else if (e.KeyCode == Keys.F5)
            {
                if (QueryButton.Enabled) QueryButton.PerformClick();
            }
            else
            {
                // The remaining shortcuts are ignored while a text box has focus, so Ctrl+A, C and
                // V keep their usual editing meaning there.
                if (ctrl is TextBox) return;
                if (e.Control && e.KeyCode == Keys.A)
                    MinerListView.ItemsSelectedAll();
                else if (e.Control && e.KeyCode == Keys.C)
                    (e.Alt ? CopyIpMenuItem : CopyNameMenuItem).PerformClick();
                else if (e.Control && e.KeyCode == Keys.F)
                {
                    if (MinerFindForm == null) MinerFindForm = new MinerFindForm(this);
                    MinerFindForm.ShowDialog();
                }
                else if (e.Control && e.KeyCode == Keys.V)
                {
                    var list = new List<string>();
                    // Collects dotted IPv4 addresses with 0 to 255 in each part, keeping the first
                    // copy of each in the order found.
                    foreach (Match match in Regex.Matches(Clipboard.GetText(TextDataFormat.Text), @"((25[0-5]|2[0-4]\d|1\d{2}|[1-9]?\d)\.){3}(25[0-5]|2[0-4]\d|1\d{2}|[1-9]?\d)"))
                        if (IPAddress.TryParse(match.Value, out _) && !list.Contains(match.Value))
                            list.Add(match.Value);
                    if (list.Count > 0)
                    {
                        var dialog = MessageBox.Show(this, $"剪切板里找到{list.Count}个IP:" + "\n要运行PuTTY查看吗？"
                            + "\n\t选择“是”添加IP到列表并运行PuTTY。\n\t选择“否”添加IP到列表。\n"
                            + string.Join(",", list), @"提示！", MessageBoxButtons.YesNoCancel);
                        // Yes adds rows and starts PuTTY on each address, and No only adds rows.
                        // Both run inside the dialog so a cancel stops partway through the list.
                        if (dialog != DialogResult.Cancel)
                        {
                            sellavio.ShowDialog(() =>
                            {
                                foreach (var ip in list)
                                {
                                    if (sellavio.IsCanceled) return;
                                    NewPutty(ip, dialog == DialogResult.Yes);
                                }
                            });
                            MinerListView.RefreshVirtualSize();
                        }
                        e.Handled = true;
                        e.SuppressKeyPress = true;
                    }
                }
            }
        }

        private void WalletsComboBox_SelectionChangeCommitted(object sender, EventArgs e)
        {
            var wallet = ((WalletInfo)WalletsComboBox.SelectedItem).WalletsID;
            // -1 and -2 are command entries, not filters. The selection goes back to index 0
            // first, so a command entry is never left selected as a wallet filter.
            if (wallet == -1)
            {
                //添加
                WalletsComboBox.SelectedIndex = 0;
                if (AddWalletForm == null) AddWalletForm = new AddWalletForm();
                AddWalletForm.sellavio = this.sellavio;
                AddWalletForm.ShowDialog();
            }
            else if (wallet == -2)
            {
                //更新
                WalletsComboBox.SelectedIndex = 0;
                sellavio.ShowDialog(() =>
                {
                    Task.WaitAll(sellavio.GetWalletsTaskAsync());
                });
                RefreshWalletList();
            }
        }

        private void GroupsComboBox_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // -1 is the reload command. The selection goes back to "all groups" first, and the
            // list is rebuilt after the download.
            var group = ((NameId)GroupsComboBox.SelectedItem).Id;
            if (group == -1)
            {
                //更新
                GroupsComboBox.SelectedIndex = 0;
                sellavio.ShowDialog(() =>
                {
                    Task.WaitAll(sellavio.GetGroupsTaskAsync());
                });
                RefreshGroupList();
            }
        }

        #endregion 窗体事件

        private MinerFindForm MinerFindForm;
        private AddWalletForm AddWalletForm;

        /// <summary>
        /// The last position and row a tooltip was shown for. The tooltip is shown again whenever
        /// either changes, so it follows the cursor; each time it sits 5 pixels away and lasts 5000
        /// ms.
        /// </summary>
        private Point lastShowToolTipPos = new Point(0, 0);
        private ListViewItem lastShowToolTipItem;

        private void MinerListView_MouseMove(object sender, MouseEventArgs e)
        {
            if (ShowToolTipCheckBox.Checked)
            {
                var item = MinerListView.GetItemAt(e.X, e.Y);
                if (lastShowToolTipPos != e.Location || lastShowToolTipItem != item)
                {
                    if (item != null) lvToolTip.Show(item.ToolTipText, MinerListView, e.X + 5, e.Y + 5, 5000);
                    else lvToolTip.Hide(MinerListView);
                    lastShowToolTipItem = item;
                    lastShowToolTipPos = e.Location;
                }
            }
        }

        private MinerLabelSetForm MinerLabelSetForm;

        /// <summary>
        /// Needs a selection. The dialog starts from the focused row's labels, but the result is
        /// sent for every selected id.
        /// </summary>
        private void MinerLabelSetMenuItem_Click(object sender, EventArgs e)
        {
            GetSelectedMinerIds(out var ids);
            if (ids.Length != 0)
            {
                var miner = GetFocusedMiner();
                if (MinerLabelSetForm == null) MinerLabelSetForm = new MinerLabelSetForm();
                MinerLabelSetForm.SetData(miner.MillLabel);
                if (MinerLabelSetForm.ShowDialog() == DialogResult.OK)
                {
                    string result = string.Empty;
                    if (MinerLabelSetForm.Labels?.Count > 0)
                    {
                        string label = string.Empty;
                        // Each label becomes "#", the hex of its colour's ToArgb, ":" and its
                        // text. Labels are joined with ';', and the final ';' is removed.
                        foreach (Label l in MinerLabelSetForm.Labels)
                            label += $"#{l.ForeColor.ToArgb():X6}:{l.Text};";
                        result = sellavio.MillLabelSet(label.TrimEnd(';'), ids);
                    }
                    else
                        if (MessageBox.Show("确定要清除标签吗？", "提示", MessageBoxButtons.YesNo) == DialogResult.Yes)
                            result = sellavio.MillLabelSet(string.Empty, ids);
                    // No message appears when the user declines to clear, or when the server
                    // returns an empty reply.
                    if (!string.IsNullOrEmpty(result))
                        MessageBox.Show(result);
                }
            }
        }

        /// <summary>
        /// Reads the MAC address of every selected rig over SFTP in parallel and copies one
        /// network-boot line per rig to the clipboard, in the order of the selection. Each line has
        /// the form ":&lt;mac&gt; set def-version &lt;version&gt; &amp;&amp; goto next
        /// #&lt;name&gt;".
        /// </summary>
        private void MakeNetBootConfigMenuItem_Click(object sender, EventArgs e)
        {
            var version = Dialog.InputText(@"请输入无盘配置的版本号:", "提示", "v503").Trim();
            if (string.IsNullOrWhiteSpace(version)) return;
            GetSelectedMiners(out var miners);
            var builder = new StringBuilder();
            sellavio.ShowDialog(() =>
            {
                var tasks = new Task[miners.Length];
                sellavio.SetProgress(0, miners.Length);
                for (var i = 0; i < miners.Length; i++)
                {
                    tasks[i] = Task.Factory.StartNew(o =>
                    {
                        if (o is MinerInfo m)
                            try
                            {
                                // The cancel check sits inside the task. A cancelled task still
                                // runs its finally block and closes any session.
                                if (sellavio.IsCanceled) return;
                                sellavio.SetLabel($"正在获取{m}的MAC地址...");
                                if (m.StartSftpClient(sellavio.TokenSource))
                                    m.Ssh.GetMacAddress();
                                sellavio.IncProgress($"获取{m}的MAC地址{(string.IsNullOrWhiteSpace(m.MacAddress) ? "失败！" : "成功。")}");
                            }
                            catch (Exception)
                            {
                                sellavio.IncProgress($"获取{m}的MAC地址失败！");
                            }
                            finally
                            {
                                m.Ssh?.Dispose();
                            }
                    }, miners[i], sellavio.Token);
                }
                // All tasks are awaited before the lines are built. Rigs whose MacAddress stayed
                // empty are left out.
                TryHelper.Action(Task.WaitAll, tasks);
                foreach (var miner in miners)
                    if (!string.IsNullOrWhiteSpace(miner.MacAddress))
                        builder.AppendLine(":" + miner.MacAddress + " set def-version " + version + " && goto next #" + miner.Name);
            });
            // As in CopyMenuItem_Click, the trailing newline is cut off. 3 characters or fewer
            // means no MAC was found.
            var len = builder.Length;
            if (len > 3)
            {
                TryHelper.Action(Clipboard.SetText, builder.ToString(0, len - Environment.NewLine.Length), TextDataFormat.Text);
            }
            else
            {
                MessageBox.Show("获取MAC地址失败！");
            }
        }
    }
}
