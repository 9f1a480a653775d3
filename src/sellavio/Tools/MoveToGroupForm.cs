using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Bribevan;

namespace sellavio.Tools
{
    /// <summary>
    /// Picks the group the selected rigs move to. The caller fills the list with SetGroupListData
    /// and reads Result, the chosen group's id, after OK.
    /// </summary>
    public class MoveToGroupForm : Form
    {
        private IContainer components = null;
        private Label GroupLabel;
        private ComboBox GroupsComboBox;
        private Button OkButton;
        private Button CancelButton1;

        public MoveToGroupForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Id of the group chosen when OK was pressed.
        /// </summary>
        public int Result { get; private set; } = -1;

        /// <summary>
        /// Fills the list with a copy of the groups. The group chosen last time stays selected
        /// when it is still in the list; otherwise the first group is.
        /// </summary>
        public void SetGroupListData(List<NameId> groups)
        {
            var last = (GroupsComboBox.SelectedItem as NameId)?.Id ?? Result;
            GroupsComboBox.Items.Clear();
            foreach (var group in groups)
            {
                GroupsComboBox.Items.Add(group);
                if (group.Id == last)
                    GroupsComboBox.SelectedItem = group;
            }
            if (GroupsComboBox.SelectedIndex < 0 && GroupsComboBox.Items.Count > 0)
                GroupsComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Checked while closing rather than in the button's Click, because Mono already closes
        /// the dialog when the button sets DialogResult, before Click runs.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (DialogResult == DialogResult.OK)
            {
                if (GroupsComboBox.SelectedItem is NameId group)
                    Result = group.Id;
                else
                {
                    // Nothing to move to: keep the dialog open.
                    MessageBox.Show(this, "请选择分组。");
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
            this.GroupLabel = new Label();
            this.GroupsComboBox = new ComboBox();
            this.OkButton = new Button();
            this.CancelButton1 = new Button();
            this.SuspendLayout();
            // 
            // GroupLabel
            // 
            this.GroupLabel.AutoSize = true;
            this.GroupLabel.Location = new Point(12, 19);
            this.GroupLabel.Name = "GroupLabel";
            this.GroupLabel.Size = new Size(68, 20);
            this.GroupLabel.TabIndex = 0;
            this.GroupLabel.Text = "目标分组:";
            // 
            // GroupsComboBox
            // 
            this.GroupsComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.GroupsComboBox.FormattingEnabled = true;
            this.GroupsComboBox.Location = new Point(86, 16);
            this.GroupsComboBox.Name = "GroupsComboBox";
            this.GroupsComboBox.Size = new Size(200, 27);
            this.GroupsComboBox.TabIndex = 1;
            // 
            // OkButton
            // 
            this.OkButton.DialogResult = DialogResult.OK;
            this.OkButton.Location = new Point(122, 58);
            this.OkButton.Margin = new Padding(4, 5, 4, 5);
            this.OkButton.Name = "OkButton";
            this.OkButton.Size = new Size(78, 38);
            this.OkButton.TabIndex = 2;
            this.OkButton.Text = "确定";
            this.OkButton.UseVisualStyleBackColor = true;
            // 
            // CancelButton1
            // 
            this.CancelButton1.DialogResult = DialogResult.Cancel;
            this.CancelButton1.Location = new Point(208, 58);
            this.CancelButton1.Margin = new Padding(4, 5, 4, 5);
            this.CancelButton1.Name = "CancelButton1";
            this.CancelButton1.Size = new Size(78, 38);
            this.CancelButton1.TabIndex = 3;
            this.CancelButton1.Text = "取消";
            this.CancelButton1.UseVisualStyleBackColor = true;
            // 
            // MoveToGroupForm
            // 
            this.AcceptButton = this.OkButton;
            this.AutoScaleDimensions = new SizeF(8F, 19F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.CancelButton1;
            this.ClientSize = new Size(300, 108);
            this.Controls.Add(this.CancelButton1);
            this.Controls.Add(this.OkButton);
            this.Controls.Add(this.GroupsComboBox);
            this.Controls.Add(this.GroupLabel);
            this.Font = new Font("Microsoft YaHei UI", 10F, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Margin = new Padding(3, 4, 3, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MoveToGroupForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "改变分组";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
