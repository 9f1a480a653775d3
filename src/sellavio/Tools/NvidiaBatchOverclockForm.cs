/*
 * Collects batch overclock settings for the caller, which reads the public number boxes and the
 * OneHigh check box after the OK or Cancel button closes it. Clock ranges ±2000 in steps of 10,
 * Mem ±3000 in steps of 50, Plimit −1 to 280, and Fan −1 to 100.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace sellavio.Tools
{
    public class NvidiaBatchOverclockForm : Form
    {
        private IContainer components = null;
        public Label FanLabel;
        public Label MemLabel;
        public Label CoreLabel;
        public Label PlimitLabel;
        private Button Button1;
        private Button Button2;
        public CheckBox OneHigh;
        public NumericUpDown Fan;
        public NumericUpDown Mem;
        public NumericUpDown Plimit;
        public NumericUpDown Clock;

        public NvidiaBatchOverclockForm()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.Fan = new NumericUpDown();
            this.FanLabel = new Label();
            this.Mem = new NumericUpDown();
            this.MemLabel = new Label();
            this.Plimit = new NumericUpDown();
            this.Clock = new NumericUpDown();
            this.CoreLabel = new Label();
            this.PlimitLabel = new Label();
            this.Button1 = new Button();
            this.Button2 = new Button();
            this.OneHigh = new CheckBox();
            ((ISupportInitialize)this.Fan).BeginInit();
            ((ISupportInitialize)this.Mem).BeginInit();
            ((ISupportInitialize)this.Plimit).BeginInit();
            ((ISupportInitialize)this.Clock).BeginInit();
            this.SuspendLayout();
            // 
            // Fan
            // 
            this.Fan.Increment = 5;
            this.Fan.Location = new Point(140, 122);
            this.Fan.Margin = new Padding(7, 12, 7, 12);
            this.Fan.Minimum = -1;
            this.Fan.Name = "Fan";
            this.Fan.Size = new Size(74, 24);
            this.Fan.TabIndex = 15;
            this.Fan.Value = 80;
            // 
            // FanLabel
            // 
            this.FanLabel.AutoSize = true;
            this.FanLabel.Location = new Point(36, 124);
            this.FanLabel.Margin = new Padding(7, 0, 7, 0);
            this.FanLabel.Name = "FanLabel";
            this.FanLabel.Size = new Size(90, 20);
            this.FanLabel.TabIndex = 14;
            this.FanLabel.Text = "风扇转速(%):";
            // 
            // Mem
            // 
            this.Mem.Increment = 50;
            this.Mem.Location = new Point(140, 54);
            this.Mem.Margin = new Padding(7, 12, 7, 12);
            this.Mem.Maximum = 3000;
            this.Mem.Minimum = -3000;
            this.Mem.Name = "Mem";
            this.Mem.Size = new Size(90, 24);
            this.Mem.TabIndex = 11;
            // 
            // MemLabel
            // 
            this.MemLabel.AutoSize = true;
            this.MemLabel.Location = new Point(16, 56);
            this.MemLabel.Margin = new Padding(7, 0, 7, 0);
            this.MemLabel.Name = "MemLabel";
            this.MemLabel.Size = new Size(110, 20);
            this.MemLabel.TabIndex = 10;
            this.MemLabel.Text = "显存频率(MHz):";
            // 
            // Plimit
            // 
            this.Plimit.Increment = 5;
            this.Plimit.Location = new Point(140, 88);
            this.Plimit.Margin = new Padding(7, 12, 7, 12);
            this.Plimit.Maximum = 280;
            this.Plimit.Minimum = -1;
            this.Plimit.Name = "Plimit";
            this.Plimit.Size = new Size(90, 24);
            this.Plimit.TabIndex = 13;
            this.Plimit.Value = 80;
            // 
            // Clock
            // 
            this.Clock.Increment = 10;
            this.Clock.Location = new Point(140, 20);
            this.Clock.Margin = new Padding(7, 12, 7, 12);
            this.Clock.Maximum = 2000;
            this.Clock.Minimum = -2000;
            this.Clock.Name = "Clock";
            this.Clock.Size = new Size(90, 24);
            this.Clock.TabIndex = 9;
            // 
            // CoreLabel
            // 
            this.CoreLabel.AutoSize = true;
            this.CoreLabel.Location = new Point(16, 22);
            this.CoreLabel.Margin = new Padding(7, 0, 7, 0);
            this.CoreLabel.Name = "CoreLabel";
            this.CoreLabel.Size = new Size(110, 20);
            this.CoreLabel.TabIndex = 8;
            this.CoreLabel.Text = "核心频率(MHz):";
            // 
            // PlimitLabel
            // 
            this.PlimitLabel.AutoSize = true;
            this.PlimitLabel.Location = new Point(33, 90);
            this.PlimitLabel.Margin = new Padding(7, 0, 7, 0);
            this.PlimitLabel.Name = "PlimitLabel";
            this.PlimitLabel.Size = new Size(92, 20);
            this.PlimitLabel.TabIndex = 12;
            this.PlimitLabel.Text = "功率限制(W):";
            // 
            // Button1
            // 
            this.Button1.DialogResult = DialogResult.Cancel;
            this.Button1.Location = new Point(152, 187);
            this.Button1.Margin = new Padding(4, 5, 4, 5);
            this.Button1.Name = "Button1";
            this.Button1.Size = new Size(78, 38);
            this.Button1.TabIndex = 16;
            this.Button1.Text = "取消";
            this.Button1.UseVisualStyleBackColor = true;
            // 
            // Button2
            // 
            this.Button2.DialogResult = DialogResult.OK;
            this.Button2.Location = new Point(66, 187);
            this.Button2.Margin = new Padding(4, 5, 4, 5);
            this.Button2.Name = "Button2";
            this.Button2.Size = new Size(78, 38);
            this.Button2.TabIndex = 17;
            this.Button2.Text = "开始超频";
            this.Button2.UseVisualStyleBackColor = true;
            // 
            // OneHigh
            // 
            this.OneHigh.AutoSize = true;
            this.OneHigh.Location = new Point(26, 155);
            this.OneHigh.Name = "OneHigh";
            this.OneHigh.Size = new Size(192, 24);
            this.OneHigh.TabIndex = 18;
            this.OneHigh.Text = "只设置数值高于(用于降频)";
            this.OneHigh.UseVisualStyleBackColor = true;
            // 
            // NvidiaBatchOverclockForm
            // 
            this.AutoScaleDimensions = new SizeF(8F, 19F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.Button1;
            this.ClientSize = new Size(244, 236);
            this.Controls.Add(this.OneHigh);
            this.Controls.Add(this.Button1);
            this.Controls.Add(this.Button2);
            this.Controls.Add(this.Fan);
            this.Controls.Add(this.FanLabel);
            this.Controls.Add(this.Mem);
            this.Controls.Add(this.MemLabel);
            this.Controls.Add(this.Plimit);
            this.Controls.Add(this.Clock);
            this.Controls.Add(this.CoreLabel);
            this.Controls.Add(this.PlimitLabel);
            this.Font = new Font("Microsoft YaHei UI", 10F, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Margin = new Padding(3, 4, 3, 4);
            this.Name = "NvidiaBatchOverclockForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "N卡批量超频";
            ((ISupportInitialize)this.Fan).EndInit();
            ((ISupportInitialize)this.Mem).EndInit();
            ((ISupportInitialize)this.Plimit).EndInit();
            ((ISupportInitialize)this.Clock).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
