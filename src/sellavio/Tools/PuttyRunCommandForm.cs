using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace sellavio.Tools
{
    /// <summary>
    /// Input-only dialog for running one command on the selected rigs. The caller reads textBox1
    /// (the command), ShowPuttyWindowCheckBox (run in a PuTTY window instead of a hidden SSH
    /// session whose output is logged) and MultiThreadCheckBox (all rigs at once) after OK.
    /// </summary>
    public class PuttyRunCommandForm : Form
    {
        private IContainer components = null;
        private Label CommandLabel;
        public TextBox textBox1;
        public CheckBox ShowPuttyWindowCheckBox;
        public CheckBox MultiThreadCheckBox;
        private Button OkButton;
        private Button CancelButton1;

        public PuttyRunCommandForm()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Enter and Esc close the dialog through AcceptButton and CancelButton, and the buttons'
        /// DialogResult values end ShowDialog with no click handlers. The multi-thread box starts
        /// checked and the PuTTY-window box unchecked.
        /// </summary>
        private void InitializeComponent()
        {
            this.CommandLabel = new Label();
            this.textBox1 = new TextBox();
            this.ShowPuttyWindowCheckBox = new CheckBox();
            this.MultiThreadCheckBox = new CheckBox();
            this.OkButton = new Button();
            this.CancelButton1 = new Button();
            this.SuspendLayout();
            // 
            // CommandLabel
            // 
            this.CommandLabel.AutoSize = true;
            this.CommandLabel.Location = new Point(12, 12);
            this.CommandLabel.Name = "CommandLabel";
            this.CommandLabel.Size = new Size(135, 20);
            this.CommandLabel.TabIndex = 0;
            this.CommandLabel.Text = "要在矿机上运行的命令:";
            // 
            // textBox1
            // 
            this.textBox1.Location = new Point(16, 38);
            this.textBox1.Margin = new Padding(3, 4, 3, 4);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new Size(400, 24);
            this.textBox1.TabIndex = 1;
            // 
            // ShowPuttyWindowCheckBox
            // 
            this.ShowPuttyWindowCheckBox.AutoSize = true;
            this.ShowPuttyWindowCheckBox.Location = new Point(16, 74);
            this.ShowPuttyWindowCheckBox.Name = "ShowPuttyWindowCheckBox";
            this.ShowPuttyWindowCheckBox.Size = new Size(230, 24);
            this.ShowPuttyWindowCheckBox.TabIndex = 2;
            this.ShowPuttyWindowCheckBox.Text = "显示PuTTY窗口(不记录运行结果)";
            this.ShowPuttyWindowCheckBox.UseVisualStyleBackColor = true;
            // 
            // MultiThreadCheckBox
            // 
            this.MultiThreadCheckBox.AutoSize = true;
            this.MultiThreadCheckBox.Checked = true;
            this.MultiThreadCheckBox.CheckState = CheckState.Checked;
            this.MultiThreadCheckBox.Location = new Point(16, 104);
            this.MultiThreadCheckBox.Name = "MultiThreadCheckBox";
            this.MultiThreadCheckBox.Size = new Size(200, 24);
            this.MultiThreadCheckBox.TabIndex = 3;
            this.MultiThreadCheckBox.Text = "多线程(所有矿机同时运行)";
            this.MultiThreadCheckBox.UseVisualStyleBackColor = true;
            // 
            // OkButton
            // 
            this.OkButton.DialogResult = DialogResult.OK;
            this.OkButton.Location = new Point(252, 140);
            this.OkButton.Margin = new Padding(4, 5, 4, 5);
            this.OkButton.Name = "OkButton";
            this.OkButton.Size = new Size(78, 38);
            this.OkButton.TabIndex = 4;
            this.OkButton.Text = "运行";
            this.OkButton.UseVisualStyleBackColor = true;
            // 
            // CancelButton1
            // 
            this.CancelButton1.DialogResult = DialogResult.Cancel;
            this.CancelButton1.Location = new Point(338, 140);
            this.CancelButton1.Margin = new Padding(4, 5, 4, 5);
            this.CancelButton1.Name = "CancelButton1";
            this.CancelButton1.Size = new Size(78, 38);
            this.CancelButton1.TabIndex = 5;
            this.CancelButton1.Text = "取消";
            this.CancelButton1.UseVisualStyleBackColor = true;
            // 
            // PuttyRunCommandForm
            // 
            this.AcceptButton = this.OkButton;
            this.AutoScaleDimensions = new SizeF(8F, 19F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.CancelButton1;
            this.ClientSize = new Size(432, 190);
            this.Controls.Add(this.CancelButton1);
            this.Controls.Add(this.OkButton);
            this.Controls.Add(this.MultiThreadCheckBox);
            this.Controls.Add(this.ShowPuttyWindowCheckBox);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.CommandLabel);
            this.Font = new Font("Microsoft YaHei UI", 10F, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Margin = new Padding(3, 4, 3, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PuttyRunCommandForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "运行命令";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
