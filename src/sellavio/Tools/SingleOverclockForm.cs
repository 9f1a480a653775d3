/*
 * Shows one miner's GPUs as a stack of per-card AMD or Nvidia overclock editors and lets the user
 * apply templates to them before confirming. ReLoadButton_Click runs on Shown and on reload: it
 * disposes the old editors, waits for fresh GPU and overclock data from the sellavio client, then
 * builds one editor per GPU on the UI thread. crrControl holds the index of the editor whose title
 * was clicked last. Title_Click, the template combo and AdjustTogether all act on that index.
 * After any layout change the form height is recomputed from its three docked panels.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using Bribevan;

namespace sellavio.Tools
{
    public partial class SingleOverclockForm : Form
    {
        public SingleOverclockForm()
        {
            InitializeComponent();
            var list = new List<OverClock>();
            // Template ids decide how the combo handler reacts: 0 entries (the prompt and the
            // dashed separator) do nothing, -2 reloads the list from the server, and -1 and -3
            // entries are passed to the current GPU editor's SetValue.
            DefaultOverClocks = new OverClock[]
                {
                    new("请选择", 0),
                    new("使用硬件超频", -1),
                    new("A卡 1075,1875", -3) { CORE_CLOCK = "1075", CORE_VDDC = "900", CORE_STATE = "7", MEM_CLOCK = "1875", MEM_VDDC = "925", MEM_STATE = "1", FAN = "90" },
                    new("A卡 1125,2000", -3) { CORE_CLOCK = "1125", CORE_VDDC = "900", CORE_STATE = "7", MEM_CLOCK = "2000", MEM_VDDC = "900", MEM_STATE = "1", FAN = "85" },
                    new("A卡 1125,2050", -3) { CORE_CLOCK = "1125", CORE_VDDC = "900", CORE_STATE = "7", MEM_CLOCK = "2050", MEM_VDDC = "900", MEM_STATE = "1", FAN = "80" },
                    new("5600XT 1100,925", -3) { CORE_CLOCK = "1100", CORE_VDDC = "750", CORE_STATE = "-1", MEM_CLOCK = "925", MEM_VDDC = "775", MEM_STATE = "-1", FAN = "80" },
                    new("5700XT 1360,900", -3) { CORE_CLOCK = "1360", CORE_VDDC = "750", CORE_STATE = "-1", MEM_CLOCK = "900", MEM_VDDC = "775", MEM_STATE = "-1", FAN = "80" },
                    new("---------------", 0),
                    new("1660s 100,2000,80", -3) { Nv_CLOCK = "100", Nv_MEM = "2000", Nv_PLIMIT = "80", Nv_FAN = "80" },
                    new("1660s -100,-1100,80", -3) { Nv_CLOCK = "-100", Nv_MEM = "-1100", Nv_PLIMIT = "80", Nv_FAN = "80" },
                    new("2060s 0,1800,125", -3) { Nv_CLOCK = "0", Nv_MEM = "1800", Nv_PLIMIT = "125", Nv_FAN = "80" },
                    new("2060s -200,-1004,125", -3) { Nv_CLOCK = "-200", Nv_MEM = "-1004", Nv_PLIMIT = "125", Nv_FAN = "80" },
                    new("3060ti 0,2500,125", -3) { Nv_CLOCK = "0", Nv_MEM = "2500", Nv_PLIMIT = "125", Nv_FAN = "80" },
                    new("P106-100 0,1000,80", -3) { Nv_CLOCK = "0", Nv_MEM = "1000", Nv_PLIMIT = "80", Nv_FAN = "80" },
                    new("P104-100 100,1300,150", -3) { Nv_CLOCK = "100", Nv_MEM = "1300", Nv_PLIMIT = "150", Nv_FAN = "90" },
                    new("从服务器重新获取列表。", -2),
                };
            // The combo is bound to a List built from the array, and the server reload rebuilds
            // its list from DefaultOverClocks, so fetched entries replace earlier ones instead of
            // piling up.
            list.AddRange(DefaultOverClocks);
            OverClocksComboBox.DataSource = list;
        }
        /// <summary>
        /// Index of the first GPU whose mon reading is below 1, or -1 when none; each reload resets
        /// it and recomputes it.
        /// </summary>
        int firstZeroHashIndex = 0;
        /// <summary>
        /// Set only in the AMD branch of a reload; when true, applying a template unchecks
        /// AdjustTogether.
        /// </summary>
        bool anyZeroHash = false;
        readonly OverClock[] DefaultOverClocks;
        public MinerInfo miner;
        public Client sellavio;
        /// <summary>
        /// Compared with NumericUpDown.TabIndex to restore focus after a template is applied;
        /// TabIndex cannot be negative, so -1 matches no field.
        /// </summary>
        public int crrTabIndex = -1;
        public int crrControl = 0;

        /// <summary>
        /// Both arrays are indexed by GPU number; they are null before loading and stay null for
        /// the brand the miner does not have.
        /// </summary>
        public AmdOverClock[] AmdOverClocks { get; private set; }
        public NvidiaOverClock[] NvidiaOverClocks { get; private set; }
        public AmdOverclockControl[] AmdOverClockControls { get; private set; }
        public NvidiaOverclockControl[] NvidiaOverClockControls { get; private set; }

        private void ReLoadButton_Click(object sender, EventArgs e)
        {
            this.AmdOverClocks = null;
            if (this.AmdOverClockControls != null)
            {
                foreach (var p in this.AmdOverClockControls)
                    p?.Dispose();
            }
            this.AmdOverClockControls = null;

            this.NvidiaOverClocks = null;
            if (this.NvidiaOverClockControls != null)
            {
                foreach (var p in this.NvidiaOverClockControls)
                    p.Dispose();
            }
            this.NvidiaOverClockControls = null;

            // Both fetches are awaited before miner is read, and every step that touches controls
            // is wrapped in SafeInvoke.
            this.sellavio.ShowDialog(() =>
            {
                this.sellavio.SetProgress("正在从服务器获取矿机信息...", 0, 3, true);
                Task.WaitAll(
                    this.sellavio.GetGpusTaskAsync(this.miner, true),
                    this.sellavio.GetOverClockTaskAsync(this.miner, true)
                );
                this.anyZeroHash = false;
                if (this.miner.GpuCount > 0)
                {
                    NumericUpDown setFocus = null;
                    this.SafeInvoke(() =>
                    {
                        this.firstZeroHashIndex = -1;
                        this.crrControl = 0;
                        this.crrTabIndex = -1;
                        bool sameSettings = true;
                        if (this.miner.GpuBrand == GpuBrand.amd)
                        {
                            var preOC = this.miner.Amd_OC ?? new AmdOverClock(-1);
                            this.AmdOverClocks = new AmdOverClock[this.miner.Gpus.Length];
                            this.AmdOverClockControls = new AmdOverclockControl[this.miner.Gpus.Length];
                            for (var i = 0; i < this.miner.Gpus.Length; ++i)
                            {
                                // A stored per-card entry is used if Amd_Single_OC has index i;
                                // otherwise the miner-wide setting is cloned for i. Example: 4
                                // GPUs with 2 stored entries gives GPUs 0 and 1 their own entries
                                // and clones for GPUs 2 and 3.
                                this.AmdOverClocks[i] = (this.miner.Amd_OC?.Amd_Single_OC?.Length ?? 0) > i ? this.miner.Amd_OC.Amd_Single_OC[i] : (this.miner.Amd_OC ?? new AmdOverClock(-1)).Clone(i);
                                // A GPU with no mons entry reads as mon 0 and temperature "0", so
                                // it counts as zero-hash.
                                var mon = (this.miner.mons?.Length ?? 0) <= i ? 0d : this.miner.mons[i].mon;
                                var tempstr = (this.miner.mons?.Length ?? 0) <= i ? "0" : this.miner.mons[i].tempstr;
                                this.anyZeroHash |= mon < 1;
                                if (this.firstZeroHashIndex < 0 && mon < 1)
                                    this.firstZeroHashIndex = i;
                                // sameSettings stays true only while no zero-hash GPU has been
                                // seen and each card equals the card before it. The initial preOC
                                // is overwritten at i = 0 before any comparison, and with a single
                                // GPU sameSettings stays true.
                                if (i > 0)
                                    sameSettings = sameSettings && this.firstZeroHashIndex < 0 && this.AmdOverClocks[i] == preOC;
                                preOC = this.AmdOverClocks[i];
                                var str = $"GPU{i} {this.miner.Gpus[i]}";
                                this.AmdOverClockControls[i] = new AmdOverclockControl(this, str, mon, tempstr, this.AmdOverClocks[i]);
                                this.AmdOverClockControls[i].Title.Click += this.Title_Click;
                            }
                            for (var i = this.miner.Gpus.Length - 1; i >= 0; --i)
                            {
                                this.GpuPanel.Controls.Add(this.AmdOverClockControls[i]);
                            }
                            // Clicks the title of the first zero-hash GPU, or GPU0, so that
                            // Title_Click sets crrControl before the next line reads it.
                            this.AmdOverClockControls[this.firstZeroHashIndex >= 0 ? this.firstZeroHashIndex : 0].Title.PerformClick();
                            setFocus = this.AmdOverClockControls[this.crrControl].MemClock;
                            // Rebooting is preselected when any card reports no hashrate, and the
                            // user can still clear it.
                            if (this.anyZeroHash)
                                this.RebootCheckBox.Checked = true;
                        }
                        else if (this.miner.GpuBrand == GpuBrand.nvidia)
                        {
                            var preOC = this.miner.Nvidia_OC ?? new NvidiaOverClock(-1);
                            this.NvidiaOverClocks = new NvidiaOverClock[this.miner.Gpus.Length];
                            this.NvidiaOverClockControls = new NvidiaOverclockControl[this.miner.Gpus.Length];
                            for (var i = 0; i < this.miner.Gpus.Length; ++i)
                            {
                                this.NvidiaOverClocks[i] = (this.miner.Nvidia_OC?.Nvidia_Single_OC?.Length ?? 0) > i ? this.miner.Nvidia_OC.Nvidia_Single_OC[i] : (this.miner.Nvidia_OC ?? new NvidiaOverClock(-1)).Clone(i);
                                var mon = (this.miner.mons?.Length ?? 0) <= i ? 0d : this.miner.mons[i].mon;
                                var tempstr = (this.miner.mons?.Length ?? 0) <= i ? "0" : this.miner.mons[i].tempstr;
                                if (this.firstZeroHashIndex < 0 && mon < 1)
                                    this.firstZeroHashIndex = i;
                                if (i > 0)
                                    sameSettings = sameSettings && this.firstZeroHashIndex < 0 && this.NvidiaOverClocks[i] == preOC;
                                preOC = this.NvidiaOverClocks[i];
                                var str = $"GPU{i} {this.miner.Gpus?[i]}";
                                this.NvidiaOverClockControls[i] = new NvidiaOverclockControl(this, str, mon, tempstr, this.NvidiaOverClocks[i]);
                                this.NvidiaOverClockControls[i].Title.Click += this.Title_Click;
                            }
                            for (var i = this.miner.Gpus.Length - 1; i >= 0; --i)
                            {
                                this.GpuPanel.Controls.Add(this.NvidiaOverClockControls[i]);
                            }
                            this.NvidiaOverClockControls[this.firstZeroHashIndex >= 0 ? this.firstZeroHashIndex : 0].Title.PerformClick();
                            setFocus = this.NvidiaOverClockControls[this.crrControl].Plimit;
                        }
                        else
                        {
                            // The form closes for a brand other than amd or nvidia, and the
                            // controls built so far are left unused.
                            this.sellavio.SafeMessageBox("未知显卡。");
                            this.Close();
                            return;
                        }
                        // The handler is called directly because CheckedChanged fires only when
                        // the value changes, and the panel visibility must be applied on every
                        // reload.
                        this.AdjustTogether.Checked = sameSettings;
                        this.AdjustTogether_CheckedChanged(sender, e);
                        this.AdjustTogether.Text = $"GPU联调 => {this.miner.GpuBrand.ToString().ToUpper()} [{this.miner.Gpus.Length}卡]";
                    });
                    // Focus moves from a separate task after a 100 ms pause, once the SafeInvoke
                    // layout work has been queued.
                    if (setFocus != null)
                        Task.Run(() =>
                        {
                            Thread.Sleep(100);
                            setFocus.SafeFocus();
                        });
                }
                else
                {
                    // With zero GPUs nothing is built and the form closes.
                    this.sellavio.SafeMessageBox("没有显卡！！！"); this.SafeInvoke(this.Close); return;
                }
            });
        }

        /// <summary>
        /// Records the clicked editor's index in crrControl and calls Switch on every other editor
        /// whose panel is visible. It then fits the form to the new GpuPanel height.
        /// </summary>
        private void Title_Click(object sender, EventArgs e)
        {
            if (this.AmdOverClockControls != null)
                for (var i = this.miner.Gpus.Length - 1; i >= 0; --i)
                {
                    if (sender == this.AmdOverClockControls[i].Title)
                        this.crrControl = i;
                    else
                    if (this.AmdOverClockControls[i].panel.Visible)
                        this.AmdOverClockControls[i].Switch();
                }
            if (this.NvidiaOverClockControls != null)
                for (var i = this.miner.Gpus.Length - 1; i >= 0; --i)
                {
                    if (sender == this.NvidiaOverClockControls[i].Title)
                        this.crrControl = i;
                    else
                    if (this.NvidiaOverClockControls[i].panel.Visible)
                        this.NvidiaOverClockControls[i].Switch();
                }
            // GpuPanel is AutoSize, so the height is 37 (TopPanel) plus its current height plus 50
            // (ButtonPanel).
            this.ClientSize = new System.Drawing.Size(this.ClientSize.Width, this.TopPanel.Height + this.GpuPanel.Height + this.ButtonPanel.Height);
        }

        private void OverClocksComboBox_SelectionChangeCommitted(object sender, EventArgs e)
        {
            var oc = (OverClock)this.OverClocksComboBox.SelectedItem;
            // Resetting to the prompt lets the same template be chosen again, because
            // SelectionChangeCommitted fires only on a user choice.
            this.OverClocksComboBox.SelectedIndex = 0;
            var id = oc.UserOCsID;
            // Reloads the server templates, appends them after the defaults, then posts a message
            // to reopen the drop-down so the user can pick from the new list.
            if (id == -2)
            {
                this.sellavio.ShowDialog(() =>
                {
                    this.sellavio.GetOCsTaskAsync().Wait();
                });
                var list = new List<OverClock>(this.DefaultOverClocks);
                list.AddRange(this.sellavio.OverClocks);
                this.OverClocksComboBox.DataSource = list;
                WinApi.PostMessage(this.OverClocksComboBox.Handle, ComboBoxMessages.ShowDropDown, 1, 0);
            }
            else if (id != 0)
            {
                Control.ControlCollection cc = null;
                if (this.miner.GpuBrand == GpuBrand.amd)
                {
                    var ctr = this.AmdOverClockControls[this.crrControl];
                    cc = ctr.panel.Controls;
                    ctr.SetValue(oc);
                }
                else if (this.miner.GpuBrand == GpuBrand.nvidia)
                {
                    var ctr = this.NvidiaOverClockControls[this.crrControl];
                    cc = ctr.panel.Controls;
                    ctr.SetValue(oc);
                }
                // Unchecking raises AdjustTogether_CheckedChanged, which shows every GPU editor
                // again.
                if (this.anyZeroHash)
                    this.AdjustTogether.Checked = false;
                // Moves focus back to the field in this editor whose TabIndex equals crrTabIndex,
                // if one matches.
                foreach (var c in cc)
                {
                    if (c is NumericUpDown n && n.TabIndex == this.crrTabIndex)
                    {
                        n.Focus();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// When checked, hides every editor except crrControl, leaving one editor on screen; when
        /// unchecked, shows them all. The form height is then recomputed as in Title_Click.
        /// </summary>
        private void AdjustTogether_CheckedChanged(object sender, EventArgs e)
        {
            if (this.AmdOverClockControls != null)
                for (var i = 0; i < this.AmdOverClockControls.Length; ++i)
                    if (i != this.crrControl)
                        this.AmdOverClockControls[i].Visible = !this.AdjustTogether.Checked;
            if (this.NvidiaOverClockControls != null)
                for (var i = 0; i < this.NvidiaOverClockControls.Length; ++i)
                    if (i != this.crrControl)
                        this.NvidiaOverClockControls[i].Visible = !this.AdjustTogether.Checked;
            this.ClientSize = new System.Drawing.Size(this.ClientSize.Width, this.TopPanel.Height + this.GpuPanel.Height + this.ButtonPanel.Height);
        }

        /// <summary>
        /// KeyPreview lets the form see keys before the focused field. A bare A (KeyData with no
        /// modifiers) toggles AdjustTogether, and SuppressKeyPress stops the letter from reaching
        /// that field.
        /// </summary>
        private void SingleOverclockForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData == Keys.A)
            {
                this.AdjustTogether.Checked = !this.AdjustTogether.Checked;
                e.SuppressKeyPress = true;
            }
        }
    }
}
