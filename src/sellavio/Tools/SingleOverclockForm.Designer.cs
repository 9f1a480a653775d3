namespace sellavio.Tools
{
    partial class SingleOverclockForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.AdjustTogether = new System.Windows.Forms.CheckBox();
            this.ButtonPanel = new System.Windows.Forms.Panel();
            this.RebootCheckBox = new System.Windows.Forms.CheckBox();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.ReLoadButton = new System.Windows.Forms.Button();
            this.GpuPanel = new System.Windows.Forms.Panel();
            this.TopPanel = new System.Windows.Forms.Panel();
            this.OverClocksComboBox = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.ButtonPanel.SuspendLayout();
            this.TopPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // AdjustTogether
            // 
            this.AdjustTogether.AutoSize = true;
            this.AdjustTogether.Location = new System.Drawing.Point(12, 6);
            this.AdjustTogether.Name = "AdjustTogether";
            this.AdjustTogether.Size = new System.Drawing.Size(85, 24);
            this.AdjustTogether.TabIndex = 0;
            this.AdjustTogether.Text = "GPU联调";
            this.AdjustTogether.UseVisualStyleBackColor = true;
            this.AdjustTogether.CheckedChanged += new System.EventHandler(this.AdjustTogether_CheckedChanged);
            // 
            // ButtonPanel
            // 
            this.ButtonPanel.Controls.Add(this.RebootCheckBox);
            this.ButtonPanel.Controls.Add(this.button1);
            this.ButtonPanel.Controls.Add(this.button2);
            this.ButtonPanel.Controls.Add(this.ReLoadButton);
            this.ButtonPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.ButtonPanel.Location = new System.Drawing.Point(0, 39);
            this.ButtonPanel.Name = "ButtonPanel";
            this.ButtonPanel.Size = new System.Drawing.Size(483, 50);
            this.ButtonPanel.TabIndex = 2;
            // 
            // RebootCheckBox
            // 
            this.RebootCheckBox.AutoSize = true;
            this.RebootCheckBox.Location = new System.Drawing.Point(219, 14);
            this.RebootCheckBox.Name = "RebootCheckBox";
            this.RebootCheckBox.Size = new System.Drawing.Size(84, 24);
            this.RebootCheckBox.TabIndex = 3;
            this.RebootCheckBox.Text = "重启矿机";
            this.RebootCheckBox.UseVisualStyleBackColor = true;
            // 
            // button1
            // 
            this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button1.Location = new System.Drawing.Point(393, 6);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(78, 38);
            this.button1.TabIndex = 1;
            this.button1.Text = "取消";
            this.button1.UseVisualStyleBackColor = true;
            // 
            // button2
            // 
            this.button2.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button2.Location = new System.Drawing.Point(309, 6);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(78, 38);
            this.button2.TabIndex = 0;
            this.button2.Text = "开始超频";
            this.button2.UseVisualStyleBackColor = true;
            // 
            // ReLoadButton
            // 
            this.ReLoadButton.Location = new System.Drawing.Point(12, 6);
            this.ReLoadButton.Name = "ReLoadButton";
            this.ReLoadButton.Size = new System.Drawing.Size(78, 38);
            this.ReLoadButton.TabIndex = 2;
            this.ReLoadButton.Text = "重新读取";
            this.ReLoadButton.UseVisualStyleBackColor = true;
            this.ReLoadButton.Click += new System.EventHandler(this.ReLoadButton_Click);
            // 
            // GpuPanel
            // 
            this.GpuPanel.AutoSize = true;
            this.GpuPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.GpuPanel.Location = new System.Drawing.Point(0, 37);
            this.GpuPanel.Name = "GpuPanel";
            this.GpuPanel.Padding = new System.Windows.Forms.Padding(0, 1, 0, 1);
            this.GpuPanel.Size = new System.Drawing.Size(483, 2);
            this.GpuPanel.TabIndex = 1;
            // 
            // TopPanel
            // 
            this.TopPanel.Controls.Add(this.OverClocksComboBox);
            this.TopPanel.Controls.Add(this.label2);
            this.TopPanel.Controls.Add(this.AdjustTogether);
            this.TopPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.TopPanel.Location = new System.Drawing.Point(0, 0);
            this.TopPanel.Name = "TopPanel";
            this.TopPanel.Size = new System.Drawing.Size(483, 37);
            this.TopPanel.TabIndex = 0;
            // 
            // OverClocksComboBox
            // 
            this.OverClocksComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.OverClocksComboBox.FormattingEnabled = true;
            this.OverClocksComboBox.Location = new System.Drawing.Point(331, 5);
            this.OverClocksComboBox.Name = "OverClocksComboBox";
            this.OverClocksComboBox.Size = new System.Drawing.Size(140, 27);
            this.OverClocksComboBox.TabIndex = 2;
            this.OverClocksComboBox.TabStop = false;
            this.OverClocksComboBox.SelectionChangeCommitted += new System.EventHandler(this.OverClocksComboBox_SelectionChangeCommitted);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(259, 8);
            this.label2.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(68, 20);
            this.label2.TabIndex = 1;
            this.label2.Text = "套用模板:";
            // 
            // SingleOverclockForm
            // 
            this.AcceptButton = this.button2;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 19F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button1;
            this.ClientSize = new System.Drawing.Size(483, 89);
            this.ControlBox = false;
            this.Controls.Add(this.ButtonPanel);
            this.Controls.Add(this.GpuPanel);
            this.Controls.Add(this.TopPanel);
            this.Font = new System.Drawing.Font("Microsoft YaHei UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(489, 39);
            this.Name = "SingleOverclockForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "单机超频";
            this.Shown += new System.EventHandler(this.ReLoadButton_Click);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SingleOverclockForm_KeyDown);
            this.ButtonPanel.ResumeLayout(false);
            this.ButtonPanel.PerformLayout();
            this.TopPanel.ResumeLayout(false);
            this.TopPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        protected internal System.Windows.Forms.CheckBox AdjustTogether;
        private System.Windows.Forms.Panel ButtonPanel;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Button ReLoadButton;
        private System.Windows.Forms.Panel GpuPanel;
        private System.Windows.Forms.Panel TopPanel;
        private System.Windows.Forms.ComboBox OverClocksComboBox;
        private System.Windows.Forms.Label label2;
        protected internal System.Windows.Forms.CheckBox RebootCheckBox;
    }
}
