using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Bribevan.Dialog
{
    /// <summary>
    /// 进度对话框：ShowDialog(Action)在后台线程上运行操作，操作结束时自动关闭；
    /// 取消按钮或关闭窗口会取消Token。进度和文本的方法可以在后台线程上调用。
    /// </summary>
    public class ProgressForm : Form
    {
        private Label TextLabel;
        private ProgressBar ProgressBar;
        private TextBox LogTextBox;
        private Button CancelButton1;
        private Action action;
        private int runs;
        private bool running;

        public ProgressForm()
        {
            InitializeComponent();
            TokenSource = new CancellationTokenSource();
        }

        public CancellationTokenSource TokenSource { get; private set; }

        public CancellationToken Token => TokenSource.Token;

        public bool IsCanceled => TokenSource.IsCancellationRequested;

        /// <summary>
        /// 操作已运行结束，没有被用户提前关闭
        /// </summary>
        public bool IsCompleted { get; private set; }

        public DialogResult ShowDialog(Action action)
        {
            TokenSource = new CancellationTokenSource();
            IsCompleted = false;
            this.action = action;
            TextLabel.Text = string.Empty;
            LogTextBox.Clear();
            ProgressBar.Value = 0;
            return ShowDialog();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            var run = ++runs;
            running = true;
            Task.Run(action).ContinueWith(t => this.SafeInvoke(() =>
            {
                if (run == runs && running)
                {
                    running = false;
                    IsCompleted = true;
                    Close();
                }
            }));
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (running)
            {
                running = false;
                TokenSource.Cancel();
                OnUserCancel(EventArgs.Empty);
            }
        }

        /// <summary>
        /// 用户取消了操作
        /// </summary>
        protected virtual void OnUserCancel(EventArgs e)
        {
        }

        /// <param name="max">为0时保持原来的最大值</param>
        public void SetProgress(int value, int max) => this.SafeInvoke(() =>
        {
            if (max > 0)
            {
                ProgressBar.Maximum = max;
            }
            ProgressBar.Value = Math.Max(0, Math.Min(value, ProgressBar.Maximum));
        });

        public void SetProgress(string text, int value, int max, bool log = false)
        {
            SetLabel(text, log);
            SetProgress(value, max);
        }

        /// <param name="log">是否同时记入对话框的日志</param>
        public void SetLabel(string text, bool log = false) => this.SafeInvoke(() =>
        {
            TextLabel.Text = text;
            if (log)
            {
                LogTextBox.AppendText(text + Environment.NewLine);
            }
        });

        public void IncProgress(string text, bool log = false, int step = 1)
        {
            SetLabel(text, log);
            this.SafeInvoke(() => ProgressBar.Value = Math.Min(ProgressBar.Value + step, ProgressBar.Maximum));
        }

        public DialogResult SafeMessageBox(string text, string caption = "", MessageBoxButtons buttons = MessageBoxButtons.OK)
        {
            var result = DialogResult.None;
            this.SafeInvoke(() => result = MessageBox.Show(this, text, caption, buttons));
            return result;
        }

        private void InitializeComponent()
        {
            this.TextLabel = new Label();
            this.ProgressBar = new ProgressBar();
            this.LogTextBox = new TextBox();
            this.CancelButton1 = new Button();
            this.SuspendLayout();
            // 
            // TextLabel
            // 
            this.TextLabel.AutoEllipsis = true;
            this.TextLabel.Location = new Point(12, 9);
            this.TextLabel.Name = "TextLabel";
            this.TextLabel.Size = new Size(460, 24);
            // 
            // ProgressBar
            // 
            this.ProgressBar.Location = new Point(12, 36);
            this.ProgressBar.Name = "ProgressBar";
            this.ProgressBar.Size = new Size(460, 23);
            // 
            // LogTextBox
            // 
            this.LogTextBox.Location = new Point(12, 65);
            this.LogTextBox.Multiline = true;
            this.LogTextBox.Name = "LogTextBox";
            this.LogTextBox.ReadOnly = true;
            this.LogTextBox.ScrollBars = ScrollBars.Vertical;
            this.LogTextBox.Size = new Size(460, 110);
            this.LogTextBox.TabIndex = 1;
            // 
            // CancelButton1
            // 
            this.CancelButton1.DialogResult = DialogResult.Cancel;
            this.CancelButton1.Location = new Point(394, 181);
            this.CancelButton1.Name = "CancelButton1";
            this.CancelButton1.Size = new Size(78, 32);
            this.CancelButton1.TabIndex = 0;
            this.CancelButton1.Text = "取消";
            // 
            // ProgressForm
            // 
            this.CancelButton = this.CancelButton1;
            this.ClientSize = new Size(484, 221);
            this.Controls.Add(this.TextLabel);
            this.Controls.Add(this.ProgressBar);
            this.Controls.Add(this.LogTextBox);
            this.Controls.Add(this.CancelButton1);
            this.Font = new Font("Microsoft YaHei UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProgressForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "请稍候...";
            this.ResumeLayout(false);
        }
    }
}
