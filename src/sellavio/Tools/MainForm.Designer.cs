namespace sellavio.Tools
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.TopPanel = new System.Windows.Forms.Panel();
            this.ShowToolTipCheckBox = new System.Windows.Forms.CheckBox();
            this.PageSwitchComboBox = new System.Windows.Forms.ComboBox();
            this.QueryButton = new System.Windows.Forms.Button();
            this.QueryTextBox = new System.Windows.Forms.TextBox();
            this.QueryNameComboBox = new System.Windows.Forms.ComboBox();
            this.PageSizeComboBox = new System.Windows.Forms.ComboBox();
            this.WalletsComboBox = new System.Windows.Forms.ComboBox();
            this.GroupsComboBox = new System.Windows.Forms.ComboBox();
            this.StatesComboBox = new System.Windows.Forms.ComboBox();
            this.QueryResultLabel = new System.Windows.Forms.Label();
            this.LoginButton = new System.Windows.Forms.Button();
            this.PassTextBox = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.UserTextBox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.NewWindowButton = new System.Windows.Forms.Button();
            this.ListViewMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.CopyNameMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.CopyIpMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.CopyNameIpMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.PuttyMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.PuttyShowMinerMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.PuttyRunCommandMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.VgaBiosMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.BackupVgaBiosMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.FlashVgaBiosMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.SuperFlashVgaBiosMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.BatchOverclockMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.SuperOverclockMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.NvidiaBatchOverclockMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.SingleOverclockMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.AmdSuperFrequencyDownMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            this.MinerLabelSetMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.MoveToGroupMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.EditMinerMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.RebootMinerMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.RestartMinerMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.UpdateConfigMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripSeparator();
            this.OtherMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.InputPuttyMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ReLoadDataMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ClearListViewMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ShowPoolMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.DeleteMinerMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.TempSwitchPoolMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.NameAddPrefixMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.MoveToNewUserMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.MakeNetBootConfigMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.CloseAllPuttyMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.lvToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.MinerListView = new Bribevan.ListViewEx();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
            this.TopPanel.SuspendLayout();
            this.ListViewMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // TopPanel
            // 
            this.TopPanel.Controls.Add(this.ShowToolTipCheckBox);
            this.TopPanel.Controls.Add(this.PageSwitchComboBox);
            this.TopPanel.Controls.Add(this.QueryButton);
            this.TopPanel.Controls.Add(this.QueryTextBox);
            this.TopPanel.Controls.Add(this.QueryNameComboBox);
            this.TopPanel.Controls.Add(this.PageSizeComboBox);
            this.TopPanel.Controls.Add(this.WalletsComboBox);
            this.TopPanel.Controls.Add(this.GroupsComboBox);
            this.TopPanel.Controls.Add(this.StatesComboBox);
            this.TopPanel.Controls.Add(this.QueryResultLabel);
            this.TopPanel.Controls.Add(this.LoginButton);
            this.TopPanel.Controls.Add(this.PassTextBox);
            this.TopPanel.Controls.Add(this.label2);
            this.TopPanel.Controls.Add(this.UserTextBox);
            this.TopPanel.Controls.Add(this.label1);
            this.TopPanel.Controls.Add(this.NewWindowButton);
            this.TopPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.TopPanel.Location = new System.Drawing.Point(0, 0);
            this.TopPanel.Name = "TopPanel";
            this.TopPanel.Size = new System.Drawing.Size(1334, 82);
            this.TopPanel.TabIndex = 0;
            // 
            // ShowToolTipCheckBox
            // 
            this.ShowToolTipCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ShowToolTipCheckBox.AutoSize = true;
            this.ShowToolTipCheckBox.Checked = true;
            this.ShowToolTipCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ShowToolTipCheckBox.Location = new System.Drawing.Point(1224, 9);
            this.ShowToolTipCheckBox.Name = "ShowToolTipCheckBox";
            this.ShowToolTipCheckBox.Size = new System.Drawing.Size(98, 24);
            this.ShowToolTipCheckBox.TabIndex = 15;
            this.ShowToolTipCheckBox.Text = "显示提示框";
            this.ShowToolTipCheckBox.UseVisualStyleBackColor = true;
            // 
            // PageSwitchComboBox
            // 
            this.PageSwitchComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.PageSwitchComboBox.FormattingEnabled = true;
            this.PageSwitchComboBox.Items.AddRange(new object[] {
            "第1页",
            "第10页"});
            this.PageSwitchComboBox.Location = new System.Drawing.Point(654, 42);
            this.PageSwitchComboBox.Name = "PageSwitchComboBox";
            this.PageSwitchComboBox.Size = new System.Drawing.Size(66, 27);
            this.PageSwitchComboBox.TabIndex = 13;
            this.PageSwitchComboBox.Visible = false;
            this.PageSwitchComboBox.SelectionChangeCommitted += new System.EventHandler(this.PageSwitchComboBox_SelectionChangeCommitted);
            // 
            // QueryButton
            // 
            this.QueryButton.Enabled = false;
            this.QueryButton.Location = new System.Drawing.Point(598, 42);
            this.QueryButton.Name = "QueryButton";
            this.QueryButton.Size = new System.Drawing.Size(50, 28);
            this.QueryButton.TabIndex = 12;
            this.QueryButton.Text = "查询";
            this.QueryButton.UseVisualStyleBackColor = true;
            this.QueryButton.Click += new System.EventHandler(this.QueryButton_Click);
            // 
            // QueryTextBox
            // 
            this.QueryTextBox.Enabled = false;
            this.QueryTextBox.Location = new System.Drawing.Point(489, 44);
            this.QueryTextBox.Name = "QueryTextBox";
            this.QueryTextBox.Size = new System.Drawing.Size(103, 24);
            this.QueryTextBox.TabIndex = 11;
            this.QueryTextBox.Enter += new System.EventHandler(this.QueryTextBox_Enter);
            this.QueryTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TextBox_KeyPress);
            this.QueryTextBox.Leave += new System.EventHandler(this.QueryTextBox_Leave);
            // 
            // QueryNameComboBox
            // 
            this.QueryNameComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.QueryNameComboBox.Enabled = false;
            this.QueryNameComboBox.FormattingEnabled = true;
            this.QueryNameComboBox.Location = new System.Drawing.Point(417, 42);
            this.QueryNameComboBox.Name = "QueryNameComboBox";
            this.QueryNameComboBox.Size = new System.Drawing.Size(66, 27);
            this.QueryNameComboBox.TabIndex = 10;
            // 
            // PageSizeComboBox
            // 
            this.PageSizeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.PageSizeComboBox.Enabled = false;
            this.PageSizeComboBox.FormattingEnabled = true;
            this.PageSizeComboBox.Location = new System.Drawing.Point(345, 42);
            this.PageSizeComboBox.Name = "PageSizeComboBox";
            this.PageSizeComboBox.Size = new System.Drawing.Size(66, 27);
            this.PageSizeComboBox.TabIndex = 9;
            // 
            // WalletsComboBox
            // 
            this.WalletsComboBox.DropDownHeight = 600;
            this.WalletsComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.WalletsComboBox.DropDownWidth = 200;
            this.WalletsComboBox.Enabled = false;
            this.WalletsComboBox.FormattingEnabled = true;
            this.WalletsComboBox.IntegralHeight = false;
            this.WalletsComboBox.Location = new System.Drawing.Point(214, 42);
            this.WalletsComboBox.MaxDropDownItems = 30;
            this.WalletsComboBox.Name = "WalletsComboBox";
            this.WalletsComboBox.Size = new System.Drawing.Size(125, 27);
            this.WalletsComboBox.TabIndex = 8;
            this.WalletsComboBox.SelectionChangeCommitted += new System.EventHandler(this.WalletsComboBox_SelectionChangeCommitted);
            // 
            // GroupsComboBox
            // 
            this.GroupsComboBox.DropDownHeight = 600;
            this.GroupsComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.GroupsComboBox.DropDownWidth = 200;
            this.GroupsComboBox.Enabled = false;
            this.GroupsComboBox.FormattingEnabled = true;
            this.GroupsComboBox.IntegralHeight = false;
            this.GroupsComboBox.Location = new System.Drawing.Point(83, 42);
            this.GroupsComboBox.MaxDropDownItems = 30;
            this.GroupsComboBox.Name = "GroupsComboBox";
            this.GroupsComboBox.Size = new System.Drawing.Size(125, 27);
            this.GroupsComboBox.TabIndex = 7;
            this.GroupsComboBox.SelectionChangeCommitted += new System.EventHandler(this.GroupsComboBox_SelectionChangeCommitted);
            // 
            // StatesComboBox
            // 
            this.StatesComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.StatesComboBox.Enabled = false;
            this.StatesComboBox.FormattingEnabled = true;
            this.StatesComboBox.Location = new System.Drawing.Point(11, 42);
            this.StatesComboBox.Name = "StatesComboBox";
            this.StatesComboBox.Size = new System.Drawing.Size(66, 27);
            this.StatesComboBox.TabIndex = 6;
            // 
            // QueryResultLabel
            // 
            this.QueryResultLabel.AutoSize = true;
            this.QueryResultLabel.Location = new System.Drawing.Point(726, 46);
            this.QueryResultLabel.Name = "QueryResultLabel";
            this.QueryResultLabel.Size = new System.Drawing.Size(0, 20);
            this.QueryResultLabel.TabIndex = 14;
            // 
            // LoginButton
            // 
            this.LoginButton.Location = new System.Drawing.Point(483, 7);
            this.LoginButton.Name = "LoginButton";
            this.LoginButton.Size = new System.Drawing.Size(50, 28);
            this.LoginButton.TabIndex = 5;
            this.LoginButton.Text = "登陆";
            this.LoginButton.UseVisualStyleBackColor = true;
            this.LoginButton.Click += new System.EventHandler(this.LoginButton_Click);
            // 
            // PassTextBox
            // 
            this.PassTextBox.Location = new System.Drawing.Point(327, 8);
            this.PassTextBox.Name = "PassTextBox";
            this.PassTextBox.PasswordChar = '*';
            this.PassTextBox.Size = new System.Drawing.Size(150, 24);
            this.PassTextBox.TabIndex = 4;
            this.PassTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TextBox_KeyPress);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(281, 11);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(40, 20);
            this.label2.TabIndex = 3;
            this.label2.Text = "密码:";
            // 
            // UserTextBox
            // 
            this.UserTextBox.Location = new System.Drawing.Point(127, 8);
            this.UserTextBox.Name = "UserTextBox";
            this.UserTextBox.Size = new System.Drawing.Size(150, 24);
            this.UserTextBox.TabIndex = 2;
            this.UserTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TextBox_KeyPress);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(79, 11);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(40, 20);
            this.label1.TabIndex = 1;
            this.label1.Text = "账号:";
            // 
            // NewWindowButton
            // 
            this.NewWindowButton.Location = new System.Drawing.Point(12, 7);
            this.NewWindowButton.Name = "NewWindowButton";
            this.NewWindowButton.Size = new System.Drawing.Size(60, 28);
            this.NewWindowButton.TabIndex = 0;
            this.NewWindowButton.Text = "新窗口";
            this.NewWindowButton.UseVisualStyleBackColor = true;
            this.NewWindowButton.Visible = false;
            this.NewWindowButton.Click += new System.EventHandler(this.NewWindowButton_Click);
            // 
            // ListViewMenuStrip
            // 
            this.ListViewMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.CopyNameMenuItem,
            this.CopyIpMenuItem,
            this.CopyNameIpMenuItem,
            this.toolStripMenuItem1,
            this.PuttyMenuItem,
            this.PuttyShowMinerMenuItem,
            this.PuttyRunCommandMenuItem,
            this.toolStripMenuItem2,
            this.VgaBiosMenuItem,
            this.BatchOverclockMenuItem,
            this.SingleOverclockMenuItem,
            this.AmdSuperFrequencyDownMenuItem,
            this.toolStripMenuItem3,
            this.MinerLabelSetMenuItem,
            this.MoveToGroupMenuItem,
            this.EditMinerMenuItem,
            this.RebootMinerMenuItem,
            this.RestartMinerMenuItem,
            this.UpdateConfigMenuItem,
            this.toolStripMenuItem4,
            this.OtherMenuItem});
            this.ListViewMenuStrip.Name = "ListViewMenuStrip";
            this.ListViewMenuStrip.Size = new System.Drawing.Size(163, 402);
            // 
            // CopyNameMenuItem
            // 
            this.CopyNameMenuItem.Name = "CopyNameMenuItem";
            this.CopyNameMenuItem.Size = new System.Drawing.Size(162, 22);
            this.CopyNameMenuItem.Text = "复制名称(&C)";
            this.CopyNameMenuItem.Click += new System.EventHandler(this.CopyMenuItem_Click);
            // 
            // CopyIpMenuItem
            // 
            this.CopyIpMenuItem.Name = "CopyIpMenuItem";
            this.CopyIpMenuItem.Size = new System.Drawing.Size(162, 22);
            this.CopyIpMenuItem.Text = "复制IP地址(&X)";
            this.CopyIpMenuItem.Click += new System.EventHandler(this.CopyMenuItem_Click);
            // 
            // CopyNameIpMenuItem
            // 
            this.CopyNameIpMenuItem.Name = "CopyNameIpMenuItem";
            this.CopyNameIpMenuItem.Size = new System.Drawing.Size(162, 22);
            this.CopyNameIpMenuItem.Text = "复制名称和IP(&Z)";
            this.CopyNameIpMenuItem.Click += new System.EventHandler(this.CopyMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(159, 6);
            // 
            // PuttyMenuItem
            // 
            this.PuttyMenuItem.Name = "PuttyMenuItem";
            this.PuttyMenuItem.Size = new System.Drawing.Size(162, 22);
            this.PuttyMenuItem.Text = "PuTTY连接";
            this.PuttyMenuItem.Click += new System.EventHandler(this.PuttyMenuItem_Click);
            // 
            // PuttyShowMinerMenuItem
            // 
            this.PuttyShowMinerMenuItem.Name = "PuttyShowMinerMenuItem";
            this.PuttyShowMinerMenuItem.Size = new System.Drawing.Size(162, 22);
            this.PuttyShowMinerMenuItem.Text = "PuTTY查看挖矿";
            this.PuttyShowMinerMenuItem.Click += new System.EventHandler(this.PuttyMenuItem_Click);
            // 
            // PuttyRunCommandMenuItem
            // 
            this.PuttyRunCommandMenuItem.Name = "PuttyRunCommandMenuItem";
            this.PuttyRunCommandMenuItem.Size = new System.Drawing.Size(162, 22);
            this.PuttyRunCommandMenuItem.Text = "PuTTY运行命令";
            this.PuttyRunCommandMenuItem.Click += new System.EventHandler(this.PuttyRunCommandMenuItem_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(159, 6);
            // 
            // VgaBiosMenuItem
            // 
            this.VgaBiosMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.BackupVgaBiosMenuItem,
            this.FlashVgaBiosMenuItem,
            this.SuperFlashVgaBiosMenuItem});
            this.VgaBiosMenuItem.Name = "VgaBiosMenuItem";
            this.VgaBiosMenuItem.Size = new System.Drawing.Size(162, 22);
            this.VgaBiosMenuItem.Text = "&vbios";
            // 
            // BackupVgaBiosMenuItem
            // 
            this.BackupVgaBiosMenuItem.Name = "BackupVgaBiosMenuItem";
            this.BackupVgaBiosMenuItem.Size = new System.Drawing.Size(177, 22);
            this.BackupVgaBiosMenuItem.Text = "备份显卡BIOS(&B)";
            this.BackupVgaBiosMenuItem.Click += new System.EventHandler(this.PuttyMenuItem_Click);
            // 
            // FlashVgaBiosMenuItem
            // 
            this.FlashVgaBiosMenuItem.Name = "FlashVgaBiosMenuItem";
            this.FlashVgaBiosMenuItem.Size = new System.Drawing.Size(177, 22);
            this.FlashVgaBiosMenuItem.Text = "刷入显卡BIOS(&F)";
            this.FlashVgaBiosMenuItem.Click += new System.EventHandler(this.FlashVgaBiosMenuItem_Click);
            // 
            // SuperFlashVgaBiosMenuItem
            // 
            this.SuperFlashVgaBiosMenuItem.Name = "SuperFlashVgaBiosMenuItem";
            this.SuperFlashVgaBiosMenuItem.Size = new System.Drawing.Size(177, 22);
            this.SuperFlashVgaBiosMenuItem.Text = "智能刷入显卡BIOS";
            this.SuperFlashVgaBiosMenuItem.Click += new System.EventHandler(this.SuperFlashVgaBiosMenuItem_Click);
            // 
            // BatchOverclockMenuItem
            // 
            this.BatchOverclockMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.SuperOverclockMenuItem,
            this.NvidiaBatchOverclockMenuItem});
            this.BatchOverclockMenuItem.Name = "BatchOverclockMenuItem";
            this.BatchOverclockMenuItem.Size = new System.Drawing.Size(162, 22);
            this.BatchOverclockMenuItem.Text = "批量超频";
            // 
            // SuperOverclockMenuItem
            // 
            this.SuperOverclockMenuItem.Name = "SuperOverclockMenuItem";
            this.SuperOverclockMenuItem.Size = new System.Drawing.Size(146, 22);
            this.SuperOverclockMenuItem.Text = "A卡智能超频";
            this.SuperOverclockMenuItem.Click += new System.EventHandler(this.AmdSuperOverclockingMenuItem_Click);
            // 
            // NvidiaBatchOverclockMenuItem
            // 
            this.NvidiaBatchOverclockMenuItem.Name = "NvidiaBatchOverclockMenuItem";
            this.NvidiaBatchOverclockMenuItem.Size = new System.Drawing.Size(146, 22);
            this.NvidiaBatchOverclockMenuItem.Text = "N卡批量超频";
            this.NvidiaBatchOverclockMenuItem.Click += new System.EventHandler(this.NvidiaBatchOverclockMenuItem_Click);
            // 
            // SingleOverclockMenuItem
            // 
            this.SingleOverclockMenuItem.Name = "SingleOverclockMenuItem";
            this.SingleOverclockMenuItem.Size = new System.Drawing.Size(162, 22);
            this.SingleOverclockMenuItem.Text = "单机超频(&S)";
            this.SingleOverclockMenuItem.Click += new System.EventHandler(this.SingleOverClockMenuItem_Click);
            // 
            // AmdSuperFrequencyDownMenuItem
            // 
            this.AmdSuperFrequencyDownMenuItem.Name = "AmdSuperFrequencyDownMenuItem";
            this.AmdSuperFrequencyDownMenuItem.Size = new System.Drawing.Size(162, 22);
            this.AmdSuperFrequencyDownMenuItem.Text = "A卡智能降频(&D)";
            this.AmdSuperFrequencyDownMenuItem.Click += new System.EventHandler(this.AmdSuperFrequencyDownMenuItem_Click);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.Size = new System.Drawing.Size(159, 6);
            // 
            // MinerLabelSetMenuItem
            // 
            this.MinerLabelSetMenuItem.Name = "MinerLabelSetMenuItem";
            this.MinerLabelSetMenuItem.Size = new System.Drawing.Size(162, 22);
            this.MinerLabelSetMenuItem.Text = "编辑标签(&Q)";
            this.MinerLabelSetMenuItem.Click += new System.EventHandler(this.MinerLabelSetMenuItem_Click);
            // 
            // MoveToGroupMenuItem
            // 
            this.MoveToGroupMenuItem.Name = "MoveToGroupMenuItem";
            this.MoveToGroupMenuItem.Size = new System.Drawing.Size(162, 22);
            this.MoveToGroupMenuItem.Text = "改变分组(&W)";
            this.MoveToGroupMenuItem.Click += new System.EventHandler(this.MoveToGroupMenuItem_Click);
            // 
            // EditMinerMenuItem
            // 
            this.EditMinerMenuItem.Name = "EditMinerMenuItem";
            this.EditMinerMenuItem.Size = new System.Drawing.Size(162, 22);
            this.EditMinerMenuItem.Text = "编辑矿机(&E)";
            this.EditMinerMenuItem.Click += new System.EventHandler(this.EditMinerMenuItem_Click);
            // 
            // RebootMinerMenuItem
            // 
            this.RebootMinerMenuItem.Name = "RebootMinerMenuItem";
            this.RebootMinerMenuItem.Size = new System.Drawing.Size(162, 22);
            this.RebootMinerMenuItem.Text = "重启矿机(&R)";
            this.RebootMinerMenuItem.Click += new System.EventHandler(this.RebootMinerMenuItem_Click);
            // 
            // RestartMinerMenuItem
            // 
            this.RestartMinerMenuItem.Name = "RestartMinerMenuItem";
            this.RestartMinerMenuItem.Size = new System.Drawing.Size(162, 22);
            this.RestartMinerMenuItem.Text = "重启挖矿(&T)";
            this.RestartMinerMenuItem.Click += new System.EventHandler(this.RestartMinerMenuItem_Click);
            // 
            // UpdateConfigMenuItem
            // 
            this.UpdateConfigMenuItem.Name = "UpdateConfigMenuItem";
            this.UpdateConfigMenuItem.Size = new System.Drawing.Size(162, 22);
            this.UpdateConfigMenuItem.Text = "更新配置(&Y)";
            this.UpdateConfigMenuItem.Click += new System.EventHandler(this.UpdateConfigMenuItem_Click);
            // 
            // toolStripMenuItem4
            // 
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            this.toolStripMenuItem4.Size = new System.Drawing.Size(159, 6);
            // 
            // OtherMenuItem
            // 
            this.OtherMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.InputPuttyMenuItem,
            this.ReLoadDataMenuItem,
            this.ClearListViewMenuItem,
            this.ShowPoolMenuItem,
            this.DeleteMinerMenuItem,
            this.TempSwitchPoolMenuItem,
            this.NameAddPrefixMenuItem,
            this.MoveToNewUserMenuItem,
            this.MakeNetBootConfigMenuItem,
            this.CloseAllPuttyMenuItem});
            this.OtherMenuItem.Name = "OtherMenuItem";
            this.OtherMenuItem.Size = new System.Drawing.Size(162, 22);
            this.OtherMenuItem.Text = "其它功能";
            // 
            // InputPuttyMenuItem
            // 
            this.InputPuttyMenuItem.Name = "InputPuttyMenuItem";
            this.InputPuttyMenuItem.Size = new System.Drawing.Size(183, 22);
            this.InputPuttyMenuItem.Text = "添加IP(&A)";
            this.InputPuttyMenuItem.Click += new System.EventHandler(this.InputPuttyMenuItem_Click);
            // 
            // ReLoadDataMenuItem
            // 
            this.ReLoadDataMenuItem.Name = "ReLoadDataMenuItem";
            this.ReLoadDataMenuItem.Size = new System.Drawing.Size(183, 22);
            this.ReLoadDataMenuItem.Text = "重读数据";
            this.ReLoadDataMenuItem.Click += new System.EventHandler(this.ReLoadDataMenuItem_Click);
            // 
            // ClearListViewMenuItem
            // 
            this.ClearListViewMenuItem.Name = "ClearListViewMenuItem";
            this.ClearListViewMenuItem.Size = new System.Drawing.Size(183, 22);
            this.ClearListViewMenuItem.Text = "清空列表";
            this.ClearListViewMenuItem.Click += new System.EventHandler(this.ClearListViewMenuItem_Click);
            // 
            // ShowPoolMenuItem
            // 
            this.ShowPoolMenuItem.Name = "ShowPoolMenuItem";
            this.ShowPoolMenuItem.Size = new System.Drawing.Size(183, 22);
            this.ShowPoolMenuItem.Text = "查看矿池";
            this.ShowPoolMenuItem.Click += new System.EventHandler(this.ShowPoolMenuItem_Click);
            // 
            // DeleteMinerMenuItem
            // 
            this.DeleteMinerMenuItem.Name = "DeleteMinerMenuItem";
            this.DeleteMinerMenuItem.Size = new System.Drawing.Size(183, 22);
            this.DeleteMinerMenuItem.Text = "删除矿机";
            this.DeleteMinerMenuItem.Click += new System.EventHandler(this.DeleteMinerMenuItem_Click);
            // 
            // TempSwitchPoolMenuItem
            // 
            this.TempSwitchPoolMenuItem.Name = "TempSwitchPoolMenuItem";
            this.TempSwitchPoolMenuItem.Size = new System.Drawing.Size(183, 22);
            this.TempSwitchPoolMenuItem.Text = "临时切换矿池";
            this.TempSwitchPoolMenuItem.Click += new System.EventHandler(this.TempSwitchPoolMenuItem_Click);
            // 
            // NameAddPrefixMenuItem
            // 
            this.NameAddPrefixMenuItem.Name = "NameAddPrefixMenuItem";
            this.NameAddPrefixMenuItem.Size = new System.Drawing.Size(183, 22);
            this.NameAddPrefixMenuItem.Text = "名称增加前缀";
            this.NameAddPrefixMenuItem.Click += new System.EventHandler(this.NameAddPrefixMenuItem_Click);
            // 
            // MoveToNewUserMenuItem
            // 
            this.MoveToNewUserMenuItem.Name = "MoveToNewUserMenuItem";
            this.MoveToNewUserMenuItem.Size = new System.Drawing.Size(183, 22);
            this.MoveToNewUserMenuItem.Text = "切换到其它账号";
            this.MoveToNewUserMenuItem.Click += new System.EventHandler(this.MoveToNewUserMenuItem_Click);
            // 
            // MakeNetBootConfigMenuItem
            // 
            this.MakeNetBootConfigMenuItem.Name = "MakeNetBootConfigMenuItem";
            this.MakeNetBootConfigMenuItem.Size = new System.Drawing.Size(183, 22);
            this.MakeNetBootConfigMenuItem.Text = "生成无盘启动配置";
            this.MakeNetBootConfigMenuItem.Click += new System.EventHandler(this.MakeNetBootConfigMenuItem_Click);
            // 
            // CloseAllPuttyMenuItem
            // 
            this.CloseAllPuttyMenuItem.Name = "CloseAllPuttyMenuItem";
            this.CloseAllPuttyMenuItem.Size = new System.Drawing.Size(183, 22);
            this.CloseAllPuttyMenuItem.Text = "关闭全部PuTTY连接";
            this.CloseAllPuttyMenuItem.Click += new System.EventHandler(this.CloseAllPuttyMenuItem_Click);
            // 
            // lvToolTip
            // 
            this.lvToolTip.ShowAlways = true;
            // 
            // MinerListView
            // 
            this.MinerListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4,
            this.columnHeader5,
            this.columnHeader6});
            this.MinerListView.ColumnSorted = true;
            this.MinerListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MinerListView.DoubleBuffered = true;
            this.MinerListView.FullRowSelect = true;
            this.MinerListView.GridLines = true;
            this.MinerListView.HideSelection = false;
            this.MinerListView.Location = new System.Drawing.Point(0, 82);
            this.MinerListView.Name = "MinerListView";
            this.MinerListView.Size = new System.Drawing.Size(1334, 479);
            this.MinerListView.TabIndex = 1;
            this.MinerListView.UseCompatibleStateImageBehavior = false;
            this.MinerListView.View = System.Windows.Forms.View.Details;
            this.MinerListView.VirtualMode = true;
            this.MinerListView.DoubleClick += new System.EventHandler(this.PuttyMenuItem_Click);
            this.MinerListView.MouseMove += new System.Windows.Forms.MouseEventHandler(this.MinerListView_MouseMove);
            this.MinerListView.MouseUp += new System.Windows.Forms.MouseEventHandler(this.MinerListView_MouseUp);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "名称";
            this.columnHeader1.Width = 188;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "IP";
            this.columnHeader2.Width = 130;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "分组";
            this.columnHeader3.Width = 185;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "钱包";
            this.columnHeader4.Width = 198;
            // 
            // columnHeader5
            // 
            this.columnHeader5.Text = "卡";
            this.columnHeader5.Width = 28;
            // 
            // columnHeader6
            // 
            this.columnHeader6.Text = "总算力";
            this.columnHeader6.Width = 58;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 19F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1334, 561);
            this.Controls.Add(this.MinerListView);
            this.Controls.Add(this.TopPanel);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("Microsoft YaHei UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.Shown += new System.EventHandler(this.MainForm_Shown);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyDown);
            this.TopPanel.ResumeLayout(false);
            this.TopPanel.PerformLayout();
            this.ListViewMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel TopPanel;
        private System.Windows.Forms.TextBox UserTextBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button LoginButton;
        private System.Windows.Forms.TextBox PassTextBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button QueryButton;
        private System.Windows.Forms.ComboBox GroupsComboBox;
        private System.Windows.Forms.ComboBox StatesComboBox;
        private System.Windows.Forms.ComboBox WalletsComboBox;
        private System.Windows.Forms.ComboBox QueryNameComboBox;
        private System.Windows.Forms.TextBox QueryTextBox;
        private System.Windows.Forms.ComboBox PageSizeComboBox;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.Windows.Forms.ColumnHeader columnHeader5;
        private System.Windows.Forms.ColumnHeader columnHeader6;
        private System.Windows.Forms.ContextMenuStrip ListViewMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem CopyNameMenuItem;
        private System.Windows.Forms.ToolStripMenuItem CopyIpMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem SingleOverclockMenuItem;
        private System.Windows.Forms.ToolStripMenuItem PuttyRunCommandMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem MoveToGroupMenuItem;
        private System.Windows.Forms.ToolStripMenuItem EditMinerMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem3;
        private System.Windows.Forms.ToolStripMenuItem UpdateConfigMenuItem;
        private System.Windows.Forms.ToolStripMenuItem RestartMinerMenuItem;
        private System.Windows.Forms.ToolStripMenuItem RebootMinerMenuItem;
        private System.Windows.Forms.Label QueryResultLabel;
        private System.Windows.Forms.Button NewWindowButton;
        private System.Windows.Forms.ComboBox PageSwitchComboBox;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem4;
        private System.Windows.Forms.ToolStripMenuItem PuttyMenuItem;
        private System.Windows.Forms.ToolStripMenuItem CopyNameIpMenuItem;
        private System.Windows.Forms.ToolTip lvToolTip;
        private System.Windows.Forms.CheckBox ShowToolTipCheckBox;
        private System.Windows.Forms.ToolStripMenuItem OtherMenuItem;
        private System.Windows.Forms.ToolStripMenuItem VgaBiosMenuItem;
        private System.Windows.Forms.ToolStripMenuItem BackupVgaBiosMenuItem;
        private System.Windows.Forms.ToolStripMenuItem FlashVgaBiosMenuItem;
        private System.Windows.Forms.ToolStripMenuItem SuperFlashVgaBiosMenuItem;
        private System.Windows.Forms.ToolStripMenuItem BatchOverclockMenuItem;
        private System.Windows.Forms.ToolStripMenuItem SuperOverclockMenuItem;
        private System.Windows.Forms.ToolStripMenuItem NvidiaBatchOverclockMenuItem;
        private System.Windows.Forms.ToolStripMenuItem InputPuttyMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ReLoadDataMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ClearListViewMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ShowPoolMenuItem;
        private System.Windows.Forms.ToolStripMenuItem DeleteMinerMenuItem;
        private System.Windows.Forms.ToolStripMenuItem TempSwitchPoolMenuItem;
        private System.Windows.Forms.ToolStripMenuItem NameAddPrefixMenuItem;
        private System.Windows.Forms.ToolStripMenuItem MoveToNewUserMenuItem;
        private System.Windows.Forms.ToolStripMenuItem MakeNetBootConfigMenuItem;
        private System.Windows.Forms.ToolStripMenuItem CloseAllPuttyMenuItem;
        private System.Windows.Forms.ToolStripMenuItem AmdSuperFrequencyDownMenuItem;
        private System.Windows.Forms.ToolStripMenuItem PuttyShowMinerMenuItem;
        public Bribevan.ListViewEx MinerListView;
        private System.Windows.Forms.ToolStripMenuItem MinerLabelSetMenuItem;
    }
}
