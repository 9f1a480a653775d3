/*
 * Edits a list of coloured text labels. SetData fills the panel from MinerLabel items, the add
 * button appends the text box text in the colour shown on the colour button, and double-clicking a
 * label removes it. Callers read the result back through Labels after Save closes the dialog with
 * OK.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace sellavio.Tools
{
    public class MinerLabelSetForm : Form
    {
        private IContainer components = null;
        private ColorDialog colorDialog1;
        private TextBox LabelTextBox;
        private Button ColorButton;
        private Button SaveButton;
        private Button AddButton;
        private FlowLayoutPanel LabelPanel;

        public MinerLabelSetForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Live view of the panel's controls, each a Label whose Text and ForeColor carry one
        /// label.
        /// </summary>
        public Control.ControlCollection Labels { get => LabelPanel.Controls; }

        public void SetData(IList list)
        {
            // Copies to an array first, because disposing a control removes it from its parent's
            // collection while the loop runs.
            foreach (Label item in LabelPanel.Controls.Cast<Label>().ToArray())
                item.Dispose();
            Labels.Clear();
            // Each item must be a MinerLabel, or the cast in foreach throws.
            foreach (MinerLabel item in list)
                AddLabel(item.Text, item.Color);
        }

        private void AddLabel(string text, Color color)
        {
            var label = new Label()
            {
                Text = text,
                ForeColor = color,
            };
            label.DoubleClick += Label_DoubleClick;
            Labels.Add(label);
        }

        private void Label_DoubleClick(object sender, EventArgs e)
        {
            if (sender is Label label)
            {
                label.Dispose();
                Labels.Remove(label);
            }
        }

        private void ColorButton_Click(object sender, EventArgs e)
        {
            if (colorDialog1.ShowDialog() == DialogResult.OK)
                ColorButton.BackColor = colorDialog1.Color;
        }

        private void AddButton_Click(object sender, EventArgs e)
        {
            // Text is trimmed but not checked, so clicking with an empty box adds an empty label.
            AddLabel(LabelTextBox.Text.Trim(), ColorButton.BackColor);
            LabelTextBox.Text = string.Empty;
        }

        private void SaveButton_Click(object sender, EventArgs e)
        {
            // Adds any pending text before the dialog closes, because the button's DialogResult is
            // OK.
            if (!string.IsNullOrWhiteSpace(LabelTextBox.Text))
                AddButton.PerformClick();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.colorDialog1 = new ColorDialog();
            this.LabelTextBox = new TextBox();
            this.ColorButton = new Button();
            this.SaveButton = new Button();
            this.AddButton = new Button();
            this.LabelPanel = new FlowLayoutPanel();
            this.SuspendLayout();
            // 
            // LabelTextBox
            // 
            this.LabelTextBox.Location = new Point(48, 142);
            this.LabelTextBox.Margin = new Padding(3, 4, 3, 4);
            this.LabelTextBox.Name = "LabelTextBox";
            this.LabelTextBox.Size = new Size(261, 24);
            this.LabelTextBox.TabIndex = 1;
            // 
            // ColorButton
            // 
            this.ColorButton.BackColor = SystemColors.ControlText;
            this.ColorButton.Location = new Point(12, 139);
            this.ColorButton.Margin = new Padding(3, 4, 3, 4);
            this.ColorButton.Name = "ColorButton";
            this.ColorButton.Size = new Size(30, 30);
            this.ColorButton.TabIndex = 2;
            this.ColorButton.UseVisualStyleBackColor = false;
            this.ColorButton.Click += new EventHandler(this.ColorButton_Click);
            // 
            // SaveButton
            // 
            this.SaveButton.DialogResult = DialogResult.OK;
            this.SaveButton.Location = new Point(249, 168);
            this.SaveButton.Margin = new Padding(3, 4, 3, 4);
            this.SaveButton.Name = "SaveButton";
            this.SaveButton.Size = new Size(60, 36);
            this.SaveButton.TabIndex = 2;
            this.SaveButton.Text = "保存";
            this.SaveButton.UseVisualStyleBackColor = true;
            this.SaveButton.Click += new EventHandler(this.SaveButton_Click);
            // 
            // AddButton
            // 
            this.AddButton.Location = new Point(12, 174);
            this.AddButton.Margin = new Padding(3, 4, 3, 4);
            this.AddButton.Name = "AddButton";
            this.AddButton.Size = new Size(45, 30);
            this.AddButton.TabIndex = 2;
            this.AddButton.Text = "增加";
            this.AddButton.UseVisualStyleBackColor = true;
            this.AddButton.Click += new EventHandler(this.AddButton_Click);
            // 
            // LabelPanel
            // 
            this.LabelPanel.FlowDirection = FlowDirection.TopDown;
            this.LabelPanel.Location = new Point(12, 12);
            this.LabelPanel.Name = "LabelPanel";
            this.LabelPanel.Size = new Size(297, 120);
            this.LabelPanel.TabIndex = 3;
            // 
            // MinerLabelSetForm
            // 
            this.AcceptButton = this.SaveButton;
            this.AutoScaleDimensions = new SizeF(8F, 19F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(321, 213);
            this.Controls.Add(this.LabelPanel);
            this.Controls.Add(this.AddButton);
            this.Controls.Add(this.SaveButton);
            this.Controls.Add(this.ColorButton);
            this.Controls.Add(this.LabelTextBox);
            this.Font = new Font("Microsoft YaHei UI", 10F, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Margin = new Padding(3, 4, 3, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MinerLabelSetForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "自定义标签(双击标签删除)";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
