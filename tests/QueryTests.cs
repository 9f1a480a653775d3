using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Bribevan;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using sellavio.Tools;
using Xunit;

namespace sellavio.Tests
{
    public class QueryTests : IClassFixture<ConsoleStub>
    {
        public QueryTests(ConsoleStub console)
        {
        }

        /// <summary>
        /// Sorted, so assertions do not depend on the list view's row order.
        /// </summary>
        private static int[] Ids(MainForm form) => form.Rows().Select(r => r.MinersID).OrderBy(i => i).ToArray();

        /// <summary>
        /// Items are matched by their ToString text. A text that is not there gives -1, which
        /// clears the selection.
        /// </summary>
        private static void Pick(ComboBox box, string text)
            => box.SelectedIndex = box.Items.Cast<object>().Select(o => o.ToString()).ToList().IndexOf(text);

        /// <summary>
        /// MainForm_KeyDown is private, so it is invoked by reflection with the form as sender.
        /// </summary>
        private static void Key(MainForm form, Keys keys)
            => typeof(MainForm).GetMethod("MainForm_KeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(form, new object[] { form, new KeyEventArgs(keys) });

        [Fact]
        public void StartShowsToolsIpRowsAndDeletesOldLogFolders()
        {
            var ini = File.ReadAllText("config.ini");
            // Dated log folders older than ten days go at start. 11 days back is removed, 9 days
            // back stays, and a folder whose name is not a date is kept.
            var old = Path.Combine("log", DateTime.Now.AddDays(-11).ToString("yyyyMMdd"));
            var recent = Path.Combine("log", DateTime.Now.AddDays(-9).ToString("yyyyMMdd"));
            var other = Path.Combine("log", "keep");
            foreach (var dir in new[] { old, recent, other })
                Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(old, "x.log"), "x");
            // config.ini is restored in finally, because the appended [ToolsIp] section would add
            // IP-only rows to every later start.
            File.AppendAllText("config.ini", "[ToolsIp]\n127.0.0.31=a\n127.0.0.32=\n");
            try
            {
                using (var form = App.Open())
                {
                    // The keys of [ToolsIp] become IP-only rows.
                    Assert.Equal(new[] { "127.0.0.31", "127.0.0.32" }, form.Rows().Select(r => r.NewIP));
                    Assert.Equal("127.0.0.31", form.MinerListView[0].Text);
                    // These rows are not console rigs, so MinersID stays 0 and the first column
                    // shows the IP.
                    Assert.Equal(0, form.Rows()[0].MinersID);
                }
                Assert.False(Directory.Exists(old));
                Assert.True(Directory.Exists(recent));
                Assert.True(Directory.Exists(other));
            }
            finally
            {
                File.WriteAllText("config.ini", ini);
            }
        }

        [Fact]
        public void QueryFiltersByStateGroupAndWallet()
        {
            using (var form = App.LogIn())
            {
                var states = form.Get<ComboBox>("StatesComboBox");
                var groups = form.Get<ComboBox>("GroupsComboBox");
                var wallets = form.Get<ComboBox>("WalletsComboBox");
                form.Query();
                Assert.Equal(10, form.Rows().Length);
                Assert.Equal("总数: 10，显示: 10", form.Get<Label>("QueryResultLabel").Text);
                Pick(states, "离线");
                form.Query();
                Assert.Equal(new[] { 1005, 1008 }, Ids(form));
                Pick(states, "全部");
                Pick(groups, "未分组");
                form.Query();
                Assert.Equal(new[] { 1007, 1009 }, Ids(form));
                Pick(groups, "A区1排");
                Pick(wallets, "etc-phoenix");
                form.Query();
                Assert.Equal(new[] { 1004 }, Ids(form));
                Assert.Equal("总数: 1，显示: 1", form.Get<Label>("QueryResultLabel").Text);
            }
        }

        [Fact]
        public void QueryOfSeveralPagesLoadsAllOrSwitchesPage()
        {
            using (var form = App.LogIn())
            {
                // The seed has 10 rigs and the smallest offered size is 50, so a size of 4 makes 3 pages.
                form.Get<ComboBox>("PageSizeComboBox").DataSource = new List<NameId> { new NameId("4/页", 4) };
                var pages = form.Get<ComboBox>("PageSwitchComboBox");
                form.Query();
                Assert.Equal(Enumerable.Range(1001, 10), Ids(form));
                Assert.False(pages.Visible);
                // Answering No to the load-all prompt keeps page 1 only and shows the page
                // switcher.
                using (var m = new Modals(Modals.Answer(DialogResult.No)))
                {
                    form.Raise("QueryButton_Click");
                    Assert.Equal("当前查询结果总数: 10， 共有3页，要全部加载吗？", m.Texts.Single());
                }
                Assert.Equal(new[] { 1001, 1002, 1003, 1004 }, Ids(form));
                Assert.True(pages.Visible);
                Assert.Equal(new[] { "第1页", "第2页", "第3页" }, pages.Items.Cast<NameId>().Select(p => p.Name));
                // Index 2 is the third page, holding the last two of ten rigs, so the label shows
                // 2 displayed.
                pages.SelectedIndex = 2;
                form.Raise("PageSwitchComboBox_SelectionChangeCommitted");
                Assert.Equal(new[] { 1009, 1010 }, Ids(form));
                Assert.Equal("总数: 10，显示: 2", form.Get<Label>("QueryResultLabel").Text);
            }
        }

