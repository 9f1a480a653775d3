using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Bribevan.Dialog;
using sellavio.Tools;

namespace sellavio.Tests
{
    /// <summary>
    /// The console stand-in (stubs/console) on a free port for one test class, and a fresh working
    /// folder whose config.ini points the program at it.
    /// </summary>
    public sealed class ConsoleStub : IDisposable
    {
        public static readonly string Repo = FindRepo();
        public readonly int Port;
        public readonly string Dir;
        private readonly Process process;

        public ConsoleStub() : this(null)
        {
        }

        /// <summary>
        /// The stand-in seeded from another file than its farm.json.
        /// </summary>
        internal ConsoleStub(string seed)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            process = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(Repo, "stubs", "console", "server.py")}\" {Port}" + (seed == null ? "" : $" \"{seed}\""))
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
            });
            process.ErrorDataReceived += (s, e) => { };
            process.BeginErrorReadLine();
            process.BeginOutputReadLine();
            for (var i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", Port)) break;
                }
                catch (SocketException)
                {
                    Thread.Sleep(50);
                }
            }
            Dir = Path.Combine(Path.GetTempPath(), "sellavio-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            File.WriteAllText(Path.Combine(Dir, "config.ini"), $"[system]\napi=http://127.0.0.1:{Port}/rigs/\n");
            Environment.CurrentDirectory = Dir;
        }

        public string Api => $"http://127.0.0.1:{Port}/rigs/";

        private static string FindRepo()
        {
            var dir = Path.GetDirectoryName(typeof(ConsoleStub).Assembly.Location);
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
                dir = Path.GetDirectoryName(dir);
            return dir;
        }

        public void Dispose()
        {
            try { process.Kill(); } catch (InvalidOperationException) { }
            process.WaitForExit();
        }
    }

    /// <summary>
    /// Private members of the program's forms, reached as the designer and handlers name them.
    /// </summary>
    public static class Priv
    {
        private const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        public static T Get<T>(this object o, string name)
        {
            for (var t = o.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, All);
                if (f != null) return (T)f.GetValue(o);
                var p = t.GetProperty(name, All);
                if (p != null) return (T)p.GetValue(o);
            }
            throw new MissingMemberException(o.GetType().Name, name);
        }

        public static void Set(this object o, string name, object value)
            => o.GetType().GetField(name, All).SetValue(o, value);

        /// <summary>
        /// Raises a handler such as LoginButton_Click(sender, e) as its control would.
        /// </summary>
        public static void Raise(this Form form, string handler, object sender = null)
            => form.GetType().GetMethod(handler, All).Invoke(form, new[] { sender ?? form, EventArgs.Empty });
    }

    /// <summary>
    /// Answers the modal windows (message boxes and dialogs) that open while it lives, in order,
    /// and records their texts. Progress dialogs run and close by themselves and are left alone.
    /// </summary>
    public sealed class Modals : IDisposable
    {
        public readonly List<string> Texts = new List<string>();
        private readonly Queue<Action<Form>> answers;
        private readonly HashSet<Form> answered = new HashSet<Form>();
        private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };

        public Modals(params Action<Form>[] answers)
        {
            this.answers = new Queue<Action<Form>>(answers);
            timer.Tick += Tick;
            timer.Start();
        }

        public static Action<Form> Answer(DialogResult result) => f => f.DialogResult = result;

        /// <summary>
        /// Types into an input box (Dialog.InputText) and presses OK.
        /// </summary>
        public static Action<Form> Input(string text) => f =>
        {
            f.Controls.OfType<TextBox>().First().Text = text;
            f.DialogResult = DialogResult.OK;
        };

        private void Tick(object sender, EventArgs e)
        {
            foreach (var f in Application.OpenForms.Cast<Form>().ToArray())
            {
                if (!f.Visible || !f.Modal || f is ProgressForm)
                {
                    answered.Remove(f);
                    continue;
                }
                if (!answered.Add(f)) continue;
                Texts.Add(f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(f) as string ?? f.Text);
                (answers.Count > 0 ? answers.Dequeue() : Answer(DialogResult.OK))(f);
            }
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }

    /// <summary>
    /// A shown MainForm, logged in to the console stand-in as the seed's user when asked.
    /// </summary>
    public static class App
    {
        public static MainForm Open()
        {
            var form = new MainForm();
            form.Show();
            Application.DoEvents();
            return form;
        }

        public static MainForm LogIn(string user = "demo", string pass = "demo123")
        {
            var form = Open();
            form.Get<TextBox>("UserTextBox").Text = user;
            form.Get<TextBox>("PassTextBox").Text = pass;
            using (new Modals())
                form.Raise("LoginButton_Click");
            return form;
        }

        /// <summary>
        /// Runs the query button with the current filters and answers "load all pages" with Yes.
        /// </summary>
        public static void Query(this MainForm form)
        {
            using (new Modals(Modals.Answer(DialogResult.Yes)))
                form.Raise("QueryButton_Click");
        }

        public static MinerInfo[] Rows(this MainForm form)
        {
            var list = form.MinerListView;
            return Enumerable.Range(0, list.ItemsCount).Select(i => (MinerInfo)list[i].Tag).ToArray();
        }

        /// <summary>
        /// Selects the rows whose rig name is one of the given names, the last one focused.
        /// </summary>
        public static void Select(this MainForm form, params string[] names)
        {
            var list = form.MinerListView;
            list.SelectedIndices.Clear();
            for (var i = 0; i < list.ItemsCount; i++)
            {
                if (names.Contains(((MinerInfo)list[i].Tag).ToString()))
                {
                    list.Items[i].Selected = true;
                    list.FocusedItem = list.Items[i];
                }
            }
        }
    }
}
