using System.Drawing;
using System.Windows.Forms;

namespace sellavio
{
    /// <summary>
    /// 常用的小对话框
    /// </summary>
    public static class Dialog
    {
        /// <summary>
        /// 输入框
        /// </summary>
        /// <returns>输入的文本，取消时为空串</returns>
        public static string InputText(string prompt, string caption, string Default)
        {
            using (var form = new Form())
            using (var label = new Label())
            using (var textBox = new TextBox())
            using (var okButton = new Button())
            using (var cancelButton = new Button())
            {
                label.Location = new Point(12, 12);
                label.Size = new Size(360, 24);
                label.Text = prompt;
                textBox.Location = new Point(12, 40);
                textBox.Size = new Size(360, 24);
                textBox.Text = Default;
                okButton.DialogResult = DialogResult.OK;
                okButton.Location = new Point(216, 76);
                okButton.Size = new Size(75, 30);
                okButton.Text = "确定";
                cancelButton.DialogResult = DialogResult.Cancel;
                cancelButton.Location = new Point(297, 76);
                cancelButton.Size = new Size(75, 30);
                cancelButton.Text = "取消";
                form.AcceptButton = okButton;
                form.CancelButton = cancelButton;
                form.ClientSize = new Size(384, 118);
                form.Controls.AddRange(new Control[] { label, textBox, okButton, cancelButton });
                form.Font = new Font("Microsoft YaHei UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 134);
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.MaximizeBox = false;
                form.MinimizeBox = false;
                form.ShowIcon = false;
                form.ShowInTaskbar = false;
                form.StartPosition = FormStartPosition.CenterParent;
                form.Text = caption;
                return form.ShowDialog() == DialogResult.OK ? textBox.Text : string.Empty;
            }
        }
    }
}