        [Fact]
        public void EnterAndF5SearchByNameIpAndId()
        {
            using (var form = App.LogIn())
            {
                var text = form.Get<TextBox>("QueryTextBox");
                var type = form.Get<ComboBox>("QueryNameComboBox");
                form.ActiveControl = text;
                // Enter in the query box picks the search type from the text, then queries.
                text.Text = " a01-0 ";
                Key(form, Keys.Return);
                Assert.Equal("a01-0", text.Text);
                Assert.Equal(new[] { 1001, 1003, 1004, 1008 }, Ids(form));
                // Text shaped like an IP switches the search type to index 1.
                text.Text = "127.0.0.5";
                Key(form, Keys.Return);
                Assert.Equal(1, type.SelectedIndex);
                Assert.Equal(new[] { 1005 }, Ids(form));
                // A plain number keeps the chosen type, so the ID search is chosen first.
                type.SelectedIndex = 0;
                text.Text = "1007";
                Key(form, Keys.Return);
                Assert.Equal(0, type.SelectedIndex);
                Assert.Equal(new[] { 1007 }, Ids(form));
                // F5 queries with the box's text even when the list, not the query box, has focus.
                form.ActiveControl = form.MinerListView;
                text.Text = "1009";
                Key(form, Keys.F5);
                Assert.Equal(new[] { 1009 }, Ids(form));
            }
        }

        [Fact]
        public void QuerySendsOnlyTheFieldsThatAreSet()
        {
            // The search type ("Ip") becomes the key of the search text. Keys come out in a fixed
            // order, so Group follows MillState even though it is passed third.
            NameValueCollection all = new Query(2, 100, -2, "offline", "eth-phoenix", "Ip", "127.0.0.5", null);
            Assert.Equal(new[] { "Page=2", "PageSize=100", "lookType=none", "MillState=offline", "Group=-2", "Wallet=eth-phoenix", "Ip=127.0.0.5" },
                all.AllKeys.Select(k => k + "=" + all[k]));
            // Group 0, null state and wallet, and blank text are all left out. Page, PageSize and
            // lookType are always sent.
            NameValueCollection bare = new Query(1, 50, 0, null, null, "MillName", " ", null);
            Assert.Equal(new[] { "Page", "PageSize", "lookType" }, bare.AllKeys);
        }

        [Fact]
        public void RowsShowSpansColoursLabelsCountsAndTooltip()
        {
            using (var form = App.LogIn())
            {
                form.Query();
                var rows = Enumerable.Range(0, form.MinerListView.ItemsCount).Select(i => form.MinerListView[i])
                    .ToDictionary(i => ((MinerInfo)i.Tag).MinersID);
                // Cells without a colour of their own keep the system WindowText colour.
                var windowText = Color.FromName("WindowText");
                // a01-03: eight GPUs, two above 80°C, two labels.
                var hot = rows[1004];
                // Per-cell colours need UseItemStyleForSubItems off. The offline row has it on, so
                // the whole row takes the row's red.
                Assert.False(hot.UseItemStyleForSubItems);
                // Column 9 (system) is not written by the query.
                Assert.Equal(new[] { "a01-03", "127.0.0.4", "A区1排", "etc-phoenix", "8", "216.2", "26.80-27.30", "71-86", "84-100", "高温;风扇", "4100", "20" },
                    hot.SubItems.Cast<ListViewItem.ListViewSubItem>().Where((s, i) => i != 9).Select(s => s.Text));
                Assert.Equal(windowText, hot.SubItems[6].ForeColor);
                Assert.Equal(Color.Red, hot.SubItems[7].ForeColor);
                // "#FF0000:..." gives an opaque red (an alpha of 0 draws nothing on Mono).
                Assert.Equal(Color.Red.ToArgb(), hot.SubItems[10].ForeColor.ToArgb());
                // a01-02: one GPU at 0 M/s, temperatures not above 80.
                Assert.Equal("0.00-54.20", rows[1003].SubItems[6].Text);
                // A GPU at zero hashrate turns the hashrate cell red even when the temperatures
                // are normal.
                Assert.Equal(Color.Red, rows[1003].SubItems[6].ForeColor);
                Assert.Equal(windowText, rows[1003].SubItems[7].ForeColor);
                // n02-01 is offline: no GPU readings, the whole row red.
                var off = rows[1005];
                Assert.True(off.UseItemStyleForSubItems);
                Assert.Equal(Color.Red, off.ForeColor);
                Assert.Equal("", off.SubItems[6].Text);
                Assert.Equal(Color.Gray.ToArgb(), off.SubItems[10].ForeColor.ToArgb());
                // a02-01: zero counts leave their cells empty.
                Assert.Equal(new[] { "", "", "" }, new[] { 10, 11, 12 }.Select(i => rows[1006].SubItems[i].Text));
                // The 备注 line appears only when the rig has one, as 1002 shows. Per-GPU hashrates
                // are padded and printed to two decimals.
                Assert.Equal("1009 x-new 127.0.0.9\n分组:未分组\n钱包:eth-phoenix\n备注:待修;新上架\n   2卡:    61.9M/s 温度 风扇\n" +
                    " GPU0:   30.90M/s 61℃ 68%\n GPU1:   31.00M/s 60℃ 68%\n", rows[1009].ToolTipText);
                Assert.Equal("1002 n01-01 127.0.0.2\n分组:A区2排\n钱包:eth-nbminer\n   3卡:   180.2M/s 温度 风扇\n" +
                    " GPU0:   60.10M/s 58℃ 65%\n GPU1:   59.80M/s 60℃ 66%\n GPU2:   60.30M/s 57℃ 64%\n", rows[1002].ToolTipText);
            }
        }

