using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace sellavio.Tools
{
    /// <summary>
    /// Adds a wallet (name, address, coin, miner program with its version and user config, main
    /// and spare pool, rig name prefix) through Client.EditWalletPool. The caller sets sellavio
    /// before showing the dialog; it closes with OK once the console accepted the wallet.
    /// </summary>
    public class AddWalletForm : Form
    {
        /// <summary>
        /// Logged-in client that submits the wallet and shows the progress.
        /// </summary>
        public Client sellavio;

        private IContainer components = null;
        private Label NameLabel;
        private Label EWalLabel;
        private Label CoinLabel;
        private Label MinerLabel;
        private Label VerLabel;
        private Label UserConfigLabel;
        private Label PoolLabel;
        private Label SparePoolLabel;
        private Label RigPrefixLabel;
        private TextBox NameTextBox;
        private TextBox EWalTextBox;
        private TextBox CoinTextBox;
        private ComboBox MinerComboBox;
        private TextBox VerTextBox;
        private TextBox UserConfigTextBox;
        private TextBox PoolTextBox;
        private TextBox SparePoolTextBox;
        private TextBox RigPrefixTextBox;
        private CheckBox InitialCheckBox;
        private CheckBox AmdMemTweakCheckBox;
        private Button OkButton;
        private Button CancelButton1;

        public AddWalletForm()
        {
            InitializeComponent();
            // EditWalletPool submits only these two miner programs.
            MinerComboBox.Items.AddRange(new object[] { "phoenixminer", "nbminer" });
            MinerComboBox.SelectedIndex = 0;
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(NameTextBox.Text) || string.IsNullOrWhiteSpace(EWalTextBox.Text)
                || string.IsNullOrWhiteSpace(PoolTextBox.Text))
            {
                MessageBox.Show(this, "钱包名称、钱包地址和主矿池不能为空。");
                return;
            }

            // A new wallet has no id yet; id 0 only names a list entry, so Name is set again.
            var wallet = new WalletInfo(0)
            {
                Name = NameTextBox.Text.Trim(),
                EWal = EWalTextBox.Text.Trim(),
                COIN = CoinTextBox.Text.Trim(),
                Miner = (string)MinerComboBox.SelectedItem,
                RigPrefix = RigPrefixTextBox.Text.Trim(),
                Initial = InitialCheckBox.Checked ? 1 : 0,
                WalletConfig = new WalletsConfig { amdmemtweak = AmdMemTweakCheckBox.Checked ? 1 : 0 },
            };
            // The version and user config go to the fields of the chosen miner program.
            if (wallet.Miner == "phoenixminer")
            {
                wallet.WalletConfig.PHOENIXMINER_VER = VerTextBox.Text.Trim();
                wallet.WalletConfig.PHOENIX_USER_CONFIG = UserConfigTextBox.Text.Trim();
            }
            else
            {
                wallet.WalletConfig.nbminer_ver = VerTextBox.Text.Trim();
                wallet.WalletConfig.nbminer_USER_CONFIG = UserConfigTextBox.Text.Trim();
            }
            var pool = PoolTextBox.Text.Trim();
            var spare = SparePoolTextBox.Text.Trim();

            string result = null;
            sellavio.ShowDialog(() =>
            {
                result = sellavio.EditWalletPool(wallet, pool, spare);
            });
            // The console answers with a message text; Client answers its own failure text when
            // nothing came back or the run was canceled.
            if (result != null)
                MessageBox.Show(this, result);
            // The dialog closes only when the wallet went through. The button itself carries no
            // DialogResult, since setting one closes the dialog before Click runs on Mono.
            if (result != null && !result.StartsWith("出错"))
                DialogResult = DialogResult.OK;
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
            this.EWalLabel = new Label();
            this.CoinLabel = new Label();
            this.MinerLabel = new Label();
            this.VerLabel = new Label();
            this.UserConfigLabel = new Label();
            this.PoolLabel = new Label();
            this.SparePoolLabel = new Label();
            this.RigPrefixLabel = new Label();
            this.NameTextBox = new TextBox();
            this.EWalTextBox = new TextBox();
            this.CoinTextBox = new TextBox();
            this.MinerComboBox = new ComboBox();
            this.VerTextBox = new TextBox();
            this.UserConfigTextBox = new TextBox();
            this.PoolTextBox = new TextBox();
            this.SparePoolTextBox = new TextBox();
            this.RigPrefixTextBox = new TextBox();
            this.InitialCheckBox = new CheckBox();
            this.AmdMemTweakCheckBox = new CheckBox();
            this.OkButton = new Button();
            this.CancelButton1 = new Button();
            this.SuspendLayout();
            // 
            // NameLabel
            // 
            this.NameLabel.AutoSize = true;
            this.NameLabel.Location = new Point(12, 17);
            this.NameLabel.Name = "NameLabel";
            this.NameLabel.Size = new Size(68, 20);
            this.NameLabel.TabIndex = 0;
            this.NameLabel.Text = "钱包名称:";
            // 
            // NameTextBox
            // 
            this.NameTextBox.Location = new Point(100, 14);
            this.NameTextBox.Margin = new Padding(3, 4, 3, 4);
            this.NameTextBox.Name = "NameTextBox";
            this.NameTextBox.Size = new Size(320, 24);
            this.NameTextBox.TabIndex = 1;
            // 
            // EWalLabel
            // 
            this.EWalLabel.AutoSize = true;
            this.EWalLabel.Location = new Point(12, 50);
            this.EWalLabel.Name = "EWalLabel";
            this.EWalLabel.Size = new Size(68, 20);
            this.EWalLabel.TabIndex = 2;
            this.EWalLabel.Text = "钱包地址:";
            // 
            // EWalTextBox
            // 
            this.EWalTextBox.Location = new Point(100, 47);
            this.EWalTextBox.Margin = new Padding(3, 4, 3, 4);
            this.EWalTextBox.Name = "EWalTextBox";
            this.EWalTextBox.Size = new Size(320, 24);
            this.EWalTextBox.TabIndex = 3;
            // 
            // CoinLabel
            // 
            this.CoinLabel.AutoSize = true;
            this.CoinLabel.Location = new Point(12, 83);
            this.CoinLabel.Name = "CoinLabel";
            this.CoinLabel.Size = new Size(40, 20);
            this.CoinLabel.TabIndex = 4;
            this.CoinLabel.Text = "币种:";
            // 
            // CoinTextBox
            // 
            this.CoinTextBox.Location = new Point(100, 80);
            this.CoinTextBox.Margin = new Padding(3, 4, 3, 4);
            this.CoinTextBox.Name = "CoinTextBox";
            this.CoinTextBox.Size = new Size(100, 24);
            this.CoinTextBox.TabIndex = 5;
            this.CoinTextBox.Text = "eth";
            // 
            // MinerLabel
            // 
            this.MinerLabel.AutoSize = true;
            this.MinerLabel.Location = new Point(12, 116);
            this.MinerLabel.Name = "MinerLabel";
            this.MinerLabel.Size = new Size(68, 20);
            this.MinerLabel.TabIndex = 6;
            this.MinerLabel.Text = "挖矿程序:";
            // 
            // MinerComboBox
            // 
            this.MinerComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.MinerComboBox.FormattingEnabled = true;
            this.MinerComboBox.Location = new Point(100, 113);
            this.MinerComboBox.Name = "MinerComboBox";
            this.MinerComboBox.Size = new Size(150, 27);
            this.MinerComboBox.TabIndex = 7;
            // 
            // VerLabel
            // 
            this.VerLabel.AutoSize = true;
            this.VerLabel.Location = new Point(12, 150);
            this.VerLabel.Name = "VerLabel";
            this.VerLabel.Size = new Size(68, 20);
            this.VerLabel.TabIndex = 8;
            this.VerLabel.Text = "程序版本:";
            // 
            // VerTextBox
            // 
            this.VerTextBox.Location = new Point(100, 147);
            this.VerTextBox.Margin = new Padding(3, 4, 3, 4);
            this.VerTextBox.Name = "VerTextBox";
            this.VerTextBox.Size = new Size(150, 24);
            this.VerTextBox.TabIndex = 9;
            // 
            // UserConfigLabel
            // 
            this.UserConfigLabel.AutoSize = true;
            this.UserConfigLabel.Location = new Point(12, 183);
            this.UserConfigLabel.Name = "UserConfigLabel";
            this.UserConfigLabel.Size = new Size(68, 20);
            this.UserConfigLabel.TabIndex = 10;
            this.UserConfigLabel.Text = "附加参数:";
            // 
            // UserConfigTextBox
            // 
            this.UserConfigTextBox.Location = new Point(100, 180);
            this.UserConfigTextBox.Margin = new Padding(3, 4, 3, 4);
            this.UserConfigTextBox.Name = "UserConfigTextBox";
            this.UserConfigTextBox.Size = new Size(320, 24);
            this.UserConfigTextBox.TabIndex = 11;
            // 
            // PoolLabel
            // 
            this.PoolLabel.AutoSize = true;
            this.PoolLabel.Location = new Point(12, 216);
            this.PoolLabel.Name = "PoolLabel";
            this.PoolLabel.Size = new Size(54, 20);
            this.PoolLabel.TabIndex = 12;
            this.PoolLabel.Text = "主矿池:";
            // 
            // PoolTextBox
            // 
            this.PoolTextBox.Location = new Point(100, 213);
            this.PoolTextBox.Margin = new Padding(3, 4, 3, 4);
            this.PoolTextBox.Name = "PoolTextBox";
            this.PoolTextBox.Size = new Size(320, 24);
            this.PoolTextBox.TabIndex = 13;
            // 
            // SparePoolLabel
            // 
            this.SparePoolLabel.AutoSize = true;
            this.SparePoolLabel.Location = new Point(12, 249);
            this.SparePoolLabel.Name = "SparePoolLabel";
            this.SparePoolLabel.Size = new Size(68, 20);
            this.SparePoolLabel.TabIndex = 14;
            this.SparePoolLabel.Text = "备用矿池:";
            // 
            // SparePoolTextBox
            // 
            this.SparePoolTextBox.Location = new Point(100, 246);
            this.SparePoolTextBox.Margin = new Padding(3, 4, 3, 4);
            this.SparePoolTextBox.Name = "SparePoolTextBox";
            this.SparePoolTextBox.Size = new Size(320, 24);
            this.SparePoolTextBox.TabIndex = 15;
            // 
            // RigPrefixLabel
            // 
            this.RigPrefixLabel.AutoSize = true;
            this.RigPrefixLabel.Location = new Point(12, 282);
            this.RigPrefixLabel.Name = "RigPrefixLabel";
            this.RigPrefixLabel.Size = new Size(82, 20);
            this.RigPrefixLabel.TabIndex = 16;
            this.RigPrefixLabel.Text = "矿机名前缀:";
            // 
            // RigPrefixTextBox
            // 
            this.RigPrefixTextBox.Location = new Point(100, 279);
            this.RigPrefixTextBox.Margin = new Padding(3, 4, 3, 4);
            this.RigPrefixTextBox.Name = "RigPrefixTextBox";
            this.RigPrefixTextBox.Size = new Size(150, 24);
            this.RigPrefixTextBox.TabIndex = 17;
            // 
            // InitialCheckBox
            // 
            this.InitialCheckBox.AutoSize = true;
            this.InitialCheckBox.Location = new Point(16, 314);
            this.InitialCheckBox.Name = "InitialCheckBox";
            this.InitialCheckBox.Size = new Size(70, 24);
            this.InitialCheckBox.TabIndex = 18;
            this.InitialCheckBox.Text = "初始化";
            this.InitialCheckBox.UseVisualStyleBackColor = true;
            // 
            // AmdMemTweakCheckBox
            // 
            this.AmdMemTweakCheckBox.AutoSize = true;
            this.AmdMemTweakCheckBox.Location = new Point(120, 314);
            this.AmdMemTweakCheckBox.Name = "AmdMemTweakCheckBox";
            this.AmdMemTweakCheckBox.Size = new Size(200, 24);
            this.AmdMemTweakCheckBox.TabIndex = 19;
            this.AmdMemTweakCheckBox.Text = "A卡显存时序优化(amdmemtweak)";
            this.AmdMemTweakCheckBox.UseVisualStyleBackColor = true;
            // 
            // OkButton
            // 
            this.OkButton.Location = new Point(256, 350);
            this.OkButton.Margin = new Padding(4, 5, 4, 5);
            this.OkButton.Name = "OkButton";
            this.OkButton.Size = new Size(78, 38);
            this.OkButton.TabIndex = 20;
            this.OkButton.Text = "添加";
            this.OkButton.UseVisualStyleBackColor = true;
            this.OkButton.Click += new EventHandler(this.OkButton_Click);
            // 
            // CancelButton1
            // 
            this.CancelButton1.DialogResult = DialogResult.Cancel;
            this.CancelButton1.Location = new Point(342, 350);
            this.CancelButton1.Margin = new Padding(4, 5, 4, 5);
            this.CancelButton1.Name = "CancelButton1";
            this.CancelButton1.Size = new Size(78, 38);
            this.CancelButton1.TabIndex = 21;
            this.CancelButton1.Text = "取消";
            this.CancelButton1.UseVisualStyleBackColor = true;
            // 
            // AddWalletForm
            // 
            this.AcceptButton = this.OkButton;
            this.AutoScaleDimensions = new SizeF(8F, 19F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.CancelButton1;
            this.ClientSize = new Size(436, 400);
            this.Controls.Add(this.CancelButton1);
            this.Controls.Add(this.OkButton);
            this.Controls.Add(this.AmdMemTweakCheckBox);
            this.Controls.Add(this.InitialCheckBox);
            this.Controls.Add(this.RigPrefixTextBox);
            this.Controls.Add(this.RigPrefixLabel);
            this.Controls.Add(this.SparePoolTextBox);
            this.Controls.Add(this.SparePoolLabel);
            this.Controls.Add(this.PoolTextBox);
            this.Controls.Add(this.PoolLabel);
            this.Controls.Add(this.UserConfigTextBox);
            this.Controls.Add(this.UserConfigLabel);
            this.Controls.Add(this.VerTextBox);
            this.Controls.Add(this.VerLabel);
            this.Controls.Add(this.MinerComboBox);
            this.Controls.Add(this.MinerLabel);
            this.Controls.Add(this.CoinTextBox);
            this.Controls.Add(this.CoinLabel);
            this.Controls.Add(this.EWalTextBox);
            this.Controls.Add(this.EWalLabel);
            this.Controls.Add(this.NameTextBox);
            this.Controls.Add(this.NameLabel);
            this.Font = new Font("Microsoft YaHei UI", 10F, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Margin = new Padding(3, 4, 3, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddWalletForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "新增钱包";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
