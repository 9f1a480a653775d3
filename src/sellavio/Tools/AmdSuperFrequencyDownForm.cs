using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace sellavio.Tools
{
    /// <summary>
    /// Settings for AMD smart down-clocking, read by the caller after OK: CoreClock and MemClock
    /// are the steps (MHz) taken off a GPU without hashrate, AutoCheckBox repeats the pass every
    /// AutoUpDown minutes, and ocControl.OC holds the settings used for rigs that have none.
    /// </summary>
    public class AmdSuperFrequencyDownForm : Form
    {
        private IContainer components = null;
        private Label CoreLabel;
        private Label MemLabel;
        private Label AutoLabel;
        private Label DefaultLabel;
        /// <summary>
        /// Steps run 0 to 500 MHz in fives, starting at 25; MemClock runs 0 to 1000 in steps of 25,
        /// starting at 100.
        /// </summary>
        public NumericUpDown CoreClock;
        public NumericUpDown MemClock;
        public CheckBox AutoCheckBox;
        /// <summary>
        /// Minutes between passes, 1 to 1440, so at most one day apart; starts at 30.
        /// </summary>
        public NumericUpDown AutoUpDown;
        public AmdOverclockControl ocControl;
        private Button OkButton;
        private Button CancelButton1;

        public AmdSuperFrequencyDownForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Done while closing rather than in the button's Click, so it runs the same way on Mono,
        /// which closes the dialog as soon as the button sets DialogResult.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Cancel, or closing from the title bar, leaves OC exactly as it was.
            if (DialogResult == DialogResult.OK)
                SaveOc();
            // Saving first means FormClosing handlers already see the updated OC.
            base.OnFormClosing(e);
        }

        private void SaveOc()
        {
            // Made without a parent form, the control never writes its edits to OC itself. A
            // negative value means unset, stored as an empty string.
            var oc = ocControl.OC;
            oc.CORE_CLOCK = ValueOrEmpty(ocControl.CoreClock);
            oc.CORE_VDDC = ValueOrEmpty(ocControl.CoreVddc);
            oc.CORE_STATE = ValueOrEmpty(ocControl.CoreState);
            oc.MEM_CLOCK = ValueOrEmpty(ocControl.MemClock);
            oc.MEM_VDDC = ValueOrEmpty(ocControl.MemVddc);
            oc.MEM_STATE = ValueOrEmpty(ocControl.MemState);
            oc.FAN = ValueOrEmpty(ocControl.Fan);
        }

        /// <summary>
        /// Only values below zero become empty; zero is kept as "0".
        /// </summary>
        private static string ValueOrEmpty(NumericUpDown nud)
        {
            return nud.Value < 0 ? string.Empty : nud.Value.ToString();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.CoreLabel = new Label();
            this.MemLabel = new Label();
            this.AutoLabel = new Label();
            this.DefaultLabel = new Label();
            this.CoreClock = new NumericUpDown();
            this.MemClock = new NumericUpDown();
            this.AutoCheckBox = new CheckBox();
            this.AutoUpDown = new NumericUpDown();
            this.ocControl = new AmdOverclockControl(null, "", 0, "", new AmdOverClock(0, 1100, 850, 7, 2000, 900, 1, 90));
            this.OkButton = new Button();
            this.CancelButton1 = new Button();
            ((ISupportInitialize)this.CoreClock).BeginInit();
            ((ISupportInitialize)this.MemClock).BeginInit();
            ((ISupportInitialize)this.AutoUpDown).BeginInit();
            this.SuspendLayout();
            // 
            // CoreLabel
            // 
            this.CoreLabel.AutoSize = true;
            this.CoreLabel.Location = new Point(12, 16);
            this.CoreLabel.Name = "CoreLabel";
            this.CoreLabel.Size = new Size(138, 20);
            this.CoreLabel.TabIndex = 0;
            this.CoreLabel.Text = "核心每次降低(MHz):";
            // 
            // CoreClock
            // 
            this.CoreClock.Increment = 5;
            this.CoreClock.Location = new Point(160, 14);
            this.CoreClock.Maximum = 500;
            this.CoreClock.Name = "CoreClock";
            this.CoreClock.Size = new Size(74, 24);
            this.CoreClock.TabIndex = 1;
            this.CoreClock.Value = 25;
            // 
            // MemLabel
            // 
            this.MemLabel.AutoSize = true;
            this.MemLabel.Location = new Point(12, 50);
            this.MemLabel.Name = "MemLabel";
            this.MemLabel.Size = new Size(138, 20);
            this.MemLabel.TabIndex = 2;
            this.MemLabel.Text = "显存每次降低(MHz):";
            // 
            // MemClock
            // 
            this.MemClock.Increment = 25;
            this.MemClock.Location = new Point(160, 48);
            this.MemClock.Maximum = 1000;
            this.MemClock.Name = "MemClock";
            this.MemClock.Size = new Size(74, 24);
            this.MemClock.TabIndex = 3;
            this.MemClock.Value = 100;
            // 
            // AutoCheckBox
            // 
            this.AutoCheckBox.AutoSize = true;
            this.AutoCheckBox.Location = new Point(16, 84);
            this.AutoCheckBox.Name = "AutoCheckBox";
            this.AutoCheckBox.Size = new Size(84, 24);
            this.AutoCheckBox.TabIndex = 4;
            this.AutoCheckBox.Text = "自动降频";
            this.AutoCheckBox.UseVisualStyleBackColor = true;
            // 
            // AutoLabel
            // 
            this.AutoLabel.AutoSize = true;
            this.AutoLabel.Location = new Point(104, 85);
            this.AutoLabel.Name = "AutoLabel";
            this.AutoLabel.Size = new Size(54, 20);
            this.AutoLabel.TabIndex = 5;
            this.AutoLabel.Text = "间隔(分):";
            // 
            // AutoUpDown
            // 
            this.AutoUpDown.Location = new Point(160, 83);
            this.AutoUpDown.Maximum = 1440;
            this.AutoUpDown.Minimum = 1;
            this.AutoUpDown.Name = "AutoUpDown";
            this.AutoUpDown.Size = new Size(74, 24);
            this.AutoUpDown.TabIndex = 6;
            this.AutoUpDown.Value = 30;
            // 
            // DefaultLabel
            // 
            this.DefaultLabel.AutoSize = true;
            this.DefaultLabel.Location = new Point(12, 120);
            this.DefaultLabel.Name = "DefaultLabel";
            this.DefaultLabel.Size = new Size(250, 20);
            this.DefaultLabel.TabIndex = 7;
            this.DefaultLabel.Text = "没有超频设置的矿机使用以下参数:";
            // 
            // ocControl
            // 
            this.ocControl.Location = new Point(12, 144);
            this.ocControl.Name = "ocControl";
            this.ocControl.TabIndex = 8;
            // The control starts collapsed; without a parent form its title button is hidden, so
            // its panel is shown here.
            this.ocControl.panel.Visible = true;
            // 
            // OkButton
            // 
            this.OkButton.DialogResult = DialogResult.OK;
            this.OkButton.Location = new Point(194, 240);
            this.OkButton.Margin = new Padding(4, 5, 4, 5);
            this.OkButton.Name = "OkButton";
            this.OkButton.Size = new Size(78, 38);
            this.OkButton.TabIndex = 9;
            this.OkButton.Text = "开始降频";
            this.OkButton.UseVisualStyleBackColor = true;
            // 
            // CancelButton1
            // 
            this.CancelButton1.DialogResult = DialogResult.Cancel;
            this.CancelButton1.Location = new Point(280, 240);
            this.CancelButton1.Margin = new Padding(4, 5, 4, 5);
            this.CancelButton1.Name = "CancelButton1";
            this.CancelButton1.Size = new Size(78, 38);
            this.CancelButton1.TabIndex = 10;
            this.CancelButton1.Text = "取消";
            this.CancelButton1.UseVisualStyleBackColor = true;
            // 
            // AmdSuperFrequencyDownForm
            // 
            this.AcceptButton = this.OkButton;
            this.AutoScaleDimensions = new SizeF(8F, 19F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.CancelButton1;
            this.ClientSize = new Size(374, 290);
            this.Controls.Add(this.CancelButton1);
            this.Controls.Add(this.OkButton);
            this.Controls.Add(this.ocControl);
            this.Controls.Add(this.DefaultLabel);
            this.Controls.Add(this.AutoUpDown);
            this.Controls.Add(this.AutoLabel);
            this.Controls.Add(this.AutoCheckBox);
            this.Controls.Add(this.MemClock);
            this.Controls.Add(this.MemLabel);
            this.Controls.Add(this.CoreClock);
            this.Controls.Add(this.CoreLabel);
            this.Font = new Font("Microsoft YaHei UI", 10F, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Margin = new Padding(3, 4, 3, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AmdSuperFrequencyDownForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "A卡智能降频";
            ((ISupportInitialize)this.CoreClock).EndInit();
            ((ISupportInitialize)this.MemClock).EndInit();
            ((ISupportInitialize)this.AutoUpDown).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
