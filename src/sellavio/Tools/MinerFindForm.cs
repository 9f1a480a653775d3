/*
 * Gives two ways to select rows in the main form's miner list. One selects rows whose names
 * repeat. The other selects rows missing from the online rows of a CSV or Excel sheet. Each search
 * changes selection in a single update, reports a count, and closes the form. Closing triggers a
 * delayed call that puts focus back on the main list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using ExcelDataReader;
using Bribevan;

namespace sellavio.Tools
{
    public class MinerFindForm : Form
    {
        /// <summary>
        /// The owning main form; both searches read and select rows in its MinerListView, so it
        /// must be set before either button is clicked.
        /// </summary>
        MainForm Main;

        private IContainer components = null;
        private Button PoolOfflineButton;
        private Button DuplicateButton;

        public MinerFindForm(MainForm main)
        {
            InitializeComponent();
            this.Main = main;
        }
        private void MinerFindForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Waits 200 ms on a pool thread, then hands the Focus call to the main form through
            // SafeBeginInvoke rather than calling it from this thread.
            Task.Run(() =>
            {
                Thread.Sleep(200);
                Main.SafeBeginInvoke(Main.MinerListView.Focus);
            });
        }

        private void DuplicateButton_Click(object sender, EventArgs e)
        {
            // 查找重复矿机名称
            List<int> checkedList = new List<int>();
            // Indexes already placed in a duplicate group; its Count is the number reported, and
            // its linear Contains checks run inside both loops.
            List<int> foundList = new List<int>();
            var items = Main.MinerListView.Items;
            Main.MinerListView.BeginUpdate();

            // Compares every pair once. The last item still gets an outer pass, so that it is
            // deselected when it has no match. Items already in a group are skipped so no group is
            // counted twice. Example: A, B, A, A selects indexes 0, 2 and 3, and the count is 3.
            for (int x = 0; x < items.Count; x++)
            {
                if (foundList.Contains(x))
                    continue;

                // Holds only the later matches of the current item, and is merged into foundList
                // only when at least one match exists.
                checkedList.Clear();
                var hasDuplicate = false;
                for (int y = x + 1; y < items.Count; y++)
                {
                    if (foundList.Contains(y))
                        continue;

                    if (items[x].Text == items[y].Text)
                    {
                        hasDuplicate = true;
                        items[y].Selected = true;
                        checkedList.Add(y);
                    }
                }
                if (items[x].Selected != hasDuplicate) items[x].Selected = hasDuplicate;
                if (hasDuplicate)
                {
                    foundList.Add(x);
                    foundList.AddRange(checkedList);
                }
            }

            Main.MinerListView.EndUpdate();
            MessageBox.Show($"查找到重复项: {foundList.Count}");
            // Closing here also fires MinerFindForm_FormClosed, which returns focus to the main
            // list.
            this.Close();
        }

        private void PoolOfflineButton_Click(object sender, EventArgs e)
        {
            // Excel文件
            OpenFileDialog fileOpenDialog = new OpenFileDialog();
            fileOpenDialog.Filter = "Excel(*.csv;*.xls;*.xlsx)|*.csv;*.xls;*.xlsx";
            fileOpenDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            fileOpenDialog.Multiselect = false;
            string file;
            // Disposes the dialog once the name is taken; Cancel returns before any file is read
            // or any row is touched.
            using (fileOpenDialog)
            {
                if (fileOpenDialog.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
                    return;
                file = fileOpenDialog.FileName;
            }

            // 读取Excel文件
            var onlineMiners = new List<string>();
            // The fallback encoding is used only when the reader cannot find one in the file
            // itself.
            var config = new ExcelReaderConfiguration()
            {
                FallbackEncoding = Encoding.Default,
            };
            try
            {
                // FileShare.ReadWrite lets the file open while another program still has it open
                // for writing. The .csv extension picks the CSV reader; any other extension goes
                // to CreateReader.
                using (var stream = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var reader = PathHelper.GetFileExtension(file) == ".csv"
                    ? ExcelReaderFactory.CreateCsvReader(stream, config)
                    : ExcelReaderFactory.CreateReader(stream, config))
                {
                    while (reader.Read())
                    {
                        // A null first cell throws here, and the catch below reports it, so a bad
                        // row stops the whole read.
                        var name = reader[0].ToString();
                        // Rows whose first cell StringHelper matches against these strings under
                        // StringMatchs.Starts are skipped and never count as online.
                        if (StringHelper.Equals(name, StringMatchs.Starts, new[] { "矿机", "矿机", "etc-", "eth-" }))
                            continue;
                        // Checks the third and fourth cells and stops at the first zero. Text
                        // counts as zero when it starts with "0.00", and a double counts when it
                        // equals 0; other types never do. Example: "0.00", 12.5 marks the row as
                        // not online.
                        var zero = false;
                        for (int i = 2; i <= 3 && !zero; i++)
                        {
                            switch (reader[i])
                            {
                                case string value:
                                    zero = value.StartsWith("0.00");
                                    break;
                                case double value:
                                    zero = value == 0;
                                    break;
                            }
                        }
                        if (!zero)
                            onlineMiners.Add(name);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("读取文件出错！\n" + ex.Message);
                return;
            }

            // 选择指定矿机
            var indexs = new List<int>();
            Main.MinerListView.BeginUpdate();
            for (int i = 0; i < Main.MinerListView.Items.Count; i++)
            {
                var item = Main.MinerListView.Items[i];
                // Every rig missing from the online list is selected, and the rest are deselected.
                // Only changes are set: Mono fails on deselecting a row that is not selected.
                var missing = !onlineMiners.Contains(item.Text);
                if (item.Selected != missing) item.Selected = missing;
                if (missing)
                    indexs.Add(i);
            }
            Main.MinerListView.EndUpdate();

            // 提示完成
            MessageBox.Show($"查找到矿池离线: {indexs.Count}");
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.PoolOfflineButton = new Button();
            this.DuplicateButton = new Button();
            this.SuspendLayout();
            // 
            // PoolOfflineButton
            // 
            this.PoolOfflineButton.Location = new Point(147, 86);
            this.PoolOfflineButton.Name = "PoolOfflineButton";
            this.PoolOfflineButton.Size = new Size(129, 30);
            this.PoolOfflineButton.TabIndex = 0;
            this.PoolOfflineButton.Text = "查找矿池不在线";
            this.PoolOfflineButton.UseVisualStyleBackColor = true;
            this.PoolOfflineButton.Click += new EventHandler(this.PoolOfflineButton_Click);
            // 
            // DuplicateButton
            // 
            this.DuplicateButton.Location = new Point(12, 86);
            this.DuplicateButton.Name = "DuplicateButton";
            this.DuplicateButton.Size = new Size(129, 30);
            this.DuplicateButton.TabIndex = 0;
            this.DuplicateButton.Text = "查找重名";
            this.DuplicateButton.UseVisualStyleBackColor = true;
            this.DuplicateButton.Click += new EventHandler(this.DuplicateButton_Click);
            // 
            // MinerFindForm
            // 
            this.AutoScaleDimensions = new SizeF(8F, 19F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(363, 128);
            this.Controls.Add(this.DuplicateButton);
            this.Controls.Add(this.PoolOfflineButton);
            this.Font = new Font("Microsoft YaHei UI", 10F, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Margin = new Padding(3, 4, 3, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MinerFindForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "查找";
            this.FormClosed += new FormClosedEventHandler(this.MinerFindForm_FormClosed);
            this.ResumeLayout(false);
        }
    }
}
