/*
 * Shows a dialog holding one ListViewEx list, with no data or handlers attached in this class.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace sellavio.Tools
{
    public class FlashVgaBiosForm : Form
    {
        private IContainer components = null;
        private Bribevan.ListViewEx listViewEx1;

        public FlashVgaBiosForm()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            // The components container is only disposed on an explicit Dispose call, not from a
            // finalizer.
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.listViewEx1 = new Bribevan.ListViewEx();
            this.SuspendLayout();
            // 
            // listViewEx1
            // 
            this.listViewEx1.ColumnSorted = false;
            this.listViewEx1.DoubleBuffered = false;
            this.listViewEx1.HideSelection = false;
            this.listViewEx1.Location = new Point(27, 48);
            this.listViewEx1.Name = "listViewEx1";
            this.listViewEx1.Size = new Size(549, 276);
            this.listViewEx1.TabIndex = 0;
            this.listViewEx1.UseCompatibleStateImageBehavior = false;
            // 
            // FlashVgaBiosForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(800, 450);
            this.Controls.Add(this.listViewEx1);
            this.Name = "FlashVgaBiosForm";
            this.Text = "FlashVgaBiosForm";
            this.ResumeLayout(false);
        }
    }
}
