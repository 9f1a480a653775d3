using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Bribevan;

namespace sellavio.Tools
{
    /// <summary>
    /// Edits the name, group, wallet and panel password of one rig, or group, wallet and password
    /// of several (batch edit: SetData gets no name and the name box is disabled). After OK the
    /// caller reads GroupsComboBox.SelectedItem (a NameId), WalletComboBox.SelectedItem (a
    /// WalletInfo), PassTextBox and, when enabled, NameTextBox.
    /// </summary>
    public class EditMinerForm : Form
    {
        private IContainer components = null;
        private Label NameLabel;
        private Label GroupLabel;
        private Label WalletLabel;
        private Label PassLabel;
        public TextBox NameTextBox;
        public ComboBox GroupsComboBox;
        public ComboBox WalletComboBox;
        public TextBox PassTextBox;
        private Button OkButton;
        private Button CancelButton1;

        public EditMinerForm()
        {
            InitializeComponent();
        }

        public void SetGroupListData(List<NameId> groups)
        {
            // Clearing also drops the selection, so setting a list again after SetData means
            // calling SetData again.
            GroupsComboBox.Items.Clear();
            foreach (var group in groups)
                GroupsComboBox.Items.Add(group);
        }

        public void SetWalletListData(List<WalletInfo> wallets)
        {
            WalletComboBox.Items.Clear();
            foreach (var wallet in wallets)
                WalletComboBox.Items.Add(wallet);
        }

        /// <summary>
        /// Call after the two lists are set. A null name is a batch edit. The rig's own group
        /// (by id) and wallet (by name) are preselected; when the rig has none that is in the
        /// list, the group and wallet chosen last time (ids, -1 before the first edit) are, and
        /// failing that the first entry.
        /// </summary>
        public void SetData(string name, int groupId, string walletName, string password, int lastGroup, int lastWallet)
        {
            // Only null marks a batch edit; an empty name keeps the box enabled, and OK is then
            // refused until a name is typed.
            NameTextBox.Text = name ?? string.Empty;
            NameTextBox.Enabled = name != null;
            PassTextBox.Text = password ?? string.Empty;

            GroupsComboBox.SelectedIndex = FindIndex(GroupsComboBox, o => ((NameId)o).Id == groupId,
                o => ((NameId)o).Id == lastGroup);
            WalletComboBox.SelectedIndex = FindIndex(WalletComboBox, o => ((WalletInfo)o).Name == walletName,
                o => ((WalletInfo)o).WalletsID == lastWallet);
        }

        /// <summary>
        /// Every item is tried against first before any is tried against second, and among
        /// duplicates the earliest match wins. E.g. groups with ids 3 and 5, groupId 9 and
        /// lastGroup 5 give 1; with lastGroup -1 they give 0.
        /// </summary>
        private static int FindIndex(ComboBox box, Predicate<object> first, Predicate<object> second)
        {
            for (var i = 0; i < box.Items.Count; i++)
                if (first(box.Items[i])) return i;
            for (var i = 0; i < box.Items.Count; i++)
                if (second(box.Items[i])) return i;
            // -1 only for an empty box, which leaves nothing selected and makes OK refuse to
            // close.
            return box.Items.Count > 0 ? 0 : -1;
        }

