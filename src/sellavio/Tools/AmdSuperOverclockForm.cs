using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace sellavio.Tools
{
    /// <summary>
    /// Settings for AMD smart overclocking, one per GPU model and memory type. The tree lists the
    /// model keys with the memory keys under each; ticked memory nodes are used, and the selected
    /// one is edited in ocControl. After OK the caller reads Result: model key → memory key →
    /// settings, holding only the ticked entries ("Default" is the fallback key on both levels).
    /// </summary>
    public class AmdSuperOverclockForm : Form
    {
        private static readonly string[] Models = { "470", "480", "570", "580", "5500", "5600", "5700", "VII", "Default" };
        private static readonly string[] Memories = { "Elpida", "Micron", "Samsung", "Hynix", "Unknown", "Default" };

        private IContainer components = null;
        private TreeView ModelTreeView;
        private Label TipLabel;
        private Label CurrentLabel;
        private AmdOverclockControl ocControl;
        private Button OkButton;
        private Button CancelButton1;

        /// <summary>
        /// Settings of the memory node being edited in ocControl, or null when a model node is
        /// selected.
        /// </summary>
        private AmdOverClock current;

        public AmdSuperOverclockForm()
        {
            InitializeComponent();
            foreach (var model in Models)
            {
                var node = ModelTreeView.Nodes.Add(model);
                foreach (var mem in Memories)
                    node.Nodes.Add(mem).Tag = new AmdOverClock(0, 1100, 850, 7, 2000, 900, 1, 90);
            }
            ModelTreeView.SelectedNode = ModelTreeView.Nodes[0].Nodes[0];
            ShowNode(ModelTreeView.SelectedNode);
        }

        /// <summary>
        /// Ticked settings by GPU model key and memory key, built when OK is pressed.
        /// </summary>
        public Dictionary<string, Dictionary<string, AmdOverClock>> Result { get; private set; }
            = new Dictionary<string, Dictionary<string, AmdOverClock>>();

        private void ModelTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            SaveCurrent();
            ShowNode(e.Node);
        }

        private void ShowNode(TreeNode node)
        {
            current = node?.Tag as AmdOverClock;
            ocControl.Enabled = current != null;
            if (current != null)
            {
                // Without a parent form the control has no ValueChanged handlers, so loading
                // the values does not write anything back.
                ocControl.SetValue(current);
                CurrentLabel.Text = $"{node.Parent.Text} / {node.Text}";
            }
            else
                CurrentLabel.Text = "请选择显存类型";
        }

        /// <summary>
        /// Copies the control's values into the settings being edited; a negative value is unset.
        /// </summary>
        private void SaveCurrent()
        {
            if (current == null) return;
            current.CORE_CLOCK = ValueOrEmpty(ocControl.CoreClock);
            current.CORE_VDDC = ValueOrEmpty(ocControl.CoreVddc);
            current.CORE_STATE = ValueOrEmpty(ocControl.CoreState);
            current.MEM_CLOCK = ValueOrEmpty(ocControl.MemClock);
            current.MEM_VDDC = ValueOrEmpty(ocControl.MemVddc);
            current.MEM_STATE = ValueOrEmpty(ocControl.MemState);
            current.FAN = ValueOrEmpty(ocControl.Fan);
        }

        private static string ValueOrEmpty(NumericUpDown nud)
        {
            return nud.Value < 0 ? string.Empty : nud.Value.ToString();
        }

        /// <summary>
        /// Set while this handler ticks other nodes, so their own AfterCheck is ignored.
        /// </summary>
        private bool checking;

        private void ModelTreeView_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (checking) return;
            checking = true;
            if (e.Node.Parent == null)
            {
                // A model node ticks or clears all its memory types.
                foreach (TreeNode child in e.Node.Nodes)
                    child.Checked = e.Node.Checked;
            }
            else
            {
                // A model node is ticked while any of its memory types is.
                var any = false;
                foreach (TreeNode child in e.Node.Parent.Nodes)
                    any |= child.Checked;
                e.Node.Parent.Checked = any;
            }
            checking = false;
        }

        /// <summary>
        /// Result is built while closing rather than in the button's Click, because Mono already
        /// closes the dialog when the button sets DialogResult, before Click runs.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (DialogResult == DialogResult.OK && !BuildResult())
                e.Cancel = true;
            base.OnFormClosing(e);
        }

        private bool BuildResult()
        {
            SaveCurrent();
            var result = new Dictionary<string, Dictionary<string, AmdOverClock>>();
            foreach (TreeNode model in ModelTreeView.Nodes)
            {
                Dictionary<string, AmdOverClock> mems = null;
                foreach (TreeNode mem in model.Nodes)
                {
                    if (!mem.Checked) continue;
                    if (mems == null) result[model.Text] = mems = new Dictionary<string, AmdOverClock>();
                    mems[mem.Text] = ((AmdOverClock)mem.Tag).Clone();
                }
            }
            if (result.Count == 0)
            {
                MessageBox.Show(this, "请至少勾选一个显存类型。");
                return false;
            }
            Result = result;
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.ModelTreeView = new TreeView();
            this.TipLabel = new Label();
            this.CurrentLabel = new Label();
            this.ocControl = new AmdOverclockControl(null, "", 0, "", new AmdOverClock(0));
            this.OkButton = new Button();
            this.CancelButton1 = new Button();
            this.SuspendLayout();
            // 
            // ModelTreeView
            // 
            this.ModelTreeView.CheckBoxes = true;
            this.ModelTreeView.HideSelection = false;
            this.ModelTreeView.Location = new Point(12, 12);
            this.ModelTreeView.Name = "ModelTreeView";
            this.ModelTreeView.Size = new Size(190, 300);
            this.ModelTreeView.TabIndex = 0;
            this.ModelTreeView.AfterCheck += new TreeViewEventHandler(this.ModelTreeView_AfterCheck);
            this.ModelTreeView.AfterSelect += new TreeViewEventHandler(this.ModelTreeView_AfterSelect);
            // 
            // TipLabel
            // 
            this.TipLabel.Location = new Point(214, 12);
            this.TipLabel.Name = "TipLabel";
            this.TipLabel.Size = new Size(350, 60);
            this.TipLabel.TabIndex = 1;
            this.TipLabel.Text = "勾选要使用的核心/显存类型, 选中显存类型后在下方修改参数。没有匹配的类型时使用Default。";
            // 
            // CurrentLabel
            // 
            this.CurrentLabel.AutoSize = true;
            this.CurrentLabel.Location = new Point(214, 80);
            this.CurrentLabel.Name = "CurrentLabel";
            this.CurrentLabel.Size = new Size(100, 20);
            this.CurrentLabel.TabIndex = 2;
            // 
            // ocControl
            // 
            this.ocControl.Location = new Point(214, 106);
            this.ocControl.Name = "ocControl";
            this.ocControl.TabIndex = 3;
            // The control starts collapsed; without a parent form its title button is hidden, so
            // its panel is shown here.
            this.ocControl.panel.Visible = true;
            // 
            // OkButton
            // 
            this.OkButton.DialogResult = DialogResult.OK;
            this.OkButton.Location = new Point(400, 274);
            this.OkButton.Margin = new Padding(4, 5, 4, 5);
            this.OkButton.Name = "OkButton";
            this.OkButton.Size = new Size(78, 38);
            this.OkButton.TabIndex = 4;
            this.OkButton.Text = "开始超频";
            this.OkButton.UseVisualStyleBackColor = true;
            // 
            // CancelButton1
            // 
            this.CancelButton1.DialogResult = DialogResult.Cancel;
            this.CancelButton1.Location = new Point(486, 274);
            this.CancelButton1.Margin = new Padding(4, 5, 4, 5);
            this.CancelButton1.Name = "CancelButton1";
            this.CancelButton1.Size = new Size(78, 38);
            this.CancelButton1.TabIndex = 5;
            this.CancelButton1.Text = "取消";
            this.CancelButton1.UseVisualStyleBackColor = true;
            // 
            // AmdSuperOverclockForm
            // 
            this.AcceptButton = this.OkButton;
            this.AutoScaleDimensions = new SizeF(8F, 19F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.CancelButton1;
            this.ClientSize = new Size(576, 324);
            this.Controls.Add(this.CancelButton1);
            this.Controls.Add(this.OkButton);
            this.Controls.Add(this.ocControl);
            this.Controls.Add(this.CurrentLabel);
            this.Controls.Add(this.TipLabel);
            this.Controls.Add(this.ModelTreeView);
            this.Font = new Font("Microsoft YaHei UI", 10F, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Margin = new Padding(3, 4, 3, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AmdSuperOverclockForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "A卡智能超频";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
