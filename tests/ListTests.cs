using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using sellavio.Tools;
using Xunit;

namespace sellavio.Tests
{
    /// <summary>
    /// xUnit creates one ConsoleStub for all tests in this class, and the constructor only receives
    /// it.
    /// </summary>
    public class ListTests : IClassFixture<ConsoleStub>
    {
        public ListTests(ConsoleStub console)
        {
        }

        private static void Key(MainForm form, Keys keys)
        {
            // Shortcuts act on the list, not inside a text box.
            form.ActiveControl = form.MinerListView;
            // Calls the private KeyDown handler directly with the form as sender, so shortcuts
            // work without real keyboard focus or key preview.
            typeof(MainForm).GetMethod("MainForm_KeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(form, new object[] { form, new KeyEventArgs(keys) });
        }

        private static string[] Selected(MainForm form)
            => form.MinerListView.SelectedIndices.Cast<int>().Select(i => form.MinerListView[i].Text).ToArray();

        private static string Lines(params string[] lines) => string.Join(Environment.NewLine, lines);

        /// <summary>
        /// Ctrl+F, then the find dialog's button; for the pool export the file is typed into the open
        /// dialog and Open is pressed. Returns the texts of the windows answered.
        /// </summary>
        private static List<string> Find(MainForm form, string button, string file = null)
        {
            // The find dialog stays open after a read error (or a failing click) until the user closes it.
            var answers = new List<Action<Form>>
            {
                f => f.BeginInvoke((Action)(() =>
                {
                    // BeginInvoke queues the click, so this answer returns at once and the windows
                    // the click opens go to the answers after it.
                    try { f.Get<Button>(button).PerformClick(); }
                    finally { if (f.Visible) f.Close(); }
                })),
            };
            if (file != null)
                answers.Add(f =>
                {
                    var dialog = f.Get<FileDialog>("owner");
                    dialog.Get<ComboBox>("fileNameComboBox").Text = file;
                    dialog.Get<Button>("openSaveButton").PerformClick();
                });
            using (var m = new Modals(answers.ToArray()))
            {
                Key(form, Keys.Control | Keys.F);
                return m.Texts;
            }
        }

        /// <summary>
        /// A minimal .xlsx (workbook, its relations and one sheet); strings inline, other values as numbers.
        /// </summary>
        private static void WriteXlsx(string path, params object[][] rows)
        {
            const string ns = "http://schemas.openxmlformats.org/";
            // Strings are written without XML escaping, so test values must not contain <, > or &.
            // Numbers use the invariant culture, so 50.5 keeps its dot under any locale.
            var cells = string.Concat(rows.Select(r => "<row>" + string.Concat(r.Select(c => c is string s
                ? $"<c t=\"inlineStr\"><is><t>{s}</t></is></c>" : $"<c><v>{Convert.ToString(c, CultureInfo.InvariantCulture)}</v></c>")) + "</row>"));
            var parts = new Dictionary<string, string>
            {
                ["xl/workbook.xml"] = $"<workbook xmlns=\"{ns}spreadsheetml/2006/main\" xmlns:r=\"{ns}officeDocument/2006/relationships\">" +
                    "<sheets><sheet name=\"S\" sheetId=\"1\" r:id=\"r1\"/></sheets></workbook>",
                ["xl/_rels/workbook.xml.rels"] = $"<Relationships xmlns=\"{ns}package/2006/relationships\"><Relationship Id=\"r1\" " +
                    $"Type=\"{ns}officeDocument/2006/relationships/worksheet\" Target=\"worksheets/sheet1.xml\"/></Relationships>",
                ["xl/worksheets/sheet1.xml"] = $"<worksheet xmlns=\"{ns}spreadsheetml/2006/main\"><sheetData>{cells}</sheetData></worksheet>",
            };
            // ZipArchive in Create mode allows one open entry at a time, so each writer is
            // disposed before the next entry. Disposing the archive writes the central directory
            // and closes the file.
            using (var zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
                foreach (var part in parts)
                    using (var writer = new StreamWriter(zip.CreateEntry(part.Key).Open()))
                        writer.Write(part.Value);
        }

        [Fact]
        public void CopyNameIpAndBothAndSelectAll()
        {
            using (var form = App.LogIn())
            {
                form.Query();
                form.Select("a01-01", "n01-01");
                form.Raise("CopyMenuItem_Click", form.Get<ToolStripMenuItem>("CopyNameMenuItem"));
                Assert.Equal(Lines("a01-01", "n01-01"), Clipboard.GetText());
                form.Raise("CopyMenuItem_Click", form.Get<ToolStripMenuItem>("CopyIpMenuItem"));
                Assert.Equal(Lines("127.0.0.1", "127.0.0.2"), Clipboard.GetText());
                form.Raise("CopyMenuItem_Click", form.Get<ToolStripMenuItem>("CopyNameIpMenuItem"));
                Assert.Equal(Lines("127.0.0.1       a01-01          4", "127.0.0.2       n01-01          3"), Clipboard.GetText());
                form.Select("x-new");
                Key(form, Keys.Control | Keys.C);
                Assert.Equal("x-new", Clipboard.GetText());
                Key(form, Keys.Control | Keys.Alt | Keys.C);
                Assert.Equal("127.0.0.9", Clipboard.GetText());
                Key(form, Keys.Control | Keys.A);
                // Query loads 10 rows, and Ctrl+A selects every one.
                Assert.Equal(10, form.MinerListView.SelectedIndices.Count);
            }
        }

        [Fact]
        public void FindSelectsDuplicateNames()
        {
            using (var form = App.LogIn())
            {
                form.Query();
                form.Select("x-new");
                // The first text is the find dialog's title and the second is the result message.
                // The x-new selection is replaced, not added to.
                Assert.Equal(new[] { "查找", "查找到重复项: 2" }, Find(form, "DuplicateButton"));
                Assert.Equal(new[] { "a01-02", "a01-02" }, Selected(form));
                // With every row selected, the last row (no duplicate) is deselected too.
                Key(form, Keys.Control | Keys.A);
                Assert.Equal(new[] { "查找", "查找到重复项: 2" }, Find(form, "DuplicateButton"));
                Assert.Equal(new[] { "a01-02", "a01-02" }, Selected(form));
            }
        }

        [Fact]
        public void FindSelectsRigsMissingFromPoolExport()
        {
            using (var form = App.LogIn())
            {
                form.Query();
                // Header and "eth-" rows are skipped; "0.00" in column 2 or 3 counts as not online.
                File.WriteAllText("pool.csv", "矿机名,状态,实时算力,平均算力\neth-total,,1,1\na01-01,在线,31.20 MH/s,30.50 MH/s\n" +
                    "a01-02,在线,54.00 MH/s,50.00 MH/s\na01-03,在线,27.00 MH/s,0.00 MH/s\nn01-01,在线,,\nn01-02,,1,1\nn02-02,,1,1\na02-01,,1,1\n");
                // Of the 10 rows, a01-03 (average 0.00) is offline, and n02-01 and x-new are
                // missing from the file, which makes 3. Empty speeds and an empty status do not
                // count as offline.
                Assert.Equal("查找到矿池离线: 3", Find(form, "PoolOfflineButton", Path.GetFullPath("pool.csv")).Last());
                Assert.Equal(new[] { "a01-03", "n02-01", "x-new" }, Selected(form));
                // In a workbook a number 0 counts as not online.
                WriteXlsx("pool.xlsx", new object[] { "矿机名", "状态", "实时", "平均" },
                    new object[] { "a01-02", "在线", 0, 50.5 },
                    new object[] { "n01-01", "在线", 180.2, 175 },
                    new object[] { "x-new", "在线", 61.9, 60 });
                // Only a01-02 (number 0) is offline among the listed rigs, and 7 of the 10 rows
                // are missing from the workbook, which makes 8. Only the two online rigs stay
                // unselected.
                Assert.Equal("查找到矿池离线: 8", Find(form, "PoolOfflineButton", Path.GetFullPath("pool.xlsx")).Last());
                Assert.Equal(new[] { "n01-01", "x-new" }, form.Rows().Select(r => r.Name).Except(Selected(form)));
                File.WriteAllText("bad.xlsx", "not a workbook");
                // After the read error, the finally in Find closes the dialog that stays open.
                var texts = Find(form, "PoolOfflineButton", Path.GetFullPath("bad.xlsx"));
                Assert.StartsWith("读取文件出错", texts.Last());
            }
        }

        [Fact]
        public void AddIpFromInputAndFromClipboard()
        {
            using (var form = App.LogIn())
            {
                using (var m = new Modals(Modals.Input("not-an-ip")))
                {
                    form.Raise("InputPuttyMenuItem_Click");
                    Assert.Equal("IP地址格式不正确。", m.Texts.Last());
                }
                // No Query has run, so a rejected IP leaves the list empty.
                Assert.Equal(0, form.MinerListView.ItemsCount);
                // The surrounding spaces are trimmed before the IP is checked and added.
                using (new Modals(Modals.Input(" 127.0.0.77 ")))
                    form.Raise("InputPuttyMenuItem_Click");
                Assert.Equal(new[] { "127.0.0.77" }, form.Rows().Select(r => r.NewIP));
                Assert.Equal("127.0.0.77", form.MinerListView[0].Text);
                Clipboard.SetText("rigs 127.0.0.81, 127.0.0.82\nand 127.0.0.81 again");
                using (var m = new Modals(Modals.Answer(DialogResult.No)))
                {
                    Key(form, Keys.Control | Keys.V);
                    Assert.StartsWith("剪切板里找到2个IP:", m.Texts.Single());
                }
                // Answering No still leaves both IPs added after the first one.
                Assert.Equal(new[] { "127.0.0.77", "127.0.0.81", "127.0.0.82" }, form.Rows().Select(r => r.NewIP));
            }
        }

        [Fact]
        public void ClearListAndNewWindow()
        {
            using (var form = App.LogIn())
            {
                form.Query();
                form.Raise("ClearListViewMenuItem_Click");
                Assert.Equal(0, form.MinerListView.ItemsCount);
                form.Raise("NewWindowButton_Click");
                using (var second = Application.OpenForms.OfType<MainForm>().Single(f => f != form))
                {
                    // Both windows bind the states list to the same object.
                    Assert.Same(form.Get<ComboBox>("StatesComboBox").DataSource, second.Get<ComboBox>("StatesComboBox").DataSource);
                    // The new window logs in and queries on its own.
                    second.Get<TextBox>("UserTextBox").Text = "demo";
                    second.Get<TextBox>("PassTextBox").Text = "demo123";
                    using (new Modals())
                        second.Raise("LoginButton_Click");
                    second.Query();
                    Assert.Equal(10, second.Rows().Length);
                    // Each window has its own list, so the first one stays cleared.
                    Assert.Equal(0, form.MinerListView.ItemsCount);
                }
            }
        }
    }
}