        /// <summary>
        /// Checked while closing rather than in the button's Click, because Mono already closes
        /// the dialog when the button sets DialogResult, before Click runs.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (DialogResult == DialogResult.OK)
            {
                // The caller casts both selections, so the dialog only closes with both chosen.
                if (GroupsComboBox.SelectedItem == null || WalletComboBox.SelectedItem == null)
                {
                    MessageBox.Show(this, "请选择分组和钱包。");
                    e.Cancel = true;
                }
                else if (NameTextBox.Enabled && string.IsNullOrWhiteSpace(NameTextBox.Text))
                {
                    MessageBox.Show(this, "矿机名不能为空。");
                    e.Cancel = true;
                }
            }
            base.OnFormClosing(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.NameLabel = new Label();
            this.GroupLabel = new Label();
            this.WalletLabel = new Label();
            this.PassLabel = new Label();
            this.NameTextBox = new TextBox();
            this.GroupsComboBox = new ComboBox();
            this.WalletComboBox = new ComboBox();
            this.PassTextBox = new TextBox();
            this.OkButton = new Button();
            this.CancelButton1 = new Button();
            this.SuspendLayout();
            // 
            // NameLabel
            // 
            this.NameLabel.AutoSize = true;
            this.NameLabel.Location = new Point(12, 17);
            this.NameLabel.Name = "NameLabel";
            this.NameLabel.Size = new Size(54, 20);
            this.NameLabel.TabIndex = 0;
            this.NameLabel.Text = "矿机名:";
            // 
            // NameTextBox
            // 
            this.NameTextBox.Location = new Point(86, 14);
            this.NameTextBox.Margin = new Padding(3, 4, 3, 4);
            this.NameTextBox.Name = "NameTextBox";
            this.NameTextBox.Size = new Size(220, 24);
            this.NameTextBox.TabIndex = 1;
            // 
            // GroupLabel
            // 
            this.GroupLabel.AutoSize = true;
            this.GroupLabel.Location = new Point(12, 53);
            this.GroupLabel.Name = "GroupLabel";
            this.GroupLabel.Size = new Size(40, 20);
            this.GroupLabel.TabIndex = 2;
            this.GroupLabel.Text = "分组:";
            // 
            // GroupsComboBox
            // 
            this.GroupsComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.GroupsComboBox.FormattingEnabled = true;
            this.GroupsComboBox.Location = new Point(86, 50);
            this.GroupsComboBox.Name = "GroupsComboBox";
            this.GroupsComboBox.Size = new Size(220, 27);
            this.GroupsComboBox.TabIndex = 3;
            // 
            // WalletLabel
            // 
            this.WalletLabel.AutoSize = true;
            this.WalletLabel.Location = new Point(12, 89);
            this.WalletLabel.Name = "WalletLabel";
            this.WalletLabel.Size = new Size(40, 20);
            this.WalletLabel.TabIndex = 4;
            this.WalletLabel.Text = "钱包:";
            // 
            // WalletComboBox
            // 
            this.WalletComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.WalletComboBox.FormattingEnabled = true;
            this.WalletComboBox.Location = new Point(86, 86);
            this.WalletComboBox.Name = "WalletComboBox";
            this.WalletComboBox.Size = new Size(220, 27);
            this.WalletComboBox.TabIndex = 5;
            // 
            // PassLabel
            // 
            this.PassLabel.AutoSize = true;
            this.PassLabel.Location = new Point(12, 125);
            this.PassLabel.Name = "PassLabel";
            this.PassLabel.Size = new Size(68, 20);
            this.PassLabel.TabIndex = 6;
            this.PassLabel.Text = "面板密码:";
            // 
            // PassTextBox
            // 
            this.PassTextBox.Location = new Point(86, 122);
            this.PassTextBox.Margin = new Padding(3, 4, 3, 4);
            this.PassTextBox.Name = "PassTextBox";
            this.PassTextBox.Size = new Size(220, 24);
            this.PassTextBox.TabIndex = 7;
            // 
            // OkButton
            // 
            this.OkButton.DialogResult = DialogResult.OK;
            this.OkButton.Location = new Point(142, 162);
            this.OkButton.Margin = new Padding(4, 5, 4, 5);
            this.OkButton.Name = "OkButton";
            this.OkButton.Size = new Size(78, 38);
            this.OkButton.TabIndex = 8;
            this.OkButton.Text = "保存";
            this.OkButton.UseVisualStyleBackColor = true;
            // 
            // CancelButton1
            // 
            this.CancelButton1.DialogResult = DialogResult.Cancel;
            this.CancelButton1.Location = new Point(228, 162);
            this.CancelButton1.Margin = new Padding(4, 5, 4, 5);
            this.CancelButton1.Name = "CancelButton1";
            this.CancelButton1.Size = new Size(78, 38);
            this.CancelButton1.TabIndex = 9;
            this.CancelButton1.Text = "取消";
            this.CancelButton1.UseVisualStyleBackColor = true;
            // 
            // EditMinerForm
            // 
            this.AcceptButton = this.OkButton;
            this.AutoScaleDimensions = new SizeF(8F, 19F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.CancelButton1;
            this.ClientSize = new Size(320, 212);
            this.Controls.Add(this.CancelButton1);
            this.Controls.Add(this.OkButton);
            this.Controls.Add(this.PassTextBox);
            this.Controls.Add(this.PassLabel);
            this.Controls.Add(this.WalletComboBox);
            this.Controls.Add(this.WalletLabel);
            this.Controls.Add(this.GroupsComboBox);
            this.Controls.Add(this.GroupLabel);
            this.Controls.Add(this.NameTextBox);
            this.Controls.Add(this.NameLabel);
            this.Font = new Font("Microsoft YaHei UI", 10F, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Margin = new Padding(3, 4, 3, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EditMinerForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "编辑矿机";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