        [Fact]
        public void MinerInfoParsesHashrateLabelsAndGpus()
        {
            // Text after the number is ignored, and unparsable or null text gives 0.
            Assert.Equal(123.4, MinerInfo.MHStrToDouble("123.4MH/s"));
            Assert.Equal(55, MinerInfo.MHStrToDouble("55"));
            Assert.Equal(0, MinerInfo.MHStrToDouble("n/a MH/s"));
            Assert.Equal(0, MinerInfo.MHStrToDouble(null));
            var miner = JsonConvert.DeserializeObject<MinerInfo>(
                "{minersID:'7',hashrate:'0.5MH/s',time:0,millLabel:'#FF0000:高温;坏;#00FF00:;#0000FF:风扇'}");
            Assert.Equal(7, miner.MinersID);
            Assert.Equal(0.5, miner.Hash);
            Assert.Equal(new[] { "高温", "风扇" }, miner.MillLabel.Select(l => l.Text));
            // The alpha is masked off so that only the RGB part is compared.
            Assert.Equal(new[] { 0xFF0000, 0x0000FF }, miner.MillLabel.Select(l => l.Color.ToArgb() & 0xFFFFFF));
            Assert.Empty(JsonConvert.DeserializeObject<MinerInfo>("{minersID:'x',millLabel:''}").MillLabel);
            // CPUs are dropped and the card brands are combined.
            Assert.True(miner.ReadGpusJson(JArray.Parse("[{brand:'cpu'},{brand:'amd',name:'A'},{brand:'nvidia',name:'N'}]")));
            Assert.Equal(new[] { "A", "N" }, miner.Gpus.Select(g => g.name));
            Assert.Equal(GpuBrand.amd | GpuBrand.nvidia, miner.GpuBrand);
            // A CPU-only list returns false, leaves Gpus null and sets the brand to cpu.
            Assert.False(miner.ReadGpusJson(JArray.Parse("[{brand:'cpu'}]")));
            Assert.Null(miner.Gpus);
            Assert.Equal(GpuBrand.cpu, miner.GpuBrand);
            // A single object instead of an array also returns false.
            Assert.False(miner.ReadGpusJson(JObject.Parse("{brand:'amd'}")));
        }

        [Fact]
        public void HeaderClickSortsNumericallyThenReverses()
        {
            using (var form = App.LogIn())
            {
                form.Query();
                // OnColumnClick is protected, and invoking it stands in for a header click.
                var click = typeof(ListView).GetMethod("OnColumnClick", BindingFlags.NonPublic | BindingFlags.Instance);
                // Column 5 is the total hashrate: 270 sorts after 61.9 as a number.
                click.Invoke(form.MinerListView, new object[] { new ColumnClickEventArgs(5) });
                // Ascending by number: 61.9 comes fourth and a01-02, the highest at 270, comes
                // last.
                Assert.Equal("61.9", form.MinerListView[3].SubItems[5].Text);
                Assert.Equal("a01-02", form.MinerListView[9].Text);
                click.Invoke(form.MinerListView, new object[] { new ColumnClickEventArgs(5) });
                Assert.Equal("270", form.MinerListView[0].SubItems[5].Text);
            }
        }
    }
}
