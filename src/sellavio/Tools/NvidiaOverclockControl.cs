/*
 * A WinForms control that shows one GPU's clock, memory, power-limit and fan settings as a row in
 * SingleOverclockForm. Clicking the title button shows or hides a panel of four number fields.
 * Each edit is written as a string straight into the NvidiaOverClock object given to the
 * constructor. When the parent's AdjustTogether box is checked, an edit made on the control whose
 * TabIndex equals parent.crrControl is copied to every sibling in parent.NvidiaOverClockControls.
 * The parent's crrTabIndex remembers which field was last entered, so the same field gets focus
 * when another row is opened.
 */
using Bribevan;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace sellavio.Tools
{
    public class NvidiaOverclockControl : UserControl
    {
        private readonly string text;
        private readonly SingleOverclockForm parent;

        /// <summary>
        /// The title reads text, hash and temp, e.g. "GPU0 30.5M 60℃". It turns red when hash is
        /// below 1 or the text contains "Unknown Memory", and blue when oc is empty.
        /// </summary>
        public NvidiaOverclockControl(SingleOverclockForm form, string text, double hash, string temp, NvidiaOverClock oc)
        {
            if (oc == null)
            {
                throw new ArgumentNullException(nameof(oc));
            }

            InitializeComponent();
            this.parent = form;
            this.text = $"{text} {hash}M {temp}℃";
            Title.Text = "＞ " + this.text;
            if (hash < 1 || text.Contains("Unknown Memory"))
            {
                Title.ForeColor = System.Drawing.Color.Red;
            }
            else if (oc.IsEmpty())
            {
                Title.ForeColor = System.Drawing.Color.Blue;
            }
            this.OC = oc;
            // The fields are filled before the ValueChanged handlers are attached, so this first
            // load neither writes back to OC nor copies to other cards.
            SetValue(OC);
            this.TabIndex = OC.GpuID;
            this.Dock = DockStyle.Top;
            // With three GPUs and GpuID 1, the list holds the placeholder (Id -1), GPU0 and GPU2.
            // This needs form.NvidiaOverClockControls to be sized already.
            var nis = new System.Collections.Generic.List<NameId>
            {
                new NameId("请选择", -1)
            };
            for (int i = 0; i < form.NvidiaOverClockControls.Length; i++)
            {
                if (i != OC.GpuID)
                    nis.Add(new NameId($"GPU{i}", i));
            }
            ReadOther.DataSource = nis;
            Clock.ValueChanged += Clock_ValueChanged;
            Mem.ValueChanged += MemClock_ValueChanged;
            Plimit.ValueChanged += Plimit_ValueChanged;
            Fan.ValueChanged += Fan_ValueChanged;
        }

        public NvidiaOverClock OC { get; }

        /// <summary>
        /// NumericUpDown.Value throws if a value falls outside Minimum..Maximum, so stored values
        /// must fit the ranges set below (e.g. Clock -2000..2000, Plimit -1..280). Once the
        /// handlers are attached, each assignment also writes back to OC.
        /// </summary>
        public void SetValue(NvidiaOverClock oc)
        {
            Clock.Value = oc.CLOCK.ToInt32(-1);
            Plimit.Value = oc.PLIMIT.ToInt32(-1);
            Mem.Value = oc.MEM.ToInt32(-1);
            Fan.Value = oc.FAN.ToInt32(-1);
        }

        /// <summary>
        /// If a field with the remembered crrTabIndex exists, it gets focus and the method returns
        /// early so Clock.Focus does not take focus away.
        /// </summary>
        public void Switch()
        {
            panel.Visible = !panel.Visible;
            Title.Text = (panel.Visible ? "∨" : "＞") + " " + text;
            if (panel.Visible)
            {
                if (parent.crrTabIndex > 0)
                {
                    foreach (var control in panel.Controls)
                    {
                        if (control is NumericUpDown ud && ud.TabIndex == parent.crrTabIndex)
                        {
                            ud.Focus();
                            return;
                        }
                    }
                }
                Clock.Focus();
            }
        }

        private void GpuButton_Click(object sender, EventArgs e)
        {
            Switch();
        }

        /// <summary>
        /// Only exactly -1 clears the value, so other negative clock offsets are kept. Setting a
        /// sibling's Clock fires that sibling's handler, but its TabIndex differs from crrControl,
        /// so the copying does not cascade.
        /// </summary>
        private void Clock_ValueChanged(object sender, EventArgs e)
        {
            OC.CLOCK = (Clock.Value == -1) ? "" : Clock.Value.ToString();
            if (parent.crrControl == TabIndex && parent.AdjustTogether.Checked)
            {
                foreach (var item in parent.NvidiaOverClockControls)
                {
                    if (item != this)
                        item.Clock.Value = Clock.Value;
                }
            }
        }

        private void MemClock_ValueChanged(object sender, EventArgs e)
        {
            OC.MEM = (Mem.Value == -1) ? "" : Mem.Value.ToString();
            if (parent.crrControl == TabIndex && parent.AdjustTogether.Checked)
            {
                foreach (var item in parent.NvidiaOverClockControls)
                {
                    if (item != this)
                        item.Mem.Value = Mem.Value;
                }
            }
        }

        private void Plimit_ValueChanged(object sender, EventArgs e)
        {
            // Plimit's minimum is -1, so a value below 0 can only be -1, the "unset" marker.
            OC.PLIMIT = (Plimit.Value < 0) ? "" : Plimit.Value.ToString();
            if (parent.crrControl == TabIndex && parent.AdjustTogether.Checked)
            {
                foreach (var item in parent.NvidiaOverClockControls)
                {
                    if (item != this)
                        item.Plimit.Value = Plimit.Value;
                }
            }
        }

        private void Fan_ValueChanged(object sender, EventArgs e)
        {
            OC.FAN = (Fan.Value < 0) ? "" : Fan.Value.ToString();
            if (parent.crrControl == TabIndex && parent.AdjustTogether.Checked)
            {
                foreach (var item in parent.NvidiaOverClockControls)
                {
                    if (item != this)
                        item.Fan.Value = Fan.Value;
                }
            }
        }

        private void ReadOther_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // Going back to the placeholder lets the same card be picked again. SetValue fires
            // this control's handlers, so the copied values land in OC and may spread to other
            // cards.
            int i = ((NameId)ReadOther.SelectedItem).Id;
            if (i >= 0)
            {
                ReadOther.SelectedIndex = 0;
                this.SetValue(parent.NvidiaOverClockControls[i].OC);
            }
        }

        private void Value_Enter(object sender, EventArgs e)
        {
            if (sender is NumericUpDown nu)
            {
                // Selecting the text lets typing replace it, and the TabIndex is recorded for
                // Switch on other rows.
                nu.Select(0, 9);
                parent.crrTabIndex = nu.TabIndex;
            }
        }

        private void Value_KeyDown(object sender, KeyEventArgs e)
        {
            if (sender is NumericUpDown nu)
            {
                // W and S step by each field's Increment, and SuppressKeyPress keeps the letter
                // out of the text. Q clicks the next row's title, which toggles that row; on the
                // last row Q does nothing.
                if (e.KeyCode == Keys.W)
                {
                    nu.UpButton();
                    e.SuppressKeyPress = true;
                }
                else if (e.KeyCode == Keys.S)
                {
                    nu.DownButton();
                    e.SuppressKeyPress = true;
                }
                else if (e.KeyCode == Keys.Q)
                {
                    bool next = false;
                    foreach (var item in parent.NvidiaOverClockControls)
                    {
                        if (next)
                        {
                            item.Title.PerformClick();
                            break;
                        }
                        else if (item == this)
                            next = true;
                    }
                    e.SuppressKeyPress = true;
                }
            }
        }

        #region 自动生成的方法和成员

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// These fields are public so that sibling controls and the parent form can read and set
        /// them.
        /// </summary>
        public Button Title;
        public Label PlimitLabel;
        public Label CoreLabel;
        public Label MemLabel;
        public Label FanLabel;
        public NumericUpDown Plimit;
        public NumericUpDown Clock;
        public NumericUpDown Mem;
        public NumericUpDown Fan;
        public Panel panel;
        private ComboBox ReadOther;
        public Label ReadOtherLabel;

        private IContainer components;

        private void InitializeComponent()
        {
            this.panel = new System.Windows.Forms.Panel();
            this.ReadOther = new System.Windows.Forms.ComboBox();
            this.Fan = new System.Windows.Forms.NumericUpDown();
            this.FanLabel = new System.Windows.Forms.Label();
            this.Mem = new System.Windows.Forms.NumericUpDown();
            this.ReadOtherLabel = new System.Windows.Forms.Label();
            this.MemLabel = new System.Windows.Forms.Label();
            this.Plimit = new System.Windows.Forms.NumericUpDown();
            this.Clock = new System.Windows.Forms.NumericUpDown();
            this.CoreLabel = new System.Windows.Forms.Label();
            this.PlimitLabel = new System.Windows.Forms.Label();
            this.Title = new System.Windows.Forms.Button();
            this.panel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Fan)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.Mem)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.Plimit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.Clock)).BeginInit();
            this.SuspendLayout();
            // 
            // panel
            // 
            this.panel.Controls.Add(this.ReadOther);
            this.panel.Controls.Add(this.Fan);
            this.panel.Controls.Add(this.FanLabel);
            this.panel.Controls.Add(this.Mem);
            this.panel.Controls.Add(this.ReadOtherLabel);
            this.panel.Controls.Add(this.MemLabel);
            this.panel.Controls.Add(this.Plimit);
            this.panel.Controls.Add(this.Clock);
            this.panel.Controls.Add(this.CoreLabel);
            this.panel.Controls.Add(this.PlimitLabel);
            this.panel.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel.Location = new System.Drawing.Point(0, 30);
            this.panel.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.panel.Name = "panel";
            this.panel.Size = new System.Drawing.Size(488, 60);
            this.panel.TabIndex = 1;
            this.panel.Visible = false;
            // 
            // ReadOther
            // 
            this.ReadOther.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ReadOther.FormattingEnabled = true;
            this.ReadOther.Location = new System.Drawing.Point(413, 29);
            this.ReadOther.Name = "ReadOther";
            this.ReadOther.Size = new System.Drawing.Size(65, 27);
            this.ReadOther.TabIndex = 9;
            this.ReadOther.TabStop = false;
            this.ReadOther.SelectionChangeCommitted += new System.EventHandler(this.ReadOther_SelectionChangeCommitted);
            // 
            // Fan
            // 
            this.Fan.Increment = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.Fan.Location = new System.Drawing.Point(282, 32);
            this.Fan.Margin = new System.Windows.Forms.Padding(5, 8, 5, 8);
            this.Fan.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            -2147483648});
            this.Fan.Name = "Fan";
            this.Fan.Size = new System.Drawing.Size(56, 24);
            this.Fan.TabIndex = 7;
            this.Fan.Value = new decimal(new int[] {
            90,
            0,
            0,
            0});
            this.Fan.Enter += new System.EventHandler(this.Value_Enter);
            this.Fan.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Value_KeyDown);
            // 
            // FanLabel
            // 
            this.FanLabel.AutoSize = true;
            this.FanLabel.Location = new System.Drawing.Point(188, 34);
            this.FanLabel.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.FanLabel.Name = "FanLabel";
            this.FanLabel.Size = new System.Drawing.Size(90, 20);
            this.FanLabel.TabIndex = 5;
            this.FanLabel.Text = "风扇转速(%):";
            // 
            // Mem
            // 
            this.Mem.Increment = new decimal(new int[] {
            50,
            0,
            0,
            0});
            this.Mem.Location = new System.Drawing.Point(116, 32);
            this.Mem.Margin = new System.Windows.Forms.Padding(5, 8, 5, 8);
            this.Mem.Maximum = new decimal(new int[] {
            3000,
            0,
            0,
            0});
            this.Mem.Minimum = new decimal(new int[] {
            3000,
            0,
            0,
            -2147483648});
            this.Mem.Name = "Mem";
            this.Mem.Size = new System.Drawing.Size(68, 24);
            this.Mem.TabIndex = 3;
            this.Mem.Enter += new System.EventHandler(this.Value_Enter);
            this.Mem.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Value_KeyDown);
            // 
            // ReadOtherLabel
            // 
            this.ReadOtherLabel.AutoSize = true;
            this.ReadOtherLabel.Location = new System.Drawing.Point(390, 6);
            this.ReadOtherLabel.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.ReadOtherLabel.Name = "ReadOtherLabel";
            this.ReadOtherLabel.Size = new System.Drawing.Size(93, 20);
            this.ReadOtherLabel.TabIndex = 8;
            this.ReadOtherLabel.Text = "从其它卡复制";
            // 
            // MemLabel
            // 
            this.MemLabel.AutoSize = true;
            this.MemLabel.Location = new System.Drawing.Point(5, 34);
            this.MemLabel.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.MemLabel.Name = "MemLabel";
            this.MemLabel.Size = new System.Drawing.Size(110, 20);
            this.MemLabel.TabIndex = 1;
            this.MemLabel.Text = "显存频率(MHz):";
            // 
            // Plimit
            // 
            this.Plimit.Increment = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.Plimit.Location = new System.Drawing.Point(282, 2);
            this.Plimit.Margin = new System.Windows.Forms.Padding(5, 8, 5, 8);
            this.Plimit.Maximum = new decimal(new int[] {
            280,
            0,
            0,
            0});
            this.Plimit.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            -2147483648});
            this.Plimit.Name = "Plimit";
            this.Plimit.Size = new System.Drawing.Size(68, 24);
            this.Plimit.TabIndex = 6;
            this.Plimit.Value = new decimal(new int[] {
            80,
            0,
            0,
            0});
            this.Plimit.Enter += new System.EventHandler(this.Value_Enter);
            this.Plimit.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Value_KeyDown);
            // 
            // Clock
            // 
            this.Clock.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.Clock.Location = new System.Drawing.Point(116, 2);
            this.Clock.Margin = new System.Windows.Forms.Padding(5, 8, 5, 8);
            this.Clock.Maximum = new decimal(new int[] {
            2000,
            0,
            0,
            0});
            this.Clock.Minimum = new decimal(new int[] {
            2000,
            0,
            0,
            -2147483648});
            this.Clock.Name = "Clock";
            this.Clock.Size = new System.Drawing.Size(68, 24);
            this.Clock.TabIndex = 2;
            this.Clock.Enter += new System.EventHandler(this.Value_Enter);
            this.Clock.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Value_KeyDown);
            // 
            // CoreLabel
            // 
            this.CoreLabel.AutoSize = true;
            this.CoreLabel.Location = new System.Drawing.Point(5, 4);
            this.CoreLabel.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.CoreLabel.Name = "CoreLabel";
            this.CoreLabel.Size = new System.Drawing.Size(110, 20);
            this.CoreLabel.TabIndex = 0;
            this.CoreLabel.Text = "核心频率(MHz):";
            // 
            // PlimitLabel
            // 
            this.PlimitLabel.AutoSize = true;
            this.PlimitLabel.Location = new System.Drawing.Point(187, 4);
            this.PlimitLabel.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.PlimitLabel.Name = "PlimitLabel";
            this.PlimitLabel.Size = new System.Drawing.Size(92, 20);
            this.PlimitLabel.TabIndex = 4;
            this.PlimitLabel.Text = "功率限制(W):";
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
            // NvidiaOverclockControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoSize = true;
            this.Controls.Add(this.panel);
            this.Controls.Add(this.Title);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("Microsoft YaHei UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MinimumSize = new System.Drawing.Size(488, 30);
            this.Name = "NvidiaOverclockControl";
            this.Size = new System.Drawing.Size(488, 90);
            this.panel.ResumeLayout(false);
            this.panel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Fan)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Mem)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Plimit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Clock)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
