namespace sellavio.Tools
{
	partial class AmdOverclockControl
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

		private void InitializeComponent()
		{
			this.panel = new System.Windows.Forms.Panel();
			this.ReadOther = new System.Windows.Forms.ComboBox();
			this.Fan = new System.Windows.Forms.NumericUpDown();
			this.FanLabel = new System.Windows.Forms.Label();
			this.MemClock = new System.Windows.Forms.NumericUpDown();
			this.MemVddc = new System.Windows.Forms.NumericUpDown();
			this.MemState = new System.Windows.Forms.NumericUpDown();
			this.ReadOtherLabel = new System.Windows.Forms.Label();
			this.MemLabel = new System.Windows.Forms.Label();
			this.CoreState = new System.Windows.Forms.NumericUpDown();
			this.CoreVddc = new System.Windows.Forms.NumericUpDown();
			this.CoreClock = new System.Windows.Forms.NumericUpDown();
			this.CoreLabel = new System.Windows.Forms.Label();
			this.StateLabel = new System.Windows.Forms.Label();
			this.VddcLabel = new System.Windows.Forms.Label();
			this.ClockLabel = new System.Windows.Forms.Label();
			this.Title = new System.Windows.Forms.Button();
			this.panel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.Fan)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.MemClock)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.MemVddc)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.MemState)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.CoreState)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.CoreVddc)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.CoreClock)).BeginInit();
			this.SuspendLayout();
			// 
			// panel
			// 
			this.panel.Controls.Add(this.ReadOther);
			this.panel.Controls.Add(this.Fan);
			this.panel.Controls.Add(this.FanLabel);
			this.panel.Controls.Add(this.MemClock);
			this.panel.Controls.Add(this.MemVddc);
			this.panel.Controls.Add(this.MemState);
			this.panel.Controls.Add(this.ReadOtherLabel);
			this.panel.Controls.Add(this.MemLabel);
			this.panel.Controls.Add(this.CoreState);
			this.panel.Controls.Add(this.CoreVddc);
			this.panel.Controls.Add(this.CoreClock);
			this.panel.Controls.Add(this.CoreLabel);
			this.panel.Controls.Add(this.StateLabel);
			this.panel.Controls.Add(this.VddcLabel);
			this.panel.Controls.Add(this.ClockLabel);
			this.panel.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel.Location = new System.Drawing.Point(0, 30);
			this.panel.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.panel.Name = "panel";
			this.panel.Size = new System.Drawing.Size(488, 84);
			this.panel.TabIndex = 1;
			this.panel.Visible = false;
			// 
			// ReadOther
			// 
			this.ReadOther.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.ReadOther.FormattingEnabled = true;
			this.ReadOther.Location = new System.Drawing.Point(411, 26);
			this.ReadOther.Name = "ReadOther";
			this.ReadOther.Size = new System.Drawing.Size(65, 27);
			this.ReadOther.TabIndex = 14;
			this.ReadOther.TabStop = false;
			this.ReadOther.SelectionChangeCommitted += new System.EventHandler(this.ReadOther_SelectionChangeCommitted);
			// 
			// Fan
			// 
			this.Fan.Increment = new decimal(new int[] { 5, 0, 0, 0 });
			this.Fan.Location = new System.Drawing.Point(266, 27);
			this.Fan.Margin = new System.Windows.Forms.Padding(5, 8, 5, 8);
			this.Fan.Minimum = new decimal(new int[] { 1, 0, 0, -2147483648 });
			this.Fan.Name = "Fan";
			this.Fan.Size = new System.Drawing.Size(56, 24);
			this.Fan.TabIndex = 12;
			this.Fan.Value = new decimal(new int[] { 90, 0, 0, 0 });
			this.Fan.Enter += new System.EventHandler(this.Value_Enter);
			this.Fan.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Value_KeyDown);
			// 
			// FanLabel
			// 
			this.FanLabel.AutoSize = true;
			this.FanLabel.Location = new System.Drawing.Point(262, 4);
			this.FanLabel.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
			this.FanLabel.Name = "FanLabel";
			this.FanLabel.Size = new System.Drawing.Size(90, 20);
			this.FanLabel.TabIndex = 3;
			this.FanLabel.Text = "风扇转速(%):";
			// 
			// MemClock
			// 
			this.MemClock.Increment = new decimal(new int[] { 25, 0, 0, 0 });
			this.MemClock.Location = new System.Drawing.Point(53, 57);
			this.MemClock.Margin = new System.Windows.Forms.Padding(5, 8, 5, 8);
			this.MemClock.Maximum = new decimal(new int[] { 2500, 0, 0, 0 });
			this.MemClock.Minimum = new decimal(new int[] { 1, 0, 0, -2147483648 });
			this.MemClock.Name = "MemClock";
			this.MemClock.Size = new System.Drawing.Size(68, 24);
			this.MemClock.TabIndex = 7;
			this.MemClock.Value = new decimal(new int[] { 2000, 0, 0, 0 });
			this.MemClock.Enter += new System.EventHandler(this.Value_Enter);
			this.MemClock.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Value_KeyDown);
			// 
			// MemVddc
			// 
			this.MemVddc.Increment = new decimal(new int[] { 25, 0, 0, 0 });
			this.MemVddc.Location = new System.Drawing.Point(131, 57);
			this.MemVddc.Margin = new System.Windows.Forms.Padding(5, 8, 5, 8);
			this.MemVddc.Maximum = new decimal(new int[] { 1400, 0, 0, 0 });
			this.MemVddc.Minimum = new decimal(new int[] { 1, 0, 0, -2147483648 });
			this.MemVddc.Name = "MemVddc";
			this.MemVddc.Size = new System.Drawing.Size(68, 24);
			this.MemVddc.TabIndex = 9;
			this.MemVddc.Value = new decimal(new int[] { 900, 0, 0, 0 });
			this.MemVddc.Enter += new System.EventHandler(this.Value_Enter);
			this.MemVddc.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Value_KeyDown);
			// 
			// MemState
			// 
			this.MemState.Location = new System.Drawing.Point(209, 57);
			this.MemState.Margin = new System.Windows.Forms.Padding(5, 8, 5, 8);
			this.MemState.Maximum = new decimal(new int[] { 3, 0, 0, 0 });
			this.MemState.Minimum = new decimal(new int[] { 1, 0, 0, -2147483648 });
			this.MemState.Name = "MemState";
			this.MemState.Size = new System.Drawing.Size(43, 24);
			this.MemState.TabIndex = 11;
			this.MemState.Value = new decimal(new int[] { 1, 0, 0, 0 });
			this.MemState.Enter += new System.EventHandler(this.Value_Enter);
			this.MemState.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Value_KeyDown);
			// 
			// ReadOtherLabel
			// 
			this.ReadOtherLabel.AutoSize = true;
			this.ReadOtherLabel.Location = new System.Drawing.Point(390, 3);
			this.ReadOtherLabel.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
			this.ReadOtherLabel.Name = "ReadOtherLabel";
			this.ReadOtherLabel.Size = new System.Drawing.Size(93, 20);
			this.ReadOtherLabel.TabIndex = 13;
			this.ReadOtherLabel.Text = "从其它卡复制";
			// 
			// MemLabel
			// 
			this.MemLabel.AutoSize = true;
			this.MemLabel.Location = new System.Drawing.Point(5, 59);
			this.MemLabel.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
			this.MemLabel.Name = "MemLabel";
			this.MemLabel.Size = new System.Drawing.Size(40, 20);
			this.MemLabel.TabIndex = 5;
			this.MemLabel.Text = "显存:";
			// 
			// CoreState
			// 
			this.CoreState.Location = new System.Drawing.Point(209, 27);
			this.CoreState.Margin = new System.Windows.Forms.Padding(5, 8, 5, 8);
			this.CoreState.Maximum = new decimal(new int[] { 7, 0, 0, 0 });
			this.CoreState.Minimum = new decimal(new int[] { 1, 0, 0, -2147483648 });
			this.CoreState.Name = "CoreState";
			this.CoreState.Size = new System.Drawing.Size(43, 24);
			this.CoreState.TabIndex = 10;
			this.CoreState.Value = new decimal(new int[] { 7, 0, 0, 0 });
			this.CoreState.Enter += new System.EventHandler(this.Value_Enter);
			this.CoreState.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Value_KeyDown);
			// 
			// CoreVddc
			// 
			this.CoreVddc.Increment = new decimal(new int[] { 25, 0, 0, 0 });
			this.CoreVddc.Location = new System.Drawing.Point(131, 27);
			this.CoreVddc.Margin = new System.Windows.Forms.Padding(5, 8, 5, 8);
			this.CoreVddc.Maximum = new decimal(new int[] { 1500, 0, 0, 0 });
			this.CoreVddc.Minimum = new decimal(new int[] { 1, 0, 0, -2147483648 });
			this.CoreVddc.Name = "CoreVddc";
			this.CoreVddc.Size = new System.Drawing.Size(68, 24);
			this.CoreVddc.TabIndex = 8;
			this.CoreVddc.Value = new decimal(new int[] { 850, 0, 0, 0 });
			this.CoreVddc.Enter += new System.EventHandler(this.Value_Enter);
			this.CoreVddc.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Value_KeyDown);
			// 
			// CoreClock
			// 
			this.CoreClock.Increment = new decimal(new int[] { 25, 0, 0, 0 });
			this.CoreClock.Location = new System.Drawing.Point(53, 27);
			this.CoreClock.Margin = new System.Windows.Forms.Padding(5, 8, 5, 8);
			this.CoreClock.Maximum = new decimal(new int[] { 2000, 0, 0, 0 });
			this.CoreClock.Minimum = new decimal(new int[] { 1, 0, 0, -2147483648 });
			this.CoreClock.Name = "CoreClock";
			this.CoreClock.Size = new System.Drawing.Size(68, 24);
			this.CoreClock.TabIndex = 6;
			this.CoreClock.Value = new decimal(new int[] { 1100, 0, 0, 0 });
			this.CoreClock.Enter += new System.EventHandler(this.Value_Enter);
			this.CoreClock.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Value_KeyDown);
			// 
			// CoreLabel
			// 
			this.CoreLabel.AutoSize = true;
			this.CoreLabel.Location = new System.Drawing.Point(5, 29);
			this.CoreLabel.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
			this.CoreLabel.Name = "CoreLabel";
			this.CoreLabel.Size = new System.Drawing.Size(40, 20);
			this.CoreLabel.TabIndex = 4;
			this.CoreLabel.Text = "核心:";
			// 
			// StateLabel
			// 
			this.StateLabel.AutoSize = true;
			this.StateLabel.Location = new System.Drawing.Point(205, 4);
			this.StateLabel.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
			this.StateLabel.Name = "StateLabel";
			this.StateLabel.Size = new System.Drawing.Size(37, 20);
			this.StateLabel.TabIndex = 2;
			this.StateLabel.Text = "状态";
			// 
			// VddcLabel
			// 
			this.VddcLabel.AutoSize = true;
			this.VddcLabel.Location = new System.Drawing.Point(127, 4);
			this.VddcLabel.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
			this.VddcLabel.Name = "VddcLabel";
			this.VddcLabel.Size = new System.Drawing.Size(63, 20);
			this.VddcLabel.TabIndex = 1;
			this.VddcLabel.Text = "电压(uv)";
			// 
			// ClockLabel
			// 
			this.ClockLabel.AutoSize = true;
			this.ClockLabel.Location = new System.Drawing.Point(49, 4);
			this.ClockLabel.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
			this.ClockLabel.Name = "ClockLabel";
			this.ClockLabel.Size = new System.Drawing.Size(79, 20);
			this.ClockLabel.TabIndex = 0;
			this.ClockLabel.Text = "频率(MHz)";
			// 
			// Title
			// 
			this.Title.Dock = System.Windows.Forms.DockStyle.Top;
			this.Title.Location = new System.Drawing.Point(0, 0);
			this.Title.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.Title.MinimumSize = new System.Drawing.Size(488, 30);
			this.Title.Name = "Title";
			this.Title.Size = new System.Drawing.Size(488, 30);
			this.Title.TabIndex = 0;
			this.Title.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.Title.UseVisualStyleBackColor = true;
			this.Title.Click += new System.EventHandler(this.GpuButton_Click);
			// 
			// AmdOverclockControl
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.AutoSize = true;
			this.Controls.Add(this.panel);
			this.Controls.Add(this.Title);
			this.DoubleBuffered = true;
			this.Font = new System.Drawing.Font("Microsoft YaHei UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
			this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.MinimumSize = new System.Drawing.Size(350, 30);
			this.Name = "AmdOverclockControl";
			this.Size = new System.Drawing.Size(488, 114);
			this.panel.ResumeLayout(false);
			this.panel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.Fan)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.MemClock)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.MemVddc)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.MemState)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.CoreState)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.CoreVddc)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.CoreClock)).EndInit();
			this.ResumeLayout(false);
		}

		public System.Windows.Forms.Button Title;
		public System.Windows.Forms.NumericUpDown CoreState;
		public System.Windows.Forms.NumericUpDown CoreVddc;
		public System.Windows.Forms.NumericUpDown CoreClock;
		public System.Windows.Forms.NumericUpDown MemClock;
		public System.Windows.Forms.NumericUpDown MemVddc;
		public System.Windows.Forms.NumericUpDown MemState;
		public System.Windows.Forms.NumericUpDown Fan;
		public System.Windows.Forms.Panel panel;
		private System.Windows.Forms.ComboBox ReadOther;
		private System.Windows.Forms.Label StateLabel;
		private System.Windows.Forms.Label VddcLabel;
		private System.Windows.Forms.Label ClockLabel;
		private System.Windows.Forms.Label CoreLabel;
		private System.Windows.Forms.Label MemLabel;
		private System.Windows.Forms.Label FanLabel;
		private System.Windows.Forms.Label ReadOtherLabel;
	}
}
